/*
 * Runs the demo's controls by mapping digit, letter and media keys to settings on the holoplay
 * component, the audio source and the movement scripts. Digit keys set a shared playback speed,
 * which drives the holoplay speed, the audio pitch and how often the audio clip restarts. A splash
 * screen starts visible, and while it shows it blocks every other command; toggling it on turns
 * the camera and light movement scripts off. Local fields mirror the holoplay values being
 * toggled, so each toggle flips from the last value this script set.
 */
using UnityEngine;
using System.Collections;

public class DirectorScript : MonoBehaviour
{
    [SerializeField]
    private LookingGlass.JugglerHD holoplay;
    [SerializeField]
    private Transform camTransform;
    [SerializeField]
    private Transform lightTransform;
    [SerializeField]
    private FlyAround cameraFlyScript;
    [SerializeField]
    private FlyAround lightFlyScript;
    [SerializeField]
    private CameraController cameraControllerScript;
    [SerializeField]
    private CameraController lightControllerScript;
    [SerializeField]
    private AudioSource jugglerAudio;

    /// <summary>
    /// Each key's position in this array is its command. Indexes 0 to 9 set the speed, and indexes
    /// 10 to 19 are cast to KeyFunctions, so this order must match that enum's values; for example,
    /// Escape at index 10 is Quit.
    /// </summary>
    private KeyCode[] keys = new[]
    {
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
        KeyCode.F1
    };

    /// <summary>
    /// Each value equals the index of its key in keys, starting at 10 after the ten digit keys.
    /// </summary>
    private enum KeyFunctions
    {
        Quit = 10,
        Pause = 11,
        Compare = 12,
        FloorMaterial = 13,
        GlobeMaterial = 14,
        LightPosition = 15,
        SmoothMotion = 16,
        Enhance = 17,
        Volume = 18,
        ShowSplash = 19
    }

    bool smoothToggle = false;
    int glassSpheres = 0;
    bool compareToggle = false;
    int reflectiveFloor = 0;

    // Needed to toggle between the two camera setups.
    bool lightPositionToggle = false;

    /// <summary>
    /// Captured in Start and restored when compare mode is turned on.
    /// </summary>
    Vector3 origCamPosition;
    Quaternion origCamOrientation;
    Vector3 origLightPosition;

    /// <summary>
    /// pauseSpeed holds the speed in effect at the moment of pausing, so resuming can restore it.
    /// </summary>
    float speed = 0, pauseSpeed;

    bool splashVisible = true;

    /// <summary>
    /// Reads the starting speed from holoplay so the audio timer and the pause logic start in step
    /// with it; the cursor is hidden and kept inside the window.
    /// </summary>
    void Start()
    {
        origCamPosition = camTransform.position;
        origCamOrientation = camTransform.rotation;
        origLightPosition = lightTransform.position;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Confined;
        speed = holoplay.speed;
    }

    private void ResetCamera()
    {
        camTransform.SetPositionAndRotation(origCamPosition, origCamOrientation);
    }

    private void ResetLight()
    {
        lightTransform.position = origLightPosition;
    }

