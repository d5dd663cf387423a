/*
 * Runs the menu mode. On enter it restores the last menu state, or the main menu state if there is
 * none, as a child and loads the "Menu" level. After enabling it looks up an optional "CameraAds"
 * camera, which EnabledCameraAds can read and toggle. The "Menu" audio listener is re-enabled
 * after enabling and after every state change. On exit it drops the camera reference and destroys
 * the "Menu" object.
 */
using System;
using Magic;
using Magic.Game;
using UnityEngine;
using Utilities;
using RaceControls;

[ObfuscatorSkipFields]
[ObfuscatorSkipType]
[ObfuscatorSkipProperties]
public class ModeGameMenu : ModeMenu
{
	public string NotUsedButInMonoBehaviour;

	private Camera mCameraAds;

	/// <summary>
	/// Reads false and ignores writes while no "CameraAds" camera was found.
	/// </summary>
	public bool EnabledCameraAds
	{
		get
		{
			return this.mCameraAds != null && this.mCameraAds.enabled;
		}
		set
		{
			if (this.mCameraAds != null)
			{
				this.mCameraAds.enabled = value;
			}
		}
	}

	public override void OnRefresh()
	{
		base.OnRefresh();
	}

	public override void OnExit()
	{
		// The camera belongs to the menu scene destroyed on the next line, so the reference is
		// cleared with it.
		this.mCameraAds = null;
		UnityEngine.Object.Destroy(GameObject.Find("Menu"));
		base.OnExit();
	}

	protected override void OnSetup()
	{
		base.OnSetup();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		AvatarPreferences.GetInstance().InitializeColors();
		// LastMenuState lets re-entering the mode return to the menu screen that was last shown.
		base.AddChild(this.LastMenuState ?? State.FetchOrCreate<StateGameMenuMain>());
		this.LoadLevel("Menu", false);
	}

	public override void ConsumeBackKey(ref bool handled)
	{
		base.ConsumeBackKey(ref handled);
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		this.SetMenuVisible();
		// The camera is optional; without it mCameraAds stays null.
		GameObject cameraAds = GameObject.Find("CameraAds");
		if (cameraAds != null)
		{
			this.mCameraAds = cameraAds.GetComponent<Camera>();
		}
	}

	protected override void OnStateChanged(string stateName)
	{
		base.OnStateChanged(stateName);
		this.SetMenuVisible();
	}

	/// <summary>
	/// Called after enabling and on each state change, so the "Menu" audio listener is switched
	/// back on whenever the active state changes.
	/// </summary>
	protected virtual void SetMenuVisible()
	{
		AppGlobals.SetAudioListenerEnabled("Menu", true);
	}
}
