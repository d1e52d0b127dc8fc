/// <summary>
/// The data sent with a Facebook gift request.
/// </summary>
public class SimpleGift
{
}
