/*
 * Player profile screen that loads its GUI layout, shows the nickname, flag and play statistics,
 * and drives login, logout and registration. OnEnter loads the layout, caches the online and
 * offline profiles and wires the buttons before RefreshView fills the controls, so RefreshView
 * depends on those cached profiles. Login state is kept only as a non-empty "password" entry in
 * PlayerPrefs, which loginResult writes and logout or a nickname change clears. Nickname edits are
 * checked by checkNickname and written to both profiles by saveNickname, also on exit.
 * UpdateOrdered hides the content while the web view is attached and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Utilities;
using a;
using h;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

/// <summary>Shows player profile, where you can edit nickname, access registration and login or logout.</summary>
public class StatePlayerProfile : StateGameMenuBar
{
  public Canvas CanvasStats;
  public Canvas CanvasContent;
  public Image ImageFlag;
  public Label LabelUsername;
  public Label LabelEnterNick;
  public Label LabelEnterPass;
  public TextInput TextInputEnterNick;
  public TextInput TextInputEnterPass;
  public Button ButtonLogin;
  public Button ButtonRegister;
  /// <summary>
  /// Cached in OnEnter; RefreshView, saveNickname and loginResult read them, so they must be set
  /// before any of those run.
  /// </summary>
  private XmlProfile currentProfile;
  private XmlOfflineProfile currentOfflineProfile;
  /// <summary>
  /// Pool of stat labels rebuilt by updateStats and used up two at a time, caption then value, by
  /// addStatLine.
  /// </summary>
  private List<Label> labels = new List<Label>();
  private string lastNick;
  /// <summary>
  /// Remembers whether the web view was attached on the last update, so UpdateOrdered acts only
  /// when that changes rather than every frame.
  /// </summary>
  private bool inWebView = false;

  public override void OnEnter()
  {
    base.OnEnter();
    SetGuiLayout(Magic.Gui.Unity.Reader.GuiReader.ReadRoot(this, "StatePlayerProfile"));
    currentProfile = State.FetchOrCreate<ProfileManager>().CurrentProfile;
    currentOfflineProfile = State.FetchOrCreate<OfflineProfileManager>().CurrentProfile;
    ButtonLogin.OnClick = button => toggleLogin();
    ButtonRegister.OnClick = button => showRegistration();
    InitializeMenu();
    RefreshView();
  }

  protected override void OnRootControlUpdated() {
    base.OnRootControlUpdated();
  }

  public override void OnExit()
  {

    // An invalid nickname is not saved on exit, so the previously stored nickname stays.
    if (checkNickname())
    {
      string nick = TextInputEnterNick.Text;
      if (XmlProfile.IsDefaultNickname(nick))
      {
        // Path.GetRandomFileName gives 12 characters like "abcdefgh.ijk", so the result is
        // "PLAY_abcdefgh", exactly 13 characters, the longest the nickname pattern allows.
        nick = ("PLAY_" + Path.GetRandomFileName()).Substring(0, 13);
      }
      saveNickname(nick);
      // A nickname different from the one stored at login clears the password, so the player shows
      // as logged out.
      if (!nick.Equals(PlayerPrefs.GetString("nickname", null)))
      {
        PlayerPrefs.SetString("password", null);
      }
    }
    base.OnExit();
  }

  public override void HandleEvent(object message, ref bool handled)
  {
    base.HandleEvent(message, ref handled);

    if (message is CultureResolver.languageChange)
    {
      RefreshView();
    }
  }

  public override void UpdateOrdered()
  {
    base.UpdateOrdered();
    // While the web view is attached the profile content and the top bar profile and avatar
    // buttons are hidden; they come back once it detaches.
    if (!State.FetchOrCreate<WebViewPluginManager>().IsAttached())
    {
      if (inWebView)
      {
        inWebView = false; //Show again

        CanvasContent.IsVisible = true;
        StateTopBar topBar = State.FetchOrCreate<StateTopBar>();
        topBar.ButtonProfile.IsVisible = true;
        topBar.ButtonAvatar.IsVisible = true;

        // Undoes the Add below, so BarStates holds this state only while the web view is open.
        State.FetchOrCreate<MenuBarManager>().BarStates.Remove(this);
      }
    }
    else
    {
      if (!inWebView)
      {
        inWebView = true;
        CanvasContent.IsVisible = false;

        StateTopBar topBar = State.FetchOrCreate<StateTopBar>();
        topBar.ButtonProfile.IsVisible = false;
        topBar.ButtonAvatar.IsVisible = false;

        State.FetchOrCreate<MenuBarManager>().BarStates.Add(this);
      }
    }
  }

  protected virtual void OnChildAdded(ControlNode node) {}

  protected virtual bool CanAddChild(ControlNode node)
  {
    return true;
  }

  protected virtual void RefreshView() {
    string nickname = currentProfile.Player.Nickname;
    TextInputEnterNick.Text = nickname;
    ImageFlag.SetImage(getFlagTexture());

    LabelEnterNick.Text = "Nickname";
    LabelEnterPass.Text = "Password";
    // Online status is derived only from whether a password is stored in PlayerPrefs.
    string password = PlayerPrefs.GetString("password", null);
    if (String.IsNullOrEmpty(password))
    {
      LabelUsername.Text = nickname;
      ButtonLogin.Text = "Login";
    }
    else
    {
      LabelUsername.Text = nickname + " (online)";
      ButtonLogin.Text = "Logout";
    }
    ButtonRegister.Text = "Register";

    updateStats();
  }

  private string formatDuration(int totalSeconds)
  {
    // For 3725 seconds: 62 minutes, 1 hour, 2 minutes, 3725 - 3720 = 5 seconds, giving "1h 02m
    // 05s".
    int totalMinutes = totalSeconds / 60;
    int hours = totalMinutes / 60;
    int minutes = totalMinutes - hours * 60;
    int seconds = totalSeconds - (hours * 3600 + minutes * 60);
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append(hours);
    stringBuilder.Append("h ");
    stringBuilder.Append(minutes.ToString("00"));
    stringBuilder.Append("m ");
    stringBuilder.Append(seconds.ToString("00"));
    stringBuilder.Append("s");
    return stringBuilder.ToString();
  }

  private void showRegistration()
  {
    this.PushState<WebViewPluginManager>().OpenUrl((State.FetchOrCreate<UserConfigManager>().Config as XmlGameUserConfig).ServerURL + "/oc/register.php");
  }

  private void toggleLogin()
  {
    string password = PlayerPrefs.GetString("password", null);
    if (String.IsNullOrEmpty(password))
    {
      //show login dialog

      if (checkNickname())
      {
        doLogin();
      }
    }
    else
    {
      PlayerPrefs.SetString("password", null);
      State.FetchOrCreate<StateTopBar>().ShowNickname();
      RefreshView();
    }
  }

  private void doLogin()
  {
    string nick = TextInputEnterNick.Text;
    saveNickname(nick);
    
    // MyStateLogin is configured through its shared instance before it is pushed, so it reads
    // these fields when it runs.
    State.FetchOrCreate<MyStateLogin>().url = (State.FetchOrCreate<UserConfigManager>().Config as XmlGameUserConfig).ServerURL;
    State.FetchOrCreate<MyStateLogin>().nick = nick;
    State.FetchOrCreate<MyStateLogin>().password = TextInputEnterPass.Text;
    List<State> barStates = State.FetchOrCreate<MenuBarManager>().BarStates;
    // BarStates gains this state while the web view is open, so the login returns to the last bar
    // state; otherwise it returns here.
    if (barStates.Count > 0)
    {
      //Pass to last bar state so we return nicely into full menu.
      State.FetchOrCreate<MyStateLogin>().parentState = barStates[barStates.Count - 1];
    }
    else
    {
      State.FetchOrCreate<MyStateLogin>().parentState = this;
    }
    State.FetchOrCreate<MyStateLogin>().MyStateLoginCallback = loginResult;

    this.PushState<MyStateLogin>();
  }

  public void loginResult(string result)
  {
    // The result is split on '='; the second part is stored as the password and the third as the
    // offline profile token.
    string[] splits = result.Split('=');
    PlayerPrefs.SetString("password", splits[1]);
    PlayerPrefs.SetString("nickname", this.currentOfflineProfile.Nickname);

    State.FetchOrCreate<OfflineProfileManager>().CurrentProfile.Token = splits[2];
    State.FetchOrCreate<OfflineProfileManager>().save();

    State.FetchOrCreate<StateTopBar>().ShowNickname();
    RefreshView();
  }

  private void showToast(string text) {
    StateToast stateToast = State.FetchOrCreate<StateToast>();
    if (stateToast.IsAttached()) {
      stateToast.Close();
    }
    stateToast.Visiblity = 2.5f;
    ControlNode.Instance.AddChild(stateToast);
    stateToast.Text.Text = text;
  }

  private void saveNickname(string nick) {
    this.currentProfile.Player.Nickname = nick;
    this.currentOfflineProfile.Nickname = nick;
    State.FetchOrCreate<ProfileManager>().save();
    State.FetchOrCreate<OfflineProfileManager>().save();
    State.FetchOrCreate<StateTopBar>().ShowNickname();
  }

  private Texture2D getFlagTexture() {
    int location = this.currentProfile.Player.Location;
    // An edition with locations picks the flag for the player's location, otherwise the edition
    // flag; no edition or an empty flag falls back to "INT".
    string flag = string.Empty;
    XmlAppEdition edition = State.FetchOrCreate<GameArgumentsBase>().Edition;
    if (edition != null) {
      if (edition.Locations.Length > 0)
        flag = edition.GetLocationFlag(location);
      else
        flag = edition.Flag;
    }
    return AssetBundleManager.LoadAsset(this, "Gui/Textures/Avatar/Flag/" + (flag.Length <= 0 ? "INT" : flag) + ".png", true) as Texture2D;
  }

  private Label addStatLine(string caption, string value) {
    // Labels are taken in pairs from the front of the pool; once fewer than two remain, further
    // lines are dropped and null is returned.
    if (this.labels.Count >= 2) {
      Label label1 = this.labels[0];
      Label label2 = this.labels[1];
      label1.Text = caption;
      label2.Text = value;
      label1.IsVisible = true;
      label2.IsVisible = true;
      this.labels.RemoveAt(0);
      this.labels.RemoveAt(0);
      return label2;
    }
    return null;
  }

  private void updateStats()
  {
    // Every label on the stats canvas is hidden first, so only the lines filled below become
    // visible.
    labels = CanvasStats.GetAllControlsByType<Label>().ToList();
    foreach (Label control in labels)
    {
      control.IsVisible = false;
    }

    PlayStatistics playStatistics = StatisticsHolder.GetStatistics() as PlayStatistics;

    SessionStatistics model = playStatistics.GetTotals();

    string playtimeCaption = Localizer.Translate("StatePlayerProfile.StatsPlaytime");
    string playtime = formatDuration(model.GetPlayTime());
    addStatLine(playtimeCaption, playtime);
    // The raw distance is scaled by 0.001, so 12345 becomes "12.35 km".
    string distance = string.Empty + (model.GetDistance() * 0.001f).ToString("0.00") + " km";
    addStatLine(Localizer.Translate("StatePlayerProfile.StatsDistance"), distance);
    // Uses up one caption/value pair as a blank spacer between the line groups.
    addStatLine(string.Empty, string.Empty);
    addStatLine(Localizer.Translate("StatePlayerProfile.StatsStart"), string.Empty + model.GetStarts());
    addStatLine(Localizer.Translate("StatePlayerProfile.StatsFinished"), string.Empty + model.GetFinishes());
    addStatLine(Localizer.Translate("StatePlayerProfile.StatsCrashes"), string.Empty + model.GetCrashes());
    string jump = string.Empty + (model.GetMaxJump() * 0.001f).ToString("0.00") + " m";
    addStatLine(Localizer.Translate("StatePlayerProfile.StatsJump"), jump);
    // The value is scaled by 3.6 and 0.001 and made non-negative, so 25000 or -25000 both show as
    // "90.00 km/h".
    string speed = string.Empty + (Mathf.Abs(model.GetTopSpeed() * 3.6f * 0.001f)).ToString("0.00") + " km/h";
    addStatLine(Localizer.Translate("StatePlayerProfile.StatsSpeed"), speed);
  }

  private bool checkNickname()
  {
    string nick = TextInputEnterNick.Text;
    // Only 3 to 13 letters, digits or underscores pass, and the input's own length check must also
    // hold.
    bool isMatch = Regex.IsMatch(nick, "^[A-Za-z0-9_]{3,13}$");
    return isMatch && TextInputEnterNick.IsValidLength();
  }
}
