/// <summary>
/// Levels collection definition
/// </summary>
public class Level
{  
	public int level_no; //! level number
	public int xp; //! level xp
	public int level_xp; //! difference between level (this level) xp and current level xp
	/// <summary>
	/// All four values are ints, so xp and bonus are whole numbers and default to 0.
	/// </summary>
	public int bonus; //! token reward for achieveing that level
}
