/*
 * Finds the scene's T object on first access and caches it; while none exists, each access
 * searches again.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

	protected static T instance;

	public static T Instance{
		get{
			if( instance == null ){
				instance = FindObjectOfType (typeof(T)) as T;
			}
			return instance;
		}
	}
}
