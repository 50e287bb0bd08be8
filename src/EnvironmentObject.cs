/*
 * Empty marker component; EnvironmentManager.EndLevel only hides children that carry it.
 */
using UnityEngine;

public class EnvironmentObject : MonoBehaviour
{
}
