/*
 * Three states of a shop button: buy, equip, or already equipped.
 */
namespace Variables
{
	public enum BuyButtonState
	{
		BUY,
		EQUIP,
		EQUIPPED
	}
}
