using UnityEngine;
public class BWFDontDestoryOnLoad : MonoBehaviour
{
	private static BWFDontDestoryOnLoad instance = null;

	void Awake()
	{
		// Keeps one instance across scene loads and destroys the whole GameObject of any later copy.
		if (instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this.gameObject);
	}
}
