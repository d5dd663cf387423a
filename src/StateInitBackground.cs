/*
 * Draws the splash background, an animated loading indicator and download progress while
 * initialization runs. On the first draw, DrawScreen loads the background and the numbered
 * indicator frames. If either load fails, it sets m_abort and draws nothing from then on. Layout
 * rectangles are rebuilt only when UpdateLayoutIfNeeded sees the screen size change. UpdateOrdered
 * advances the animation clock. While a byte download is in progress, a cancel button switches the
 * update manager to safe mode and reloads the application. When the retry screen is attached, only
 * the background is drawn.
 */
using Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

public class StateInitBackground : State
{
	public const string BACKGROUND_TEX = "SplashLoading.png";

	private const string LABEL_LOADING_TEXT_GERMAN = "Nachladen von {0}";

	private const string LABEL_LOADING_TEXT_ENGLISH = "Downloading {0}";

	private const string ENGLISH_CANCEL = "Cancel Download";

	private const string GERMAN_CANCEL = "Download Abbrechen";

	private Rect m_rectBackground;

	private Texture2D m_backgroundTexture;

	private Rect m_rectLabelLoading;

	private Rect m_rectButtonCancel;

	protected Rect LoadingFrameRect;

	protected List<Texture2D> LoadingTextures;

	private bool m_prepareLayout;

	private int m_cachedHeight;

	private int m_cachedWidth;

	private GUIStyle m_loadingInfoStyle;

	private float m_loadingAnimTimeStamp;

	private bool m_abort;

	/// <summary>
	/// Each indicator frame is shown for half a second.
	/// </summary>
	private static float m_loadingAnimSecondsPerFrame = 0.5f;

	public Color LabelTextColor = Color.black;

	public int StandaloneLoadingPercent = -1;

	public StateInitBackground()
	{
	}

	public override void Initialize()
	{
		this.m_loadingInfoStyle = new GUIStyle(State.FetchOrCreate<MagicApplication>().GuiSkin.FindStyle("Label"))
		{
			alignment = TextAnchor.MiddleCenter,
			normal = 
			{
				textColor = Color.black
			}
		};
		base.Initialize();
	}

	public override void DrawScreen()
	{
		base.DrawScreen();
		// This call must come first, because it resets m_prepareLayout on every frame and sets it
		// again only when the size has changed.
		this.UpdateLayoutIfNeeded();
		if (State.FetchOrCreate<MagicApplication>().GuiSkin == null)
		{
			// This is the point where the GUI skin is first supplied; StateInitApplication waits
			// for it.
			State.FetchOrCreate<MagicApplication>().GuiSkin = GUI.skin;
		}
		if (this.m_abort)
		{
			return;
		}
		if (this.LoadingTextures == null)
		{
			this.m_backgroundTexture = StateInitBackground.LoadTexture(StateInitBackground.BACKGROUND_TEX);
			if (this.m_backgroundTexture == null)
			{
				this.m_abort = true;
				global::Utilities.AppGlobals.TraceWarningMessage("StateInit: texture 'SplashLoading.png' could not be loaded", null);
				return;
			}
			this.LoadingTextures = new List<Texture2D>();
			int frameIndex = 0;
			Texture2D frame;
			// Frames must be named Loading0, Loading1, and so on without gaps; the first name that
			// fails to load ends the sequence.
			while ((frame = StateInitBackground.LoadTexture("Loading" + frameIndex + ".png")) != null)
			{
				this.LoadingTextures.Add(frame);
				frameIndex++;
			}
			if (this.LoadingTextures.Count == 0)
			{
				global::Utilities.AppGlobals.TraceWarningMessage("StateInit: no loading textures could be loaded", null);
				this.m_abort = true;
				return;
			}
			// Forces the layout pass on the frame where the textures first become available.
			this.m_prepareLayout = true;
		}
		if (this.m_prepareLayout)
		{
			this.LayoutLoadingBar();
			this.m_rectBackground = new Rect(0f, 0f, this.m_cachedWidth, this.m_cachedHeight);
		}
		GUI.DrawTexture(this.m_rectBackground, this.m_backgroundTexture, ScaleMode.ScaleAndCrop);
		if (State.FetchOrCreate<StateInitRetry>().IsAttached())
		{
			return;
		}
		// The clock wraps at frame count times 0.5 s, so the index stays below the count. For
		// example, with 4 frames and a clock of 1.3 s the index is 2.
		GUI.DrawTexture(this.LoadingFrameRect, this.LoadingTextures[(int)(this.m_loadingAnimTimeStamp / StateInitBackground.m_loadingAnimSecondsPerFrame)]);
		// The label style is rebuilt whenever the layout changes, so it picks up LabelTextColor
		// instead of the black used in Initialize.
		if (State.FetchOrCreate<MagicApplication>().GuiSkin != null && (this.m_loadingInfoStyle == null || this.m_prepareLayout))
		{
			this.m_loadingInfoStyle = new GUIStyle(State.FetchOrCreate<MagicApplication>().GuiSkin.FindStyle("Label"))
			{
				alignment = TextAnchor.MiddleCenter,
				normal = 
				{
					textColor = this.LabelTextColor
				}
			};
			float scale = Screen.height / RootNode.DesignHeight;
			// At scale 1 with a 768-pixel height, the label sits at y 718 and the 160-pixel cancel
			// button sits at y 743, centred horizontally.
			this.m_rectLabelLoading = new Rect(0f, this.m_cachedHeight - 50f * scale, this.m_cachedWidth, 25f * scale);
			this.m_rectButtonCancel = new Rect(this.m_cachedWidth / 2f - 80f * scale, this.m_cachedHeight - 25f * scale, 160f * scale, 25f * scale);
		}
		if (this.m_loadingInfoStyle != null)
		{
			int bytesLoaded;
			int bytesTotal;
			int assetsLoaded;
			int assetsTotal;
			State.FetchOrCreate<AssetBundleManager>().GetManagerState(out bytesLoaded, out bytesTotal, out assetsLoaded, out assetsTotal);
			// The progress text and the cancel button appear only while bytes are known and the
			// download is not complete.
			if (bytesTotal > 0 && bytesTotal != bytesLoaded)
			{
				GUI.Label(this.m_rectLabelLoading, StateInitBackground.FormatProgress(bytesLoaded, bytesTotal), this.m_loadingInfoStyle);
				if (GUI.Button(this.m_rectButtonCancel, this.GetCancelString()))
				{
					State.FetchOrCreate<UpdateManager>().EnableSafeMode();
					ControlNode.Instance.ReloadApplication();
				}
			}
		}
	}

