using System;

/// <summary>
/// A table of the older lobby, offered at several stakes from a minimum level on.
/// </summary>
[Serializable]
public class Table
{
    public int table_no;
    public bool enabled;
    public int minimum_chips;
    public string minimum_level;
    public int[] stakes;
    /// <summary>
    /// Why the table is disabled, e.g. "level" or "chips".
    /// </summary>
    public string reason;
}

public class Classic : Table
{
}

public class Classic_silver : Table
{
}

public class Classic_gold : Table
{
}

public class Classic_platinum : Table
{
}

public class Classic_diamond : Table
{
}

public class Pro : Table
{
}

public class Pro_silver : Table
{
}

public class Pro_gold : Table
{
}

public class Vip_classic : Table
{
}

public class Vip_pro : Table
{
}
