/// <summary>
/// All speficia responses to a call we make to the store
/// </summary>
public enum PurchaseCall
{
	/// <summary>
	/// Made is 0, so an unassigned PurchaseCall reads as Made.
	/// </summary>
	Made,
	Busy,
	Failed
}
