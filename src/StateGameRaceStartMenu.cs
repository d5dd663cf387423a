/*
 * Pre-race menu state. On entering, it pushes the top bar, registers with the menu bar manager,
 * forces normal speed and live play, and sets up buttons, waiting for scene init while loading is
 * shown. Closing a sub-state applies its result to ModeGameRace: a changed avatar, or an edited
 * ski that is reset if it does not fit. Start buttons either begin the race directly or first
 * fetch a remote credit that must be nonzero. Back closes an open sub-state, or otherwise leaves
 * to the mode menu.
 */
using System;
using System.Collections.Generic;
using Game;
using Magic.Diagnostics;
using Magic.Framework;
using Magic.Game;
using Magic.Game.Common;
using Magic.Game.Common.Avatar;
using Magic.Game.Common.Framework;
using Magic.Game.Common.Ladder;
using Magic.Game.Common.Language;
using Magic.Game.Common.NewsFeed;
using Magic.Game.Common.Profile;
using Magic.Gui;
using Magic.Gui.Framework;
using Magic.Gui.Layouts;
using Magic.Gui.Unity.Controls;
using Magic.Xml.Collections;
using Utilities;
using UnityEngine;

public partial class StateGameRaceStartMenu : StateGameMenuBar
{
	#region UI controls declaration
	
	public Magic.Gui.Unity.Controls.Button ButtonBack;
	public Magic.Gui.Unity.Controls.Button ButtonGhost;
	public Magic.Gui.Unity.Controls.Button ButtonSettings;
	public Magic.Gui.Unity.Controls.Button ButtonSki;
	public Magic.Gui.Unity.Controls.Button ButtonStart;
	public Magic.Gui.Unity.Controls.Button Button3TC;
	
	#endregion
	
	
	private GameObject mSkiRacerInstance;
	private bool mIsSkiRacerInstanceNull;
	private bool mWasDisabled;
	
	private MenuBarManager mMenuBar;
	
	/// <summary>
	/// Last seen modal state; UpdateOrdered shows or hides the menu bar only when it changes.
	/// </summary>
	private bool mWasDisabledByModalState;
	private bool mMenuBarInitialized;
	
	private List<string> mAvatarModifierList;
	
	private Transform mSkiRacerInstanceParent;
	private GameObject SkiRacerInstanceOld;
	
	#region State functions
	
	protected override void SwitchToState(State state) {
		// The ski editor is handed the race's current ski before it opens, so it edits that ski.
		if (state is StateGameSki) {
			StateGameSki skiEditor = State.FetchOrCreate<StateGameSki>();
			skiEditor.SetSki(State.FetchOrCreate<ModeGameRace>().GetSki());
		}
		base.SwitchToState(state);
	}
	
	protected override void OnRefreshRequested() {
		// Closing an open sub-state comes first; only with none to close does the menu pop itself
		// and return to the mode menu.
		if (!TryCloseState()) {
			PopThenInvoke(() => ReturnToPlay(), true);
		}
	}
	
	public override void OnEnter(ControlNode node) {
		base.OnEnter(node);
	}
	
	public override void OnExit() {
		// Undoes the registration made in OnEnter before the base exit runs.
		State.FetchOrCreate<MenuBarManager>().BarStates.Remove(this);
		base.OnExit();
		
		State.FetchOrCreate<StateIga>().Unregister(this);
		
		if (SkiRacerInstanceOld!=null) {
			SkiRacerInstanceOld.GetComponent<Animation>().Stop();
			mSkiRacerInstance.transform.parent = mSkiRacerInstanceParent;
		}
		
		mSkiRacerInstance = null;
		mSkiRacerInstanceParent = null;
		SkiRacerInstanceOld = null;
	}
	
