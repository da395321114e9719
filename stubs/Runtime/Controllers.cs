// The stand-in's game-controller side: what a player does with controllers (InControl devices) plugged into the machine.
using System.Linq;
using InControl;

namespace Stubs
{
    public static partial class Devices
    {
        /// <summary>Plugs in a controller with the given controls (handles such as "Analog 0", "Button 2"), all at 0.</summary>
        public static InputDevice AttachController(string meta, params string[] handles) => InputManager.Attach(meta, handles);

        public static void DetachController(InputDevice device) => InputManager.Detach(device);

        /// <summary>Moves a control (by index in Controls) to a value, read from the next frame on.</summary>
        public static void MoveControl(InputDevice device, int index, float value) => InputManager.Set(device, index, value);

        public static void MoveControl(InputDevice device, string handle, float value) =>
            MoveControl(device, device.Controls.ToList().FindIndex(c => c.Handle == handle), value);
    }
}
