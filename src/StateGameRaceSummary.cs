/*
 * Builds the end-of-race summary screen. On entry it takes the live skier's race, the fastest
 * ghost kept by the race-finished state and the stored personal best for the mode, track and
 * weather, then picks a title and fills six rows of checkpoint times. Personal best lists hold six
 * cumulative times, and index 5 is the final time; a new best is written back and saved through
 * the user config manager. When isTimeBomb holds, only the final row's totals are shown and a
 * higher time counts as better. In the other modes each row shows cumulative time and sector split
 * for own, ghost and best, with coloured differences.
 */
using System;
using System.Collections.Generic;
using Appearance;
using Cameras;
using Game;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Racing;
using UnityEngine;
using Utilities;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameRaceSummary : StateGameMenuBar
{
	public Canvas CanvasSummary;

	public Label LabelTitle;

	/// <summary>
	/// Six rows follow, one per checkpoint: Time is own cumulative time, Sector own split, Ghost
	/// and SectorGH the same for the ghost, Diff own minus ghost, and PB, SectorPB and DiffPB the
	/// same against the personal best.
	/// </summary>
	public Label LabelTime1;

	public Label LabelSector1;

	public Label LabelGhost1;

	public Label LabelSectorGH1;

	public Label LabelDiff1;

	public Label LabelPB1;

	public Label LabelSectorPB1;

	public Label LabelDiffPB1;

	public Label LabelTime2;

	public Label LabelSector2;

	public Label LabelGhost2;

	public Label LabelSectorGH2;

	public Label LabelDiff2;

	public Label LabelPB2;

	public Label LabelSectorPB2;

	public Label LabelDiffPB2;

	public Label LabelTime3;

	public Label LabelSector3;

	public Label LabelGhost3;

	public Label LabelSectorGH3;

	public Label LabelDiff3;

	public Label LabelPB3;

	public Label LabelSectorPB3;

	public Label LabelDiffPB3;

	public Label LabelTime4;

	public Label LabelSector4;

	public Label LabelGhost4;

	public Label LabelSectorGH4;

	public Label LabelDiff4;

	public Label LabelPB4;

	public Label LabelSectorPB4;

	public Label LabelDiffPB4;

	public Label LabelTime5;

	public Label LabelSector5;

	public Label LabelGhost5;

	public Label LabelSectorGH5;

	public Label LabelDiff5;

	public Label LabelPB5;

	public Label LabelSectorPB5;

	public Label LabelDiffPB5;

	public Label LabelTime6;

	public Label LabelSector6;

	public Label LabelGhost6;

	public Label LabelSectorGH6;

	public Label LabelDiff6;

	public Label LabelPB6;

	public Label LabelSectorPB6;

	public Label LabelDiffPB6;

	private bool isPB;

	private RaceGhostData ghostRaceData;

	private RaceGhostData ownRaceData;

	/// <summary>
	/// Six-entry personal best list, or null until OnEnter loads it; once set it is kept for later
	/// entries. A value of zero or less at index 5 means no best is stored.
	/// </summary>
	public List<int> pbData;

	private ModeGameRace modeGameRace;

	/// <summary>
	/// Cleared in OnExit, so a callback registered during one visit is dropped when the state is
	/// left.
	/// </summary>
	public Action CallbackFinishedAnimation;

	public StateGameRaceSummary()
	{
		pbData = null;
	}

	public override void OnExit()
	{
		CallbackFinishedAnimation = null;
		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		// A pending notification is shown once as a message pushed from the race-finished state;
		// resetting the key keeps it from appearing again on the next entry.
		string notification = PlayerPrefs.GetString("notification");
		if (!string.IsNullOrEmpty(notification))
		{
			State.FetchOrCreate<StateGameMobileRaceFinished>().PushState<MyStateMessage>().Text.Text = notification;
			PlayerPrefs.SetString("notification", null);
		}
		modeGameRace = State.FetchOrCreate<ModeGameRace>();
		// Reset first so that, without a live skier, both stay null and the method returns after
		// the title with every row left blank.
		ownRaceData = null;
		ghostRaceData = null;
		if (modeGameRace.RaceWorld != null && modeGameRace.RaceWorld.getLiveSkier() != null)
		{
			ownRaceData = modeGameRace.RaceWorld.getLiveSkier().Race;
			ghostRaceData = State.FetchOrCreate<StateGameRaceFinished>().fastestGhost;
			// Loaded only while null, so a list already assigned by other code is used as it is.
			if (pbData == null)
			{
				pbData = getPersonalBest();
			}
		}
		SetGuiLayout(GuiReader.ReadRoot(this, "StateGameRaceSummary"));
		string title = Localizer.Translate("StateGameRaceSummary.Finished");
		if (ownRaceData != null)
		{
			// Computed before the title is picked; a rewound race takes precedence, so it gets the
			// rewind title and never saves a new best even when faster.
			isPB = checkPersonalBest();
			if (ownRaceData.FirstLap.raceData.isRewinded())
			{
				title = Localizer.Translate("StateGameRaceSummary.Rewinded");
			}
			else if (isPB)
			{
				setPersonalBest();
				title = Localizer.Translate("StateGameRaceSummary.PersonalBest");
			}
			else if (pbData[5] > 0)
			{
				// Appends the stored best to the default title, formatted by
				// ModeGameRace.FormatTime.
				title = title + " (pb: " + ModeGameRace.FormatTime(pbData[5]) + ")";
			}
		}
		LabelTitle.Text = title;
		// Without own data the rows stay empty.
		if (ownRaceData == null)
		{
			return;
		}
		// Time-bomb results have no per-checkpoint data worth showing, and their stored best is
		// zeros except index 5, so only row 6 is filled.
		if (isTimeBomb())
		{
			LabelTime6.Text = ModeGameRace.FormatTime(ownRaceData.TotalFinalTime());
			if (ghostRaceData != null)
			{
				LabelGhost6.Text = ModeGameRace.FormatTime(ghostRaceData.TotalFinalTime());
			}
			if (pbData[5] > 0)
			{
				LabelPB6.Text = ModeGameRace.FormatTime(pbData[5]);
			}
		}
		else
		{
			makeSummary();
		}
	}

	/// <summary>
	/// The config key joins game mode, track and weather with no separator; setPersonalBest builds
	/// the same key, so both must stay in step.
	/// </summary>
	private List<int> getPersonalBest()
	{
		RaceKey raceKey = ownRaceData.Settings;
		string key = string.Concat(raceKey.gameMode, raceKey.track, raceKey.weather);
		return State.FetchOrCreate<UserConfigManager>().Config.GetPersonalBest(key);
	}

	/// <summary>
	/// Reads pbData[5], so pbData must be non-null with at least six entries. True when no best is
	/// stored yet or the final time beats it under isBetter's rule.
	/// </summary>
	private bool checkPersonalBest()
	{
		if (pbData[5] <= 0 || isBetter(ownRaceData.TotalFinalTime(), pbData[5]))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Normal modes store the first lap's checkpoint list itself; time-bomb modes store five zeros
	/// followed by the total, which keeps index 5 as the final time in both shapes. The config is
	/// saved at once.
	/// </summary>
	private void setPersonalBest()
	{
		RaceKey raceKey = ownRaceData.Settings;
		string key = string.Concat(raceKey.gameMode, raceKey.track, raceKey.weather);
		List<int> value;
		if (!isTimeBomb())
		{
			value = ownRaceData.raceData[0].checkPointList;
		}
		else
		{
			List<int> list = new List<int>();
			list.Add(0);
			list.Add(0);
			list.Add(0);
			list.Add(0);
			list.Add(0);
			list.Add(ownRaceData.TotalFinalTime());
			value = list;
		}
		State.FetchOrCreate<UserConfigManager>().Config.SetPersonalBest(key, value);
		State.FetchOrCreate<UserConfigManager>().save();
	}

	/// <summary>
	/// Creates a SkiPlayer for the current game mode only to read its status kind; Unknown marks
	/// this mode.
	/// </summary>
	private bool isTimeBomb()
	{
		if (SkiPlayer.Create(State.FetchOrCreate<ModeGameRace>().CurrentGameMode, string.Empty, null).GetStatusKind() == SkiPlayer.StatusKind.Unknown)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Example: time 61000 against reference 62000 is better in normal modes (lower wins) but not
	/// in the time-bomb modes (higher wins).
	/// </summary>
	private bool isBetter(int time, int reference)
	{
		if (SkiPlayer.Create(State.FetchOrCreate<ModeGameRace>().CurrentGameMode, string.Empty, null).GetStatusKind() == SkiPlayer.StatusKind.Unknown)
		{
			return time > reference;
		}
		return time < reference;
	}

	/// <summary>
	/// Takes the non-live skier with the lowest total final time; the 99999999 start value means a
	/// ghost only counts below it.
	/// </summary>
	private RaceGhostData getFastestGhost()
	{
		RaceGhostData raceGhostData = null;
		int bestTime = 99999999;
		foreach (SkierPhysic skier in modeGameRace.RaceWorld.GetSkiers())
		{
			if (!skier.isLiveSkier)
			{
				RaceGhostData race = skier.Race;
				int time = race.TotalFinalTime();
				if (time < bestTime)
				{
					bestTime = time;
					raceGhostData = race;
				}
			}
		}
		if (raceGhostData == null)
		{
			bool noGhostFound;
			XmlGameOfflineProfile.GhostDataPair trainingGhostForRacing = XmlGameOfflineProfile.GetTrainingGhostForRacing(modeGameRace.CurrentTrackName, modeGameRace.CurrentWeather, modeGameRace.CurrentGameMode, out noGhostFound);
			// The stored training ghost is used only when it loads, has version 5 and carries a
			// timestamp different from the player's own race, so the player's own run is not
			// picked as the ghost.
			if (trainingGhostForRacing != null && RaceGhostData.TryLoad(trainingGhostForRacing.Data, out var loadedGhost) && loadedGhost.Version == 5 && ownRaceData.timestamp != loadedGhost.timestamp)
			{
				raceGhostData = loadedGhost;
			}
		}
		return raceGhostData;
	}

	/// <summary>
	/// Each array needs at least six cumulative checkpoint times. A zero ghost or best entry leaves
	/// that row's ghost or best labels untouched and blank.
	/// </summary>
	private void fillRows(int[] ownTimes, int[] ghostTimes, int[] pbTimes)
	{
		// The first sector split equals the cumulative time because there is no earlier
		// checkpoint.
		int ownTime = ownTimes[0];
		LabelTime1.Text = ModeGameRace.FormatTime(ownTime);
		LabelSector1.Text = convertSectorTime(ownTime);
		int ghostTime = default(int);
		int ownPrev = default(int);
		int ghostPrev = default(int);
		int pbTime = default(int);
		if (pbTimes[0] != 0)
		{
			pbTime = pbTimes[0];
			LabelPB1.Text = ModeGameRace.FormatTime(pbTime);
			LabelSectorPB1.Text = convertSectorTime(pbTime);
			// Negative means own is ahead: own 30500 against best 31000 gives -500 and a green
			// label.
			LabelDiffPB1.Text = ModeGameRace.FormatTimeDifference(ownTime - pbTime);
			setColor(LabelDiffPB1, ownTime, pbTime);
		}
		if (ghostTimes[0] != 0)
		{
			ghostTime = ghostTimes[0];
			LabelGhost1.Text = ModeGameRace.FormatTime(ghostTime);
			LabelSectorGH1.Text = convertSectorTime(ghostTime);
			LabelDiff1.Text = ModeGameRace.FormatTimeDifference(ownTime - ghostTime);
			setColor(LabelDiff1, ownTime, ghostTime);
		}
		setColorSector(LabelSector1, LabelSectorGH1, LabelSectorPB1, ownTime, ghostTime, pbTime);
		ownTime = ownTimes[1];
		ownPrev = ownTimes[0];
		LabelTime2.Text = ModeGameRace.FormatTime(ownTime);
		// Splits come from consecutive cumulative times: 30500 then 62000 gives 31500, shown as
		// "31.500".
		LabelSector2.Text = convertSectorTime(ownTime - ownPrev);
		int pbPrev = default(int);
		if (pbTimes[1] != 0)
		{
			pbTime = pbTimes[1];
			pbPrev = pbTimes[0];
			LabelPB2.Text = ModeGameRace.FormatTime(pbTime);
			LabelSectorPB2.Text = convertSectorTime(pbTime - pbPrev);
			LabelDiffPB2.Text = ModeGameRace.FormatTimeDifference(ownTime - pbTime);
			setColor(LabelDiffPB2, ownTime, pbTime);
		}
		if (ghostTimes[1] != 0)
		{
			ghostTime = ghostTimes[1];
			ghostPrev = ghostTimes[0];
			LabelGhost2.Text = ModeGameRace.FormatTime(ghostTime);
			LabelSectorGH2.Text = convertSectorTime(ghostTime - ghostPrev);
			LabelDiff2.Text = ModeGameRace.FormatTimeDifference(ownTime - ghostTime);
			setColor(LabelDiff2, ownTime, ghostTime);
		}
		// Sector colours compare splits, not cumulative times.
		setColorSector(LabelSector2, LabelSectorGH2, LabelSectorPB2, ownTime - ownPrev, ghostTime - ghostPrev, pbTime - pbPrev);
		ownTime = ownTimes[2];
		ownPrev = ownTimes[1];
		LabelTime3.Text = ModeGameRace.FormatTime(ownTime);
		LabelSector3.Text = convertSectorTime(ownTime - ownPrev);
		if (pbTimes[2] != 0)
		{
			pbTime = pbTimes[2];
			pbPrev = pbTimes[1];
			LabelPB3.Text = ModeGameRace.FormatTime(pbTime);
			LabelSectorPB3.Text = convertSectorTime(pbTime - pbPrev);
			LabelDiffPB3.Text = ModeGameRace.FormatTimeDifference(ownTime - pbTime);
			setColor(LabelDiffPB3, ownTime, pbTime);
		}
		if (ghostTimes[2] != 0)
		{
			ghostTime = ghostTimes[2];
			ghostPrev = ghostTimes[1];
			LabelGhost3.Text = ModeGameRace.FormatTime(ghostTime);
			LabelSectorGH3.Text = convertSectorTime(ghostTime - ghostPrev);
			LabelDiff3.Text = ModeGameRace.FormatTimeDifference(ownTime - ghostTime);
			setColor(LabelDiff3, ownTime, ghostTime);
		}
		setColorSector(LabelSector3, LabelSectorGH3, LabelSectorPB3, ownTime - ownPrev, ghostTime - ghostPrev, pbTime - pbPrev);
		ownTime = ownTimes[3];
		ownPrev = ownTimes[2];
		LabelTime4.Text = ModeGameRace.FormatTime(ownTime);
		LabelSector4.Text = convertSectorTime(ownTime - ownPrev);
		if (pbTimes[3] != 0)
		{
			pbTime = pbTimes[3];
			pbPrev = pbTimes[2];
			LabelPB4.Text = ModeGameRace.FormatTime(pbTime);
			LabelSectorPB4.Text = convertSectorTime(pbTime - pbPrev);
			LabelDiffPB4.Text = ModeGameRace.FormatTimeDifference(ownTime - pbTime);
			setColor(LabelDiffPB4, ownTime, pbTime);
		}
		if (ghostTimes[3] != 0)
		{
			ghostTime = ghostTimes[3];
			ghostPrev = ghostTimes[2];
			LabelGhost4.Text = ModeGameRace.FormatTime(ghostTime);
			LabelSectorGH4.Text = convertSectorTime(ghostTime - ghostPrev);
			LabelDiff4.Text = ModeGameRace.FormatTimeDifference(ownTime - ghostTime);
			setColor(LabelDiff4, ownTime, ghostTime);
		}
		setColorSector(LabelSector4, LabelSectorGH4, LabelSectorPB4, ownTime - ownPrev, ghostTime - ghostPrev, pbTime - pbPrev);
		ownTime = ownTimes[4];
		ownPrev = ownTimes[3];
		LabelTime5.Text = ModeGameRace.FormatTime(ownTime);
		LabelSector5.Text = convertSectorTime(ownTime - ownPrev);
		if (pbTimes[4] != 0)
		{
			pbTime = pbTimes[4];
			pbPrev = pbTimes[3];
			LabelPB5.Text = ModeGameRace.FormatTime(pbTime);
			LabelSectorPB5.Text = convertSectorTime(pbTime - pbPrev);
			LabelDiffPB5.Text = ModeGameRace.FormatTimeDifference(ownTime - pbTime);
			setColor(LabelDiffPB5, ownTime, pbTime);
		}
		if (ghostTimes[4] != 0)
		{
			ghostTime = ghostTimes[4];
			ghostPrev = ghostTimes[3];
			LabelGhost5.Text = ModeGameRace.FormatTime(ghostTime);
			LabelSectorGH5.Text = convertSectorTime(ghostTime - ghostPrev);
			LabelDiff5.Text = ModeGameRace.FormatTimeDifference(ownTime - ghostTime);
			setColor(LabelDiff5, ownTime, ghostTime);
		}
		setColorSector(LabelSector5, LabelSectorGH5, LabelSectorPB5, ownTime - ownPrev, ghostTime - ghostPrev, pbTime - pbPrev);
		ownTime = ownTimes[5];
		ownPrev = ownTimes[4];
		// Row 6 holds the final time.
		LabelTime6.Text = ModeGameRace.FormatTime(ownTime);
		LabelSector6.Text = convertSectorTime(ownTime - ownPrev);
		if (pbTimes[5] != 0)
		{
			pbTime = pbTimes[5];
			pbPrev = pbTimes[4];
			LabelPB6.Text = ModeGameRace.FormatTime(pbTime);
			LabelSectorPB6.Text = convertSectorTime(pbTime - pbPrev);
			LabelDiffPB6.Text = ModeGameRace.FormatTimeDifference(ownTime - pbTime);
			setColor(LabelDiffPB6, ownTime, pbTime);
		}
		if (ghostTimes[5] != 0)
		{
			ghostTime = ghostTimes[5];
			ghostPrev = ghostTimes[4];
			LabelGhost6.Text = ModeGameRace.FormatTime(ghostTime);
			LabelSectorGH6.Text = convertSectorTime(ghostTime - ghostPrev);
			LabelDiff6.Text = ModeGameRace.FormatTimeDifference(ownTime - ghostTime);
			setColor(LabelDiff6, ownTime, ghostTime);
		}
		setColorSector(LabelSector6, LabelSectorGH6, LabelSectorPB6, ownTime - ownPrev, ghostTime - ghostPrev, pbTime - pbPrev);
	}

	/// <summary>
	/// Smaller counts as better: green when own is smaller, red when larger, and no colour is set
	/// when equal.
	/// </summary>
	private static void setColor(Label label, int own, int ghost)
	{
		if (own != ghost)
		{
			if (own < ghost)
			{
				label.TextColor(new Color(0.1f, 1f, 0.1f));
			}
			else
			{
				label.TextColor(new Color(1f, 0.1f, 0.1f));
			}
		}
	}

	/// <summary>
	/// Zero means no time and becomes 99999999, so it can never be fastest and is excluded from
	/// slowest. Example: own 31500, ghost 0, best 32000 makes own green, best red and ghost blue;
	/// if all three are equal, all are green.
	/// </summary>
	private static void setColorSector(Label labelOwn, Label labelGH, Label labelPB, int own, int ghost, int pb)
	{
		Color red = new Color(1f, 0.1f, 0.1f);
		Color green = new Color(0.1f, 1f, 0.1f);
		Color blue = new Color(0.1f, 0.5f, 1f);
		if (ghost == 0)
		{
			ghost = 99999999;
		}
		if (pb == 0)
		{
			pb = 99999999;
		}
		int fastest = own;
		if (fastest > ghost)
		{
			fastest = ghost;
		}
		if (fastest > pb)
		{
			fastest = pb;
		}
		int slowest = own;
		if (slowest < ghost && ghost < 99999999)
		{
			slowest = ghost;
		}
		if (slowest < pb && pb < 99999999)
		{
			slowest = pb;
		}
		labelOwn.TextColor((own == fastest) ? green : ((own == slowest) ? red : blue));
		labelGH.TextColor((ghost == fastest) ? green : ((ghost == slowest) ? red : blue));
		labelPB.TextColor((pb == fastest) ? green : ((pb == slowest) ? red : blue));
	}

	/// <summary>
	/// Milliseconds are shown as seconds with three decimals under the current culture: 5250 gives
	/// "05.250" and -500 gives "-00.500".
	/// </summary>
	public static string convertSectorTime(int milliseconds)
	{
		return (milliseconds / 1000f).ToString("00.000");
	}

	private void makeSummary()
	{
		int[] ownTimes = ownRaceData.raceData[0].checkPointList.ToArray();
		// A missing ghost becomes six zeros, which leaves every ghost column blank.
		int[] ghostTimes = ((ghostRaceData != null) ? ghostRaceData.raceData[0].checkPointList.ToArray() : new int[6]);
		int[] pbTimes = pbData.ToArray();
		fillRows(ownTimes, ghostTimes, pbTimes);
	}
}
