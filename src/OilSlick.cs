using UnityEngine;
using TelvaRen.Utils;

/// <summary>
/// Uses the base ObstacleSet behaviour unchanged.
/// </summary>
public class OilSlick : ObstacleSet
{
}
