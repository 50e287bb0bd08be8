/*
 * Declares an empty subclass of ObstacleSet that keeps all its inherited behaviour.
 */
using UnityEngine;

public class FreshTar : ObstacleSet
{
}
