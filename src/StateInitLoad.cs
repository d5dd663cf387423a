/*
 * Initialization state that attaches the asset bundle and update managers and then requests the
 * four startup bundles. If the update manager is enabled in settings, the requests wait until it
 * reports that it is initialized; otherwise they start right away. When the bundles are ready,
 * OnReady loads config, edition and localization tables, and the next UpdateOrdered switches to
 * StateInitApplication. A load error is logged and pushes the retry screen.
 */
using Utilities;
using System;
using System.IO;
using UnityEngine;

public class StateInitLoad : State
{
	protected UpdateManager PendingUpdateManager;

	private float m_startLoadTime;

	private bool m_doInit;

	public StateInitLoad()
	{
	}

	/// <summary>
	/// Each entry into this state requests the four bundles again.
	/// </summary>
	public override void OnEnter(ControlNode closedChild)
	{
		base.OnEnter(closedChild);
		this.StartLoading();
	}

	public override void OnStart()
	{
		base.OnStart();
		this.checkOcVersion();
		ControlNode.Instance.AddChild(State.FetchOrCreate<AssetBundleManager>());
		// Keeps the manager reference so that UpdateOrdered can wait for its initialization.
		ControlNode.Instance.AddChild(this.PendingUpdateManager = State.FetchOrCreate<UpdateManager>());
		this.m_startLoadTime = global::Utilities.AppGlobals.RealtimeSinceStartup();
		if (!global::Utilities.AppGlobals.Settings().GsEnableUpdateManager)
		{
			this.PendingUpdateManager = null;
			this.StartLoading();
		}
	}

	protected override void OnReady()
	{
		base.OnReady();
		global::Nullables.ConfigLoader.Load(true);
		State.FetchOrCreate<ApplicationArguments>().LoadEdition();
		global::Utilities.Localizer.LoadTables();
		this.m_doInit = true;
	}

	protected override void OnError(LoadError failureReason)
	{
		global::Utilities.AppGlobals.LogError(failureReason.ToString(), null);
		this.PushState<StateInitRetry>();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (this.PendingUpdateManager != null && this.PendingUpdateManager.IsInitialized())
		{
			this.StartLoading();
			// Clearing the reference makes this a one-time trigger.
			this.PendingUpdateManager = null;
		}
		if (this.m_doInit)
		{
			this.SwitchState(State.FetchOrCreate<StateInitApplication>());
		}
	}

	protected virtual void StartLoading()
	{
		global::Utilities.AppGlobals.TraceCategory(LogCat.STREAMING, "StateInitLoad.StartLoading()", null);
		this.RequestBundle("AppConfig");
		this.RequestBundle("Strings");
		this.RequestBundle("Gui");
		this.RequestBundle("Fonts");
	}

	/// <summary>
	/// If the stored stamp is missing or differs from the expected one, this clears the saved login
	/// preferences and deletes the local profile and config files, then stores the stamp so the
	/// reset happens only once. File.Delete does nothing for a file that does not exist.
	/// </summary>
	private void checkOcVersion()
	{
		string storedVersion = PlayerPrefs.GetString("ocversion", null);
		if (string.IsNullOrEmpty(storedVersion) || !"OC21PROD".Equals(storedVersion))
		{
			PlayerPrefs.SetString("password", null);
			PlayerPrefs.SetString("nickname", null);
			File.Delete(global::Utilities.AppGlobals.DataDirectory() + "/Profiles.xml");
			File.Delete(global::Utilities.AppGlobals.DataDirectory() + "/UserConfig.xml");
			File.Delete(global::Utilities.AppGlobals.DataDirectory() + "/OfflineProfiles.xml");
			PlayerPrefs.SetString("ocversion", "OC21PROD");
		}
	}
}