	public override void OnEnter() {
		base.OnEnter();
		
		PushState<StateTopBar>(); 
		
		mMenuBar = State.FetchOrCreate<MenuBarManager>();
		mMenuBar.BarStates.Add(this);
		
		mWasDisabledByModalState = IsDisabledByModalState;
		
		mAvatarModifierList = new List<string>();
		
		State.FetchOrCreate<ModeGameRace>().SetGameSpeed(1.0f);
		// A race started from here is live, also after a replay.
		State.FetchOrCreate<ModeGameRace>().SetReplay(false);
		
		StateLoading stateLoading = State.FetchOrCreate<StateLoading>();
		// While the loading screen is attached, buttons are set up when the InitScene scene event
		// fires, otherwise at once.
		if (stateLoading.IsAttached())
		{
			State.FetchOrCreate<ModeGameRace>().AddSceneEventCallback("InitScene", () => SetupButtons());
		}
		else
		{	
			SetupButtons();
		}
	}
	
	public override void ConsumeBackKey(ref bool handled)
	{
		// Acts only while the menu bar is shown.
		if ( !CanvasMenuBar.IsVisible )
			return;
		
		handled = true;
		OnRefreshRequested();
	}
	#endregion
	
	protected override bool TryCloseState()
	{
		// Read before the base close, so the closed sub-state's type decides what is applied
		// afterwards.
		State state = CurrentState;
		if (base.TryCloseState())
		{
			if (state is StateGameAvatar)
			{
				State.FetchOrCreate<ModeGameRace>().OnAvatarChanged();
			}
			else if (state is StateGameSki)
			{
				StateGameSki stateSki = State.FetchOrCreate<StateGameSki>();
				// Edits from a locked ski are discarded.
				if (!stateSki.WasLocked)
				{
					ModeGameRace modeGameRace = State.FetchOrCreate<ModeGameRace>();
					RaceKey skiDef = stateSki.EditedSki;
					XmlDictionary<string> settings = State.FetchOrCreate<ProfileManager>().CurrentProfile.Settings;
					bool HasOnlineSaved = settings.OnlineSaved.HasValue() && settings.OnlineSaved.GetValue();
					// A ski that does not fit the current mode, track and weather gets skiDef.ResetSki()
					// before it is applied.
					if (modeGameRace != null && !skiDef.Matches(modeGameRace.CurrentGameMode, modeGameRace.CurrentTrackName, modeGameRace.CurrentWeather))
					{
						skiDef.ResetSki();
					}
					// The online-saved flag is only updated if already set; it turns false when
					// the ski changed, for example true with HasSkiChanged true becomes false.
					if (HasOnlineSaved)
					{
						settings.OnlineSaved = !stateSki.HasSkiChanged;
					}
					if (modeGameRace != null) {
						modeGameRace.SetSki(skiDef);
					}
					skiDef.StoreInProfile();
				}
			}
			return true;
		}
		return false;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		// Acts only with no sub-state open, and only on a change of modal state.
		if (RootControl != null 
		&& CurrentState == null 
		&& mWasDisabledByModalState != IsDisabledByModalState)
		{
			bool isActive = !IsDisabledByModalState;
			mWasDisabledByModalState = IsDisabledByModalState;
			if (isActive) { mMenuBar.Show(this); } else { mMenuBar.Hide(this); }
		}
	}
	
	protected virtual void startRace(Magic.Gui.Unity.Controls.Button button) {	
		
		// Any button other than Button3TC clears credit3TC and starts. Button3TC starts only when
		// getCredit3TC returns nonzero; a zero result leaves the menu open.
		if( Button3TC != button )
		{
			ModeGameRace modeRace = State.FetchOrCreate<ModeGameRace>();
			modeRace.credit3TC = 0;
		}
		else
		{
			// chk credit
			long credit = getCredit3TC();
			if( credit==0 )
			{
				return;
			}
		}
		
		PopThenInvoke(() => startRace(), true);
	}
	
