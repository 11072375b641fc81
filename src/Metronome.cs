/*
 * Runs a metronome as an XNA game: a looping 42-frame animation whose speed follows a
 * beats-per-minute value, with a sound played at two points in each loop. Update and Draw each
 * dispatch on one shared state field across title, intro video, play, exit, upsell and purchase
 * screens; the update handlers change that field and the matching draw method renders it on the
 * next frame. Button presses are detected by comparing gamepadCurrent with gamepadPrevious, which
 * Update saves after every handler has run. Trial mode, read from Guide, decides whether the tempo
 * can be changed or whether movement input opens the upsell screen. Purchases go through buyGame,
 * which either opens the marketplace or falls back to the no-power screen.
 */
#region

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;

#endregion

namespace MetroProject
{
    /// <summary>
    /// a game about making metronomes,
    /// fart jokes, and showing
    /// a lot more 42's than you'd
    /// prefer, but we needed
    /// an intuitive way to count
    /// to 42 so whatever you're
    /// not the boss of me.
    /// </summary>
    public class Metronome : Game
    {
        /// <summary>
        /// Created in the constructor; LoadContent reads the viewport size from it to build every
        /// rectangle.
        /// </summary>
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Shared by all draw methods; Draw opens and closes it once per frame, so helpers such as
        /// setupHUD only issue Draw calls.
        /// </summary>
        SpriteBatch spriteBatch;

        //loaded in Content
        Texture2D metroTexture;
        /// <summary>
        /// Refreshed from the video player on each draw while the intro is shown or still playing
        /// behind the metronome.
        /// </summary>
        Texture2D videoTexture;

        Texture2D upsellTexture;
        Texture2D nopowerTexture;

        Texture2D titleTexture;

        Texture2D exitTexture;
        Texture2D exitTextureTrial;

        Texture2D controlsTexture;
        Texture2D controlsTrialTexture;

        Texture2D startTexture;

        Texture2D fireTexture;

        /// <summary>
        /// Covers the whole viewport; used for the metronome frames and the video.
        /// </summary>
        Rectangle metroRect;
        Rectangle viewportRect;
        Rectangle exitRect;

        /// <summary>
        /// The three digit rectangles all have the viewport's size and differ only in horizontal
        /// offset, so each digit texture is stretched across the screen and shifted right by one or
        /// two separators.
        /// </summary>
        Rectangle numberRect1;
        Rectangle numberRect2;
        Rectangle numberRect3;

        Rectangle numberRectBPM;


        Texture2D numberTexture1;
        Texture2D numberTexture2;
        Texture2D numberTexture3;
        Texture2D numberTextureBPM;

        /// <summary>
        /// Metronome animation frames; metroFlip cycles floatIndex through these 42 slots.
        /// </summary>
        Texture2D[] myTextures = new Texture2D[42];
        Texture2D[] myNumbers = new Texture2D[10];
        /// <summary>
        /// Fire animation frames, shown only when the tempo is exactly 666.
        /// </summary>
        Texture2D[] myFireTextures = new Texture2D[75];

        /// <summary>
        /// Horizontal spacing between digits, given for a 1280-pixel-wide screen and rescaled in
        /// LoadContent.
        /// </summary>
        float numberSeperator = 74;

        int metroIndex = 0;
        /// <summary>
        /// Advances by half a frame per update, so each fire texture is held for two updates.
        /// </summary>
        float fireIndex = 0;

        string outputMessage = " ";
        Vector2 outputVector;
        /// <summary>
        /// Used as a divisor in the frame-step formula shared by metroFlip and getSoundIndexes.
        /// </summary>
        float metroFPS = 29.97f;

        /// <summary>
        /// Tempo in beats per minute; updateGame clamps it to 60..800 every frame it runs.
        /// </summary>
        int userBPM = 171;

  

        /// <summary>
        /// Alpha of the blinking press-start prompt; values above 1 still draw fully opaque, so the
        /// climb from 1 to 2 acts as a hold.
        /// </summary>
        float startAlpha;
        StartState startState = StartState.fadeIn;

