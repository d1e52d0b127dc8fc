/// <summary>
/// Two Table subclasses that add no members of their own.
/// </summary>
public class Pro_platinum : Table
{
}

public class Pro_diamond : Table
{
}
