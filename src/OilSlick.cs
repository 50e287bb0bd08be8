/*
 * An obstacle set with no behaviour beyond the base ObstacleSet lifecycle.
 */
using UnityEngine;

public class OilSlick : ObstacleSet
{
}
