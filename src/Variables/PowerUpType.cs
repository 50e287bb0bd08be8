/*
 * Three power-up kinds, implicitly numbered 0 to 2 in declared order.
 */
namespace Variables
{
	public enum PowerUpType
	{
        MAGNETIZE,
        BOOST,
        BONUS
	}
}
