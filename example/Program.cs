// Does Unity's part: builds the scene in code, wiring the serialized fields as Unity's loader
// would, then runs a frame of 1/60 s per line of typed input and prints what the frame computed.
// Run: dotnet run --project example [-- lkg]
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LookingGlass;
using LookingGlass.Extras;
using SpaceNavigatorDriver;
using UnityEngine;
using UnityEngine.InputSystem;

// Any argument that is exactly lkg starts the scene in light-field mode.
Scene scene = new Scene(args.Contains("lkg"));
string line;
// Each input line is one frame. hasQuit is checked before each read, so no further line is read
// once a frame calls Application.Quit. A null from ReadLine ends the run at end of input.
while (!Application.hasQuit && (line = Console.ReadLine()) != null)
    Console.WriteLine(scene.Step(line));
Console.WriteLine(Application.hasQuit ? "quit" : "end of input");

/// <summary>
/// Holds the wired objects for one run. The constructor builds them once. Each Step takes one line
/// of input, runs one frame and returns Report's one-line summary.
/// </summary>
public class Scene
{
    public readonly bool lkg;
    public readonly GameObject camera, light, torus, follower;
    public readonly JugglerHD juggler;
    public readonly CameraController cameraController, lightController;
    public readonly FlyAround cameraFly, lightFly;
    public readonly lightFlicker flicker;
    public readonly AudioSource jugglerAudio;
    public readonly FullScreenShader fullScreen;
    /// <summary>
    /// Counts finished Steps. It is raised after RunFrame, so the first report shows frame=1.
    /// </summary>
    public int frame;

    public Scene(bool lkg)
    {
        this.lkg = lkg;
        // Reset empties the engine's object list, coroutines, keys, devices and displays, so it
        // must run before any GameObject is made here. An object made earlier would drop out of
        // the list that RunFrame walks.
        PlayerLoop.Reset();
        // Created first, so that its commands show in the same frame.
        GameObject director = new GameObject("Director");
        jugglerAudio = director.AddComponent<AudioSource>();

        camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.SetPositionAndRotation(new Vector3(0f, 0f, 1.2f), Quaternion.Euler(new Vector3(0f, 180f, 0f)));
        camera.AddComponent<Camera>();
        // AddComponent runs Awake and OnEnable at once, so those see default fields. The Set calls
        // below fill the wired fields afterwards, still before the first RunFrame calls Start.
        juggler = camera.AddComponent<JugglerHD>();
        cameraController = camera.AddComponent<CameraController>();
        cameraFly = camera.AddComponent<FlyAround>();
        cameraFly.RotationLock = false;
        if (lkg)
        {
            // Only in lkg mode. Otherwise fullScreen stays null, and LightFieldMaterial must not
            // be read.
            fullScreen = camera.AddComponent<FullScreenShader>();
            fullScreen.lightFieldShader = Shader.Find("Lightfield");
        }

        light = new GameObject("Light");
        light.transform.position = new Vector3(0.5f, 1f, 0.8f);
        light.AddComponent<Light>();
        flicker = light.AddComponent<lightFlicker>();
        flicker.A = new Color(1f, 0.8f, 0.6f);
        flicker.B = new Color(1f, 1f, 0.9f);
        lightController = light.AddComponent<CameraController>();
        lightFly = light.AddComponent<FlyAround>();
        lightFly.CameraSpace = true;
        cameraFly.camTransform = lightFly.camTransform = camera.transform;
        cameraController.keyboardMoveAcceleration = lightController.keyboardMoveAcceleration = 1f;
        // The splash is up: nothing moves yet.
        cameraController.enabled = cameraFly.enabled = lightController.enabled = lightFly.enabled = false;

        // Set reaches fields by name through reflection, so a renamed or missing field shows up as
        // a NullReferenceException while the Scene is built.
        Set(juggler, "LightSourceTransform", light.transform);
        // The director type follows the mode, and so does the name of the field that takes the
        // juggler: holoplay for DirectorScript, jugglerHD for DirectorScriptHD.
        MonoBehaviour directorScript = lkg ? director.AddComponent<DirectorScript>() : director.AddComponent<DirectorScriptHD>();
        Set(directorScript, lkg ? "holoplay" : "jugglerHD", juggler);
        Set(directorScript, "camTransform", camera.transform);
        Set(directorScript, "lightTransform", light.transform);
        Set(directorScript, "cameraFlyScript", cameraFly);
        Set(directorScript, "lightFlyScript", lightFly);
        Set(directorScript, "cameraControllerScript", cameraController);
        Set(directorScript, "lightControllerScript", lightController);
        Set(directorScript, "jugglerAudio", jugglerAudio);

        new GameObject("Torus controller") { tag = "Torus controller" }.AddComponent<Rigidbody>();
        GameObject floor = new GameObject("Floor") { tag = "Floor" };
        floor.transform.position = new Vector3(0f, -0.4755597f, 0f);
        floor.AddComponent<Collider>();
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(0.5f, 0.2f, 0.3f);
        target.AddComponent<Collider>();
        torus = new GameObject("Torus");
        torus.transform.position = new Vector3(0f, 0.6f, 0.3f);
        torus.AddComponent<Rigidbody>();
        torus.AddComponent<Collider>();
        torus.AddComponent<AudioSource>();
        torus.AddComponent<Torus>();

        follower = new GameObject("Follower");
        follower.AddComponent<SmoothFollow2>().target = camera.transform;
    }

