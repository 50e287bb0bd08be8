/*
 * Seven menu actions, implicitly numbered 0 to 6 in declaration order.
 */
namespace Variables
{
	public enum MenuAction
	{
		PLAY,
		CREDITS,
		RANKINGS,
		SHOP,
		EXIT,
		HELP,
		SHARE
	}
}
