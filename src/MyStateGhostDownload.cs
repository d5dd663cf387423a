/*
 * Runs one HTTP request as a state: entering starts it, each ordered update polls it, and on
 * completion the parsed reply goes to MyStateGhostDownloadCallback before the state closes;
 * leaving early disposes the request.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

public class MyStateGhostDownload : State
{
	string result;
	public string url;
	public string nick;
	public string data;
	public System.Action<string> MyStateGhostDownloadCallback;


	WWW myWWW;

	// Use this for initialization
	override public void OnEnter ()
	{
		base.OnEnter ();
		doDownload ();
	}
	
	override public void OnExit ()
	{
		if (myWWW != null) {
			myWWW.Dispose ();
			myWWW = null;
		}

		base.OnExit ();
	}

	override public void UpdateOrdered ()
	{
		base.UpdateOrdered ();

		if (myWWW != null) {
			if (myWWW.isDone) {
				string reply = string.Empty;
			
				if (myWWW.error == null) {
					// Show results as text
					string myContent = myWWW.text;
				
					Debug.Log (myContent);

					// A reply must be exactly three '|' fields starting with OK; the callback then
					// gets the last two rejoined, otherwise an empty string, also on errors.
					string[] resultArray = myContent.Split (new char[] { '|' });
				
				
					if (resultArray.Length == 3) {
						if (resultArray [0].Equals ("OK")) {
							//success
							reply = resultArray [1] + "|" + resultArray [2];

						} 
					}
				
					Debug.Log ("wwwok");
				} else {
					// Something went wrong
					Debug.Log ("www is error:" + myWWW.error);
				}
			
			
				myWWW.Dispose ();
				myWWW = null;
				endState (reply);
			}
		}
	}

	public void doDownload ()
	{
		result = string.Empty;

		Dictionary<string, string> headers = null;
		byte[] bytes = ASCIIEncoding.ASCII.GetBytes (data);

		// Passing a body makes WWW send a POST with the ASCII bytes of data.
		myWWW = new WWW (url + "/oc/autoghost.php?nick=" + nick, bytes, headers);		//Class WWW and method
		
	}

	public void endState (string result)
	{
		// The callback must be set before the state is entered; Close runs after it returns.
		MyStateGhostDownloadCallback (result);
		Close ();
	}
}
