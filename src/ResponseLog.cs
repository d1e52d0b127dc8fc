/// <summary>
/// Plain holder pairing a request type with its response text, error and header strings.
/// </summary>
public class ResponseLog{
	
	public NetworkRequest requestType;
	public string text;
	public string error;
	public string headers;

	public ResponseLog(NetworkRequest requestType, string text, string error, string headers){

		this.requestType = requestType;
		this.text = text;
		this.error = error;
		this.headers = headers;
	}
	
}
