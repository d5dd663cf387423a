using System;
using System.Collections.Generic;
using System.Linq;
using Appearance;
using Cameras;
using Game;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

public class RaceTests
{
    /// <summary>Each frame, as the race mode drives a race: the live skier's controls recorded for its frame, then
    /// the world.</summary>
    private sealed class RaceDriver : MonoBehaviour
    {
        public RaceWorld World;

        public void Update()
        {
            SkierPhysic live = World.getLiveSkier();
            State.FetchOrCreate<ModeGameRace>().LiveControls.Update(ref live.Race.FirstLap.raceData, live.currentFrame);
            World.Update();
        }
    }

    /// <summary>A new recording (one lap on lane 0) with the race's settings.</summary>
    internal static RaceGhostData NewRun(GameMode mode)
    {
        RaceGhostData data = new RaceGhostData();
        data.raceData.Add(new RaceLapData());
        data.SetSettings(new RaceKey(mode, "Track01", Weather.SUN));
        data.SkiSetup = new Racing.ReplayHeader { nick = "Skier" };
        return data;
    }

    /// <summary>The game at its menu, then the race set up on Track01's level through RaceWorld as the race mode
    /// does it: the world, the live skier and the ghosts, the live controls, the skiers started, the HUD and (after
    /// one frame) the camera free; each frame then records the controls and steps the world.</summary>
    internal static RaceWorld StartRace(GameHost host, GameMode mode, params RaceGhostData[] ghosts)
    {
        host.Reach<StateGameMenuMain>();
        ModeGameRace race = State.FetchOrCreate<ModeGameRace>();
        race.CurrentTrackName = "Track01";
        race.CurrentWeather = Weather.SUN;
        race.CurrentGameMode = mode;
        Application.LoadLevel("Track01");
        RaceWorld world = new RaceWorld("Track01", mode);
        race.RaceWorld = world;
        world.InitPhysicTrack();
        world.InitWorld(GameObject.Find("World"));
        Assert.Equal(0, world.CreateSkier(NewRun(mode), false));
        foreach (RaceGhostData ghost in ghosts)
            world.CreateSkier(ghost, true);
        race.LiveControls = new RaceControls.ControlSchemeSelector();
        world.StartSkiers();
        State.FetchOrCreate<Hud>().initHud();
        ControlNode.Instance.AddChild(State.FetchOrCreate<Hud>());
        new GameObject("RaceDriver").AddComponent<RaceDriver>().World = world;
        EngineHost.RunFrame();
        world.SetCameraLocked(true);
        Assert.Equal(1 + ghosts.Length, world.GetSkiers().Count);
        return world;
    }

    internal static SkierBase.SkierStatus Status(SkierPhysic skier)
    {
        return skier.GetStatus();
    }

    private static bool Finished(SkierPhysic skier)
    {
        return Status(skier) >= SkierBase.SkierStatus.FINISHED;
    }

    // Job 1: the world is built (track physics, lane, gates, crash map), the live skier and a ghost stand at
    // the start and start; a track without data gives up the race as the code says.
    [Fact]
    public void WorldIsBuiltWithLiveSkierAndGhostOnTheStart()
    {
        using (GameHost host = new GameHost())
        {
            RaceWorld world = StartRace(host, GameMode.DEFAULT, NewRun(GameMode.DEFAULT));
            Assert.True(world.IsWorldInitialized);
            Assert.Equal(1, world.GetLaneCount());
            Assert.Equal("CrashMap", world.CrashMap.Name);
            Assert.Equal(6, world.checkpoints.Count);
            SkierPhysic live = world.getLiveSkier();
            Assert.Equal(2, world.GetSkiers().Count);
            Assert.NotNull(GameObject.Find("SkierLive_0"));
            Assert.NotNull(GameObject.Find("SkierGhost_1"));
            Assert.Equal(5, live.GetData().Flags.Count);
            Assert.InRange(live.TrackDistance(), 2.0, 2.5);
            Assert.All(world.GetSkiers(), s => Assert.Equal(SkierBase.SkierStatus.STARTING, Status(s)));
            Assert.InRange(live.GetPosition().Y, -1.0, 0.0);

            RaceWorld missing = new RaceWorld("NoSuchTrack", GameMode.DEFAULT);
            missing.InitPhysicTrack();
            Assert.Null(missing.GetTrackPhysics());
            Assert.Null(missing.FinishCurves);
            Assert.Contains(EngineHost.Log, l => l.Contains("Init track curve failed."));
            Assert.Contains(EngineHost.Log, l => l.Contains("could not be started"));
        }
    }

