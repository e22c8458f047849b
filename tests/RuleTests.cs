/*
 * Tests the rules beneath the directors' key commands, and the behaviour of the juggler, the
 * camera and light movers, and scene parts such as the light field, the torus and the flicker. The
 * directors' tests cover the splash swallowing the first key, Space pausing and resuming, C
 * resetting the view, L passing the movers to the light, audio replay on the beat and the order in
 * which media buttons are reported. Each test builds its own scene, mostly through Started, and
 * reads either the last frame's report or transforms directly.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Frames;

/// <summary>
/// The rules that the directors' commands rest on.
/// </summary>
public class DirectorTests
{
    [Fact]
    public void SplashSwallowsTheFirstKeyAndF1BringsItBackWithTheMoversOff()
    {
        Scene scene = new Scene(false);
        // The splash swallows this Alpha5: speed stays 1 and the camera movers stay on.
        var report = Run(scene, "Alpha5");
        Assert.Equal(("1.000", "True"), (report["speed"], report["cameraMovers"]));
        // Forty empty frames fade the splash out fully.
        Assert.Equal("0.000", Run(scene, Enumerable.Repeat("", 40).ToArray())["_FadeSplash"]);
        report = Run(scene, "F1");
        Assert.Equal(("False", "False"), (report["cameraMovers"], report["lightMovers"]));
        // After F1 the splash is back, so Alpha3 is swallowed too and speed stays 1.
        Assert.Equal("1.000", Run(scene, "", "Alpha3")["speed"]);
    }

    [Fact]
    public void SpaceAfterASpeedKeyResumesAtThatSpeed()
    {
        Scene scene = Started();
        Assert.Equal("0.000", Run(scene, "Space")["speed"]);
        Assert.Equal("0.500", Run(scene, "Alpha5")["speed"]);
        Assert.Equal("0.000", Run(scene, "Space")["speed"]);
        // The second Space, a frame later, resumes at the 0.5 that Alpha5 set.
        Assert.Equal("0.500", Run(scene, "", "Space")["speed"]);
    }

    [Fact]
    public void CompareResetsTheViewAndForcesSmoothMotionFloorAndGlobes()
    {
        Scene scene = Started();
        // Moves the camera and the light off their starts, turns the floor and globes on and
        // presses M twice, so that C has something to undo.
        var report = Run(scene, "SpaceNav=0.6,0,0,0,0,0", "F", "G", "M", "", "M", "L", "SpaceNav=0,0.6,0,0,0,0");
        Assert.NotEqual(("0.000,0.000,1.200", "0.500,1.000,0.800"), (report["camera"], report["light"]));
        report = Run(scene, "C");
        // C puts the camera back at 0,0,1.2 and the light back at 0.5,1,0.8.
        Assert.Equal(("0.000,0.000,1.200", "0.500,1.000,0.800"), (report["camera"], report["light"]));
        Assert.Equal(("True", "0", "0"), (report["frameMotion"], report["_ReflectiveFloor"], report["_GlassSpheres"]));
        Assert.NotEqual("0.000", Run(scene, "")["_Fade"]);
        // Turning the floor on after C and then pressing C again leaves the floor on and the fade
        // at 0.
        report = Run(scene, "F", "C");
        Assert.Equal(("1", "0.000"), (report["_ReflectiveFloor"], report["_Fade"]));
    }

    [Fact]
    public void LHandsTheMoversToTheLightAndBack()
    {
        Scene scene = Started();
        var report = Run(scene, "L", "W");
        Assert.Equal(("False", "True"), (report["cameraMovers"], report["lightMovers"]));
        // With the movers on the light, W leaves the camera at its start z of 1.2 and pushes the
        // light past its start z of 0.8.
        Assert.Equal(1.2f, scene.camera.transform.position.z);
        Assert.True(scene.light.transform.position.z > 0.8f);
        report = Run(scene, "L");
        Assert.Equal(("True", "False"), (report["cameraMovers"], report["lightMovers"]));
    }

    [Fact]
    public void BeatReplaysTheAudioFasterAtAHigherSpeedAndNeverAt0()
    {
        // Counts audio plays over 97 frames: the key, then 96 empty frames.
        int Plays(string key) =>
            int.Parse(Run(Started(), new[] { key }.Concat(Enumerable.Repeat("", 96)).ToArray())["audioPlays"]);
        Assert.Equal(2, Plays("Alpha0"));
        Assert.Equal(1, Plays("Alpha5"));
        // Space pauses, so the beat never replays the audio.
        Assert.Equal(0, Plays("Space"));
    }

    [Fact]
    public void MediaKeysReportOneButtonACallNextBeforePreviousBeforePlayPause()
    {
        Scene scene = Started();
        // All three buttons arrive in one line, but the first frame reports only Next, turning the
        // globes on; Previous and PlayPause follow one frame each.
        var report = Run(scene, "MediaPlayPause MediaPrevious MediaNext");
        Assert.Equal(("1", "1.000", "False"), (report["_GlassSpheres"], report["speed"], report["audioMute"]));
        report = Run(scene, "");
        // Previous pauses on the second frame, and mute arrives on the third.
        Assert.Equal(("0.000", "False"), (report["speed"], report["audioMute"]));
        Assert.Equal("True", Run(scene, "")["audioMute"]);
    }
}

public class JugglerTests
{
    [Fact]
    public void FrameMotionStepsTimeIn24thsAndSpeedScalesIt()
    {
        // A frame adds 1/48 at speed 1.
        Scene scene = Started();
        Material material = scene.juggler.LightfieldMaterial;
        Run(scene, "");
        Assert.Equal(1f / 24f, material.GetFloat("_ExternalTime"), 5);
        Assert.Equal("False", Run(scene, "M", "", "M", "")["frameMotion"]);
        Assert.Equal(7f / 48f, material.GetFloat("_ExternalTime"), 5);
        Run(scene, "Alpha5");
        // Alpha5 halves the speed, so one frame adds 0.5/48: 7/48 becomes 7.5/48.
        Assert.Equal(7.5f / 48f, material.GetFloat("_ExternalTime"), 5);
    }

    [Fact]
    public void EnhanceSwapsTheArmsAndLegsAndKeeps82Spheres()
    {
        Scene plain = Started();
        Assert.Equal("82", Run(plain, "")["spheres"]);
        float[] before = plain.Spheres();
        Scene enhanced = Started();
        Assert.Equal("82", Run(enhanced, "N")["spheres"]);
        float[] after = enhanced.Spheres();
        // Body, head and eyes are the first 11 spheres; the globes the last 3.
        Assert.Equal(before.Take(55).Concat(before.Skip(395)), after.Take(55).Concat(after.Skip(395)));
        Assert.NotEqual(before.Skip(55).Take(340), after.Skip(55).Take(340));
    }
}

public class MoverTests
{
    [Fact]
    public void CameraControllerKeepsTheCameraAboveTheFloor()
    {
        Scene scene = Started();
        scene.camera.transform.position = new Vector3(0f, -0.47f, 1.2f);
        Run(scene, Enumerable.Repeat("E", 10).ToArray());
        // Ten E frames starting from y -0.47 end held at this y.
        Assert.Equal(-0.4755597f, scene.camera.transform.position.y);
    }

    [Fact]
    public void CameraControllerAndFlyAroundHoldPitchWithin89Degrees()
    {
        Scene scene = Started();
        // A mouse pitch of -100 and a SpaceNav pitch of -6000 both overshoot and are held at 89
        // and -89 degrees.
        Assert.Equal("89.000", Run(scene, "Mouse=0,-100")["cameraPitch"]);
        Assert.Equal("-89.000", Run(Started(), "SpaceNav=0,0,0,-6000,0,0")["cameraPitch"]);
    }

    [Fact]
    public void CameraControllerRestartsAReversedAxisFromZero()
    {
        Scene scene = Started();
        Run(scene, Enumerable.Repeat("D", 30).ToArray());
        float x = scene.camera.transform.position.x;
        Run(scene, "A");
        // After 30 D frames the first A frame moves only 1/3600, because the reversed axis starts
        // again from zero.
        Assert.Equal(x + 1f / 3600f, scene.camera.transform.position.x, 6);
    }

    [Fact]
    public void FlyAroundIgnoresInputInsideTheDeadZone()
    {
        Scene scene = Started();
        Transform camera = scene.camera.transform;
        (Vector3, Quaternion) before = (camera.position, camera.rotation);
        // 0.009 on a move axis and on a turn axis both fall inside the dead zone.
        Run(scene, "SpaceNav=0.009,0,0,0,0.009,0");
        Assert.Equal(before, (camera.position, camera.rotation));
    }

    [Fact]
    public void FlyAroundInCameraSpaceMovesTheLightAwayFromTheCamera()
    {
        Scene scene = Started();
        Run(scene, "L");
        float distance = (scene.light.transform.position - scene.camera.transform.position).magnitude;
        Run(scene, "SpaceNav=0,0,0.6,0,0,0");
        // In camera space a push of 0.6 moves the light 0.01 further from the camera.
        Assert.Equal(distance + 0.01f, (scene.light.transform.position - scene.camera.transform.position).magnitude, 5);
    }
}

public class SceneTests
{
    [Fact]
    public void LightFieldIsLeftAloneWithoutACalibrationAtItsIndex()
    {
        Scene scene = new Scene(true);
        scene.fullScreen.LKGIndex = 1;
        // With LKGIndex 1 the first calibration is not applied: pitch stays 0 and the display
        // stays 0. The second one is applied, with display 1.
        var report = Run(scene, "Calibration=1.5,0.2,0.3,0.01");
        Assert.Equal(("0.000", "0"), (report["pitch"], report["targetDisplay"]));
        report = Run(scene, "Calibration=2,0.1,0.4,0.02");
        Assert.Equal(("2.000", "1"), (report["pitch"], report["targetDisplay"]));
    }

    [Fact]
    public void LightFieldRefreshThrowsWhenThereWasNoShader()
    {
        Scene scene = new Scene(true);
        scene.fullScreen.lightFieldShader = null;
        // With no shader, refreshing the light field throws.
        Assert.Throws<ArgumentNullException>(() => scene.Step("Calibration=1.5,0.2,0.3,0.01"));
    }

    [Fact]
    public void TorusHittingTheFloorGoesBackToItsStart()
    {
        var report = Run(new Scene(false), "Collide=Target", "Collide=Floor");
        // The floor sends the torus back to 0,0.6,0.3, and the camera stays 1.2 from it in z.
        Assert.Equal(("0.000,0.600,0.300", "0.000,0.600,1.500"), (report["torus"], report["camera"]));
    }

    [Fact]
    public void FlickerSwitchesItselfOffWithoutALight()
    {
        Scene scene = new Scene(false);
        UnityEngine.Object.DestroyImmediate(scene.light.GetComponent<Light>());
        Run(scene, "");
        // With its Light destroyed, the flicker disables itself after one frame.
        Assert.False(scene.flicker.enabled);
    }
}