	/// <summary>
	/// Builds a query from CreditURL with nickname, token, track and the weather as an int, and
	/// sends it with MyHttpRequest. A reply like credit=3_2 yields credit 3 and a toast showing try
	/// number 2. error=code shows the translated message for that code, and any other reply shows
	/// the invalid message. Both leave credit at 0, and the result is also stored on ModeGameRace.
	/// </summary>
	protected virtual long getCredit3TC() {
		ModeGameRace modeRace = State.FetchOrCreate<ModeGameRace>();
		long credit=0;
		
		int weather = (int)modeRace.CurrentWeather;
		
		XmlPlayer player = State.FetchOrCreate<ProfileManager>().CurrentProfile.Player;
		XmlOfflineProfile offProfile = State.FetchOrCreate<OfflineProfileManager>().CurrentProfile;
		
		String url= State.FetchOrCreate<ProfileManager>().Config.CreditURL; 
		
		url= url + "?nick="+player.Nickname;
		url= url + "&token="+offProfile.Token;
		url= url + "&track="+modeRace.CurrentTrackName;
		url= url + "&weather="+weather;
		
		// The logged copy replaces the token value with asterisks.
		AppGlobals.trace(LogCat.DEFAULT, url.Replace("&token="+offProfile.Token, "&token=***"));
		
		String result= new MyHttpRequest().doRequest(url);
		AppGlobals.trace(LogCat.DEFAULT, result);
		
		String[] results= result.Split('=');
		
		if( results.Length==2 && results[0].Equals("credit")) {
			results= results[1].Split('_');
			
			credit= AppGlobals.convertToLong(results[0], 0);
			
			int tries= AppGlobals.ParseInt(results[1], 0, 10);
			
			showToast( Localizer.Translate("getCredit3TC.trynumber").Replace("%no%", tries.ToString()) );
		} else if( results.Length==2 && results[0].Equals("error")) {
			showToast(  Localizer.Translate("getCredit3TC."+results[1]) );
		} else {
			showToast(  Localizer.Translate("getCredit3TC.invalid") );
		}
		
		modeRace.credit3TC= credit;
		return credit;
	}
	
	private void showToast(String text) {
		StateToast stateToast = State.FetchOrCreate<StateToast>();
		// An open toast is closed first, so the new text replaces it.
		if (stateToast.IsAttached())
		{
			stateToast.Close();
		}
		
		stateToast.Visiblity = 2.5f;
		ControlNode.Instance.AddChild(stateToast);
		
		stateToast.Text.Text =  text ;
	}
	
	protected virtual List<string> GetExtraMessages() {
		List<string> list = new List<string>();
		return list;
	}
	
	protected void ReturnToPlay() {
		// Does nothing while loading is attached.
		if (!State.FetchOrCreate<StateLoading>().IsAttached())
		{
			State.FetchOrCreate<ModePlay>().GotoModeMenu();
		}
	}
	#region Button events
	
	private void startRace() {
		SwitchState(State.FetchOrCreate<StateGameRaceRacing>());
		
		// Unused assets are released after switching to the racing state.
		AssetBundleManager.ReleaseUnusedAssets();
	}
	
	private void OnBackClicked(Magic.Gui.Unity.Controls.Button button) {
		OnRefreshRequested();
	}
	
	private void OnSettingsClicked(Magic.Gui.Unity.Controls.Button button) {
		// Each button dismisses its own hint, then opens its sub-state through SwitchToState,
		// which prepares the ski editor.
		DismissHintFor(ButtonSettings);
		SwitchToState(State.FetchOrCreate<StateGameOptions>());
	}
	
	private void OnSkiClicked(Magic.Gui.Unity.Controls.Button button) {
		DismissHintFor(ButtonSki);
		SwitchToState(State.FetchOrCreate<StateGameSki>());
	}
	
	private void OnGhostClicked(Magic.Gui.Unity.Controls.Button button) {
		DismissHintFor(ButtonGhost);
		SwitchToState(State.FetchOrCreate<StateGameRaceGhostTraining>());
	}
	#endregion
}