    // Job 2: steering recorded from the tilt scheme turns the skier; a touch brakes; it slides down under
    // the board physics, passes the gates and checkpoints and finishes; speed, jump and distance are counted.
    [Fact]
    public void SkierSkisTheRunWithRecordedSteeringAndFinishes()
    {
        using (GameHost host = new GameHost())
        {
            RaceWorld world = StartRace(host, GameMode.DEFAULT);
            SkierPhysic live = world.getLiveSkier();
            Replay.KeyEventStream events = live.Race.FirstLap.raceData;
            host.RunUntil(() => live.CurrentTime() > 3.2, 200);
            double speedBefore = live.Speed();
            EngineHost.Click(640, 320);
            Assert.True(live.Speed() < speedBefore + 0.1, "a touch brakes");
            EngineHost.Tilt(new Vector3(0.5f, 0f, 0f));
            host.RunUntil(() => false, 20);
            double x = live.GetPosition().X;
            EngineHost.Tilt(new Vector3(-0.5f, 0f, 0f));
            host.RunUntil(() => false, 25);
            EngineHost.Tilt(Vector3.zero);
            Assert.True(x > 0.3, "steered right to " + x);
            Assert.True(host.RunUntil(() => Finished(live), 1500), Status(live) + " at " + live.TrackDistance());
            RaceLapData lap = live.Race.FirstLap;
            Assert.Equal(6, lap.checkPointList.Count);
            Assert.Equal(lap.checkPointList.Last(), lap.finalTime);
            Assert.InRange(lap.finalTime, 20000, 60000);
            Assert.Equal(5, live.GetData().GetFlagsPassed());
            Assert.Equal(0, lap.crashCounter);
            Assert.True(lap.maxSpeed > 15000 && lap.maxJumpDistance > 5000 && lap.distance >= 470, lap.ToString());
            int steer = 0, brake = 0;
            events.moveEventBackward(0);
            for (int frame = 0; frame <= live.currentFrame; frame++)
            {
                int type, value;
                while (events.readEvent(frame, out type, out value))
                {
                    steer += type == 0 && value > 0 ? 1 : 0;
                    brake += type == 1 && value < 0 ? 1 : 0;
                }
            }
            Assert.True(steer > 0 && brake > 0, "steer " + steer + " brake " + brake);
            Assert.True(host.RunUntil(() => Status(live) == SkierBase.SkierStatus.FINISHANIMATION, 200));
        }
    }