        GameState state = GameState.titleState;

        /// <summary>
        /// Makes updateNoPower open the marketplace only once per visit; buyGame resets it before
        /// switching to that screen.
        /// </summary>
        bool bHasTriedToBuyFromNoPowerAlready = false;

        #region music & sound stuff
        Video video;
        VideoPlayer videoPlayer;

        SoundEffect soundTick;
        SoundEffect soundTock;

        SoundEffect soundControls;

        /// <summary>
        /// Both flags start true in Initialize and are reset at each wrap of the animation, so each
        /// sound fires at most once per loop.
        /// </summary>
        bool isMetroRunning;

        #endregion

        #region movement stuff
        /// <summary>
        /// Fractional position in myTextures; the integer part selects the frame that is drawn.
        /// </summary>
        float floatIndex = 0.0f;

        float metroTick = 0;
        bool isReadyForTick;
        bool isReadyForTock;

        /// <summary>
        /// Set when X buys from the exit screen so a completed purchase returns to play instead of
        /// staying on the exit prompt.
        /// </summary>
        bool isTryingToBuyOnWayOut = false;

        /// <summary>
        /// Makes the intro video play only on the first start from the title screen.
        /// </summary>
        bool bVideoAlreadyPlayed = false;

        /// <summary>
        /// Fade-in opacity of the play screen; it is never reset, so the fade happens once.
        /// </summary>
        float metroAlpha = 0;

        bool bFire = false;

        enum StartState { fadeIn, fadeOut }
        enum GameState { gameState, titleState, exitState, upsellState, nopowerState, videoState };



        /// <summary>
        /// controlsUp hides the controls overlay and controlsDown shows it; Start toggles between
        /// them.
        /// </summary>
        HUDState stateHUD = HUDState.controlsUp;
        enum HUDState { controlsUp, controlsDown }


        #endregion
        #region player change/profile/Player name
        GamePadState gamepadCurrent;   // Current gamepad state
        GamePadState gamepadPrevious;  // Previous gamepad state

        /// <summary>
        /// Defaults to PlayerIndex.One until a player presses Start or A on the title screen.
        /// </summary>
        PlayerIndex controllingPlayer;

        SignedInGamer gamer;

        string playerName;

        #endregion
        public Metronome()
        {
            graphics = new GraphicsDeviceManager(this);

            // 1280x720 is the reference size; numberSeperator is scaled against the 1280 width.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
           

            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            // Both sounds must be armed before the first animation loop, otherwise nothing plays
            // until the first wrap.
            isReadyForTick = isReadyForTock = true;

            // Guide and Gamer.SignedInGamers, used throughout, depend on this gamer services
            // component.
            Components.Add(new GamerServicesComponent(this));

            base.Initialize();
        }

       
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            outputVector = new Vector2(50, 50);
            // Gives metroTexture a frame before metroFlip first runs, because the overlay screens
            // draw it too.
            metroTexture = Content.Load<Texture2D>(@"repeatNew/RepeatNew_314");
            for (int i = 314; i <= 355; i++)
            {
                String toLoad = @"repeatNew/RepeatNew_" + i;
                // Content numbers 314..355 map to array slots 0..41.
                myTextures[i - 314] = Content.Load<Texture2D>(toLoad);
            }

            metroRect = new Rectangle(0, 0, graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height);

            video = Content.Load<Video>(@"movieIntro");
            videoPlayer = new VideoPlayer();
            videoPlayer.IsLooped = false;

            soundTock = Content.Load<SoundEffect>(@"newTock");

            soundControls = Content.Load<SoundEffect>(@"soundControls");



            for (int i = 0; i <= 9; i++)
            {
                String numberToLoad = @"Numbers/metro_number_" + i;
                myNumbers[i] = Content.Load<Texture2D>(numberToLoad);
            }
            numberTextureBPM = Content.Load<Texture2D>("Numbers/metro_number_bpm");

