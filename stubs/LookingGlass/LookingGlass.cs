// Stand-in for the Looking Glass display SDK: the calibrations of the displays that the host
// connects. The display itself is not rebuilt.
using System;
using System.Collections.Generic;

namespace LookingGlass
{
    public struct Calibration
    {
        public float pitch, slope, center, subp;
    }

    public static class CalibrationManager
    {
        private static readonly List<Calibration> calibrations = new List<Calibration>();

        public static event Action onRefresh;

        public static bool TryGetCalibration(int index, out Calibration calibration)
        {
            bool found = index >= 0 && index < calibrations.Count;
            calibration = found ? calibrations[index] : default;
            return found;
        }

        /// <summary>
        /// Host side: a display with this calibration is connected, at the next index.
        /// </summary>
        public static void Connect(Calibration calibration)
        {
            calibrations.Add(calibration);
            onRefresh?.Invoke();
        }

        internal static void Reset()
        {
            calibrations.Clear();
            onRefresh = null;
        }
    }

    public class Settings
    {
    }

    public static class HoloplayDevice
    {
        public enum Type
        {
            Portrait
        }

        public static Settings GetSettings(Type type) => new Settings();
    }
}