    // Job 3: leaving the crash map crashes the skier (ragdoll on, crash counted) and the restart puts it
    // back on the lane 20 behind; a missed gate sends it back before the gate to try again.
    [Fact]
    public void CrashMapCrashAndMissedGateSendTheSkierBack()
    {
        using (GameHost host = new GameHost())
        {
            RaceWorld world = StartRace(host, GameMode.DEFAULT);
            SkierPhysic live = world.getLiveSkier();
            host.RunUntil(() => live.CurrentTime() > 3.2, 200);
            EngineHost.Tilt(new Vector3(0.5f, 0f, 0f));
            Assert.True(host.RunUntil(() => Status(live) == SkierBase.SkierStatus.CRASHING, 200));
            Assert.InRange(live.GetPosition().X, 14.0, 20.0);
            double crashedAt = live.TrackDistance();
            EngineHost.Tilt(Vector3.zero);
            EngineHost.RunFrame();
            Assert.True(live.GetIsRagdollActive(), "ragdoll on");
            Assert.False(live.ModelInstance.GetComponentInChildren<Rigidbody>().isKinematic);
            Assert.Equal(1, live.Race.FirstLap.crashCounter);
            Assert.Contains(live.GetData().PassEvents, e => e is EventVibrate);
            Assert.True(host.RunUntil(() => Status(live) == SkierBase.SkierStatus.RACING, 200));
            Assert.False(live.GetIsRagdollActive(), "ragdoll off");
            Assert.Equal(0.0, live.GetPosition().X, 6);
            Assert.InRange(live.TrackDistance(), crashedAt - 20.5, crashedAt - 19.5);

            // Round the first gate on its right: steer out, straighten, and pass beside it.
            EngineHost.Tilt(new Vector3(0.5f, 0f, 0f));
            host.RunUntil(() => live.GetPosition().X > 5.0, 200);
            EngineHost.Tilt(new Vector3(-0.5f, 0f, 0f));
            host.RunUntil(() => live.Velocity().X < 0.5, 200);
            EngineHost.Tilt(Vector3.zero);
            Assert.True(host.RunUntil(() => live.GetPosition().Z > 61.0, 100));
            Assert.True(live.GetPosition().X > 4.0, "beside the gate at " + live.GetPosition());
            Assert.True(host.RunUntil(() => live.GetPosition().X == 0.0, 60), "not sent back");
            double gate = live.GetData().Flags[0].Spacing;
            Assert.InRange(live.TrackDistance(), gate - 20.5, gate - 19.5);
            Assert.Equal(0, live.GetData().GetFlagsPassed());
            Assert.True(host.RunUntil(() => live.GetData().GetFlagsPassed() == 1, 300));
            Assert.Equal(1, live.Race.FirstLap.crashCounter);
        }
    }

    // Job 3: a hut on the lane is hit by the look-ahead ray and crashes the skier.
    [Fact]
    public void HutOnTheLaneCrashesTheSkier()
    {
        string hut = "mesh trackColl 5\nquad 1 -3 -20 45 3 -20 45 3 0 45 -3 0 45\n";
        using (GameHost host = new GameHost(data => System.IO.File.AppendAllText(System.IO.Path.Combine(data, "Resources", "Tracks", "Track01.txt"), hut)))
        {
            RaceWorld world = StartRace(host, GameMode.DEFAULT);
            SkierPhysic live = world.getLiveSkier();
            Assert.True(host.RunUntil(() => Status(live) == SkierBase.SkierStatus.CRASHING, 400));
            Assert.InRange(live.GetPosition().Z, 38.0, 45.0);
            Assert.InRange(live.GetPosition().X, -1.0, 1.0);
        }
    }

    // Job 4: the mode chosen for the race makes its own rules: time attack counts down from the
    // configured start and adds a bonus per checkpoint until the time runs out; rowdy judges no gates;
    // extreme ice skis faster than a plain race.
    [Fact]
    public void MiniModesMakeTheirOwnRules()
    {
        double plainDistance;
        using (GameHost host = new GameHost())
        {
            SkierPhysic live = StartRace(host, GameMode.DEFAULT).getLiveSkier();
            host.RunUntil(() => false, 300);
            plainDistance = live.TrackDistance();
        }
        using (GameHost host = new GameHost())
        {
            SkierPhysic live = StartRace(host, GameMode.MINIMODE_EXTREMEICE).getLiveSkier();
            Assert.IsType<ReactionTimeMode>(live.GetData());
            host.RunUntil(() => false, 300);
            Assert.True(live.TrackDistance() > plainDistance + 5.0, live.TrackDistance() + " against " + plainDistance);
        }
        using (GameHost host = new GameHost())
        {
            SkierPhysic live = StartRace(host, GameMode.MINIMODE_ROWDY).getLiveSkier();
            Assert.IsType<ContinuousMode>(live.GetData());
            Assert.True(host.RunUntil(() => live.GetPosition().Z > 130.0, 600));
            Assert.Equal(0, live.GetData().GetFlagsPassed());
        }
        using (GameHost host = new GameHost())
        {
            SkierPhysic live = StartRace(host, GameMode.MINIMODE_TIMEATTACK).getLiveSkier();
            Assert.IsType<TimeAttackMode>(live.GetData());
            host.RunUntil(() => false, 30);
            Assert.InRange(live.GetData().LastTime, 8.5, 10.0);
            Assert.True(host.RunUntil(() => Finished(live), 600), live.GetData().LastTime.ToString());
            EventAddBonusTime bonus = live.GetData().PassEvents.OfType<EventAddBonusTime>().Single();
            Assert.InRange(bonus.bonusTime, 2.5f, 3.0f);
            Assert.InRange(live.Race.FirstLap.finalTime, 12000, 13500);
            Assert.Single(live.Race.FirstLap.checkPointList);
        }
    }