    /// <summary>
    /// Reads FullScreenShader's lightfieldMaterial field by reflection. With fullScreen null, Field
    /// throws from GetType.
    /// </summary>
    public Material LightFieldMaterial => (Material)Field(fullScreen, "lightfieldMaterial").GetValue(fullScreen);

    /// <summary>
    /// One frame: the keys and device states held, the hits and the displays connected.
    /// </summary>
    public string Step(string line)
    {
        string[] tokens = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Gives the comma list of the first token name=..., parsed with the invariant culture, or
        // null when there is no such token. For example, Mouse=3,-1.5 gives {3, -1.5}. A value
        // that doesn't parse throws FormatException, and later tokens with the same name are
        // ignored.
        float[] Values(string name) => tokens.Where(t => t.StartsWith(name + "="))
            .Select(t => t.Substring(name.Length + 1).Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray())
            .FirstOrDefault();

        // Every token that is exactly a KeyCode name, case included, is held. SetKeys runs every
        // Step, so a key missing from a line is released, and GetKeyDown is true only on the first
        // of several lines in a row that hold it.
        Input.SetKeys(tokens.Where(t => Enum.GetNames(typeof(KeyCode)).Contains(t)).Select(Enum.Parse<KeyCode>).ToArray());
        User32.SetKeyState(0xB0, tokens.Contains("MediaNext"));
        User32.SetKeyState(0xB1, tokens.Contains("MediaPrevious"));
        User32.SetKeyState(0xB3, tokens.Contains("MediaPlayPause"));
        // With no Mouse= token the delta is zero. A token with fewer than two values throws
        // IndexOutOfRangeException.
        float[] mouse = Values("Mouse") ?? new float[2];
        Mouse.current.delta.value = new Vector2(mouse[0], mouse[1]);

        float[] leftStick = Values("LeftStick"), rightStick = Values("RightStick"), triggers = Values("Triggers");
        // The gamepad appears the first time any of its tokens is given and stays for the rest of
        // the run. On later lines its missing values read as zero: LeftStick=1,0 alone leaves the
        // right stick and both triggers at 0.
        if (leftStick != null || rightStick != null || triggers != null)
            Gamepad.current ??= new Gamepad();
        if (Gamepad.current != null)
        {
            leftStick ??= new float[2];
            rightStick ??= new float[2];
            triggers ??= new float[2];
            Gamepad.current.leftStick.value = new Vector2(leftStick[0], leftStick[1]);
            Gamepad.current.rightStick.value = new Vector2(rightStick[0], rightStick[1]);
            Gamepad.current.leftTrigger.value = triggers[0];
            Gamepad.current.rightTrigger.value = triggers[1];
        }

        // SpaceNav=tx,ty,tz,rx,ry,rz works the same way: the first three values go to Translation,
        // the last three to Rotation. Once connected, the device reads zeros on lines without the
        // token.
        float[] spaceNav = Values("SpaceNav");
        if (spaceNav != null)
            SpaceNavigatorHID.current ??= new SpaceNavigatorHID();
        if (SpaceNavigatorHID.current != null)
        {
            spaceNav ??= new float[6];
            SpaceNavigatorHID.current.Translation.value = new Vector3(spaceNav[0], spaceNav[1], spaceNav[2]);
            SpaceNavigatorHID.current.Rotation.value = new Vector3(spaceNav[3], spaceNav[4], spaceNav[5]);
        }

        // Physics runs before Update, as in Unity.
        foreach (string token in tokens.Where(t => t.StartsWith("Collide=")))
            Physics.ReportCollision(torus, GameObject.Find(token.Substring("Collide=".Length)).GetComponent<Collider>());

        // Keys, devices and Collide= hits (Collide=Floor names the object called Floor) are all in
        // place before this call, where Start, Update and the coroutines read them.
        PlayerLoop.RunFrame();
        frame++;

        // After the frame, so that FullScreenShader's Start has made its material.
        float[] calibration = Values("Calibration");
        // Each Calibration=pitch,slope,center,subp token connects one more display at the next
        // index. Repeating it on later lines adds displays rather than replacing the first.
        if (calibration != null)
            CalibrationManager.Connect(new Calibration { pitch = calibration[0], slope = calibration[1], center = calibration[2], subp = calibration[3] });
        return Report();
    }

