using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MetroProject;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MetroProject.Tests
{
    // SDL key codes of the keys the tests press
    static class Key
    {
        public const int Back = 8, Enter = 13, Escape = 27;
        public const int A = 'a', B = 'b', N = 'n', S = 's', W = 'w', X = 'x', Y = 'y';
        /// <summary>
        /// Keys without a character are their SDL scancode with bit 30 set, e.g. PageUp is scancode
        /// 0x4B.
        /// </summary>
        public const int PageUp = 0x4000004B, PageDown = 0x4000004E;
        public const int Right = 0x4000004F, Left = 0x40000050, Down = 0x40000051, Up = 0x40000052;
    }

    // Plays the game as Program joins it, as a player would: keys go into SDL's event queue, and
    // each step takes one drawn frame, so that a key is held across several event pumps.
    class Player : DrawableGameComponent
    {
        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_PushEvent(byte[] sdlEvent);

        /// <summary>
        /// Each step is tried once per drawn frame until it returns true, then the next one starts.
        /// </summary>
        readonly Queue<Func<bool>> steps = new Queue<Func<bool>>();
        readonly Stopwatch clock = new Stopwatch();
        readonly Metronome game;
        bool timedOut;

        /// <summary>
        /// Runs on every update in every state, so callers filter by State themselves.
        /// </summary>
        public Action EachUpdate = delegate { };

        // SDL unloads Mesa when a game ends; held here, it stays loaded for the next game in this process
        static Player()
        {
            NativeLibrary.Load("libEGL.so.1");
        }

        public Player()
            : this(new Metronome())
        {
        }

        Player(Metronome game)
            : base(game)
        {
            this.game = game;
            game.Components.Add(new VirtualGamePad(game));
            game.Components.Add(this);
        }

        public string State
        {
            get { return Field<object>("state").ToString(); }
        }

        public T Field<T>(string name)
        {
            // A name that is not a private instance field of Metronome makes GetField give null,
            // which throws here.
            return (T)typeof(Metronome).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        public Player Then(Func<bool> step)
        {
            steps.Enqueue(step);
            return this;
        }

        public Player Do(Action action)
        {
            return Then(() => { action(); return true; });
        }

        public Player Wait(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Then(() => true);
            }
            return this;
        }

        public Player Until(string state)
        {
            return Then(() => State == state);
        }

        public Player Hold(int key)
        {
            // 0x300 is SDL's key-down event and 0x301 its key-up. The two frames after each let
            // the game see the change across event pumps.
            return Do(() => push(0x300, key)).Wait(2);
        }

        public Player Release(int key)
        {
            return Do(() => push(0x301, key)).Wait(2);
        }

        public Player Press(int key, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                Hold(key).Release(key);
            }
            return this;
        }

        // Runs the steps, then ends the game; a game that does not get through them in two minutes is ended too
        public void Play()
        {
            clock.Start();
            using (game)
            {
                game.Run();
            }
            // MonoGame shuts its sound down with a game but starts it once a process: mark it unstarted for the next game
            typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            // A timeout is reported only after the game is disposed. The count shows how many
            // steps were left.
            Assert.False(timedOut, "timed out at step " + steps.Count + " from the end, in " + State);
        }

        public override void Update(GameTime gameTime)
        {
            EachUpdate();
        }

        public override void Draw(GameTime gameTime)
        {
            // Steps advance only in Draw, so a frame that is not drawn advances nothing.
            timedOut = clock.Elapsed > TimeSpan.FromMinutes(2);
            if (steps.Count == 0 || timedOut)
            {
                Game.Exit();
            }
            else if (steps.Peek()())
            {
                steps.Dequeue();
            }
        }

        static void push(int type, int key)
        {
            // This is SDL_Event's 56 bytes: type at 0, pressed state at 12 and the key code at 20,
            // leaving the scancode and window zero.
            byte[] sdlEvent = new byte[56];
            BitConverter.GetBytes(type).CopyTo(sdlEvent, 0);
            sdlEvent[12] = (byte)(type == 0x300 ? 1 : 0);
            BitConverter.GetBytes(key).CopyTo(sdlEvent, 20);
            SDL_PushEvent(sdlEvent);
        }
    }
}