    // Job 5: the recorded run replayed as a ghost takes the same path and time, and a rewind to a
    // snapshot puts every skier back to its state at that frame, after which the ghost goes on alike.
    [Fact]
    public void ReplayedRunTakesTheSamePathAndRewindRestoresEverySkier()
    {
        Dictionary<int, Geometry.Vector3D> path = new Dictionary<int, Geometry.Vector3D>();
        RaceGhostData recorded;
        int finalTime;
        using (GameHost host = new GameHost())
        {
            RaceWorld world = StartRace(host, GameMode.DEFAULT);
            SkierPhysic live = world.getLiveSkier();
            for (int frame = 0; frame < 1500 && !Finished(live); frame++)
            {
                EngineHost.Tilt(new Vector3(frame > 100 && frame < 115 ? 0.3f : frame >= 115 && frame < 128 ? -0.3f : 0f, 0f, 0f));
                EngineHost.RunFrame();
                path[live.currentFrame] = live.GetPosition();
            }
            host.RunUntil(() => false, 10);
            world.RecordReplayEnd();
            recorded = live.Race;
            finalTime = recorded.FirstLap.finalTime;
            Assert.True(finalTime > 0);
        }
        using (GameHost host = new GameHost())
        {
            RaceWorld world = StartRace(host, GameMode.DEFAULT, recorded);
            SkierPhysic ghost = world.GetSkiers()[1];
            SkierPhysic live = world.getLiveSkier();
            Dictionary<int, Geometry.Vector3D> livePath = new Dictionary<int, Geometry.Vector3D>();
            int compared = 0;
            Action follow = () =>
            {
                EngineHost.RunFrame();
                Assert.Equal(path[ghost.currentFrame], ghost.GetPosition());
                livePath[live.currentFrame] = live.GetPosition();
                compared++;
            };
            while (ghost.currentFrame < 200)
            {
                follow();
            }
            Assert.True(world.gotoSnapShot(2));
            Assert.Equal(120, ghost.currentFrame);
            Assert.Equal(120, live.currentFrame);
            Assert.Equal(120, world.GetRaceClock().Frame);
            Assert.Equal(path[120], ghost.GetPosition());
            Assert.Equal(livePath[120], live.GetPosition());
            Assert.True(live.Race.FirstLap.raceData.isRewinded());
            while (!Finished(ghost))
            {
                follow();
            }
            Assert.True(compared > 900);
            Assert.Equal(finalTime, ghost.Race.FirstLap.finalTime);
            Assert.DoesNotContain(EngineHost.Log, l => l.Contains("asynchron"));
        }
    }

