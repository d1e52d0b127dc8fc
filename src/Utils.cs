/*
 * Static helpers for the game: editor view size, the shared background canvas, a full game reset,
 * number and time formatting, chunked logging and price parsing. ResetGame ties several of them
 * together, destroying scene roots and showing the cached background again before reloading.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

public class Utils 
{
	private static GameObject mainBG;
	private static Dictionary<string, int> vp;

	public static  Vector2 GetMainGameViewSize()
	{
		// Reaches an internal editor method by reflection, so it needs the UnityEditor assembly;
		// where that is absent Type.GetType returns null and the next line throws.
		System.Type T = System.Type.GetType("UnityEditor.GameView,UnityEditor");
		System.Reflection.MethodInfo GetSizeOfMainGameView = T.GetMethod("GetSizeOfMainGameView",System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
		return (Vector2)GetSizeOfMainGameView.Invoke(null,null);
	}
	
	public static void ShowMainBackground( bool on )
	{   
		ULogger.Info().Invoke( "ShowMainBackground on = " + on   );
		// The canvas is looked up by name once and then cached, so renaming it makes this fail
		// with only an error log.
		if( mainBG == null )
		{
			GameObject go = GameObject.Find( "MainBackgroundCanvas" );
			if( go == null )
			{
				ULogger.Error().Invoke( "Mising MainBackgroundCanvas! did you rename it? Naguhty naguhty!"  );
				return;
			}
			mainBG = go;
		}
		mainBG.SetActive( on );
	}
	
	public static void ResetGame()
	{
		ULogger.Warning().Invoke( "ResetGame called!"  );

		var gos = FindAllGameObjects();
		foreach (var go in gos) 
		{
			// Only root objects are considered, since destroying a root also removes its children;
			// the listed names survive the reset.
			if( go.transform.parent == null )
			{
			
				switch ( go.name ) 
				{
					case "(singleton) Pushwoosh":
					case "UnityFacebookSDKPlugin":
					case "AppsFlyerTrackerCallbacks":
					case "Service":
					case "StoreEvents":
					case "CoreEvents":
					case "MainBackgroundCanvas":
					case "BWF":
					
						break;
					default :
						
						GameObject.Destroy( go );
						
						break;
						
				}
			}
		}

		var netMan = NetworkManager.GetInstance();
		netMan.ResetNetworking();
		
		GameState.ResetAllStates();
		
		CardsDealer.ClearGameCardsMemory();
		
		AssetsLoader.DisposeAllAssets();
		
		System.GC.Collect();
		
		ShowMainBackground( true );
		
		GameSceneManager.Reload();
	}
	
	private static GameObject[] FindAllGameObjects()
	{
		return GameObject.FindObjectsOfType<GameObject>();
	}

	public static void OpenURL( string url )
	{
		Application.OpenURL( url );
	}
	
	public static string SecondsToFormattedTimeString( int secondsLeft )
	{
		// Example: 3725 seconds gives 1 hour, 62 % 60 = 2 minutes and 5 seconds, printed as
		// 01:02:05; hours are not wrapped at 24.
		int hours = Mathf.FloorToInt( secondsLeft / 3600 );
		int minutes = Mathf.FloorToInt( secondsLeft / 60 ) % 60;
		
		int seconds = secondsLeft % 60;
		return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
	}

	/// <summary>
	/// Converts a number to more easily readable representation.
	/// e.g.
	/// exactly 1000000 => 1M
	/// exactly 1100000 => 1.1M
	/// exactly 1000000000 => 1,000M
	/// </summary>
	/// <returns>The number as a string.</returns>
	/// <param name="num">Number.</param>
	public static string KiloFormat(int num)
	{
		// Thresholds are checked from largest down: 123456789 gives 123M, 2500000 gives 2.5M,
		// 150000 gives 150K, 12345 gives 12.3K, and 9999 gives 9,999 in a culture that groups with
		// commas.
		if(num >= 100000000) return (num / 1000000D).ToString("#,0M");
		if(num >= 1000000) return (num / 1000000D).ToString("0.##M");
		if(num >= 100000) return (num / 1000D).ToString("#,0K");
		if(num >= 10000) return (num / 1000D).ToString("0.#") + "K";
		return num.ToString("#,0");
	}

	public static void PrintLongString( string longMessage )
	{
		int chunk_size = 256;
		if( longMessage.Length > chunk_size )
		{
			var chunks = new List<string>();
			// For 600 characters chkCnt is 2, so chunks 0 and 1 hold 256 characters each and chunk
			// 2 holds the last 88.
			int chkCnt = longMessage.Length / chunk_size;

			string s = string.Empty;
			int i = 0;
			for (; i < chkCnt; i++) 
			{
				s = longMessage.Substring( i * chunk_size, chunk_size );
				ULogger.Info().Invoke( "longMessage chunk " + i + ": " + s );
			}
			s = longMessage.Substring( i * chunk_size );
			ULogger.Info().Invoke( "longMessage chunk " + chkCnt + ": " + s );
		}
		else
		{
			ULogger.Info().Invoke( longMessage );
		}
	}

	/// <summary>
	/// Seconds until midnight.
	/// http://www.wikihow.com/Calculate-the-Number-of-Hours-Between-Two-Times
	/// </summary>
	public static int SecondsUntilMidnight()
	{
		DateTime utcNow = DateTime.UtcNow;
		int hours = 0;
		int minutes = 0;
		int seconds = 0;
		
		// Each unit counts down from its maximum minus one; at 22:30:15 UTC that is 1 hour, 29
		// minutes and 44 seconds, 5384 in total.
		hours = 24 - utcNow.Hour - 1;
		minutes = 60 - utcNow.Minute - 1;
		seconds = 60 - utcNow.Second - 1;
	
		return seconds + minutes*60 + hours*3600;
	}

	public static float? ExtractAPriceFromString( string stringWithPrice )
	{
		if( string.IsNullOrEmpty( stringWithPrice ) )
		{
			return null;
		}

		float price = 0;
		// Only the first '.' marks decimals: for USD 12.50 the integer part is 12 and the decimals
		// 50, parsed invariantly as 12.5; a string with no digits gives an empty result that fails
		// TryParse and returns null.
		var decimalPointIndex = stringWithPrice.IndexOf('.');
		var firstInteger = string.Empty;

		firstInteger = FindFirstIntegerInString( stringWithPrice );
		//add decimal places, if they exist
		if( decimalPointIndex >= 0 && decimalPointIndex < stringWithPrice.Length - 1 )
		{
			var substr = stringWithPrice.Substring( decimalPointIndex + 1 );
			if( !string.IsNullOrEmpty( substr ) )
			{
				var decimalPlaces = FindFirstIntegerInString( substr );
				if( !string.IsNullOrEmpty( decimalPlaces ) )
				{
					firstInteger += "." + decimalPlaces;
				}
			}
		}

		if( float.TryParse( firstInteger, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out price ) )
		{
			return price;
		}
		return null;
	}

	private static string FindFirstIntegerInString( string stringWithNumber )
	{
		var firstInt = string.Empty;

		// Null means no digit seen yet, false means inside the first digit run and true means that
		// run has ended, which stops the scan; ab12c3 yields 12.
		bool? specificCharacterMatched;
		specificCharacterMatched = null;

		for (int i = 0; i < stringWithNumber.Length; i++) 
		{
			if( char.IsDigit( stringWithNumber[ i ] ) )
			{
				specificCharacterMatched = false;
				firstInt +=  ( stringWithNumber[ i ] );
			}
			else
			{
				//1st digit already detected
				if( specificCharacterMatched.HasValue )
				{
					specificCharacterMatched = true; //all digits were detected
				}
			}

			if( specificCharacterMatched.HasValue )
			{
				if( specificCharacterMatched.Value )
				{
					break;
				}
			}
		}

		return firstInt;
	}
}
