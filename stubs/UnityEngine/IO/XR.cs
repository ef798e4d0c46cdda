// Stand-in for Unity's XR input (UnityEngine.XR): no headset or controller is ever connected.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR {
    [Flags]
    public enum InputDeviceCharacteristics : uint {
        None = 0, HeadMounted = 1, Camera = 2, HeldInHand = 4, HandTracking = 8, EyeTracking = 16,
        TrackedDevice = 32, Controller = 64, TrackingReference = 128, Left = 256, Right = 512, Simulated6DOF = 1024,
    }

    public partial struct InputDevice {
        public bool isValid => false;
        public string name => null;
        public InputDeviceCharacteristics characteristics => InputDeviceCharacteristics.None;
    }

    public static partial class InputDevices {
        public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics desiredCharacteristics, List<InputDevice> inputDevices) {
            if (inputDevices == null) throw new ArgumentNullException(nameof(inputDevices));
            // Only clears the list here, while Unity fills it with the connected devices that
            // match.
            inputDevices.Clear();
        }
    }
}
