using System;
using System.Text;
using UnityEngine;

/// <summary>
/// State that posts nick and password to the login endpoint. A reply "OK=password=token" goes to
/// MyStateLoginCallback; any other reply or a failed request is shown as a message over
/// parentState. The state closes itself when the reply is in.
/// </summary>
public class MyStateLogin : State
{
	public string url;
	public string nick;
	public string password;
	public State parentState;
	public Action<string> MyStateLoginCallback;

	WWW myWWW;

	public override void OnEnter()
	{
		base.OnEnter();
		string form = "nick=" + WWW.EscapeURL(nick) + "&password=" + WWW.EscapeURL(password);
		myWWW = new WWW(url + "/oc/login.php", Encoding.UTF8.GetBytes(form), null);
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
		string refusal = myWWW.error;
		string reply = myWWW.text;
		myWWW.Dispose();
		myWWW = null;
		string[] parts = reply.Split('=');
		Debug.Log("MyStateLogin: " + (refusal ?? parts[0]));
		if (refusal == null && parts.Length == 3 && parts[0] == "OK")
		{
			Close();
			MyStateLoginCallback(reply);
			return;
		}
		if (refusal == null)
		{
			// "ERROR=reason": the server's reason is shown.
			refusal = parts[parts.Length - 1];
		}
		Close();
		parentState.PushState<MyStateMessage>().Text.Text = refusal;
	}
}
