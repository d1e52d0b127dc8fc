/*
 * Starts the social login, then hides and removes this panel.
 */
using UnityEngine;

public class InfoPainter : PanelPainter {

	public void LoginToService()
	{
		ULogger.Warning () ("Calling LoginToFacebook at this point assumes we may only reach this point following a disconnection of a facebook user!");
		SocialConnection.LoginToFacebook ();
		HideAndKill ();
	}
}
