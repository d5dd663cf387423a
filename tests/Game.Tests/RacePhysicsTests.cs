using Game;
using Geometry;
using J;
using Magic.Game.Common.User;
using Xunit;

public class RacePhysicsTests
{
    // Ghost settings travel as text: the encoding gives back every value; text not in that form gives the
    // default settings; a ghost fits a race of its mode and weather on its track (any letter case).
    [Fact]
    public void RaceKeySettingsRoundTripAndFit()
    {
        RaceKey key = new RaceKey(GameMode.MINIMODE_ROWDY, "Track01", Weather.ICE) { control = "TA", carve = 0.25, grip = 0.75, speed = 0.1 };
        RaceKey back = RaceKey.decodeSettings(RaceKey.encodeSettings(key));
        Assert.Equal(RaceKey.encodeSettings(key), RaceKey.encodeSettings(back));
        Assert.Equal(0.1, back.speed);
        Assert.True(back.Matches(GameMode.MINIMODE_ROWDY, "track01", Weather.ICE));
        Assert.False(back.Matches(GameMode.MINIMODE_ROWDY, "Track01", Weather.SUN));
        Assert.False(back.Matches(GameMode.DEFAULT, "Track01", Weather.ICE));
        Assert.Equal(0.5, RaceKey.decodeSettings("garbage").carve);
        Assert.Equal(string.Empty, RaceKey.decodeSettings(null).track);
    }

    // The ground probe sees the nearest enabled triangle of the layers in its mask, with the hit's fraction,
    // the normal facing the ray's start and the surface type; switched-off layers and masked ones are not hit.
    [Fact]
    public void RayCastsSeeEnabledLayersInTheMaskNearestFirst()
    {
        FixedClock clock = new FixedClock(30.0);
        clock.InitWorld();
        clock.AddMesh(Quad("track", 4, 0, 0.0));
        clock.AddMesh(Quad("obstacleColl", 6, 1, 2.0));
        clock.AddMesh(Quad("low", 2, 0, 5.0));
        clock.SetLayerEnabled("obstacleColl", false);
        HitInfo hit;
        Vector3D from = new Vector3D(0.0, 100.0, 0.0), to = new Vector3D(0.0, -100.0, 0.0);
        Assert.True(clock.RayCast(out hit, from, to, 0xFFFFFFF0u, true));
        Assert.Equal(0, hit.HitSurface.Type);
        Assert.Equal(0.5, hit.Fraction, 9);
        Assert.Equal(1.0, hit.Normal.Y, 9);
        clock.SetLayerEnabled("obstacleColl", true);
        Assert.True(clock.RayCast(out hit, from, to, 0xFFFFFFF0u, true));
        Assert.Equal(1, hit.HitSurface.Type);
        Assert.Equal(2.0, hit.Point.Y, 9);
        Assert.True(clock.RayCast(out hit, from, to, true));
        Assert.Equal(5.0, hit.Point.Y, 9);
        Assert.False(clock.RayCast(out hit, new Vector3D(50.0, 100.0, 0.0), new Vector3D(50.0, -100.0, 0.0), true));
    }

    // Orientation round trip (axes -> quaternion -> matrix columns), and the integration uses a force once:
    // the trial step and the real step after the contact impulses do not apply it twice.
    [Fact]
    public void OrientationRoundTripAndForcesAreUsedOnce()
    {
        Vector3D x = Vector3D.Normalized(new Vector3D(1.0, 0.0, -1.0)), y = Vector3D.UnitY, z = Vector3D.Cross(x, y);
        AxisFrame axes = new AxisFrame(ref x, ref y, ref z, false);
        Matrix3 m = new Matrix3(Frame3D.FromAxes(axes));
        Assert.True((m.Column(0) - x).Magnitude() < 1e-9 && (m.Column(1) - y).Magnitude() < 1e-9 && (m.Column(2) - z).Magnitude() < 1e-9);

        RigidBody body = new RigidBody(Matrix3.Diagonal(80.0, 80.0, 80.0), 40.0, Vector3D.Zero, Matrix3.Identity());
        body.SetForce(new Vector3D(0.0, -400.0, 0.0));
        body.IntegrateMomentum(0.1);
        body.IntegrateMomentum(0.1);
        Assert.Equal(-1.0, body.GetVelocity().Y, 9);
        body.ApplyImpulse(new Vector3D(1.0, 0.0, 0.0), new Vector3D(0.0, 40.0, 0.0));
        Assert.Equal(0.0, body.GetVelocity().Y, 9);
        Assert.Equal(40.0, body.AngularMomentum.Z, 9);
        Assert.Equal(0.5, body.GetPointVelocity(new Vector3D(1.0, 0.0, 0.0)).Y, 9);
    }

    private static CollisionMesh Quad(string layer, int index, int type, double height)
    {
        return new CollisionMesh
        {
            Layer = layer,
            LayerIndex = index,
            Vertices = new[] { new Vector3D(-10.0, height, -10.0), new Vector3D(10.0, height, -10.0), new Vector3D(10.0, height, 10.0), new Vector3D(-10.0, height, 10.0) },
            Triangles = new[] { 0, 1, 2, 0, 2, 3 },
            Types = new[] { type, type },
        };
    }
}
