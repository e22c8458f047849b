/*
 * Turns keyboard and media-key presses into settings on a JugglerHD renderer, and plays a thump
 * sound in time with the juggling speed. Start records the camera and light transforms so compare
 * mode can later put them back. Each Update first advances the audio timer. While the splash is
 * showing, any key only dismisses it; otherwise media keys are handled, then the keys array. Local
 * fields mirror each toggle, and their new values are written to jugglerHD. The Fly and Controller
 * script pairs decide whether input moves the camera or the light.
 */
using System.Collections;
using UnityEngine;

public class DirectorScriptHD : MonoBehaviour {

  [SerializeField]
  private LookingGlass.JugglerHD jugglerHD;

  [SerializeField]
  private Transform camTransform;

  [SerializeField]
  private Transform lightTransform;

  [SerializeField]
  FlyAround cameraFlyScript;

  [SerializeField]
  FlyAround lightFlyScript;

  [SerializeField]
  CameraController cameraControllerScript;
  [SerializeField]
  CameraController lightControllerScript;

  [SerializeField]
  AudioSource jugglerAudio;

  bool smoothToggle;
  int glassSpheres;
  bool compareToggle;
  int reflectiveFloor;
  bool lightPositionToggle;

  /// <summary>
  /// An entry's index is its meaning. Indices 0–9 pick speeds (Alpha1 gives 0.1, Alpha0 at index 9
  /// gives 1.0). Indices 10–19 are cast to KeyFunctions.
  /// </summary>
  KeyCode[] keys = new KeyCode[] {
    KeyCode.Alpha1,
    KeyCode.Alpha2,
    KeyCode.Alpha3,
    KeyCode.Alpha4,
    KeyCode.Alpha5,
    KeyCode.Alpha6,
    KeyCode.Alpha7,
    KeyCode.Alpha8,
    KeyCode.Alpha9,
    KeyCode.Alpha0,

    KeyCode.Escape,
    KeyCode.Space,
    KeyCode.C,
    KeyCode.F,
    KeyCode.G,
    KeyCode.L,
    KeyCode.M,
    KeyCode.N,
    KeyCode.V,
    KeyCode.F1,
  };

  /// <summary>
  /// Each value must equal the index of its key in keys, so reordering either list changes which
  /// key does what.
  /// </summary>
  enum KeyFunctions {
    Quit = 10,
    Pause = 11,
    Compare = 12,
    FloorMaterial = 13,
    GlobeMaterial = 14,
    LightPosition = 15,
    SmoothMotion = 16,
    Enhance = 17,
    Volume = 18,
    ShowSplash = 19,
  }


  private Vector3 origCamPosition;
  private Quaternion origCamOrientation;
  private Vector3 origLightPosition;

  private void Start() {
    origCamPosition = camTransform.position;
    origCamOrientation = camTransform.rotation;
    origLightPosition = lightTransform.position;

    // Turn off cursor.
    Cursor.visible = false;
    Cursor.lockState = CursorLockMode.Confined;

    // Starting from the juggler's speed keeps the thump rate in step from the first frame.
    speed = jugglerHD.speed;
  }

  private void ResetCamera() {
    camTransform.SetPositionAndRotation(origCamPosition, origCamOrientation);
  }

  private void ResetLight() {
    lightTransform.position = origLightPosition;
  }

  // As juggler speed increases the audio playback rate increases. This timer should be set so that
  // at normal speed a thump will sound every time there is a beat.
  private float speed, pauseSpeed, audioTimer;
  private bool paused, enhanced;

