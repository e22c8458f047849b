/*
 * Tests each job through the example's scene: the juggler's sphere buffer and material, control of
 * the camera by keys, media keys, gamepad, mouse and 3D mouse, the follower, light-field
 * calibration, the torus's jumps and the light's flicker. Tests that press keys first hide the
 * splash with Started, so their first key is acted on. Tests that only read frames or send
 * Calibration and Collide lines build a bare Scene. Each Run returns only the last frame's report,
 * so a key sequence is checked by its final state.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Frames;

/// <summary>
/// One test a job of shared/jobs.md, through the example's scene.
/// </summary>
public class JobTests
{
    [Fact]
    public void JugglerFillsTheSphereBufferAndTheMaterial()
    {
        // Three empty frames in all: the report after the third is compared with the first to show
        // that the globes move between frames.
        Scene scene = new Scene(false);
        var first = Run(scene, "");
        var third = Run(scene, "", "");
        Assert.Equal("82", third["spheres"]);
        // 0.042 is 1/24 rounded to three places.
        Assert.Equal("0.042", third["_ExternalTime"]);
        Assert.NotEqual(first["globe1"], third["globe1"]);
        Material material = scene.juggler.LightfieldMaterial;
        Assert.Equal(scene.light.transform.position.y, material.GetVector("_LightPosition").y);
        // A rotation matrix's top-left entry stays 1 only for no turn or a turn about x alone, so
        // a smaller value shows the first globe is turned.
        Assert.True(material.GetMatrixArray("_GlobeRotations")[0][0, 0] < 1f);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void KeysCommandTheJuggler(bool lkg)
    {
        Scene scene = Started(lkg);
        var report = Run(scene, "Alpha5");
        Assert.Equal("0.500", report["speed"]);
        Assert.Equal("0.500", report["audioPitch"]);
        // G, F, V and N each flip one switch once, and only the report after N is read.
        report = Run(scene, "G", "F", "V", "N");
        Assert.Equal("1", report["_GlassSpheres"]);
        Assert.Equal("1", report["_ReflectiveFloor"]);
        Assert.Equal("True", report["audioMute"]);
        Assert.Equal("True", report["enhance"]);
        Run(scene, "Escape");
        Assert.True(Application.hasQuit);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MediaKeysCycleTheGlobesPauseAndMute(bool lkg)
    {
        Scene scene = Started(lkg);
        Assert.Equal("1", Run(scene, "MediaNext")["_GlassSpheres"]);
        Assert.Equal("0.000", Run(scene, "MediaPrevious")["speed"]);
        Assert.Equal("True", Run(scene, "MediaPlayPause")["audioMute"]);
    }

    [Fact]
    public void KeyboardGamepadAndMouseFlyTheCamera()
    {
        Scene scene = Started();
        // The camera looks down -z.
        Transform camera = scene.camera.transform;
        float[] z = Enumerable.Range(0, 3).Select(_ => { Run(scene, "W"); return camera.position.z; }).ToArray();
        // The camera starts at z 1.2, and each W frame moves it further than the one before, so
        // holding W accelerates.
        Assert.True(1.2f > z[0] && z[0] - z[1] < z[1] - z[2]);
        Run(scene, "LeftStick=0,1");
        // A full stick forward moves 1/60 in a single frame, with no ramp.
        Assert.Equal(z[2] - 1f / 60f, camera.position.z, 5);
        Run(scene, "Mouse=10,0");
        // -0.174 is -sin 10°, the forward x after a 10-degree turn.
        Assert.Equal(-0.174f, scene.camera.transform.forward.x, 3);
    }

    [Fact]
    public void SpaceNavigatorMovesAndTurnsTheCamera()
    {
        Scene scene = Started();
        Assert.Equal("-0.010,0.000,1.200", Run(scene, "SpaceNav=0.6,0,0,0,0,0")["camera"]);
        Run(scene, "SpaceNav=0,0,0,0,60,0");
        // -0.017 matches a 1-degree turn.
        Assert.Equal(-0.017f, scene.camera.transform.forward.x, 3);
    }

    [Fact]
    public void FollowerClosesOnTheCameraFromBehindAndTurnsToIt()
    {
        Scene scene = new Scene(false);
        Vector3 wanted = scene.camera.transform.TransformPoint(0f, 3f, -3f);
        Run(scene, Enumerable.Repeat("", 60).ToArray());
        Transform follower = scene.follower.transform;
        // After 60 frames the follower is within 0.05 of the point 3 up and 3 behind the camera in
        // camera space.
        Assert.True((wanted - follower.position).magnitude < 0.05f);
        Vector3 toCamera = (scene.camera.transform.position - follower.position).normalized;
        Assert.True((follower.forward - toCamera).magnitude < 0.05f);
    }

    [Fact]
    public void CalibrationSetsTheLightFieldMaterial()
    {
        var report = Run(new Scene(true), "Calibration=1.5,0.2,0.3,0.01");
        Assert.Equal("1.500 0.200 0.300 0.010", $"{report["pitch"]} {report["slope"]} {report["center"]} {report["subpixelSize"]}");
        Assert.Equal("0", report["targetDisplay"]);
    }

    [Fact]
    public void TorusJumpsToWhatItHitAndCarriesTheCamera()
    {
        var report = Run(new Scene(false), "Collide=Target");
        Assert.Equal("0.500,0.200,0.300", report["torus"]);
        // The camera keeps its offset of 1.2 in z from the torus.
        Assert.Equal("0.500,0.200,1.500", report["camera"]);
    }

    [Fact]
    public void LightColourFlickersBetweenAAndB()
    {
        Scene scene = new Scene(false);
        float[][] colours = Enumerable.Range(0, 5).Select(_ => V(Run(scene, "")["lightColour"])).ToArray();
        // Green plus ten times blue gives one key per colour, so five distinct keys mean each
        // frame changed the colour.
        Assert.Equal(5, colours.Select(c => c[1] + c[2] * 10).Distinct().Count());
        Assert.All(colours, c => Assert.True(c[0] == 1f && c[1] >= 0.8f && c[1] <= 1f && c[2] >= 0.6f && c[2] <= 0.9f));
    }
}
