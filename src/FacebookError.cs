/// <summary>
/// Facebook error descriptions
/// </summary>
public class FacebookError {
	public string message; //! Textual description of the property defined by the error_code property. May be subject to change. Use the values provided in the error_message property for an updated, localized version of this string.
	public string type; //! Type of error Possible values: OAuthException, Exception, CachedException, PaymentException, ValidationException, NotImplementedException, UnknownException
	/// <summary>
	/// The code is an int but the subcode below is a string, so compare subcodes as text.
	/// </summary>
	public int code; //! Error code corresponding to the message and type properties
	public string error_subcode; //! Error subcode corresponding to the message and type properties
	public string fbtrace_id; //! Internal support identifier
}
