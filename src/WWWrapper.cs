/*
 * Wraps a Unity WWW built from an ActiveRequest's url, body and headers. Coroutines can yield on
 * it until it finishes, and its result fields are forwarded; Dispose releases and clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WWWrapper : System.IDisposable {
	private WWW www;
	public WWWrapper(ActiveRequest request){
		// Only GET, POST and PUT create the WWW; any other httpType leaves www null.
		switch (request.httpType) {
		case HttpType.GET:
		case HttpType.POST:
		case HttpType.PUT:			
			www = new WWW (request.url, request.postData, request.headers);
			break;
		}
	}

	public IEnumerator BackWhenDone(MonoBehaviour controller){
		yield return www;
	}

	#region wwww forwarding
	public bool isDone {
		get{ return www.isDone; }
	}
	
	public string error {
		get { return www.error; }
	}

	public string text {
		get{ return www.text; }
	}

	public Dictionary<string, string> responseHeaders {
		get { return www.responseHeaders; }
	}
	#endregion

	public void Dispose(){

		if (www != null) {
			www.Dispose();
		}
		www = null;
	}

	public WWW GetWWWObject(){
		return www;
	}
}
