/*
 * Shows the credits screen: a text rolls up from the bottom of the screen and the state returns to
 * the previous one when the text leaves the top. Scrolling, the menu bar and tap-to-leave are
 * active only while no web view is attached. The buttons go back, open a web page in a pushed web
 * view state, or start a feedback mail.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Utilities;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateMenuCredits : State
{
	public Button ButtonBack;
	public Button ButtonWeb;
	public Button ButtonMail;
	public Canvas CanvasClickArea;
	public Canvas CanvasMenuBar;
	public Text TextRevision;

	private float mScrollSpeed;
	private LinkedList<Text> mScrollingTexts;
	private float mScrollOffset;

	public override void OnEnter()
	{
		string webSiteUrl = (State.FetchOrCreate<UserConfigManager>().Config as XmlGameUserConfig).ServerURL + "/web" + "/index.php?nav=home";
		base.SetGuiLayout(GuiReader.ReadRoot(this, "StateMenuCredits"));
		this.ButtonBack.OnClick = delegate(Button button)
		{
			this.SwitchState(this.PreviousState);
		};
		this.ButtonWeb.OnClick = delegate(Button button)
		{
			this.PushState<WebViewPluginManager>().OpenUrl(webSiteUrl);
		};
		this.ButtonMail.OnClick = delegate(Button button)
		{
			StateMenuCredits.SendFeedbackMail();
		};
		this.TextRevision.Text = "OC:21 Mobile  v3.2";
		Control rc = this.RootControl;
		if (rc != null)
		{
			this.mScrollingTexts = new LinkedList<Text>();
			this.mScrollingTexts.AddFirst(rc.GetControlById<Text>("Text"));
			// Repositions the text whenever the layout changes, so a relayout does not wait for
			// the next frame.
			rc.LayoutChanged = new Action(this.ScrollCredits);
		}
		this.mScrollOffset = 0f;
		// Example: the speed is 10% of the screen height per second, so the text takes 10 seconds
		// to cross a full screen.
		this.mScrollSpeed = Screen.height * 0.1f;
		this.ScrollCredits();
	}

	public override void ConsumeBackKey(ref bool handled)
	{
		// While a web view is attached the key is reported as unhandled.
		if (!State.FetchOrCreate<WebViewPluginManager>().IsAttached())
		{
			handled = true;
			this.SwitchState(this.PreviousState);
		}
		else
		{
			handled = false;
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (!State.FetchOrCreate<WebViewPluginManager>().IsAttached())
		{
			this.CanvasMenuBar.IsVisible = true;
			this.mScrollOffset += Time.deltaTime * this.mScrollSpeed;
			this.ScrollCredits();
		}
		else
		{
			this.CanvasMenuBar.IsVisible = false;
		}
		// Tapping the click area leaves the credits, but only when no web view is open.
		if (Input.GetMouseButtonDown(0) && this.CanvasClickArea.IsClicked && !State.FetchOrCreate<WebViewPluginManager>().IsAttached())
		{
			this.SwitchState(this.PreviousState);
		}
	}

	protected virtual void OnScrollFinished()
	{
	}

	private void ScrollCredits()
	{
		bool isInView = false;
		foreach (Text txt in this.mScrollingTexts)
		{
			// The offset counts the pixels moved so far, starting from the bottom edge of the
			// screen.
			txt.SetY(Screen.height - this.mScrollOffset + 0.5f);
			// A text is counted as visible while its bottom edge, y plus height, is still above
			// zero.
			isInView |= (txt.Bounds.y + txt.Bounds.height > 0f);
		}
		// Once no text is visible, the credits have run out and the state goes back.
		if (!isInView)
		{
			this.SwitchState(this.PreviousState);
		}
	}

	public static void SendFeedbackMail()
	{
		string platform = "Android";
		// Looks up a platform-specific body first and falls back to the generic body translation.
		string body = Localizer.Translate("FeedbackBody." + platform, Localizer.Translate("FeedbackBody"));
		string subject = Localizer.Translate("FeedbackSubject");
		string email = "service@support.example";
		body = body.Replace("%product%", "ValmeBex OC:21");
		body = body.Replace("%platform%", platform);
		body = body.Replace("%device%", DeviceInfo.GetDeviceModel());
		body = body.Replace("%version%", "v3.2");
		body = WWW.EscapeURL(body);
		subject = WWW.EscapeURL(subject);
		// EscapeURL encodes spaces as '+', which a mailto link would show literally, so they are
		// rewritten as %20.
		body = body.Replace("+", "%20");
		subject = subject.Replace("+", "%20");
		string mailto = "mailto:" + email + "?subject=" + subject + "&body=" + body;
		AppGlobals.TraceCategory(LogCat.DEFAULT, "triggering send mail " + mailto, null);
		Application.OpenURL(mailto);
	}
}
