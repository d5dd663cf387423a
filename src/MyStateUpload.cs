using System;
using System.Text;
using UnityEngine;

/// <summary>
/// State that posts a finished run (the record raceData and the ghost) to the upload endpoint and
/// passes the ranking type of the reply to MyStateUploadCallback, "1" when the upload failed; it
/// closes itself when the reply is in.
/// </summary>
public class MyStateUpload : State
{
	public string url;
	public string nick;
	public string raceData;
	public string ghostData;
	public State parentState;
	public Action<string> MyStateUploadCallback;

	WWW myWWW;

	public override void OnEnter()
	{
		base.OnEnter();
		string form = "raceData=" + WWW.EscapeURL(raceData) + "&ghostData=" + WWW.EscapeURL(ghostData);
		myWWW = new WWW(url + "/oc/upload.php?nick=" + nick, Encoding.ASCII.GetBytes(form), null);
	}

	public override void OnExit()
	{
		myWWW = null;
		base.OnExit();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (myWWW == null || !myWWW.isDone)
		{
			return;
		}
		string reply = myWWW.error == null ? myWWW.text : "ERROR=" + myWWW.error;
		myWWW.Dispose();
		myWWW = null;
		Debug.Log("MyStateUpload: " + reply);
		Close();
		MyStateUploadCallback(reply.StartsWith("ERROR=") ? "1" : reply);
	}
}