    void Update()
    {
        // The timer gains 30/24 per second times speed, so at speed 1 the clip restarts every 0.8
        // seconds and at speed 0.5 every 1.6 seconds; at speed 0 it never fires. Subtracting 1
        // instead of resetting keeps the leftover fraction, so the timing does not drift.
        audioTimer += Time.deltaTime * 30.0f / 24.0f * speed;
        if (audioTimer >= 1f)
        {
            audioTimer -= 1f;
            jugglerAudio.Play();
        }

        // While the splash shows, any key only hides it, and the early return skips media keys and
        // commands for that frame; the audio timer above still runs.
        if (splashVisible)
        {
            if (Input.anyKeyDown)
                ToggleSplash();
            return;
        }

        // Media keys reuse existing actions: Next cycles the globe material, Previous toggles
        // pause and Play/Pause toggles mute.
        var button = MediaKeys.GetPressedButton();

        if (button == MediaKeys.ButtonType.Next)
        {
            ChangeGlobeMaterial();
        }
        else if (button == MediaKeys.ButtonType.Previous)
        {
            TogglePause();
        }
        else if (button == MediaKeys.ButtonType.Pause)
        {
            ToggleMute();
        }

        //Handle user commands.
        for (int keyIndex = 0; keyIndex < keys.Length; keyIndex++)
        {
            if (Input.GetKeyDown(keys[keyIndex]))
            {
                // A digit key sets the speed to a tenth of its position plus one: Alpha1 gives
                // 0.1, Alpha9 gives 0.9 and Alpha0, last at index 9, gives 1.0. Clearing paused
                // means the next pause stores this new speed.
                if (keyIndex < 10)
                {
                    paused = false;
                    SetSpeed((keyIndex + 1) / 10.0f);
                }
                else
                    switch ((KeyFunctions)keyIndex)
                    {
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
                            holoplay.reflectiveFloor = reflectiveFloor;
                            break;
                        case KeyFunctions.GlobeMaterial:
                            ChangeGlobeMaterial();
                            break;
                        case KeyFunctions.LightPosition:
                            // Only one pair of movement scripts runs at a time, so the same inputs
                            // steer either the camera or the light.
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

    void ToggleSmoothMotion()
    {
        smoothToggle = !smoothToggle;
        holoplay.frameMotion = smoothToggle;
    }

    void EnableCamPosScripts(bool enable)
    {
        cameraFlyScript.enabled = enable;
        cameraControllerScript.enabled = enable;
    }

    void EnableLightPosScripts(bool enable)
    {
        lightFlyScript.enabled = enable;
        lightControllerScript.enabled = enable;
    }

    void ToggleCompare()
    {
        compareToggle = !compareToggle;
        holoplay.compareFade = compareToggle;

        // Entering compare mode puts the camera and light back where they started, forces smooth
        // motion on and sets the floor and spheres to 0. The local fields are set to match, so the
        // next toggle of each starts from there. Leaving compare mode only clears fade; the other
        // settings stay as compare mode left them.
        if (compareToggle)
        {
            ResetCamera();
            ResetLight();
            holoplay.frameMotion = true;
            holoplay.reflectiveFloor = 0;
            holoplay.glassSpheres = 0;
            smoothToggle = true;
            reflectiveFloor = 0;
            glassSpheres = 0;
        }
        else
        {
            holoplay.fade = 0f;
        }
    }

    void ChangeGlobeMaterial()
    {
        // Cycles through 0, 1, 2 and back to 0.
        glassSpheres = (glassSpheres + 1) % 3;
        holoplay.glassSpheres = glassSpheres;
    }

    void ToggleMute()
    {
        jugglerAudio.mute = !jugglerAudio.mute;
    }

    void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
        holoplay.speed = newSpeed;
        // Pitch follows speed, so slower playback also lowers the audio pitch.
        jugglerAudio.pitch = speed;
    }

    float audioTimer = 0;
    bool paused;
    bool enhanced = false;

    void TogglePause()
    {
        paused = !paused;
        // Example: at speed 0.7, pausing stores 0.7 and sets the speed to 0; toggling again
        // restores 0.7.
        if (paused)
        {
            pauseSpeed = speed;
            SetSpeed(0);
        }
        else
            SetSpeed(pauseSpeed);
    }

    void ToggleSplash()
    {
        splashVisible = !splashVisible;
        // The movement scripts stay off behind the splash; when it is hidden, whichever pair
        // lightPositionToggle selects is turned back on.
        if (splashVisible)
        {
            EnableCamPosScripts(false);
            EnableLightPosScripts(false);
        }
        else
        {
            EnableCamPosScripts(!lightPositionToggle);
            EnableLightPosScripts(lightPositionToggle);
        }

        ShowSplash(splashVisible);
    }

    void ShowSplash(bool show)
    {
        StartCoroutine(FadeSplash(show));
    }

    /// <summary>
    /// Fades fadeSplash over half a second at 2 units per second. The loop ends on a value at or
    /// past the end without writing it, so the line after each loop writes the exact end value.
    /// </summary>
    IEnumerator FadeSplash(bool show)
    {
        if (show)
        {
            float fade = 0;
            while (fade < 1)
            {
                holoplay.fadeSplash = fade;
                yield return null;
                fade += 2.0f * Time.deltaTime;
            }
            holoplay.fadeSplash = 1.0f;
        }
        else
        {
            float fade = 1.0f;
            while (fade > 0)
            {
                holoplay.fadeSplash = fade;
                yield return null;
                fade -= 2.0f * Time.deltaTime;
            }
            holoplay.fadeSplash = 0.0f;
        }
    }

    void ToggleEnhance()
    {
        enhanced = !enhanced;
        holoplay.enhance = enhanced;
    }
}
