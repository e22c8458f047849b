// Stand-in for the SpaceNavigator 3D-mouse driver: the state that the host sets.
using UnityEngine;
using UnityEngine.InputSystem;

namespace SpaceNavigatorDriver
{
    public class SpaceNavigatorHID
    {
        /// <summary>
        /// Null until the host gives a device.
        /// </summary>
        public static SpaceNavigatorHID current;

        public readonly InputControl<Vector3> Translation = new InputControl<Vector3>();
        public readonly InputControl<Vector3> Rotation = new InputControl<Vector3>();
    }
}
