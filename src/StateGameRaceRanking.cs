/*
 * Shows the race result ranking, either from a ranking server or, in training, as the live run
 * against a ghost run. OnEnter picks the source. With a saved password, it builds a request string
 * from the race settings, nickname and ranking type. It then pushes MyStateRanking with
 * rankingResult as the callback, or replays a cached reply. rankingResult parses the reply, merges
 * the player's own record with makeList and passes rows to ShowRanking. UpdateOrdered watches the
 * web view plugin so the screen and top bar are hidden while the web ranking page is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities;
using Replay;
using Appearance;
using Gui = Magic.Gui.Unity;

///	レース結果画面
public class StateGameRaceRanking : State
{
	public Magic.Gui.Unity.Controls.Canvas CanvasContent;
	public Magic.Gui.Unity.Controls.Canvas CanvasRank;
	public Magic.Gui.Unity.Controls.Canvas CanvasRanking;
	public Magic.Gui.Unity.Controls.Canvas CanvasRankingRoot;
	public Magic.Gui.Unity.Controls.Label LabelRankTitle;
	public Magic.Gui.Unity.Controls.Button ButtonWebRanking;
	/// <summary>
	/// Ghost run the live run is compared with when no password is saved; null gives a one-row
	/// ranking.
	/// </summary>
	public RaceGhostData GhostDataTraining;
	/// <summary>
	/// Last server reply handed to rankingResult; while it is non-empty, OnEnter redraws from it
	/// instead of pushing a new request.
	/// </summary>
	public string cachedResult;

	//----------------------------------------
	/// レース場での参加者情報
	class RankingData
	{
		public List<RaceRankInfo> Entries = null;
		/// <summary>
		/// -1 (the default constructor's value) matches no row index, so no row is highlighted.
		/// </summary>
		public int HighlightIndex = -1;

		public RankingData ()
		{
		}

		public RankingData (List<RaceRankInfo> entries, int highlightIndex)
		{
			Entries = entries;
			HighlightIndex = highlightIndex;
		}
	}

	//----------------------------------------
	XmlAppEdition edition;
	/// <summary>
	/// 1 or 2 in training: the player's place against the ghost.
	/// </summary>
	int currentRank;
	/// <summary>
	/// Tracks whether the web view was attached last frame, so UpdateOrdered toggles the UI only on
	/// a change.
	/// </summary>
	bool inWebView = false;
	/// <summary>
	/// Cloned rows, kept so removeControls can destroy them before a redraw; the CanvasRank
	/// template itself is never in this list.
	/// </summary>
	List<Gui.Controls.Canvas> rankingRows = new List<Gui.Controls.Canvas> ();

	//----------------------------------------
	public StateGameRaceRanking()
	{
		edition = FetchOrCreate<GameArgumentsBase> ().Edition;
		this.cachedResult = null;
	}
	public override void OnEnter(ControlNode node)
	{
		base.OnEnter(node);
	}
	public override void OnExit()
	{
		this.rankingRows.Clear ();
		base.OnExit();
	}
	public override void OnEnter()
	{
		base.OnEnter();
		base.SetGuiLayout(Magic.Gui.Unity.Reader.GuiReader.ReadRoot(this, "StateGameRaceRanking"));

		this.inWebView = false;
		string serverUrl, requestData;
		webRanking web = new webRanking ();
		web.raceRanking = this;
		if (!FetchOrCreate<ModeGameRace>().IsReplay)
			{
				if (!string.IsNullOrEmpty (PlayerPrefs.GetString ("password", null)))
				{
					serverUrl = (FetchOrCreate<UserConfigManager> ().Config as XmlGameUserConfig).ServerURL;
						FetchOrCreate<MyStateRanking> ().url = serverUrl;
						FetchOrCreate<MyStateRanking> ().nick = FetchOrCreate<ProfileManager> ().CurrentProfile.Player.Nickname;
						// The request is "settings:nickname:rankingType", colon-separated; the
						// same string goes into the web page URL below.
						requestData = FetchOrCreate<ModeGameRace> ().RaceWorld.getLiveSkier().Race.Settings.ToMessage() + ":";
						requestData += FetchOrCreate<ProfileManager> ().CurrentProfile.Player.Nickname + ":";
						requestData += FetchOrCreate<StateGameRaceFinished> ().rankingType;
					web.url = serverUrl + "/oc/ranking.php?data="+requestData;
						// The button only pushes the web view state; UpdateOrdered then notices
						// the attached view and hides this screen.
						ButtonWebRanking.OnClick = web.showWebView;
						if (string.IsNullOrEmpty (cachedResult)) {
							FetchOrCreate<MyStateRanking> ().data = requestData;
							FetchOrCreate<MyStateRanking> ().parentState = FetchOrCreate<StateGameMobileRaceFinished> ();
							FetchOrCreate<MyStateRanking> ().MyStateRankingCallback = rankingResult;
							PushState<MyStateRanking> ();
						} else {
							this.rankingResult (cachedResult);
						}
				}
				else
				{
					ButtonWebRanking.IsVisible = false;
						ShowTrainingRanking();
				}
			}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		WebViewPluginManager webView = FetchOrCreate<WebViewPluginManager> ();

		// Edge-triggered: both branches act only when the attached state differs from inWebView,
		// so the menu bar list gets one Add and one matching Remove.
		if (!webView.IsAttached())
			{
				if (this.inWebView)
				{
					this.inWebView = false;

					this.CanvasContent.IsVisible = true;
					FetchOrCreate<StateGameRaceFinished>().CanvasCats.IsVisible = true;

					StateTopBar stateTopBar = FetchOrCreate<StateTopBar>();
					stateTopBar.ButtonProfile.Enabled = true;
					stateTopBar.ButtonAvatar.Enabled = true;

					FetchOrCreate<MenuBarManager>().BarStates.Remove(this);
				}
			}
		else
			{
				if (!this.inWebView)
				{
					this.inWebView = true;

					this.CanvasContent.IsVisible = false;
					FetchOrCreate<StateGameRaceFinished>().CanvasCats.IsVisible = false;

					StateTopBar stateTopBar = FetchOrCreate<StateTopBar>();
					stateTopBar.ButtonProfile.Enabled = false;
					stateTopBar.ButtonAvatar.Enabled = false;

					FetchOrCreate<MenuBarManager>().BarStates.Add(this);
				}
			}
	}

	//----------------------------------------
	/// レース場での参加者情報表示
	void ShowRanking(RankingData data)
	{
		if (data == null || data.Entries == null)
			{
				return;
			}
		// Clears the list without destroying its controls; callers that redraw call removeControls
		// first.
		this.rankingRows.Clear ();
		int n = data.Entries.Count;
		this.CanvasRank.IsVisible = (n > 0);
		// Row 0 reuses the template at its own position; each clone is one template height lower.
		// With y 100 and height 40, rows 1 and 2 land at 140 and 180.
		float? y = this.CanvasRank.Bounds.y;

		// Starts at 1 because entry 0 is written into the template itself after the loop.
		for (int i = 1; i < n; i++)
			{
				Gui.Controls.Canvas row = this.CanvasRank.Clone(true) as Gui.Controls.Canvas;

				if (row != null)
					{
			float? previousY = y;
			y = (previousY.HasValue ? previousY + this.CanvasRank.Bounds.height : null);
						row.Enabled = i < n;

						if (row.IsVisible)
							{
								AppGlobals.trace(LogCat.DEFAULT, data.Entries[i].ToString());
								SetRowData(row, data.Entries [i], i, data.HighlightIndex == i);
							}
						this.CanvasRank.Parent.Add(row);
						// Placed once in the ranking, whose origin and scale the screen position needs.
						row.SetY((float)y);
						this.rankingRows.Add (row);
					}
			}

		// With no entries the template stays hidden (set above) and keeps its old content.
		if (n > 0)
			{
				this.SetRowData(this.CanvasRank, data.Entries [0], 0, data.HighlightIndex == 0);
			}

	}

	//----------------------------------------
	void SetRowData(Magic.Gui.Unity.Controls.Control row, RaceRankInfo info, int index, bool highlight)
	{
		// Every child control is looked up by id and skipped if absent, so row layouts may omit
		// any of them.
		Gui.Controls.Image image = row.GetControlById<Gui.Controls.Image> ("ImageHighlight");
		if (image != null)
			{
				image.IsVisible = highlight;
			}
		Gui.Controls.Label label = row.GetControlById<Gui.Controls.Label> ("LabelRank");
		if (label != null)
			{
				// A position of 0 or less shows "--" instead of a number.
				if (info.Position > 0)
				{
					label.Text = info.Position.ToString ();
				}
				else
				{
					label.Text = "--";
				}
			}
		Gui.Controls.Image flagImage = row.GetControlById<Gui.Controls.Image> ("ImageFlag");
		if (flagImage != null)
			{
				flagImage.SetImage(GetFlagTexture (info));
			}
		label = row.GetControlById<Gui.Controls.Label> ("LabelName");
		if (label != null)
			{
				Color color = label.GetTextColor();
				// Alpha is forced to 1 so the name is fully opaque whatever the layout's color.
				color.a = 1f;
				label.TextColor (color);
				// The name is passed both as the key and as the second argument.
				label.Text = Localizer.Translate (info.Name, info.Name);
			}
		label = row.GetControlById<Gui.Controls.Label> ("LabelResult");
		if (label != null)
			{
				if (info.Time > 0)
				{
					// Time is treated as milliseconds: 65500 becomes 65.5 s, shown as "1:05.500";
					// zero or negative times show the dashed placeholder.
					label.Text = this.FormatTime (info.Time / 1000f);
				}
				else
				{
					label.Text = "--:--.---";
				}
			}
	}
	//----------------------------------------
	/// 所属地域の旗画像を取得する
	Texture2D GetFlagTexture(RaceRankInfo info)
	{
		return this.GetFlagTexture (this.edition, info.Location);

	}

	//----------------------------------------
	/// 所属地域の旗画像を取得する
	Texture2D GetFlagTexture(XmlAppEdition appEdition, int location)
	{
		// An empty path (no edition, or an empty flag name) falls back to the "INT" texture.
		string path = string.Empty;

		if (appEdition != null)
			{
				// Editions with a location list pick a flag per location; others use one
				// edition-wide flag.
				if (appEdition.Locations.Length > 0)
				{
					path = appEdition.GetLocationFlag(location);
				}
				else
				{
					path = appEdition.Flag;
				}
			}

		return AssetBundleManager.LoadAsset(this, "Gui/Textures/Avatar/Flag/" + (path.Length <= 0 ? "INT" : path) + ".png", true) as Texture2D;
	}
	//----------------------------------------
	/// 初期化
	void ShowTrainingRanking() {
		string name;
		RaceGhostData live = FetchOrCreate<ModeGameRace> ().RaceWorld.getLiveSkier().Race;
		this.currentRank = 1;
		if (GhostDataTraining != null)
			{
				// In Normal mode a lower total time wins, so a slower player is second; in any other
				// mode a higher total wins, so the comparison is reversed.
				if (FetchOrCreate<ModeGameRace> ().RaceWorld.GetSkiers () [0].GetData ().GetStatusKind () == Game.SkiPlayer.StatusKind.Normal)
					{
						if (live.TotalFinalTime () > GhostDataTraining.TotalFinalTime ())
							{
								this.currentRank++;
							}
					}
				else
					{
						if (live.TotalFinalTime () < GhostDataTraining.TotalFinalTime ())
							{
								this.currentRank++;
							}
					}
			}
		RaceRankInfo userData = new RaceRankInfo {
			Name = live.SkiSetup.nick,
			LocationText = live.SkiSetup.locationText,
			Location = live.SkiSetup.location,
			Time = live.TotalFinalTime (),
			Position = this.currentRank,
			Score = -1f
		};
		List<RaceRankInfo> list = new List<RaceRankInfo> ();
		list.Add (userData);
		RaceRankInfo ghostData = new RaceRankInfo ();
		int highlight = 0;

		if (GhostDataTraining != null)
			{
				ghostData.Name = GhostDataTraining.SkiSetup.nick;
				ghostData.LocationText = GhostDataTraining.SkiSetup.locationText;
				ghostData.Location = GhostDataTraining.SkiSetup.location;
				ghostData.Time = GhostDataTraining.TotalFinalTime ();
				// The ghost takes whichever of places 1 and 2 the player did not.
				ghostData.Position = ((this.currentRank == 1) ? 2 : 1);
				ghostData.Score = -1f;

				// Rows are ordered by place; when the player is second, the ghost goes first and
				// highlight moves to index 1 so the player's row stays highlighted.
				if (this.currentRank != 2)
					{
						list.Add (ghostData);
					}
				else
					{
						list.Insert (0, ghostData);
						highlight++;
					}
			}
		this.ShowRanking (new RankingData (list, highlight));
		name = Localizer.Translate("Training") + " " + Localizer.Translate(FetchOrCreate<ModeGameRace>().CurrentTrackName);
		this.LabelRankTitle.Text = name;
	}
	//----------------------------------------
	string FormatTime(float seconds)
	{
		int minutes = (int)(seconds / 60f);
		// Whole minutes are cut off by truncation, so 125.5 s gives 2 and 5.5, formatted
		// "2:05.500".
		seconds -= minutes * 60;

		return minutes + ":" + seconds.ToString ("00.000");
	}

	//----------------------------------------
	public void rankingResult(string result)
	{
		this.cachedResult = result;
		// The reply must have exactly three '='-separated parts: the player's record, the top
		// list, and the ranking type key. Anything else is ignored, though it is still cached.
		string[] optionData = result.Split(new char[]{'='});
		if (optionData.Length == 3)
			{
				// The player record is "score|name|location|rank"; the top list is a flat run of
				// score|name|location triples.
				string[] user = optionData [0].Split(new char[]{'|'});
				string[] top = optionData [1].Split(new char[]{'|'});

				//	checkUser
				top = this.makeList (user, top);
				List<RaceRankInfo> list = new List<RaceRankInfo> ();
				int highlight = 0;

				for (int i = 0, n = top.Length; i < n; i += 3)
					{
						int score;
						// makeList blanks the score of the player's triple, so an empty score
						// marks the player's row. Its score and rank come from the user record; an
						// unparsable rank becomes 9999.
						if (string.IsNullOrEmpty (top [i]))
							{
								highlight = i / 3;
								score = 0;
								if (!int.TryParse (user [0], out score))
									score = 0;
							}
						else
							{
								if (!int.TryParse (top [i], out score))
									score = 0;
							}
						int location;
						if (!int.TryParse (top [i + 2], out location))
							{
								location = 0;
							}
						RaceRankInfo data = new RaceRankInfo ();
						data.Time = score;
						data.Name = top [i + 1];
						data.Location = location;

						if (string.IsNullOrEmpty (top [i]))
							{
								int myRank;
								if (!int.TryParse (user [3], out myRank))
									{
										myRank = 9999;
									}
								data.Position = myRank;
							}
						else
							{
								// Other rows are ranked by slot: the triple at index 6 is place 3.
								data.Position = i / 3 + 1;
							}

						data.Score = -1f;
						data.LocationText = null;
						list.Add (data);
					}
				// Old clones are destroyed before ShowRanking clears the list, so a redraw does
				// not leave stale rows.
				this.removeControls();
				this.ShowRanking (new RankingData (list, highlight));

				if (!RootControl.IsVisible)
					this.CanvasRanking.Initialize ();

				String title = Localizer.Translate("rankingtype." + optionData [2]) + " " + Localizer.Translate(FetchOrCreate<ModeGameRace>().CurrentTrackName);
				LabelRankTitle.Text = title;
			}
	}

	//----------------------------------------
	/// 自分の記録をランキングに組み込む
	public string[] makeList(string[] user, string[] top)
	{
		// Fewer than three fields means not even one triple, so the ranking is empty.
		if (top.Length < 3)
			{
				return new string[0];
			}
		// A player record without four fields is not merged; no row gets a blank score and
		// highlight stays 0.
		if (user.Length != 4)
			{
				return top;
			}
		int myrank;
		if(!int.TryParse(user[3], out myrank)){
			myrank = 9999;
		}
		// A player outside the top ten takes over the tenth triple, at index 27; with fewer than ten
		// triples (or a rank past the list) the player's triple is added after the last one.
		if (myrank < 1 || myrank > 10 || myrank * 3 > top.Length)
			{
				// Example: 4 triples (12 fields) and rank 25 give last = 5. The array grows to 15
				// and fields 12–14 hold the player.
				int last = Math.Min (10, top.Length / 3 + 1);
				Array.Resize (ref top, Math.Max (top.Length, last * 3));
				top [(last-1) * 3] = "";
				top [(last-1) * 3 + 1] = user [1];
				top [(last-1) * 3 + 2] = user [2];
			}
		else
			{
				// Rank 3 blanks index 6, the score field of the player's own triple, keeping the
				// server's name and location.
				top [(myrank-1) * 3] = "";
			}
		return top;
	}

	//----------------------------------------
	/// 前回作成したコントロールの削除
	public void removeControls()
	{
		// Destroys the rows but leaves them in the list; ShowRanking clears it next.
		foreach(Gui.Controls.Canvas row in this.rankingRows){
			row.Destroy ();
		}
	}

	//----------------------------------------
	sealed class webRanking
	{
		internal string url;
		internal StateGameRaceRanking raceRanking;
		public webRanking()
		{
		}
		/// <summary>
		/// Signature matches the button's OnClick so it can be assigned directly; it opens the URL
		/// built in OnEnter.
		/// </summary>
		internal void showWebView(Magic.Gui.Unity.Controls.Button button)
		{
			this.raceRanking.PushState<WebViewPluginManager>().OpenUrl(url);
		}
	}
}
