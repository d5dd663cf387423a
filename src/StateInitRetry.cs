/*
 * Shows a download-failed screen with Retry and Cancel buttons, using German text when the system
 * language is German and English otherwise. Retry closes this state. Cancel switches the update
 * manager to safe mode and reloads the application.
 */
using UnityEngine;

public class StateInitRetry : State
{
	private Texture2D m_backgroundTexture;

	private Rect m_rectButtonRetry;

	private Rect m_rectButtonCancel;

	private Rect m_rectLabelRequest;

	private GUIStyle m_textStyle;

	private bool m_abort;

	public StateInitRetry()
	{
	}

	public override void DrawScreen()
	{
		base.DrawScreen();
		// If the background fails to load, m_abort stops further load attempts.
		if (!this.m_abort && this.m_backgroundTexture == null)
		{
			this.m_backgroundTexture = StateInitBackground.LoadTexture(StateInitBackground.BACKGROUND_TEX);
			this.m_abort = (this.m_backgroundTexture == null);
		}
		// Style and rectangles are built once, as soon as the skin exists, and are sized to the
		// screen at that moment; later resizes are not picked up.
		if (State.FetchOrCreate<MagicApplication>().GuiSkin != null && this.m_textStyle == null)
		{
			this.m_textStyle = new GUIStyle(State.FetchOrCreate<MagicApplication>().GuiSkin.FindStyle("Label"))
			{
				alignment = TextAnchor.MiddleCenter,
				normal = 
				{
					textColor = Color.black
				}
			};
			float scale = Screen.height / RootNode.DesignHeight;
			this.m_rectLabelRequest = new Rect(0f, Screen.height - 50f * scale, Screen.width, 25f * scale);
			this.m_rectButtonRetry = new Rect(Screen.width / 2f - 110f * scale, Screen.height - 25f * scale, 100f * scale, 25f * scale);
			// At scale 1 on a 1024-pixel-wide screen, Retry spans x 402 to 502 and Cancel spans x
			// 522 to 622, leaving a 20-pixel centred gap.
			this.m_rectButtonCancel = new Rect(Screen.width / 2f + 10f * scale, Screen.height - 25f * scale, 100f * scale, 25f * scale);
		}
		GUI.Label(this.m_rectLabelRequest, this.GetRequestText(), this.m_textStyle);
		if (GUI.Button(this.m_rectButtonRetry, this.GetRetryText()))
		{
			this.Close();
		}
		if (GUI.Button(this.m_rectButtonCancel, this.GetCancelText()))
		{
			State.FetchOrCreate<UpdateManager>().EnableSafeMode();
			ControlNode.Instance.ReloadApplication();
		}
	}

	private string GetCancelText()
	{
		if (Application.systemLanguage == SystemLanguage.German)
		{
			return "Abbrechen";
		}
		return "Cancel";
	}

	private string GetRequestText()
	{
		if (Application.systemLanguage == SystemLanguage.German)
		{
			return "Download fehlgeschlagen";
		}
		return "Download failed";
	}

	private string GetRetryText()
	{
		if (Application.systemLanguage == SystemLanguage.German)
		{
			return "Wiederholen";
		}
		return "Retry";
	}
}
