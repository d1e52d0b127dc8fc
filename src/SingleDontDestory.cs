/*
 * Keeps only the first instance's GameObject alive across scene loads; later copies stay bound to
 * their scene.
 */
using UnityEngine;

public class SingleDontDestory : MonoBehaviour 
{
	private static SingleDontDestory instance = null;
	
	private void Awake()
	{
		if( instance != null )
		{
			return;
		}
		instance = this;

		DontDestroyOnLoad( gameObject );
	}
}
