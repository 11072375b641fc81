/*
 * Drives the Metronome game through the Player helper, one fresh game per test: each test queues
 * steps (SDL key events, frame waits, state checks, reads of private fields by reflection) and
 * then calls Play, which runs the game until the queue is empty or two minutes pass. Checks passed
 * to Do run inside game frames, while checks after Play inspect data that EachUpdate gathered each
 * update. Guide.IsTrialMode and the signed-in gamer are static and outlive a test, so Dispose
 * restores a trial with nobody signed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MetroProject.Tests
{
    public class MetronomeTests : IDisposable
    {
        /// <summary>
        /// Detaching device 0 removes the virtual pad that the Player's game attached, so that the
        /// game loses its controller.
        /// </summary>
        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_JoystickDetachVirtual(int deviceIndex);

        /// <summary>
        /// xUnit builds a new instance for each test, so this creates a new game with its own
        /// virtual pad each time.
        /// </summary>
        Player player = new Player();

        public void Dispose()
        {
            Guide.IsTrialMode = true;
            Gamer.SignedInGamers[PlayerIndex.One] = null;
        }

        /// <summary>
        /// Reads the private field at the moment it is called, so it only gives a live value inside
        /// a queued step.
        /// </summary>
        int bpm
        {
            get { return player.Field<int>("userBPM"); }
        }

        /// <summary>
        /// A press holds the key for two frames and releases it for two, and then the step waits
        /// for gameState; it returns the Player so that the caller can chain more steps.
        /// </summary>
        Player startGame(int key = Key.Enter)
        {
            return player.Press(key).Until("gameState");
        }

        void checkState(string state)
        {
            // The assertion is queued, so it checks the state once the earlier steps have run, not
            // at call time.
            player.Do(() => Assert.Equal(state, player.State));
        }

        /// <summary>
        /// The expected value is a function so that it is worked out when the step runs, after
        /// counters such as up and down have added up the frames.
        /// </summary>
        void checkBPM(Func<int> expected)
        {
            player.Do(() => Assert.Equal(expected(), bpm));
        }

        void signIn(bool live, bool purchase)
        {
            // The nested initializer sets AllowPurchaseContent on the existing Privileges object,
            // because Privileges has no setter.
            Gamer.SignedInGamers[PlayerIndex.One] = new SignedInGamer { IsSignedInToLive = live, Privileges = { AllowPurchaseContent = purchase } };
        }

        [Fact]
        public void StartPlaysTheIntroThenTheMetronomeRuns()
        {
            Stopwatch intro = new Stopwatch();
            checkState("titleState");
            // Enter stays held through the title, and timing only starts once videoState shows and
            // stops when the game reaches gameState after the release.
            player.Hold(Key.Enter).Until("videoState").Do(intro.Start).Release(Key.Enter).Until("gameState").Do(intro.Stop);
            player.Play();

            Assert.InRange(intro.ElapsedMilliseconds, 5000, 7000);
        }

        [Fact]
        public void SwingAdvancesAtTheTempoAndTicksOnceEachAtTheTwoSoundFrames()
        {
            // EachUpdate records one tuple for each update spent in gameState; the list is checked
            // only after Play returns.
            var frames = new List<(float index, int metroIndex, bool tick, bool tock, string message)>();
            startGame().Wait(60);
            player.EachUpdate = () =>
            {
                if (player.State == "gameState")
                {
                    frames.Add((player.Field<float>("floatIndex"), player.Field<int>("metroIndex"), player.Field<bool>("isReadyForTick"),
                        player.Field<bool>("isReadyForTock"), player.Field<string>("outputMessage")));
                }
            };
            player.Play();

            // The expected advance of floatIndex per update is 0.7 × 171 / (4 × 29.954) = 119.7 /
            // 119.816 ≈ 0.999, checked to three decimal places.
            float step = 0.7f * 171 / (4 * (29.97f - 0.016f));
            int ticks = 0, tocks = 0, wraps = 0;
            for (int i = 1; i < frames.Count; i++)
            {
                var last = frames[i - 1];
                var now = frames[i];
                // metroIndex cycles through 42 positions, so a drop means it wrapped, and 42 is
                // added back to the difference.
                bool wrapped = now.metroIndex < last.metroIndex;
                // outputMessage holds the tempo, the tick position and the tock position,
                // separated by spaces.
                string[] message = now.message.Split(' ');

                Assert.Equal((int)now.index, now.metroIndex);
                Assert.Equal(step, (now.index - last.index + (wrapped ? 42 : 0)), 3);
                Assert.Equal("171", message[0]);
                Assert.InRange(int.Parse(message[1]), 9, 11);
                Assert.InRange(int.Parse(message[2]), 31, 33);
                // A flag going from true to false means the sound fired on this update, at the
                // index that the message names.
                if (last.tick && !now.tick)
                {
                    Assert.Equal(message[1], now.metroIndex.ToString());
                    ticks++;
                }
                if (last.tock && !now.tock)
                {
                    Assert.Equal(message[2], now.metroIndex.ToString());
                    tocks++;
                }
                // Both flags are armed again exactly on the update where the index wraps.
                Assert.Equal(wrapped, (!last.tick && now.tick) || (!last.tock && now.tock));
                wraps += wrapped ? 1 : 0;
            }
            Assert.True(wraps >= 2);
            // Each wrap allows one sound of each kind, plus one more because recording may start
            // before or after the first sound.
            Assert.InRange(ticks, wraps, wraps + 1);
            Assert.InRange(tocks, wraps, wraps + 1);
        }

        [Fact]
        public void ReadoutShowsTheTempoInThreeDigitsWithALeadingZero()
        {
            Guide.IsTrialMode = false;
            int[] digits = null;
            Action readDigits = () =>
            {
                Texture2D[] numbers = player.Field<Texture2D[]>("myNumbers");
                // Each digit is the position in myNumbers of the texture that the readout shows;
                // at 171 that gives 1, 7, 1.
                digits = new[] { "numberTexture1", "numberTexture2", "numberTexture3" }
                    .Select(name => Array.IndexOf(numbers, player.Field<Texture2D>(name))).ToArray();
            };
            startGame().Do(readDigits).Do(() => Assert.Equal(new[] { 1, 7, 1 }, digits));
            // Eight Left presses take away ten each: 171 − 80 = 91, shown as 0, 9, 1.
            player.Press(Key.Left, 8).Wait(2).Do(readDigits).Do(() => Assert.Equal(new[] { 0, 9, 1 }, digits));
            player.Play();
        }

        [Fact]
        public void FullGameChangesTheTempoWithinItsBounds()
        {
            Guide.IsTrialMode = false;
            int up = 0, down = 0, stickUp = 0, stickDown = 0;
            // Counts the updates in gameState with Up or Down held and with the stick up or down,
            // since each such update moves the tempo by one.
            player.EachUpdate = () =>
            {
                if (player.State == "gameState")
                {
                    KeyboardState keyboard = Keyboard.GetState();
                    float stick = GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y;
                    up += keyboard.IsKeyDown(Keys.Up) ? 1 : 0;
                    down += keyboard.IsKeyDown(Keys.Down) ? 1 : 0;
                    stickUp += stick > 0 ? 1 : 0;
                    stickDown += stick < 0 ? 1 : 0;
                }
            };
            startGame();
            player.Hold(Key.Up).Wait(5).Release(Key.Up).Wait(2).Hold(Key.Down).Release(Key.Down).Wait(2);
            checkBPM(() => 171 + up - down);
            player.Hold(Key.W).Wait(5).Release(Key.W).Wait(2).Hold(Key.S).Release(Key.S).Wait(2);
            checkBPM(() => 171 + up - down + stickUp - stickDown);
            int before = 0;
            // Holding PageUp for five frames still raises the tempo only once, because it counts
            // presses, not held frames.
            player.Do(() => before = bpm).Hold(Key.PageUp).Wait(5).Release(Key.PageUp);
            checkBPM(() => before + 1);
            player.Press(Key.PageDown, 2).Press(Key.Right, 2).Press(Key.Left);
            // PageDown twice, Right twice and Left once give before + 1 − 2 + 20 − 10.
            checkBPM(() => before + 1 - 2 + 20 - 10);
            // Down and S held together lower the tempo until it reaches 60, and five more frames
            // show it stays there.
            player.Hold(Key.Down).Hold(Key.S).Then(() => bpm == 60).Wait(5).Release(Key.Down).Release(Key.S);
            checkBPM(() => 60);
            // With 800 reached, five more frames and a Right press still leave it at 800.
            player.Hold(Key.Up).Hold(Key.W).Then(() => bpm == 800).Wait(5).Press(Key.Right).Release(Key.Up).Release(Key.W);
            checkBPM(() => 800);
            player.Play();
        }

        [Fact]
        public void FireBurnsOnlyAt666()
        {
            Guide.IsTrialMode = false;
            var fire = new List<Texture2D>();
            player.EachUpdate = () =>
            {
                if (player.Field<bool>("bFire"))
                {
                    fire.Add(player.Field<Texture2D>("fireTexture"));
                }
            };
            startGame().Do(() => Assert.False(player.Field<bool>("bFire")));
            // 171 + 49 × 10 + 5 = 666, after which thirty frames gather fire textures.
            player.Press(Key.Right, 49).Press(Key.PageUp, 5).Wait(30);
            checkBPM(() => 666);
            player.Do(() => Assert.True(player.Field<bool>("bFire")));
            player.Press(Key.PageUp).Do(() => Assert.False(player.Field<bool>("bFire")));
            player.Play();

            Texture2D[] frames = player.Field<Texture2D[]>("myFireTextures");
            int[] indexes = fire.Select(texture => Array.IndexOf(frames, texture)).ToArray();
            Assert.Equal(0, indexes[0]);
            Assert.True(indexes.Max() > 10);
            for (int i = 1; i < indexes.Length; i++)
            {
                // The fire frames cycle through 75 textures, so the modulo also allows the step
                // from the last back to the first.
                Assert.InRange((indexes[i] - indexes[i - 1] + 75) % 75, 0, 1);
            }
        }

        [Fact]
        public void StartShowsAndHidesTheControls()
        {
            // Starting with A rather than Enter shows the controls, and each further Enter toggles
            // them.
            startGame(Key.A).Do(() => Assert.Equal("controlsUp", player.Field<object>("stateHUD").ToString()));
            player.Press(Key.Enter).Do(() => Assert.Equal("controlsDown", player.Field<object>("stateHUD").ToString()));
            player.Press(Key.Enter).Do(() => Assert.Equal("controlsUp", player.Field<object>("stateHUD").ToString()));
            player.Play();
        }

        [Fact]
        public void TrialOpensTheUpsellAndThePurchasePowerScreen()
        {
            // In trial mode PageUp opens the upsell screen and leaves the tempo at 171.
            startGame().Press(Key.PageUp);
            checkState("upsellState");
            checkBPM(() => 171);
            player.Press(Key.X);
            checkState("gameState");
            // From the upsell, A, B and Y each try to buy; with nobody signed in each leads to
            // nopowerState, where A stays and B goes back.
            foreach (int buy in new[] { Key.A, Key.B, Key.Y })
            {
                player.Press(Key.W);
                checkState("upsellState");
                player.Press(buy);
                checkState("nopowerState");
                player.Press(Key.A);
                checkState("nopowerState");
                player.Press(Key.B);
                checkState("gameState");
            }
            player.Press(Key.X);
            checkState("nopowerState");
            // Ending trial mode while nopowerState shows sends the game back to gameState; trial
            // mode is then set again for the next check.
            player.Do(() => Guide.IsTrialMode = false).Until("gameState").Do(() => Guide.IsTrialMode = true);
            player.Press(Key.PageDown);
            checkState("upsellState");
            player.Do(() => Guide.IsTrialMode = false).Until("gameState");
            player.Play();
        }

        [Fact]
        public void OnlyASignedInLiveGamerWithThePrivilegeCanBuy()
        {
            Assert.False(Metronome.CanPlayerBuyGame(PlayerIndex.One));
            signIn(false, true);
            Assert.False(Metronome.CanPlayerBuyGame(PlayerIndex.One));
            signIn(true, false);
            Assert.False(Metronome.CanPlayerBuyGame(PlayerIndex.One));
            signIn(true, true);
            Assert.True(Metronome.CanPlayerBuyGame(PlayerIndex.One));

            // With a gamer who can buy, A on the upsell screen keeps the game there; after the
            // gamer signs out, the same key leads to nopowerState.
            startGame().Press(Key.X);
            checkState("gameState");
            player.Press(Key.W).Press(Key.A);
            checkState("upsellState");
            player.Do(() => Gamer.SignedInGamers[PlayerIndex.One] = null).Press(Key.A);
            checkState("nopowerState");
            player.Do(() => signIn(true, true)).Until("gameState");
            player.Play();
        }

        [Fact]
        public void ExitScreenPausesTheIntroAndYEndsTheGame()
        {
            bool ending = false;
            // VideoPlayer is read by reflection and its State is compared by name, such as Paused
            // or Playing.
            Func<string> video = () => player.Field<object>("videoPlayer").GetType().GetProperty("State").GetValue(player.Field<object>("videoPlayer")).ToString();
            startGame().Press(Key.Escape);
            checkState("exitState");
            player.Do(() => Assert.Equal("Paused", video()));
            player.Press(Key.N);
            checkState("gameState");
            player.Do(() => Assert.Equal("Playing", video()));
            player.Press(Key.Back);
            checkState("exitState");
            player.Press(Key.B);
            checkState("gameState");
            // The last step never finishes, so Play returns without a time-out only if Y ends the
            // game itself; ending shows that the steps got that far.
            player.Press(Key.Escape).Do(() => ending = true).Press(Key.Y).Then(() => false);
            player.Play();

            Assert.True(ending);
        }

        [Fact]
        public void TrialExitScreenTriesToBuyAndAEndsTheGame()
        {
            bool ending = false;
            startGame().Press(Key.Back).Press(Key.X);
            checkState("nopowerState");
            // On a trial the exit screen's X tries to buy, and A on the exit screen ends the game.
            player.Press(Key.B).Press(Key.Back).Do(() => ending = true).Press(Key.A).Then(() => false);
            player.Play();

            Assert.True(ending);
        }

        [Fact]
        public void LosingTheControllingPadReturnsToTheTitle()
        {
            startGame().Do(() => SDL_JoystickDetachVirtual(0)).Until("titleState");
            player.Play();
        }
    }
}
