using Cameras;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

public class RaceCameraTests
{
    // Race cameras: the follow camera plays the skier's head path, behind and above the skier; paused it
    // stays put, unpaused it catches up; the crash camera, which has no path, follows the crashed skier by
    // looking at it from within its distance range.
    [Fact]
    public void CamerasFollowTheSkierPlayItsPathAndPause()
    {
        using (GameHost host = new GameHost())
        {
            RaceWorld world = RaceTests.StartRace(host, GameMode.DEFAULT);
            SkierPhysic live = world.getLiveSkier();
            Transform cam = world.CameraObject.transform;
            host.RunUntil(() => false, 60);
            Vector3 behind = live.GetPosition().ToVector3() - cam.position;
            Assert.True(behind.z > 4f && behind.y < -1f && behind.magnitude < 9f, "camera at " + cam.position + " target " + live.CamTarget.position);

            world.SetCameraLocked(false);
            Vector3 paused = cam.position;
            host.RunUntil(() => false, 20);
            Assert.Equal(paused, cam.position);
            world.SetCameraLocked(true);
            host.RunUntil(() => false, 10);
            Assert.True(cam.position.z > paused.z + 3f, "caught up to " + cam.position);

            host.RunUntil(() => live.CurrentTime() > 3.2, 200);
            EngineHost.Tilt(new Vector3(0.5f, 0f, 0f));
            Assert.True(host.RunUntil(() => RaceTests.Status(live) == SkierBase.SkierStatus.CRASHING, 200));
            EngineHost.Tilt(Vector3.zero);
            host.RunUntil(() => false, 10);
            Vector3 toSkier = live.CamTarget.position - cam.position;
            Assert.InRange(toSkier.magnitude, 4f, 12f);
            Assert.True(Vector3.Angle(cam.forward, toSkier) < 1f, "looks " + cam.forward + " at " + toSkier);
        }
    }
}
