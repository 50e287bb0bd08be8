/*
 * Four equipment kinds, implicitly numbered 0 to 3 in declared order.
 */
namespace Variables
{
	public enum EquipmentType
	{
		HAIRBAND,
		UNIFORM,
		SOCKS,
		SHOES
	}
}
