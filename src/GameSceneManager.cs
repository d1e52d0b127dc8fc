/*
 * Keeps a single GameSceneManager alive across scene loads and destroys any later duplicate in its
 * Awake. Reload starts an asynchronous load of the Loading scene by its build index.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class GameSceneManager : MonoBehaviour  
{
	void Awake ()
	{
		//Check if instance already exists
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		instance = this;
		DontDestroyOnLoad(gameObject);
	}
	static GameSceneManager instance = null;

	//Reload
	public static void Reload()
	{
		SceneManager.LoadSceneAsync((int)Scenes.Loading);
	}

}