    // Job 6: the camera follows the live skier behind and above, holds still while locked and catches up after,
    // switches to the crash camera (looking at the skier from its distance range) while it crashes and back
    // after; first person sits at the head and hides the body; the shadow blob and the racing line follow the
    // skier; a ghost close to it fades out, a far one is opaque.
    [Fact]
    public void CamerasShadowLineAndGhostFollowTheSkier()
    {
        using (GameHost host = new GameHost())
        {
            RaceWorld world = StartRace(host, GameMode.DEFAULT, NewRun(GameMode.DEFAULT));
            world.ApplyGhostTargets();
            SkierPhysic live = world.getLiveSkier();
            Transform camera = world.CameraObject.transform;
            host.RunUntil(() => false, 100);
            Vector3 skier = live.GetPosition().ToVector3();
            Assert.InRange(skier.z - camera.position.z, 3f, 8f);
            Assert.InRange(camera.position.y - skier.y, 1f, 6f);
            Assert.True(Vector3.Dot(camera.forward, Vector3.forward) > 0.5f);

            DecalMesh blobs = (DecalMesh)GameObject.Find("ShadowBlobs (DecalMesh)").GetComponent(typeof(DecalMesh));
            Vector3[] blob = blobs.Decals[0].Vertices.ToArray();
            Vector3 blobCentre = (blob[0] + blob[2]) * 0.5f;
            Assert.InRange(Vector3.Distance(blobCentre, skier), 0f, 1f);
            DecalBuilder line = ((DecalMesh)GameObject.Find("RacingLines (DecalMesh)").GetComponent(typeof(DecalMesh))).Decals.Last();
            Assert.InRange(Vector3.Distance(line.Vertices[line.VertexCount - 1], skier), 0f, 1.5f);
            Assert.Contains(line.Vertices, v => v.z < skier.z - 10f);
            // A caster switched off and on again (a skier hidden and shown) lays its blob again.
            int blobCount = blobs.Decals.Count;
            ShadowBlobCaster caster = live.ModelInstance.GetComponentInChildren<ShadowBlobCaster>();
            caster.enabled = false;
            caster.enabled = true;
            host.RunUntil(() => false, 2);
            Assert.Equal(blobCount, blobs.Decals.Count);

            GameObject ghostModel = GameObject.Find("SkierGhost_1").transform.Find("Ghost").gameObject;
            Assert.Equal(0f, ghostModel.GetComponent<GhostAlphaBlender>().Alpha);
            Assert.False(ghostModel.GetComponent<Renderer>().enabled);

            world.SetCameraLocked(false);
            Vector3 held = camera.position;
            host.RunUntil(() => false, 10);
            Assert.Equal(held, camera.position);
            world.SetCameraLocked(true);
            host.RunUntil(() => false, 10);
            Assert.True(camera.position.z > held.z + 3f, "caught up to " + camera.position);

            Renderer head = live.Setup.RenderersToDisableForFirstPersonMode[0];
            Assert.True(world.TrySetCameraType(CameraRig.CameraType.CAM_FIRST_PERSON));
            host.RunUntil(() => false, 2);
            Assert.False(head.enabled);
            Assert.False(live.Setup.MeshesRoot.GetComponent<LevelOfDetail>().enabled);
            Assert.InRange(camera.position.y - live.GetPosition().ToVector3().y, 1f, 1.7f);
            Assert.True(world.TrySetCameraType(CameraRig.CameraType.CAM_THIRD_PERSON));
            Assert.True(head.enabled);

            TargetCameraBase follow = world.CameraObject.GetComponent<SmoothFollowGame>();
            TargetCameraBase crashCam = world.CameraObject.GetComponent<SmoothLookAtGame>();
            GhostAlphaBlender blender = ghostModel.GetComponent<GhostAlphaBlender>();
            EngineHost.Tilt(new Vector3(0.5f, 0f, 0f));
            Assert.True(host.RunUntil(() => blender.Alpha > 0.2f && blender.Alpha < 0.8f, 100), "fading");
            Assert.True(ghostModel.GetComponent<Renderer>().enabled);
            Assert.True(host.RunUntil(() => Status(live) == SkierBase.SkierStatus.CRASHING, 200));
            EngineHost.Tilt(Vector3.zero);
            host.RunUntil(() => false, 10);
            Vector3 toSkier = live.CamTarget.position - camera.position;
            Assert.InRange(toSkier.magnitude, 4f, 12f);
            Assert.True(Vector3.Angle(camera.forward, toSkier) < 1f, "looks " + camera.forward + " at " + toSkier);
            Assert.False(crashCam.Pause);
            Assert.True(follow.Pause);
            Assert.Equal(1f, ghostModel.GetComponent<GhostAlphaBlender>().Alpha);
            Assert.True(host.RunUntil(() => Status(live) == SkierBase.SkierStatus.RACING, 200));
            host.RunUntil(() => false, 2);
            Assert.True(crashCam.Pause);
            Assert.False(follow.Pause);
        }
    }
}
