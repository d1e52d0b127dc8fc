using System;

/// <summary>
/// A lobby table. A table disabled because of "level", or locked, cannot be entered yet.
/// </summary>
[Serializable]
public class TableNG
{
    public int table_no;
    public string name;
    public string asset_id;
    public bool enabled;
    public bool locked;
    /// <summary>
    /// Why the table is disabled: "level" or "coming_soon".
    /// </summary>
    public string not_enabled_because;
    public int minimum_chips;
    public int minimum_level_no;
    public int stake;
    public bool betting;
    public bool turbo;

    /// <summary>
    /// True for the table listed first in the lobby.
    /// </summary>
    public bool IsFirstTable()
    {
        TableNG[] tables = APIData.GetInstance().TableList;
        return tables != null && tables.Length > 0 && tables[0].table_no == table_no;
    }
}
