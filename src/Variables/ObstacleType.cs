/*
 * Nine obstacle kinds: six funnels, two stone variants and an enemy AI.
 */
namespace Variables
{
    public enum ObstacleType
    {
		FUNNEL1,
		FUNNEL2,
		FUNNEL3,
		FUNNEL4,
		FUNNEL5,
		FUNNEL6,
		STONE,
		ENEMYAI,
		STONEALT
	}
}
