/*
 * Answers a web request locally, without networking. The constructor logs a warning and
 * immediately takes the response text from Responses.urlRequestToJsonString for the URL, ignoring
 * postData and headers. isDone is always true, and error and responseHeaders are never set to
 * anything but null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DummyWWW : IDisposable {
	public DummyWWW(string url, byte[] postData, Dictionary<string, string> headers){
		ULogger.Warning()("<color=red><b>YOU ARE USING DUMMY NETWORKING!</b></color>");
		PrepareResponse (url);
	}

	public bool isDone{
		get{ return true; }
	}
	public string error{
		get{ return responseError; }
	}

	public string text{
		get{ return responseString; }
	}

	public Dictionary<string, string> responseHeaders{
		get { return _responseHeaders; }
	}

	#region IDisposable implementation

	/// <summary>
	/// After Dispose, text returns null rather than the earlier response.
	/// </summary>
	public void Dispose ()
	{
		responseError = null;
		_responseHeaders = null;
		responseString = null;
	}

	#endregion

	void PrepareResponse(string url)
	{
		responseString = Responses.urlRequestToJsonString (url);
	}

	private string responseError;
	private Dictionary<string, string> _responseHeaders;
	private string responseString = string.Empty;
}
