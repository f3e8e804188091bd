// Stand-in for real Xbox 360 gamepads: plugs SDL virtual game controllers into the very SDL library
// that MonoGame loaded, so that MonoGame's own GamePad sees them. Pads are numbered 1 to 4; they
// take the PlayerIndex slots in the order they are attached. Stick values are the game's own
// (-1 to 1, up is positive); buttons are 0 or 1.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GamePadStandIn
{
    public static class VirtualPads
    {
        const uint SDL_INIT_JOYSTICK = 0x200;
        const int SDL_JOYSTICK_TYPE_GAMECONTROLLER = 1;

        // SDL's game controller layout: axes, then buttons.
        static readonly string[] maAxes = { "LeftX", "LeftY", "RightX", "RightY" };
        static readonly string[] maButtons = { "A", "B", "X", "Y", "Back", "Guide", "Start" };

        static readonly IntPtr[] maJoysticks = new IntPtr[5];

        delegate uint WasInitFn(uint flags);
        delegate int AttachVirtualFn(int type, int naxes, int nbuttons, int nhats);
        delegate IntPtr OpenFn(int deviceIndex);
        delegate void CloseFn(IntPtr joystick);
        delegate int NumJoysticksFn();
        delegate int DeviceInstanceIdFn(int deviceIndex);
        delegate int InstanceIdFn(IntPtr joystick);
        delegate int DetachVirtualFn(int deviceIndex);
        delegate int SetVirtualAxisFn(IntPtr joystick, int axis, short value);
        delegate int SetVirtualButtonFn(IntPtr joystick, int button, byte value);
        delegate void UpdateFn();

        static WasInitFn WasInit;
        static AttachVirtualFn AttachVirtual;
        static OpenFn Open;
        static CloseFn Close;
        static NumJoysticksFn NumJoysticks;
        static DeviceInstanceIdFn DeviceInstanceId;
        static InstanceIdFn InstanceId;
        static DetachVirtualFn DetachVirtual;
        static SetVirtualAxisFn SetVirtualAxis;
        static SetVirtualButtonFn SetVirtualButton;
        static UpdateFn Update;

        /// <summary>
        /// True once the game has loaded SDL and started its joystick subsystem.
        /// </summary>
        public static bool IsReady()
        {
            if (WasInit == null)
            {
                string lPath = FindLoadedSdl();
                if (lPath == null)
                    return false;

                IntPtr lLib = NativeLibrary.Load(lPath);
                WasInit = Get<WasInitFn>(lLib, "SDL_WasInit");
                AttachVirtual = Get<AttachVirtualFn>(lLib, "SDL_JoystickAttachVirtual");
                Open = Get<OpenFn>(lLib, "SDL_JoystickOpen");
                Close = Get<CloseFn>(lLib, "SDL_JoystickClose");
                NumJoysticks = Get<NumJoysticksFn>(lLib, "SDL_NumJoysticks");
                DeviceInstanceId = Get<DeviceInstanceIdFn>(lLib, "SDL_JoystickGetDeviceInstanceID");
                InstanceId = Get<InstanceIdFn>(lLib, "SDL_JoystickInstanceID");
                DetachVirtual = Get<DetachVirtualFn>(lLib, "SDL_JoystickDetachVirtual");
                SetVirtualAxis = Get<SetVirtualAxisFn>(lLib, "SDL_JoystickSetVirtualAxis");
                SetVirtualButton = Get<SetVirtualButtonFn>(lLib, "SDL_JoystickSetVirtualButton");
                Update = Get<UpdateFn>(lLib, "SDL_JoystickUpdate");
            }
            return (WasInit(SDL_INIT_JOYSTICK) & SDL_INIT_JOYSTICK) != 0;
        }

        /// <summary>
        /// Plugs pad 1-4 in.
        /// </summary>
        public static void Attach(int lnPad)
        {
            if (maJoysticks[lnPad] != IntPtr.Zero)
                return;

            int lnDevice = AttachVirtual(SDL_JOYSTICK_TYPE_GAMECONTROLLER, 6, 15, 0);
            if (lnDevice < 0)
                throw new InvalidOperationException("SDL could not attach a virtual controller");
            maJoysticks[lnPad] = Open(lnDevice);
        }

        /// <summary>
        /// Unplugs pad 1-4.
        /// </summary>
        public static void Detach(int lnPad)
        {
            IntPtr lJoystick = maJoysticks[lnPad];
            if (lJoystick == IntPtr.Zero)
                return;

            int lnInstance = InstanceId(lJoystick);
            Close(lJoystick);
            maJoysticks[lnPad] = IntPtr.Zero;

            for (int i = 0; i < NumJoysticks(); i++)
            {
                if (DeviceInstanceId(i) == lnInstance)
                {
                    DetachVirtual(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Sets a control of pad 1-4: A B X Y Start Back Guide (0 or 1), LeftX LeftY RightX RightY
        /// (-1 to 1), or Connected (0 unplugs the pad, 1 plugs it back).
        /// </summary>
        public static void Set(int lnPad, string lControl, float lrValue)
        {
            if (lControl == "Connected")
            {
                if (lrValue > 0)
                    Attach(lnPad);
                else
                    Detach(lnPad);
                return;
            }

            int lnAxis = Array.IndexOf(maAxes, lControl);
            if (lnAxis >= 0)
            {
                // SDL's Y points down
                if (lControl.EndsWith("Y"))
                    lrValue = -lrValue;
                SetVirtualAxis(maJoysticks[lnPad], lnAxis, (short)(Math.Clamp(lrValue, -1f, 1f) * 32767));
            }
            else
            {
                int lnButton = Array.IndexOf(maButtons, lControl);
                if (lnButton < 0)
                    throw new ArgumentException("Unknown control " + lControl);
                SetVirtualButton(maJoysticks[lnPad], lnButton, (byte)(lrValue > 0 ? 1 : 0));
            }
            Update();
        }

        // The SDL that the process has loaded, as /proc/self/maps names it.
        static string FindLoadedSdl()
        {
            foreach (string lLine in File.ReadAllLines("/proc/self/maps"))
            {
                int lnAt = lLine.IndexOf('/');
                if (lnAt >= 0 && lLine.Contains("libSDL2"))
                    return lLine.Substring(lnAt);
            }
            return null;
        }

        static T Get<T>(IntPtr lLib, string lName)
        {
            return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(lLib, lName));
        }
    }
}
