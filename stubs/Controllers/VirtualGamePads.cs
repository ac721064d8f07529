// Stand-in for the two Xbox 360 controllers (PlayerIndex.One and Two). It attaches two virtual
// SDL game controllers to the SDL that MonoGame has loaded, so the game reads them through
// MonoGame's real GamePad, and drives them from one shared keyboard (map below, see README.md)
// and from the static calls that tests use: Press, Release, SetLeftStick, SetRightStick,
// SetRightTrigger, Disconnect, Connect.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace ControllerStandIn
{
    public unsafe class VirtualGamePads : GameComponent
    {
        // The SDL functions, taken from the very library MonoGame loaded (its internal Sdl class
        // keeps the handle): a second copy of SDL would not share the virtual joysticks.
        static readonly IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl")
            .GetField("NativeLibrary", BindingFlags.Public | BindingFlags.Static).GetValue(null);
        static readonly delegate* unmanaged<int, int, int, int, int> attachVirtual =
            (delegate* unmanaged<int, int, int, int, int>)Export("SDL_JoystickAttachVirtual");
        static readonly delegate* unmanaged<int, int> detachVirtual =
            (delegate* unmanaged<int, int>)Export("SDL_JoystickDetachVirtual");
        static readonly delegate* unmanaged<int, IntPtr> open =
            (delegate* unmanaged<int, IntPtr>)Export("SDL_JoystickOpen");
        static readonly delegate* unmanaged<IntPtr, void> close =
            (delegate* unmanaged<IntPtr, void>)Export("SDL_JoystickClose");
        static readonly delegate* unmanaged<IntPtr, int> instanceId =
            (delegate* unmanaged<IntPtr, int>)Export("SDL_JoystickInstanceID");
        static readonly delegate* unmanaged<int> numJoysticks =
            (delegate* unmanaged<int>)Export("SDL_NumJoysticks");
        static readonly delegate* unmanaged<int, int> deviceInstanceId =
            (delegate* unmanaged<int, int>)Export("SDL_JoystickGetDeviceInstanceID");
        static readonly delegate* unmanaged<IntPtr, int, short, int> setAxis =
            (delegate* unmanaged<IntPtr, int, short, int>)Export("SDL_JoystickSetVirtualAxis");
        static readonly delegate* unmanaged<IntPtr, int, byte, int> setButton =
            (delegate* unmanaged<IntPtr, int, byte, int>)Export("SDL_JoystickSetVirtualButton");
        static readonly delegate* unmanaged<IntPtr> getError =
            (delegate* unmanaged<IntPtr>)Export("SDL_GetError");

        static IntPtr Export(string name)
        {
            return NativeLibrary.GetExport(sdl, name);
        }

        // A virtual joystick of type SDL_JOYSTICK_TYPE_GAMECONTROLLER gets SDL's automatic mapping:
        // joystick button i is SDL_GameControllerButton i, axis i is SDL_GameControllerAxis i.
        const int GameControllerType = 1;
        const int AxisCount = 6;      // LeftX, LeftY, RightX, RightY, TriggerLeft, TriggerRight
        static readonly Buttons[] sdlButtons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight,
        };

        // The keys of one player: the first eight are the four directions (up, left, down,
        // right) of the left stick, then of the right stick.
        class KeyMap
        {
            public Keys[] Sticks;
            public Keys RightTrigger, RightShoulder, A, B, X, Y, Start, Back, Unplug, SignOut;
        }

        static readonly KeyMap[] keyMaps =
        {
            new KeyMap
            {
                Sticks = new[] { Keys.W, Keys.A, Keys.S, Keys.D, Keys.I, Keys.J, Keys.K, Keys.L },
                RightTrigger = Keys.Space, RightShoulder = Keys.E,
                A = Keys.Z, B = Keys.X, X = Keys.C, Y = Keys.V,
                Start = Keys.D1, Back = Keys.D2, Unplug = Keys.D3, SignOut = Keys.D4,
            },
            new KeyMap
            {
                Sticks = new[] { Keys.Up, Keys.Left, Keys.Down, Keys.Right,
                                 Keys.NumPad8, Keys.NumPad4, Keys.NumPad5, Keys.NumPad6 },
                RightTrigger = Keys.NumPad0, RightShoulder = Keys.Decimal,
                A = Keys.NumPad1, B = Keys.NumPad2, X = Keys.NumPad3, Y = Keys.NumPad9,
                Start = Keys.Multiply, Back = Keys.Divide, Unplug = Keys.Subtract, SignOut = Keys.Add,
            },
        };

        class Pad
        {
            public IntPtr Joystick;    // this stand-in's own handle; zero while unplugged
            public int InstanceId;
            // What the calls set; the keys add to it every frame without wiping it.
            public Buttons Held;
            public Vector2 LeftStick, RightStick;
            public float RightTrigger;
            // What the keyboard sets.
            public Buttons KeyButtons;
            public Vector2 KeyLeftStick, KeyRightStick;
        }

        static VirtualGamePads current;
        readonly Pad[] pads = { new Pad(), new Pad() };
        readonly Action pumpEvents;
        // Keys pressed since the last Update, so a press and release between two frames (a quick
        // tap, or xdotool's "key") still counts as held for one frame.
        readonly List<Keys> tapped = new List<Keys>();
        KeyboardState lastKeys;

        /// <summary>
        /// Attaches controllers One and Two; the game's SDL platform exists once its ctor ran.
        /// </summary>
        public VirtualGamePads(Game game)
            : base(game)
        {
            // MonoGame reads SDL's events (device added or removed, keys, and the latching of
            // joystick state) only in its run loop, which RunOneFrame does not call: this calls
            // the same private method, SdlGamePlatform.SdlRunLoop.
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(game);
            pumpEvents = (Action)Delegate.CreateDelegate(typeof(Action), platform, "SdlRunLoop");
            game.Window.KeyDown += (sender, e) => tapped.Add(e.Key);
            current = this;
            Attach(pads[0]);
            Attach(pads[1]);
            Sync();
        }

        /// <summary>
        /// Holds buttons down (A, B, X, Y, Start, Back, shoulders, DPad...; RightTrigger and
        /// LeftTrigger pull the trigger fully) until Release.
        /// </summary>
        public static void Press(PlayerIndex player, Buttons buttons)
        {
            PadOf(player).Held |= buttons;
            current.Sync();
        }

        public static void Release(PlayerIndex player, Buttons buttons)
        {
            PadOf(player).Held &= ~buttons;
            current.Sync();
        }

        /// <summary>
        /// Holds the stick at a position (XNA's: Y up; kept within the unit circle, as a real
        /// stick is) until set again; Vector2.Zero lets it go.
        /// </summary>
        public static void SetLeftStick(PlayerIndex player, Vector2 position)
        {
            PadOf(player).LeftStick = position;
            current.Sync();
        }

        public static void SetRightStick(PlayerIndex player, Vector2 position)
        {
            PadOf(player).RightStick = position;
            current.Sync();
        }

        /// <summary>
        /// Holds the right trigger at a value 0..1 until set again.
        /// </summary>
        public static void SetRightTrigger(PlayerIndex player, float value)
        {
            PadOf(player).RightTrigger = value;
            current.Sync();
        }

        /// <summary>
        /// Unplugs the controller: GamePad.GetState(player).IsConnected is false from now on.
        /// </summary>
        public static void Disconnect(PlayerIndex player)
        {
            current.Detach(PadOf(player));
            current.Sync();
        }

        /// <summary>
        /// Plugs the controller back in. With both unplugged, plug One in first: MonoGame gives a
        /// new controller the lowest free PlayerIndex.
        /// </summary>
        public static void Connect(PlayerIndex player)
        {
            Pad pad = PadOf(player);
            if (pad.Joystick == IntPtr.Zero)
            {
                current.Attach(pad);
            }
            current.Sync();
        }

        static Pad PadOf(PlayerIndex player)
        {
            if (current == null)
            {
                throw new InvalidOperationException("No VirtualGamePads component has been created.");
            }
            if (player > PlayerIndex.Two)
            {
                throw new ArgumentOutOfRangeException(nameof(player), "Only controllers One and Two exist.");
            }
            return current.pads[(int)player];
        }

        public override void Update(GameTime gameTime)
        {
            tapped.AddRange(Keyboard.GetState().GetPressedKeys());
            KeyboardState keys = new KeyboardState(tapped.ToArray());
            tapped.Clear();
            for (int i = 0; i < pads.Length; i++)
            {
                KeyMap map = keyMaps[i];
                Pad pad = pads[i];
                pad.KeyLeftStick = KeyStick(keys, map, 0);
                pad.KeyRightStick = KeyStick(keys, map, 4);
                pad.KeyButtons = KeyButton(keys, map.RightTrigger, Buttons.RightTrigger)
                    | KeyButton(keys, map.RightShoulder, Buttons.RightShoulder)
                    | KeyButton(keys, map.A, Buttons.A) | KeyButton(keys, map.B, Buttons.B)
                    | KeyButton(keys, map.X, Buttons.X) | KeyButton(keys, map.Y, Buttons.Y)
                    | KeyButton(keys, map.Start, Buttons.Start) | KeyButton(keys, map.Back, Buttons.Back);
                if (keys.IsKeyDown(map.Unplug) && lastKeys.IsKeyUp(map.Unplug))
                {
                    if (pad.Joystick == IntPtr.Zero)
                    {
                        Attach(pad);
                    }
                    else
                    {
                        Detach(pad);
                    }
                }
                if (keys.IsKeyDown(map.SignOut) && lastKeys.IsKeyUp(map.SignOut))
                {
                    Guide.SignOut((PlayerIndex)i);
                }
            }
            lastKeys = keys;
            Sync();
            base.Update(gameTime);
        }

        static Vector2 KeyStick(KeyboardState keys, KeyMap map, int first)
        {
            Vector2 stick = Vector2.Zero;
            if (keys.IsKeyDown(map.Sticks[first])) stick.Y += 1;
            if (keys.IsKeyDown(map.Sticks[first + 1])) stick.X -= 1;
            if (keys.IsKeyDown(map.Sticks[first + 2])) stick.Y -= 1;
            if (keys.IsKeyDown(map.Sticks[first + 3])) stick.X += 1;
            return stick;
        }

        static Buttons KeyButton(KeyboardState keys, Keys key, Buttons button)
        {
            return keys.IsKeyDown(key) ? button : 0;
        }

        void Attach(Pad pad)
        {
            int index = attachVirtual(GameControllerType, AxisCount, sdlButtons.Length, 0);
            pad.Joystick = index < 0 ? IntPtr.Zero : open(index);
            if (pad.Joystick == IntPtr.Zero)
            {
                throw new InvalidOperationException("SDL virtual controller: " + Marshal.PtrToStringUTF8(getError()));
            }
            pad.InstanceId = instanceId(pad.Joystick);
        }

        void Detach(Pad pad)
        {
            for (int index = numJoysticks() - 1; index >= 0; index--)
            {
                if (deviceInstanceId(index) == pad.InstanceId)
                {
                    detachVirtual(index);
                }
            }
            close(pad.Joystick);
            pad.Joystick = IntPtr.Zero;
        }

        /// <summary>
        /// Sets each attached controller from the calls and keys, then runs MonoGame's event
        /// loop, where SDL latches the values and MonoGame sees controllers come and go.
        /// </summary>
        void Sync()
        {
            foreach (Pad pad in pads)
            {
                if (pad.Joystick == IntPtr.Zero)
                {
                    continue;
                }
                Buttons held = pad.Held | pad.KeyButtons;
                for (int b = 0; b < sdlButtons.Length; b++)
                {
                    setButton(pad.Joystick, b, (byte)((held & sdlButtons[b]) != 0 ? 1 : 0));
                }
                Vector2 left = Stick(pad.LeftStick + pad.KeyLeftStick);
                Vector2 right = Stick(pad.RightStick + pad.KeyRightStick);
                setAxis(pad.Joystick, 0, Axis(left.X));
                setAxis(pad.Joystick, 1, Axis(-left.Y));
                setAxis(pad.Joystick, 2, Axis(right.X));
                setAxis(pad.Joystick, 3, Axis(-right.Y));
                float leftTrigger = (held & Buttons.LeftTrigger) != 0 ? 1 : 0;
                float rightTrigger = (held & Buttons.RightTrigger) != 0 ? 1 : pad.RightTrigger;
                setAxis(pad.Joystick, 4, Axis(MathHelper.Clamp(leftTrigger, 0, 1) * 2 - 1));
                setAxis(pad.Joystick, 5, Axis(MathHelper.Clamp(rightTrigger, 0, 1) * 2 - 1));
            }
            pumpEvents();
        }

        // A stick no further out than a real one: keys held diagonally give length 1.
        static Vector2 Stick(Vector2 stick)
        {
            return stick.LengthSquared() > 1 ? Vector2.Normalize(stick) : stick;
        }

        static short Axis(float value)
        {
            return (short)MathF.Round(MathHelper.Clamp(value, -1, 1) * (value < 0 ? 32768 : 32767));
        }
    }
}