    /// <summary>
    /// The sphere buffer: position x, y, z, radius and material a sphere.
    /// </summary>
    public float[] Spheres()
    {
        // 82 spheres of 5 floats each. Sphere i fills floats i*5 to i*5+4.
        float[] spheres = new float[82 * 5];
        juggler.LightfieldMaterial.GetBuffer("_SphereArray").GetData(spheres);
        return spheres;
    }

    private string Report()
    {
        Material material = juggler.LightfieldMaterial;
        float[] spheres = Spheres();
        // A sphere counts when its radius, float i*5+3, is above zero. For example, sphere 2's
        // radius is spheres[13].
        int sphereCount = Enumerable.Range(0, 82).Count(i => spheres[i * 5 + 3] > 0f);
        // Slots 79 to 81 are reported as globe1 to globe3 (i - 78), each by its centre x,y,z.
        string globes = string.Join(" ", Enumerable.Range(79, 3).Select(i =>
            $"globe{i - 78}={V(new Vector3(spheres[i * 5], spheres[i * 5 + 1], spheres[i * 5 + 2]))}"));
        Color colour = light.GetComponent<Light>().color;
        // cameraPitch is asin(-forward.y) in degrees, so a camera looking down is positive:
        // forward.y = -0.5 gives 30.000. The starting camera looks along -z and reports 0.000.
        string report = $"frame={frame} speed={F(juggler.speed)} _ExternalTime={F(material.GetFloat("_ExternalTime"))}"
            + $" _FadeSplash={F(material.GetFloat("_FadeSplash"))} _Fade={F(material.GetFloat("_Fade"))}"
            + $" _GlassSpheres={material.GetInt("_GlassSpheres")} _ReflectiveFloor={material.GetInt("_ReflectiveFloor")}"
            + $" _FocusDistance={F(material.GetFloat("_FocusDistance"))} enhance={juggler.enhance} frameMotion={juggler.frameMotion}"
            + $" spheres={sphereCount} {globes} camera={V(camera.transform.position)}"
            + $" cameraPitch={F(Mathf.Asin(-camera.transform.forward.y) / Mathf.Deg2Rad)}"
            + $" cameraMovers={cameraController.enabled} lightMovers={lightController.enabled}"
            + $" light={V(light.transform.position)} lightColour={F(colour.r)},{F(colour.g)},{F(colour.b)}"
            + $" audioMute={jugglerAudio.mute} audioPitch={F(jugglerAudio.pitch)} audioPlays={jugglerAudio.playCount}"
            + $" torus={V(torus.transform.position)} follower={V(follower.transform.position)}";
        if (lkg)
        {
            Material lightField = LightFieldMaterial;
            report += $" pitch={F(lightField.GetFloat("pitch"))} slope={F(lightField.GetFloat("slope"))}"
                + $" center={F(lightField.GetFloat("center"))} subpixelSize={F(lightField.GetFloat("subpixelSize"))}"
                + $" targetDisplay={camera.GetComponent<Camera>().targetDisplay}";
        }
        return report;
    }

    /// <summary>
    /// Three decimals with a dot in any culture: 0.5 gives 0.500, and -1/3 gives -0.333.
    /// </summary>
    private static string F(float f) => f.ToString("0.000", CultureInfo.InvariantCulture);

    private static string V(Vector3 v) => $"{F(v.x)},{F(v.y)},{F(v.z)}";

    /// <summary>
    /// Searches the runtime type's instance fields, public or not, by exact name, and returns null
    /// when none matches. Private fields declared only in a base class are not found.
    /// </summary>
    private static FieldInfo Field(object target, string name) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    /// <summary>
    /// Sets a serialized field, as Unity's loader does.
    /// </summary>
    private static void Set(object target, string name, object value) => Field(target, name).SetValue(target, value);
}
