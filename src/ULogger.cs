using UnityEngine;
using System;

/// <summary>
/// Each method returns a delegate, used as ULogger.Info().Invoke(msg). A disabled level gets a
/// no-op delegate, but the message string is still built.
/// </summary>
public static class ULogger
{

	/// <summary>
	/// The static constructor applies this at startup, overwriting the Error value below.
	/// </summary>
	private static ULogLevel defaultLogLevel = ULogLevel.ALL;
	private static ULogLevel fLogLevels = ULogLevel.Error;

	static ULogger()
	{        
		SetLogLevel( defaultLogLevel );
	}

    public delegate void OnDebugLog( string strMessage );

	// Empty method receiving a string to keep the same method signature 
	// of the UnityEngine.Debug.Log methods, and avoid breaking the build
	private static void EmptyMethod (string strMessage)
	{}

	public static bool IsNetLogLevelOn()
	{
		return ( (fLogLevels & ULogLevel.Net) == ULogLevel.Net );
	}

	/// <summary>
	/// Names are matched ignoring case. Enum.Parse throws on a name that is not a member.
	/// </summary>
	public static ULogLevel GetLogLevelByName( string levelName )
	{
		var level = (ULogLevel)Enum.Parse( typeof( ULogLevel ), levelName, true );

		if( !Enum.IsDefined( typeof( ULogLevel ), level ) )
		{
			UnityEngine.Debug.LogError( "Log level named: " + levelName  + " is undefined. Defaulting log to Error level" );
		}
		
		return level;
	}

    /// <summary>
    /// Enables every member whose numeric value is at most that of level, so the order of the enum
    /// values defines verbosity. Clearing to Off first lets the level be lowered as well as raised.
    /// </summary>
    public  static void SetLogLevel( ULogLevel level )
	{
		fLogLevels = ULogLevel.Off;

		Array logLevels = Enum.GetValues(typeof(ULogLevel));
		foreach( ULogLevel currentLevel in logLevels )
		{
			if( (int)currentLevel <= (int)level )
			{
				fLogLevels |= currentLevel;
			}
		}

        UnityEngine.Debug.LogWarning("ULogger LEVEL IS SET TO: " + level );
    }
	
	// Returns a logging delegate if the appropriate flag is set, an empty one if it's not
	public static OnDebugLog Info()
	{
        if ((fLogLevels & ULogLevel.Info) == ULogLevel.Info)
		{
			return new OnDebugLog(UnityEngine.Debug.Log); 
		}
		else
		{
			return new OnDebugLog(EmptyMethod);
		}
   	}
	     
	
	// Returns a logging delegate if the appropriate flag is set, an empty one if it's not
	public static OnDebugLog Net()
	{    
		if ((fLogLevels & ULogLevel.Net) == ULogLevel.Net)
		{
			return new OnDebugLog(UnityEngine.Debug.Log); 
		}
		else
		{   
			return new OnDebugLog(EmptyMethod);
		}
	}


	// Returns a logging delegate if the appropriate flag is set, an empty one if it's not
	public static OnDebugLog Analytics()
	{    
		if ((fLogLevels & ULogLevel.Analytics) == ULogLevel.Analytics)
		{
			return new OnDebugLog(UnityEngine.Debug.Log); 
		}
		else
		{   
			return new OnDebugLog(EmptyMethod);
		}
	}
	
	// Returns a logging delegate if the appropriate flag is set, an empty one if it's not
	public static OnDebugLog Warning()
	{    
		if ((fLogLevels & ULogLevel.Warning) == ULogLevel.Warning) 
		{
			return new OnDebugLog(UnityEngine.Debug.LogWarning); 
		}
		else
		{   
			return new OnDebugLog(EmptyMethod);
		}
	}
	
	// Returns a logging delegate if the appropriate flag is set, an empty one if it's not
	public static OnDebugLog Error()
	{    
		if ((fLogLevels & ULogLevel.Error) == ULogLevel.Error) 
		{
			return new OnDebugLog(UnityEngine.Debug.LogError); 
		}
		else
		{   
			return new OnDebugLog(EmptyMethod);
		}
	}

	public static void Info(string message) { Info()(message); }
	public static void Warning(string message) { Warning()(message); }
	public static void Error(string message) { Error()(message); }
}
