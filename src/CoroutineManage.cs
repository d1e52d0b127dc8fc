/*
 * Runs a coroutine without needing an existing MonoBehaviour. It creates a temporary host
 * GameObject and destroys it once the coroutine ends.
 */
using UnityEngine;
using System.Collections;

public class CoroutineManage 
{
	public static Coroutine StartCoroutine(IEnumerator coroutine)
	{
		GameObject host = new GameObject("CoroutineHandler");
		CoroutineHandler handler = host.AddComponent<CoroutineHandler>();
		return handler.CreateCoroutine(coroutine);
	}
}

public class CoroutineHandler : MonoBehaviour
{
	public Coroutine CreateCoroutine(IEnumerator coroutine)
	{
		return StartCoroutine(StartAndDestroyCoroutine(coroutine));
	}

	private IEnumerator StartAndDestroyCoroutine(IEnumerator coroutine)
	{
		// Yielding the nested coroutine waits for it to finish, so Destroy runs only after it
		// completes.
		yield return StartCoroutine(coroutine);
		Destroy(this.gameObject);
	}
}
