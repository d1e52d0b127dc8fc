/*
 * Connects Pushwoosh push registration to the game server as a scene singleton. Awake claims the
 * static instance and listens for APIData updates. Start subscribes to the Pushwoosh events and
 * asks for registration. The device token arrives through the registration callback or lazily
 * through Token. NotifyServerOnPush sends it with the Pushwoosh HWID as a RegisterNotifications
 * request only when the NetworkManager is logged in and APIData holds a ClientToken. That send is
 * tried on registration, on each Session update and on ResumeNotifications, while
 * StopNotifications sends an empty token instead.
 */
using UnityEngine;

public class PushNotificator : MonoBehaviour
{
	public delegate void OnNotificationReceived( string payload );
	/// <summary>
	/// Called with the raw payload of each received push, after it has been logged.
	/// </summary>
	public OnNotificationReceived notifyOnNotificationReceived;

	public NetworkManager networkManager;

	private const string UNREGISTER_TOKEN = "";
		
	/// <summary>
	/// Shared by all instances; SendTokenAfterAwhile decrements it before checking, so starting
	/// from 5 it allows four delayed retries (4, 3, 2, 1), and OnDestroy sets it back to 5.
	/// </summary>
	private static int attemptNotificationRetries = 5;

	/// <summary>
	/// Read anew on each access, so it is null until the Pushwoosh singleton exists.
	/// </summary>
	private Pushwoosh pushwoosh{ get{ return Pushwoosh.Instance; } }

	private static PushNotificator instance;
	public static PushNotificator Instance{ get{ return instance; } }

	private string _token;
	public string Token{ 
		get{
			// Caches the first real token; the marker string Pushwoosh returns on platforms
			// without push is not stored, so a later read asks again.
			if( string.IsNullOrEmpty( _token ) && pushwoosh != null )
			{
				var pushToken = pushwoosh.PushToken;
				if( string.Compare( pushToken, "Unsupported platform" ) != 0 )
				{
					_token = pushwoosh.PushToken;
				}
			}
			return _token;
		}
	}

	public bool IsPushReadyOnDevice{ get{ return !string.IsNullOrEmpty( Token ); } }

	private string notificationText = "Pushwoosh is not initialized";
	private APIData apiData;

	private void Awake()
	{
		// A second copy destroys itself before subscribing anything, leaving the first one as
		// Instance.
		if( instance != null )
		{
			Destroy( this.gameObject );
			return;
		}

		Pushwoosh.ApplicationCode = "YOUR_PUSHWOOSH_APP_CODE";
		Pushwoosh.GcmProjectNumber = "YOUR_GCM_PROJECT_NUMBER";

		instance = this;
		apiData = APIData.GetInstance();
		apiData.onDataWasSet += HandleUpdatedAPIData;
	}

	private void Start()
	{
		if ( pushwoosh != null ) 
		{
			pushwoosh.OnRegisteredForPushNotifications += onRegisteredForPushNotifications;
			pushwoosh.OnFailedToRegisteredForPushNotifications += onFailedToRegisteredForPushNotifications;
			pushwoosh.OnPushNotificationsReceived += onPushNotificationsReceived;

			pushwoosh.RegisterForPushNotifications();
		}
	}

	private void OnDestroy()
	{
		attemptNotificationRetries = 5;
	
		if ( apiData != null )
		{
			apiData.onDataWasSet -= HandleUpdatedAPIData;
		}

		if ( pushwoosh != null ) 
		{
			pushwoosh.OnRegisteredForPushNotifications -= onRegisteredForPushNotifications;
			pushwoosh.OnFailedToRegisteredForPushNotifications -= onFailedToRegisteredForPushNotifications;
			pushwoosh.OnPushNotificationsReceived -= onPushNotificationsReceived;
		}
	}

	void onRegisteredForPushNotifications (string token)
	{
		notificationText = "Received notification token: " + token;
		_token = token;
		
		ULogger.Warning().Invoke( notificationText );

		NotifyServerOnPush();
	}
	
	void onFailedToRegisteredForPushNotifications (string error)
	{
		notificationText = "Error ocurred while registering to push notifications: \n" + error;
		ULogger.Error().Invoke( notificationText );
	}
	
	private void onPushNotificationsReceived (string payload)
	{
		notificationText = "Received push notificaiton: \n" + payload;
		ULogger.Info().Invoke( notificationText );

		if( notifyOnNotificationReceived != null )
		{
			notifyOnNotificationReceived( payload );
		}
	}
	
	public void StopNotifications()
	{
		SendTokenToAPIServer( string.Empty );
	}
	
	
	public void ResumeNotifications()
	{
		NotifyServerOnPush();
	}

	public void HandleUpdatedAPIData( APIUpdateReceived apiDataUpdated )
	{
		switch ( apiDataUpdated ) 
		{
			case APIUpdateReceived.Session:
			{
				NotifyServerOnPush();
				break;
			}
			default:
			{
				break;
			}
		}
	}

	/// <summary>
	/// The login gate comes first, then a non-empty Token plus a ClientToken are required; when
	/// either is missing it only logs, and a later Session update or ResumeNotifications tries
	/// again.
	/// </summary>
	private void NotifyServerOnPush()
	{
		if( !networkManager.IsLoggedIn )
		{
			ULogger.Warning().Invoke( "You're not logged in yet. Can not notify on push." );
			return;
		}

		ULogger.Info().Invoke( "NotifyServerOnPush, Token = " + Token );
		if( !string.IsNullOrEmpty( Token ) && apiData.ClientToken != null ) 
		{
			SendTokenToAPIServer( Token );
		}
		else
		{
			ULogger.Warning().Invoke( "PushNotificator not yet ready: Token=" + Token + "; apiData.ClientToken= " + ( apiData.ClientToken != null ? "set" : "null" ) );
		}
	}

	private void SendTokenToAPIServer( string token )
	{
		// Without Pushwoosh the send is deferred; stopping the named coroutine first keeps at most
		// one pending retry, which calls back here after a second.
		if( pushwoosh == null )
		{
			ULogger.Error().Invoke( "Pooshwoosh not yet ready." );
			StopCoroutine( "SendTokenAfterAwhile" );
			StartCoroutine( "SendTokenAfterAwhile", token );
			return;
		}

		var hwid = pushwoosh.HWID;
		ULogger.Info().Invoke( "Pushwoosh gives HWID = " + hwid );
		// An empty HWID means nothing is sent and no retry is scheduled.
		if( !string.IsNullOrEmpty( hwid ) )
		{
			networkManager.RequestByAction( new ApiAction( Actions.RegisterNotifications, new object[]{ token, hwid } ) );
		}
		else
		{
			ULogger.Error().Invoke( "HWID fetched from Pooshwoosh is null. Can not register to notifications with ServiceAPI." );
		}
	}

	private System.Collections.IEnumerator SendTokenAfterAwhile( string token )
	{
		yield return new WaitForSeconds( 1.0f );
		if( ( attemptNotificationRetries = attemptNotificationRetries - 1 ) > 0 )
		{
			SendTokenToAPIServer( token );
		}
	}
}
