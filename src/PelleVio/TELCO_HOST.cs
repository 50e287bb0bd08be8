/*
 * Carrier identifiers with explicit values 0 to 4, in an order that differs from Providers.
 */
namespace PelleVio
{
    public enum TELCO_HOST
    {
		FREE = 0,
		LORROLIA = 1,
		FENTETOR = 2,
		TELDERIA = 3,
		QUALAZO =4
    }
}