            // At a 1280-wide viewport this stays 74; at 640 wide it becomes 37.
            numberSeperator = graphics.GraphicsDevice.Viewport.Width / 1280f * numberSeperator;

            numberRect1 = new Rectangle(0, 0, graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height);
            numberRect2 = new Rectangle((int)numberSeperator, 0, graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height);
            // The separator is cast to int before doubling, so 74.6 gives 148, not 149.
            numberRect3 = new Rectangle((int)numberSeperator * 2, 0, graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height);

            numberRectBPM = new Rectangle(0, 0, graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height);


            titleTexture = Content.Load<Texture2D>(@"screenTitle");

            exitTextureTrial = Content.Load<Texture2D>(@"screenExitTrial");
            exitTexture = Content.Load<Texture2D>(@"screenExit");

            controlsTexture = Content.Load<Texture2D>(@"screenControls");
            controlsTrialTexture = Content.Load<Texture2D>(@"screenControlsTrial");

            startTexture = Content.Load<Texture2D>(@"screenPressStart");
            viewportRect = new Rectangle(0, 0, graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height);

            upsellTexture = Content.Load<Texture2D>(@"screenUpsell");
            nopowerTexture = Content.Load<Texture2D>(@"screenPurchasePower");

            fireTexture = Content.Load<Texture2D>(@"f/metroF_240");

            // Content numbers 240..314 fill all 75 fire slots.
            for (int i = 240; i <= 314; i++)
            {
                String toLoad = @"f/metroF_" + i;
                myFireTextures[i - 240] = Content.Load<Texture2D>(toLoad);
            }
        }
        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // Read once per frame so every handler sees the same snapshot for edge detection; some
            // handlers also poll GamePad directly and react as long as a button is held.
            gamepadCurrent = GamePad.GetState(controllingPlayer);

            switch (state)
            {
                case GameState.titleState:
                    updateTitle();
                    break;
                case GameState.gameState:
                    updateGame(gameTime);
                    break;
                    
                case GameState.exitState:
                    updateExit();
                    break;
                case GameState.upsellState:
                    updateUpsell();
                    break;
                case GameState.nopowerState:
                    updateNoPower();
                    break;
                case GameState.videoState:
                    updateVideo();
                    break;
            }

  

            // Runs after the state handler, so losing the controlling pad overrides whatever state
            // the handler chose and returns to the title screen.
            checkIfControllerConnected();

            // Must come after all handlers; moving it earlier would make every
            // pressed-and-released comparison see identical states and swallow single presses.
            gamepadPrevious = gamepadCurrent;

            

