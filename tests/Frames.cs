using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

// The engine stand-in is one static world: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's scene on typed lines and reads what it prints.
/// </summary>
public static class Frames
{
    public static Dictionary<string, string> Run(Scene scene, params string[] lines)
    {
        string report = null;
        foreach (string line in lines)
            report = scene.Step(line);
        return report.Split(' ').Select(pair => pair.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]);
    }

    /// <summary>
    /// A scene whose splash a first key has hidden.
    /// </summary>
    public static Scene Started(bool lkg = false)
    {
        Scene scene = new Scene(lkg);
        Run(scene, "F1", "");
        return scene;
    }

    public static float F(string value) => float.Parse(value, CultureInfo.InvariantCulture);

    public static float[] V(string value) => value.Split(',').Select(F).ToArray();
}
