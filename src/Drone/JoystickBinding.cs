/*
 * Adds ignore and isHalf to an input binding; Reset also clears them.
 */
using System;

namespace Drone
{
    [Serializable]
    public class JoystickBinding: InputBinding
    {
        public int ignore;
        public bool isHalf;

        public override void Reset()
        {
            base.Reset();
            ignore = 0;
            isHalf = false;
        }
    }
}