            base.Update(gameTime);
        }

        void updateVideo()
        {
            // Play starts once the video passes this fixed position; the video keeps running and
            // drawGame shows it behind the metronome until it stops.
            if (videoPlayer.PlayPosition.TotalMilliseconds >= 5057)
                {
                    state = GameState.gameState;
                }
        }
        void updateNoPower()
        {
            // A purchase made elsewhere ends trial mode and leaves this screen at once.
            if (!Guide.IsTrialMode)
            {
                state = GameState.gameState;
            }

            // First pass with a buy-capable, signed-in player and no Guide open shows the
            // marketplace, then sets the flag so it is not reopened.
            if (CanPlayerBuyGame(controllingPlayer) && !Guide.IsVisible && !bHasTriedToBuyFromNoPowerAlready)
            {
                buyGame();
                bHasTriedToBuyFromNoPowerAlready = true;
            }

            // Once the flag is set and the Guide has closed again, the screen returns to play
            // whether or not the purchase went through.
            if (CanPlayerBuyGame(controllingPlayer) && !Guide.IsVisible && bHasTriedToBuyFromNoPowerAlready)
            {
                state = GameState.gameState;
            }


            // A single press of A opens sign-in for one pane, with the flag asking for online
            // profiles, so a player can gain the account needed to buy.
            if (!Guide.IsVisible && gamepadCurrent.Buttons.A == ButtonState.Pressed)
            {
                if (gamepadPrevious.Buttons.A == ButtonState.Released)
                {
                    Guide.ShowSignIn(1, true);
                }
            }


            if (gamepadCurrent.Buttons.B == ButtonState.Pressed)
                if (gamepadPrevious.Buttons.B == ButtonState.Released)
                {
                    state = GameState.gameState;
                }
        }

        void updateUpsell()
        {
            // These checks use live state, so a held button calls buyGame on every frame; buyGame
            // skips the marketplace while the Guide is visible.
            if (GamePad.GetState(controllingPlayer).Buttons.A == ButtonState.Pressed ||
                GamePad.GetState(controllingPlayer).Buttons.B == ButtonState.Pressed ||
                GamePad.GetState(controllingPlayer).Buttons.Y == ButtonState.Pressed)
            {
                buyGame();
            }
            // X declines, and leaving trial mode ends the screen too.
            if (GamePad.GetState(controllingPlayer).Buttons.X == ButtonState.Pressed || !Guide.IsTrialMode)
            {
                state = GameState.gameState;
            }
        }

        void updateExit()
        {
            // Y on a keyboard or A on the pad quits immediately.
            if (Keyboard.GetState(controllingPlayer).IsKeyDown(Keys.Y) || GamePad.GetState(controllingPlayer).Buttons.A == ButtonState.Pressed)
            {
                Exit();
            }
            if (Keyboard.GetState(controllingPlayer).IsKeyDown(Keys.N) || GamePad.GetState(controllingPlayer).Buttons.B == ButtonState.Pressed)
            {
                // The intro video is paused when the exit prompt opens, so backing out resumes it.
                if (videoPlayer.State == MediaState.Paused)
                {
                    videoPlayer.Resume();
                }
                state = GameState.gameState;
            }

            // Buying is only offered from the exit screen during trial.
            if (Guide.IsTrialMode)
            {
                if (GamePad.GetState(controllingPlayer).Buttons.X == ButtonState.Pressed)
                {
                    isTryingToBuyOnWayOut = true;
                    buyGame();
                }
            }

            // Fires once the purchase has turned the game into the full version, clearing the flag
            // so later visits behave normally.
            if (!Guide.IsTrialMode && isTryingToBuyOnWayOut)
            {
                state = GameState.gameState;
                isTryingToBuyOnWayOut = false;
            }

        }

        void updateTitle()
        {
            // Scans pads One to Four in order; the first one holding Start or A becomes the
            // controlling player and the break stops the scan.
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
            {
                if (GamePad.GetState(i).Buttons.Start == ButtonState.Pressed || GamePad.GetState(i).Buttons.A == ButtonState.Pressed)
                {
                    controllingPlayer = i;

                    gamer = Gamer.SignedInGamers[controllingPlayer];
                    // During trial an unsigned player is asked to sign in, since buying later
                    // needs a signed-in gamer.
                    if (gamer == null && !Guide.IsVisible && Guide.IsTrialMode)
                    {
                        Guide.ShowSignIn(1, true);
                    }

                   

                    if (!bVideoAlreadyPlayed)
                    {
                        state = GameState.videoState;
                        bVideoAlreadyPlayed = true;
                        videoPlayer.Play(video);
                        break;
                    }
                    else
                    {
                        state = GameState.gameState;
                        break;
                    }
                }
            }
        }
        void updateGame(GameTime gameTime)
        {
           
                updatePlayerName();

                // Escape or Back opens the exit prompt; a playing intro video is paused so it can
                // resume on return.
                if (Keyboard.GetState(controllingPlayer).IsKeyDown(Keys.Escape) || GamePad.GetState(controllingPlayer).Buttons.Back == ButtonState.Pressed)
                {
                    if (videoPlayer.State == MediaState.Playing)
                    {
                        videoPlayer.Pause();
                    }
                    state = GameState.exitState;
                }

                if (Guide.IsTrialMode)
                {
                    // In trial any tempo input sends the player to the upsell screen instead of
                    // changing the tempo.
                    if (Math.Abs(GamePad.GetState(controllingPlayer).ThumbSticks.Left.Y) > 0 || GamePad.GetState(controllingPlayer).DPad.Up == ButtonState.Pressed || GamePad.GetState(controllingPlayer).DPad.Down == ButtonState.Pressed)
                    {
                        state = GameState.upsellState;
                    }

                    if (gamepadCurrent.Buttons.X == ButtonState.Pressed)
                    {
                        if (gamepadPrevious.Buttons.X == ButtonState.Released)
                        {
                            buyGame();
                        }
                    }
                }

                if (!Guide.IsTrialMode)
                {

                    // Keyboard arrows and the thumbstick change the tempo by one on every frame
                    // while held, so at 60 updates a second holding Up adds about 60 BPM per
                    // second.
                    if (Keyboard.GetState(controllingPlayer).IsKeyDown(Keys.Up))
                    {
                        userBPM++;
                    }

                    if (Keyboard.GetState(controllingPlayer).IsKeyDown(Keys.Down))
                    {
                        userBPM--;
                    }

                    if (GamePad.GetState(controllingPlayer).ThumbSticks.Left.Y > 0)
                    {
                        userBPM++;
                    }

                    if (GamePad.GetState(controllingPlayer).ThumbSticks.Left.Y < 0)
                    {
                        userBPM--;
                    }

                    // D-pad presses are edge-detected: one step per press, 1 for up/down and 10
                    // for left/right.
                    if (gamepadCurrent.DPad.Up == ButtonState.Pressed)
                        if (gamepadPrevious.DPad.Up == ButtonState.Released)
                        {
                            userBPM++;
                        }

                    if (gamepadCurrent.DPad.Down == ButtonState.Pressed)
                        if (gamepadPrevious.DPad.Down == ButtonState.Released)
                        {
                            userBPM--;
                        }


                    if (gamepadCurrent.DPad.Right == ButtonState.Pressed)
                        if (gamepadPrevious.DPad.Right == ButtonState.Released)
                        {
                            userBPM += 10;
                        }

                    if (gamepadCurrent.DPad.Left == ButtonState.Pressed)
                        if (gamepadPrevious.DPad.Left == ButtonState.Released)
                        {
                            userBPM -= 10;
                        }
                }

                // Clamping after all adjustments keeps userBPM within 60..800, which setupHUD
                // needs to render exactly three digits.
                if (userBPM > 800)
                {
                    userBPM = 800;
                }
                if (userBPM < 60)
                {
                    userBPM = 60;
                }



                // The animation advances only while in play, so overlay screens show the last
                // frame frozen.
                metroFlip(gameTime);


                // Each press of Start flips the overlay and plays the click at volume 0.6 with no
                // pitch or pan change.
                if (gamepadCurrent.Buttons.Start == ButtonState.Pressed)
                    if (gamepadPrevious.Buttons.Start == ButtonState.Released)
                    {
                        switch (stateHUD)
                        {
                            case HUDState.controlsDown:
                                {
                                    stateHUD = HUDState.controlsUp;
                                    soundControls.Play(.6f, 0, 0);
                                    break;
                                }

                            case HUDState.controlsUp:
                                {
                                    stateHUD = HUDState.controlsDown;
                                    soundControls.Play(.6f, 0, 0);
                                    break;
                                }
                        }
                    }

                // Only the exact value 666 turns fire on; any other tempo turns it off, and the
                // fire frames pause where they were.
                if (userBPM == 666)
                {
                    bFire = true;
                    updateFire();
                }
                else { bFire = false;  }
            }

        

        /// <summary>
        /// Expects a single digit 0..9 as the index into myNumbers.
        /// </summary>
        Texture2D getTextureForNumber(int t)
        {
            return (myNumbers[t]);
        }

        /// <summary>
        /// The texture is taken before the index moves, so slot 74 is shown for one update when
        /// fireIndex reaches 74 and then rolls straight over to 0 at 74.5.
        /// </summary>
        void updateFire()
        {
            fireTexture = myFireTextures[(int)fireIndex];

            fireIndex += 0.5f;
            if (fireIndex > myFireTextures.Length - 1)
            {
                fireIndex = 0;
            }
        }
        /// <summary>
        /// Builds the three-digit readout of userBPM and draws it with the caller's colour so it
        /// fades with the metronome.
        /// </summary>
        void setupHUD(Color c)
        {
            string bpmString = userBPM.ToString();
            // With the 60..800 clamp the string has two or three characters; 60 becomes "060" and
            // 171 stays "171".
            if (bpmString.Length < 3)
            {
                bpmString = "0"+bpmString;
            }

            char[] bpmDigits = bpmString.ToCharArray();

            for (int i = 0; i <= 2; i++)
            {
                switch (i)
                {
                    case 0:
                        // Each character is turned back into its digit value, e.g. '7' gives 7,
                        // which picks myNumbers[7].
                        numberTexture1 = getTextureForNumber(Convert.ToInt32(bpmDigits[i].ToString()));
                        break;
                    case 1:
                        numberTexture2 = getTextureForNumber(Convert.ToInt32(bpmDigits[i].ToString()));
                        break;
                    case 2:
                        numberTexture3 = getTextureForNumber(Convert.ToInt32(bpmDigits[i].ToString()));
                        break;
                    default:
                        break;
                }
            }

            spriteBatch.Draw(numberTextureBPM, numberRectBPM, c);
            spriteBatch.Draw(numberTexture1, numberRect1, c);
            spriteBatch.Draw(numberTexture2, numberRect2, c);
            spriteBatch.Draw(numberTexture3, numberRect3, c);
        }

        /// <summary>
        /// Moves floatIndex forward by a step that scales with userBPM, wraps it around the 42
        /// frames, and plays the sound when the current frame matches one of the two indices from
        /// getSoundIndexes.
        /// </summary>
        void metroFlip(GameTime gt)
        {
            // Calculate how many seconds have passed since last frame
            float elapsed = gt.ElapsedGameTime.Milliseconds * 0.001f;

            // At 171 BPM with a 16 ms frame: 29.97 - 0.016 = 29.954, times 4 is 119.816, and 171 /
            // 119.816 is about 1.427.
            float calculateIndexToUpdateTheMetronome = userBPM / ((metroFPS - elapsed) * 4);

            // In that case the step is about 0.999, close to one frame per update; at 60 BPM it is
            // about 0.35 and at 800 BPM about 4.67.
            floatIndex += 0.7f * calculateIndexToUpdateTheMetronome;

            // A single subtraction is enough because even the largest step, about 4.67, is far
            // below 42; the wrap also rearms both sounds for the new loop.
            if (floatIndex >= myTextures.Length)
            {
                floatIndex -= myTextures.Length;
                isReadyForTick = isReadyForTock = true;
            }

            metroIndex = (int)floatIndex;

            metroTexture = myTextures[metroIndex];

            Vector2 metroIndexes = getSoundIndexes(gt);

            // Requires an exact frame match, so the sound only plays if the integer frame reached
            // equals the chosen index.
            if ((metroIndex == metroIndexes.X) && isReadyForTick == true)
            {
                soundTock.Play();
                isReadyForTick = false;
            }

            if ((metroIndex == metroIndexes.Y) && isReadyForTock == true)
            {
                soundTock.Play();
                isReadyForTock = false;
            }
        }

        /// <summary>
        /// Adds one plus the elapsed seconds each call and resets once the count reaches 3600
        /// divided by bpm; at 120 BPM that is 30.
        /// </summary>
        private void bpmTick(int bpm, GameTime gameTime)
        {
            metroTick += 1 + (gameTime.ElapsedGameTime.Milliseconds * 0.001f);
            float oneBeat = (60 / (float)bpm) * 60;
            if (metroTick >= oneBeat)
            {
                metroTick = 0;
            }
        }

        /// <summary>
        /// Simulates the coming steps from the current floatIndex and returns, as X and Y, the
        /// frames nearest 10 and 32 that the walk lands on.
        /// </summary>
        Vector2 getSoundIndexes(GameTime gt)
        {
            //stupid hack, need to be able to find the int indexes of when te textures should change
            float elapsed = gt.ElapsedGameTime.Milliseconds * 0.001f;

            // Divides by 2 rather than 4, so each simulated step is twice the step metroFlip uses;
            // about 2 frames at 171 BPM.
            float calculateIndexToUpdateTheMetronome = userBPM / ((metroFPS - elapsed) * 2);

            float testFloat = floatIndex;

            int testInt = 0;
            int retInt = 0;
            int retIntTock = 0;

            // The loop runs until the accumulated step passes 42, so at 171 BPM it takes about 22
            // steps and covers one full cycle.
            for (float i = 0; i <= myTextures.Length; i += 0.7f * calculateIndexToUpdateTheMetronome)
            {
                // Keeps the simulated position inside 0..41, matching the wrap in metroFlip.
                if (testFloat >= myTextures.Length)
                {
                    testFloat -= myTextures.Length;
                }

                testInt = (int)testFloat;

                // Both results start at 0 and strict comparisons keep the first of two equally
                // close frames; from 0 the distances to beat are 10 and 32.
                if (Math.Abs(testInt - 10) < Math.Abs(retInt - 10))
                {
                    retInt = testInt;
                    
                }

                
                if (Math.Abs(testInt - 32) < Math.Abs(retIntTock - 32))
                {
                    retIntTock = testInt;
                }

                testFloat += 0.7f * calculateIndexToUpdateTheMetronome;
            }

            // Holds the tempo and the two chosen indices as text.
            outputMessage = userBPM.ToString() + " " + retInt + " " + retIntTock;
            return (new Vector2(retInt, retIntTock));
        }

        void updatePlayerName()
        {
            // Read every frame in play so a sign-in or sign-out during play is reflected; with no
            // signed-in gamer the placeholder name is used.
            gamer = Gamer.SignedInGamers[controllingPlayer];
            if (gamer != null)
            {
                playerName = gamer.Gamertag;
            }
            else
            {
                playerName = "unknownplayer";
            }
        }

        void checkIfControllerConnected()
        {
            // Before anyone has pressed a button this checks PlayerIndex.One, so with that pad
            // unplugged the game stays on the title screen.
            if (!(GamePad.GetState(controllingPlayer).IsConnected))
            {
                state = GameState.titleState;
            }
        }

        private void buyGame()
        {
            // Once the game is no longer a trial the state moves to play, but the checks below
            // still run and may replace it.
            if (!Guide.IsTrialMode) { state = GameState.gameState; }

            

            // The marketplace opens only for a player who can buy and while no Guide is on screen;
            // otherwise the no-power screen is shown.
            if (CanPlayerBuyGame(controllingPlayer) && !Guide.IsVisible)
            {
                Guide.ShowMarketplace(controllingPlayer);
            }
            else
            {
                // Clearing the flag lets updateNoPower make one fresh attempt on this visit.
                bHasTriedToBuyFromNoPowerAlready = false;
                state = GameState.nopowerState;
            }
        }

        /// <summary>
        /// Returns true only when the player's slot has a gamer who is signed in to Live and whose
        /// privileges allow buying content; a missing gamer counts as unable to buy.
        /// </summary>
        public static bool CanPlayerBuyGame(PlayerIndex player)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            if (gamer == null) { return false; }
            if (!gamer.IsSignedInToLive) { return false; }
            if (!gamer.Privileges.AllowPurchaseContent) { return false; }

            return true;
        }

        protected override void Draw(GameTime gameTime)
        {
            // Clearing to black means any area a screen leaves undrawn stays black.
            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin();

            switch (state)
            {
                case GameState.titleState:
                    drawTitle();
                    break;
                case GameState.gameState:
                    drawGame();
                    break;
                case GameState.exitState:
                    drawExit();
                    break;
                case GameState.upsellState:
                    drawUpsell();
                    break;
                case GameState.nopowerState:
                    drawNoPower();
                    break;
                case GameState.videoState:
                    drawVideo();
                    break;
            }

            

            spriteBatch.End();

            base.Draw(gameTime);
        }

        private void drawVideo()
        {
            videoTexture = videoPlayer.GetTexture();
            // No frame is drawn once the player has stopped, leaving the black clear.
            if (videoPlayer.State != MediaState.Stopped)
            {
                spriteBatch.Draw(videoTexture, metroRect, Color.White);
            }
        }
        private void drawNoPower()
        {
            // The overlay screens draw the frozen metronome frame first and their full-screen
            // texture on top.
            spriteBatch.Draw(metroTexture, metroRect, Color.White);
            spriteBatch.Draw(nopowerTexture, viewportRect, Color.White);
        }
        void drawUpsell()
        {
            spriteBatch.Draw(metroTexture, metroRect, Color.White);
            spriteBatch.Draw(upsellTexture, viewportRect, Color.White);
        }

        void drawExit()
        {
            spriteBatch.Draw(metroTexture, metroRect, Color.White);
            
            // The trial version uses its own exit texture, separate from the full version.
            if (Guide.IsTrialMode)
            {
              spriteBatch.Draw(exitTextureTrial, viewportRect, Color.White);
            }
            else
            {
               spriteBatch.Draw(exitTexture, viewportRect, Color.White);
            }
        }


        void drawTitle()
        {
            if (startState == StartState.fadeIn)
            {
                // At 0.02 per frame, about 100 frames to pass 2, then 10 frames at 0.1 to fade
                // out, so the prompt blinks roughly every 110 frames.
                startAlpha += 0.02f;
                if (startAlpha > 2)
                {
                    startAlpha = 1.0f;
                    startState = StartState.fadeOut;
                }
            }
            if (startState == StartState.fadeOut)
            {
                startAlpha -= 0.1f;
                if (startAlpha < 0)
                {
                    startAlpha = 0;
                    startState = StartState.fadeIn;
                }
            }


            spriteBatch.Draw(titleTexture, viewportRect, Color.White);
            // The float overload of Color is used here, with startAlpha as the alpha.
            spriteBatch.Draw(startTexture, viewportRect, new Color(1, 1, 1, startAlpha));
        }

        void drawGame()
        {
            // Fire is drawn before the video and the metronome, so it sits underneath them.
            if (bFire)
            {
                if (fireTexture != null)
                {
                    spriteBatch.Draw(fireTexture, viewportRect, Color.White);
                }
            }

            if (metroAlpha < 1)
            {
                // At 0.04 per frame the play screen fades in over 25 frames.
                metroAlpha += 0.04f;
                if (metroAlpha > 1)
                {
                    metroAlpha = 1;
                }
            }

            Color myColor = new Color(1, 1, 1, metroAlpha);

            // After the intro has switched the state to play, the rest of the video still plays
            // underneath the metronome until the player stops.
            videoTexture = videoPlayer.GetTexture();
            if (videoPlayer.State != MediaState.Stopped)
            {
                spriteBatch.Draw(videoTexture, metroRect, Color.White);
            }

            spriteBatch.Draw(metroTexture, metroRect, myColor);

            // The tempo digits share the metronome's fade colour and are drawn before the controls
            // overlay, so the overlay covers them.
            setupHUD(myColor);


            switch (stateHUD)
            {
                case HUDState.controlsUp:
                    break;
                case HUDState.controlsDown:
                    {
                        // The controls overlay has a trial and a full version; which one is drawn
                        // follows Guide.IsTrialMode.
                        if (Guide.IsTrialMode)
                        {
                            spriteBatch.Draw(controlsTrialTexture, viewportRect, myColor);
                        }
                        if (!Guide.IsTrialMode)
                        {
                            spriteBatch.Draw(controlsTexture, viewportRect, myColor);
                        }
                        break;
                    }
                default:
                    break;

            }
        }


    }
}