	public override void UpdateOrdered()
	{
		if (this.LoadingTextures != null)
		{
			// Accumulates frame time, wrapped at one full animation cycle.
			this.m_loadingAnimTimeStamp = (this.m_loadingAnimTimeStamp + Time.deltaTime) % (StateInitBackground.m_loadingAnimSecondsPerFrame * this.LoadingTextures.Count);
		}
		base.UpdateOrdered();
	}

	public static string FormatProgress(int numBytesDownloaded, int numBytesTotalSize)
	{
		return global::Utilities.AppGlobals.FormatByteSize(numBytesDownloaded) + "/" + global::Utilities.AppGlobals.FormatByteSize(numBytesTotalSize);
	}

	/// <summary>
	/// Resources.Load takes paths without an extension, so the extension is stripped first.
	/// </summary>
	public static Texture2D LoadTexture(string name)
	{
		return UnityEngine.Resources.Load(StateInitBackground.StripExtension(name)) as Texture2D;
	}

	/// <summary>
	/// Sizes the indicator to one sixth of the scaled screen width, capped at its native size. The
	/// margin is computed before the cap; for example, a width of 1200 with 100-pixel frames gives
	/// scale 2, a margin of 40 and a 100-pixel frame. All frames use the first frame's size.
	/// </summary>
	protected virtual void LayoutLoadingBar()
	{
		Texture2D frame = this.LoadingTextures[0];
		float scale = RootNode.ScreenWidthScaled / 6f / frame.width;
		float margin = 20f * scale;
		scale = Mathf.Min(1f, scale);
		this.LoadingFrameRect = new Rect(margin, Screen.height - frame.height * scale - margin, frame.width * scale, frame.height * scale);
	}

	public static string StripExtension(string relativeFilePath)
	{
		int dotIndex = relativeFilePath.LastIndexOf('.');
		// Requiring dotIndex > 0 leaves a name that only begins with a dot unchanged;
		// "Loading3.png" becomes "Loading3".
		return (dotIndex > 0) ? relativeFilePath.Remove(dotIndex) : relativeFilePath;
	}

	/// <summary>
	/// Uses the ScreenManager sizes unless the feature flag is enabled, falls back to Screen for
	/// any zero value, and flags a relayout when the result differs from the cached size.
	/// </summary>
	private void UpdateLayoutIfNeeded()
	{
		this.m_prepareLayout = false;
		int width = 0;
		int height = 0;
		if (!global::Utilities.AppGlobals.IsFeatureEnabled())
		{
			width = ScreenManager.WidthScaled;
			height = ScreenManager.Height;
		}
		if (width == 0)
		{
			width = Screen.width;
		}
		if (height == 0)
		{
			height = Screen.height;
		}
		if (width != this.m_cachedWidth || height != this.m_cachedHeight)
		{
			this.m_prepareLayout = true;
			this.m_cachedWidth = width;
			this.m_cachedHeight = height;
		}
	}

	private string GetCancelString()
	{
		return (Application.systemLanguage != SystemLanguage.German) ? ENGLISH_CANCEL : GERMAN_CANCEL;
	}

	private static string GetLoadingText()
	{
        return (Application.systemLanguage != SystemLanguage.German) ? LABEL_LOADING_TEXT_ENGLISH : LABEL_LOADING_TEXT_GERMAN;
	}
}
