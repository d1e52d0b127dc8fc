using System;
using System.Collections.Generic;

namespace BestHTTP
{
	/// <summary>
	/// Called for every header in the response
	/// </summary>
	public delegate void OnHeaderEnumerationDelegate(string header, List<string> values);

	/// <summary>
	/// Called for every request before sending it. Any header can be
	/// sent to the server in this callback,
	/// </summary>
	public delegate void OnBeforeHeaderSendDelegate(HTTPRequest req);

	/// <summary>
	/// Called after successfully processing a request.
	/// </summary>
	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	/// <summary>
	/// Called every time when new content data downloaded from the server.
	/// </summary>
	public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, int downloaded, int downloadLength);

	/// <summary>
	/// Called every time when new content data uploaded to the server.
	/// </summary>
	public delegate void OnUploadProgressDelegate(HTTPRequest originalRequest, long uploaded, long uploadLength); 

	/// <summary>
	/// Called when a redirect received.
	/// </summary>
	public delegate bool OnBeforeRedirectionDelegate(HTTPRequest originalRequest, HTTPResponse response, Uri redirectUri);
}
