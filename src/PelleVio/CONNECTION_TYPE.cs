/*
 * Three connection states with explicit values: Wi-Fi, mobile data, or none.
 */
namespace PelleVio
{
	public enum CONNECTION_TYPE
	{
		WIFI = 0,
		DATA = 1,
		NO_CONNECTION = 2
	}
}
