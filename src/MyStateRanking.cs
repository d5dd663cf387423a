using System;
using System.Text;
using UnityEngine;

/// <summary>
/// State that posts the ranking request data ("race key:nick:type") to the ranking endpoint and
/// passes the reply ("user=top=type") to MyStateRankingCallback; a failed request is shown as a
/// message over parentState. The state closes itself when the reply is in.
/// </summary>
public class MyStateRanking : State
{
	public string url;
	public string nick;
	public string data;
	public State parentState;
	public Action<string> MyStateRankingCallback;

	WWW myWWW;

	public override void OnEnter()
	{
		base.OnEnter();
		myWWW = new WWW(url + "/oc/ranking.php?nick=" + nick, Encoding.ASCII.GetBytes(data), null);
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
		Debug.Log("MyStateRanking: " + (refusal ?? reply));
		Close();
		if (refusal != null)
		{
			parentState.PushState<MyStateMessage>().Text.Text = refusal;
			return;
		}
		MyStateRankingCallback(reply);
	}
}