  void Update() {
    // Update audio timer.
    audioTimer += Time.deltaTime * (30f/24f) * speed;
    if (audioTimer >= 1f) {
      // Subtracting instead of zeroing keeps the leftover fraction, so beats don't drift.
      --audioTimer;
      jugglerAudio.Play();
    }

    // splashVisible starts true, so the first key press dismisses the splash and turns the
    // movement scripts on. Audio still ticks meanwhile.
    if (splashVisible) {
      if (Input.anyKeyDown) {
        ToggleSplash();
      }
      return;
    }

    // Check media keys.
    MediaKeys.ButtonType button = MediaKeys.GetPressedButton();
    if (button == MediaKeys.ButtonType.Next) {
      ChangeGlobeMaterial();
    } else if (button == MediaKeys.ButtonType.Previous) {
      TogglePause();
    } else if (button == MediaKeys.ButtonType.Pause) {
      ToggleMute();
    }

    // Check num keys.
    for (int i = 0; i < keys.Length; ++i) {
      if (!Input.GetKeyDown(keys[i])) {
        continue;
      }
      if (i < 10) {
        // Clearing paused means the next Pause saves this new speed instead of resuming an old
        // one.
        paused = false;
        SetSpeed((i + 1) / 10f);
      } else {
        switch ((KeyFunctions)i) {
        case KeyFunctions.Quit:
          Application.Quit();
          break;
        case KeyFunctions.Pause:
          TogglePause();
          break;
        case KeyFunctions.Enhance:
          ToggleEnhance();
          break;
        case KeyFunctions.FloorMaterial:
          // Flips between 0 and 1.
          reflectiveFloor = 1 - reflectiveFloor;
          jugglerHD.reflectiveFloor = reflectiveFloor;
          break;
        case KeyFunctions.GlobeMaterial:
          ChangeGlobeMaterial();
          break;
        case KeyFunctions.LightPosition:
          // Exactly one of the camera or light script pairs stays enabled.
          lightPositionToggle = !lightPositionToggle;
          EnableCamPosScripts(!lightPositionToggle);
          EnableLightPosScripts(lightPositionToggle);
          break;
        case KeyFunctions.SmoothMotion:
          ToggleSmoothMotion();
          break;
        case KeyFunctions.Compare:
          ToggleCompare();
          break;
        case KeyFunctions.Volume:
          ToggleMute();
          break;
        case KeyFunctions.ShowSplash:
          ToggleSplash();
          break;
        }
      }
    }
  }

  private void ToggleSmoothMotion() {
    smoothToggle = !smoothToggle;
    jugglerHD.frameMotion = smoothToggle;
  }

  private void EnableCamPosScripts(bool enable) {
    cameraFlyScript.enabled = enable;
    cameraControllerScript.enabled = enable;
  }

  private void EnableLightPosScripts(bool enable) {
    lightFlyScript.enabled = enable;
    lightControllerScript.enabled = enable;
  }

  private void ToggleCompare() {
    compareToggle = !compareToggle;
    jugglerHD.compareFade = compareToggle;

    // Turning compare on resets the view and forces smooth motion, a plain floor and globe
    // material 0. The local mirrors are updated too, so later toggles start from these values.
    // Turning it off only clears fade.
    if (compareToggle) {
      ResetCamera();
      ResetLight();
      jugglerHD.frameMotion = true;
      jugglerHD.reflectiveFloor = 0;
      jugglerHD.glassSpheres = 0;
      smoothToggle = true;
      reflectiveFloor = 0;
      glassSpheres = 0;
    } else {
      jugglerHD.fade = 0f;
    }
  }

  private void ChangeGlobeMaterial() {
    // Cycles 0, 1, 2, 0.
    glassSpheres = (glassSpheres + 1) % 3;
    jugglerHD.glassSpheres = glassSpheres;
  }

  private void ToggleMute() {
    jugglerAudio.mute = !jugglerAudio.mute;
  }

  private void SetSpeed(float newSpeed) {
    speed = newSpeed;
    jugglerHD.speed = newSpeed;
    // Pitch follows speed, so faster juggling raises the sound.
    jugglerAudio.pitch = speed;
  }

  private void TogglePause() {
    paused = !paused;
    if (paused) {
      // The current speed is saved before zeroing so unpausing can restore it.
      pauseSpeed = speed;
      SetSpeed(0f);
    } else {
      SetSpeed(pauseSpeed);
    }
  }

  private bool splashVisible = true;

  private void ToggleSplash() {
    splashVisible = !splashVisible;
    if (splashVisible) {
      EnableCamPosScripts(false);
      EnableLightPosScripts(false);
    } else {
      // Restores whichever pair the light-position toggle selects.
      EnableCamPosScripts(!lightPositionToggle);
      EnableLightPosScripts(lightPositionToggle);
    }
    ShowSplash(splashVisible);
  }

  private void ShowSplash(bool show) {
    StartCoroutine(FadeSplash(show));
  }

  private IEnumerator FadeSplash(bool show) {
    if (show) {
      float fade = 0f;
      while (fade < 1f) {
        jugglerHD.fadeSplash = fade;
        yield return null;
        // The increment comes after the yield, so the first frame shows 0. At 2 per second the
        // fade takes about half a second.
        fade += 2f * Time.deltaTime;
      }
      // The loop stops at whatever value crossed 1, so the end value is set exactly.
      jugglerHD.fadeSplash = 1f;
    } else {
      float fade = 1f;
      while (fade > 0f) {
        jugglerHD.fadeSplash = fade;
        yield return null;
        fade -= 2f * Time.deltaTime;
      }
      jugglerHD.fadeSplash = 0f;
    }
  }

  private void ToggleEnhance() {
    enhanced = !enhanced;
    // The renderer reads enhance directly; nothing else depends on it here.
    jugglerHD.enhance = enhanced;
  }
}
