/*
 * Tracks which content version the client runs and which bundle versions it may use. The version
 * is persisted as cachedversion.xml under the data directory. The version history is read from a
 * cached file, otherwise from a built-in resource, otherwise from a one-version default.
 * Initialize loads the cached version first, creating it from the build's main bundle version when
 * absent, and then the history. Each history update marks the reachable bundles as used in Unity's
 * cache and raises the stored version to the highest reachable one. isInit is set last, which is
 * what StateInitLoad waits for.
 */
using Utilities;
using System;
using System.IO;
using UnityEngine;

public class UpdateManager : State
{
	private XmlCachedVersionInfo cachedVersionInfo;

	private bool isInit;

	private f.VersionHistory _versionHistory;

	private string StoragePath
	{
		get
		{
			return global::Utilities.AppGlobals.DataDirectory() + "/UpdateManager";
		}
	}

	public int ClientVersion
	{
		get
		{
			// Reading this creates and saves the version file if it does not exist.
			return this.CachedVersionInfo(true).Id;
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		this.CachedVersionInfo(true);
		this.LoadHistory();
		this.isInit = true;
	}

	public bool TryGetBundle(string bundleName, out string url, out int versionNumber, out int bundleSize)
	{
		url = null;
		versionNumber = 0;
		bundleSize = 0;
		if (this._versionHistory == null)
		{
			return false;
		}
		versionNumber = this.CachedVersionInfo(true).Id;
		// On success, versionNumber is overwritten with the version the bundle was found under.
		XmlBundle xmlBundle = this._versionHistory.FindBundle(bundleName, versionNumber, out versionNumber);
		if (xmlBundle == null)
		{
			return false;
		}
		url = xmlBundle.UrlLive;
		bundleSize = (int)xmlBundle.Size;
		return true;
	}

	public XmlAppServer[] GetServers()
	{
		if (this._versionHistory == null)
		{
			return null;
		}
		XmlVersion version = this._versionHistory.GetLatestVersion();
		if (version == null)
		{
			global::Utilities.AppGlobals.AssertFail("GetServers() failed, history without versions");
			return null;
		}
		return version.Servers;
	}

	public bool IsInitialized()
	{
		return this.isInit;
	}

	/// <summary>
	/// Rewrites the current version with the safe-mode flag set, saving it to disk.
	/// </summary>
	public void EnableSafeMode()
	{
		this.SetCachedVersion(this.ClientVersion, true);
	}

	/// <summary>
	/// Loads the record lazily. If no record exists and doReload is true, it writes one holding the
	/// build's main bundle version.
	/// </summary>
	private XmlCachedVersionInfo CachedVersionInfo(bool doReload)
	{
		if (this.cachedVersionInfo == null)
		{
			this.cachedVersionInfo = this.LoadCachedVersionInfo();
		}
		if (this.cachedVersionInfo == null && doReload)
		{
			this.SetCachedVersion(State.FetchOrCreate<ApplicationArguments>().BuildInfo.MainBundleVersion, false);
		}
		return this.cachedVersionInfo;
	}

	/// <summary>
	/// Caps the reachable version just below a main bundle newer than the client. For example,
	/// client 10, latest 15 and main bundle 12 give 11; with main bundle 9 the result is 15.
	/// </summary>
	private int GetMaxReachableVersion()
	{
		int clientVersion = this.ClientVersion;
		int reachableVersion = this._versionHistory.GetLatestVersion().Id;
		int mainBundleVersion = this._versionHistory.GetLatestMainBundleVersion();
		if (mainBundleVersion > clientVersion && reachableVersion > mainBundleVersion - 1)
		{
			reachableVersion = mainBundleVersion - 1;
		}
		return reachableVersion;
	}

	/// <summary>
	/// For each bundle name in the latest version, marks the copy found at the reachable version as
	/// used in Unity's cache. This requires a loaded history with at least one version.
	/// </summary>
	public int MarkBundlesAsUsed()
	{
		int latestVersion = this._versionHistory.GetLatestVersion().Id;
		int reachableVersion = this.GetMaxReachableVersion();
		AssetBundleManager assetBundleManager = State.FetchOrCreate<AssetBundleManager>();
		foreach (string name in this._versionHistory.GetBundleNames(latestVersion))
		{
			int bundleVersion;
			XmlBundle xmlBundle = this._versionHistory.FindBundle(name, reachableVersion, out bundleVersion);
			if (xmlBundle != null)
			{
				UnityEngine.Caching.MarkAsUsed(xmlBundle.UrlLive, bundleVersion);
			}
		}
		return reachableVersion;
	}

	private void LoadHistory()
	{
		string path = this.StoragePath + "/CachedVersionHistory.xml";
		if (File.Exists(path))
		{
			global::Utilities.AppGlobals.TraceCategory(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - Version History loading from cache, path='" + path + "'", null);
			this.UpdateHistory(new f.VersionHistory(path));
		}
		// Falls back to the built-in resource when the cached file is absent.
		if (this._versionHistory == null)
		{
			TextAsset textAsset = Resources.Load("__VERSIONHISTORY__/clientversionhistory") as TextAsset;
			if (textAsset != null)
			{
				byte[] bytes = textAsset.bytes;
				global::Utilities.AppGlobals.TraceCategory(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - Loading precached version history", null);
				this.UpdateHistory(new f.VersionHistory(bytes));
			}
			else
			{
				global::Utilities.AppGlobals.LogError("UpdateManager.UpdateOrdered() - failed to load precached version history __VERSIONHISTORY__/clientversionhistory", null);
				// Last resort: a history holding a single default version.
				f.VersionHistory versionHistory = new f.VersionHistory();
				versionHistory.AddVersion(true, true, null);
				this.UpdateHistory(versionHistory);
			}
		}
		if (this._versionHistory == null)
		{
			global::Utilities.AppGlobals.TraceCategory(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - No cached version history, UpdateManager not functional.", null);
		}
	}

	/// <summary>
	/// Returns null if the directory or file is missing, if parsing throws (the error is logged),
	/// or if the result is not the expected type.
	/// </summary>
	private XmlCachedVersionInfo LoadCachedVersionInfo()
	{
		XmlCachedVersionInfo result = null;
		if (!Directory.Exists(this.StoragePath))
		{
			return null;
		}
		string path = this.StoragePath + "/cachedversion.xml";
		FileInfo fileInfo = new FileInfo(path);
		if (fileInfo.Exists)
		{
			try
			{
				global::Utilities.AppGlobals.TraceCategory(LogCat.STREAMING, "UpdateManager.LoadCachedVersionInfo() - loading cached version info: " + path, null);
				result = (XmlTools.LoadXml(path, null, true) as XmlCachedVersionInfo);
			}
			catch (Exception)
			{
				global::Utilities.AppGlobals.LogErrorCategory(LogCat.STREAMING, "UpdateManager.LoadCachedVersionInfo() - unable to read cached version file: " + path, null);
			}
		}
		return result;
	}

	/// <summary>
	/// Every call writes the record to disk and creates the storage directory first if needed.
	/// </summary>
	private void SetCachedVersion(int versionNumber, bool safeMode)
	{
		if (this.cachedVersionInfo == null)
		{
			this.cachedVersionInfo = new XmlCachedVersionInfo();
		}
		this.cachedVersionInfo.Id = versionNumber;
		this.cachedVersionInfo.SafeMode = safeMode;
		this.cachedVersionInfo.BuildId = State.FetchOrCreate<ApplicationArguments>().BuildInfo.BuildId;
		DirectoryInfo directoryInfo = new DirectoryInfo(this.StoragePath);
		if (!directoryInfo.Exists)
		{
			global::Utilities.AppGlobals.CreateDirectory(this.StoragePath);
		}
		string path = this.StoragePath + "/cachedversion.xml";
		global::Utilities.AppGlobals.TraceCategory(LogCat.STREAMING, "UpdateManager.SetCachedVersion() - saving new cached version info, id: " + this.cachedVersionInfo.Id + " to: " + path, null);
		XmlTools.SaveXml(path, this.cachedVersionInfo);
	}

	private void UpdateHistory(f.VersionHistory history)
	{
		this._versionHistory = history;
		int reachableVersion = this.MarkBundlesAsUsed();
		// The stored version only moves up here, never down.
		if (reachableVersion > this.ClientVersion)
		{
			this.SetCachedVersion(reachableVersion, false);
		}
		global::Utilities.AppGlobals.TraceCategory(LogCat.STREAMING, "UpdateManager.UpdateHistory() - maxReachableVersion: " + reachableVersion, null);
	}
}
