// Stand-in for an Xbox 360 controller, which these machines do not have: an SDL virtual game
// controller, attached to the SDL that MonoGame runs, whose buttons and left stick follow the
// keyboard. MonoGame's GamePad finds it as player One.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MetroProject
{
    public class VirtualGamePad : GameComponent
    {
        const string sdl = "libSDL2-2.0.so.0";

        // SDL's virtual game controller buttons, in SDL's order, and the keys that press them
        static readonly Keys[] buttonKeys =
        {
            Keys.A, Keys.B, Keys.X, Keys.Y, Keys.Back, Keys.None, Keys.Enter, Keys.None, Keys.None,
            Keys.None, Keys.None, Keys.PageUp, Keys.PageDown, Keys.Left, Keys.Right
        };
        const int leftStickY = 1;

        [DllImport(sdl)]
        static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);

        [DllImport(sdl)]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(sdl)]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [DllImport(sdl)]
        static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        IntPtr joystick;

        public VirtualGamePad(Game game)
            : base(game)
        {
            joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, buttonKeys.Length, 0));
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();

            for (int i = 0; i < buttonKeys.Length; i++)
            {
                SDL_JoystickSetVirtualButton(joystick, i, (byte)(keyboard.IsKeyDown(buttonKeys[i]) ? 1 : 0));
            }

            short stickY = 0;
            if (keyboard.IsKeyDown(Keys.W))
            {
                stickY = -32767;
            }
            if (keyboard.IsKeyDown(Keys.S))
            {
                stickY = 32767;
            }
            SDL_JoystickSetVirtualAxis(joystick, leftStickY, stickY);

            base.Update(gameTime);
        }
    }
}
