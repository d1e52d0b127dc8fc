// Replacement for BestHTTP: a finished HTTP response (status, body, headers under lower-case names).
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		string text;

		internal HTTPResponse(int statusCode, byte[] data, Dictionary<string, List<string>> headers)
		{
			StatusCode = statusCode;
			Data = data;
			Headers = headers;
		}

		public int StatusCode { get; }

		public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;

		public byte[] Data { get; }

		public string DataAsText => Data == null ? null : text ??= Encoding.UTF8.GetString(Data);

		public Dictionary<string, List<string>> Headers { get; }
	}
}
