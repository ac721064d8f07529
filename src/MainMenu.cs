/*
 * Runs the title menu in which two players enrol for a match, each with a signed-in profile, and
 * which also opens the trial purchase flow, the other-titles screen and the start of a game.
 * HandleInput maps pad buttons to actions: A and X claim player slots 0 and 1, B releases a slot
 * or closes the purchase pop-up, Y buys, Back opens OtherTitles and Start begins a game. The
 * claimed slots are written into ScreenManager.ActiveControllers, and the names shown are kept in
 * enrolledTraineeNames. Update finishes any enrolment that had to wait for the sign-in guide, and
 * it swaps the menu picture once a trial is bought. Draw shows nothing of its own until the
 * lighting system's splash screen has finished.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using SynapseGaming.LightingSystem.Core;
#endregion

namespace PaintBoll2
{
    /// <summary>
    /// The menu screen fades in and out over 1.5 seconds each way. Its state lives in fields that
    /// HandleInput, Update and Draw share.
    /// </summary>
    public class MainMenu : GameScreen
    {

        SpriteFont spriteFont;
        SpriteBatch spriteBatch;
        ContentManager content;
        /// <summary>
        /// Set by handlePurchase when a purchase cannot go ahead. While it is set, B closes the
        /// pop-up and does not sign anyone out.
        /// </summary>
        bool isThereAPurchaseIssue = false;
        Color MessageColor = Color.Wheat;

        LightingSystemManager lightingSystemManager;

        Sprite MenuBlockBackground;
        Sprite MenuBlock;
        Sprite GrayscaleButtonA;
        Sprite GrayscaleButtonX;
        Sprite EnrolledTraineeNamesOverlay;

        KeyboardState newKeyBoardState;
        KeyboardState previousKeyboardState;

        /// <summary>
        /// The pad that last moved left or right or enrolled someone. Update reads this pad's state
        /// into player1GamePadState.
        /// </summary>
        PlayerIndex activeController;
        bool trainee1SignedIn = false;
        bool trainee2SignedIn = false;
        string trainee1Name = string.Empty;
        string trainee2Name = string.Empty;
        GamePadState player1GamePadState;
        GamePadState player1PreviousGamePadState;

        /// <summary>
        /// These boxes are only referenced by the cancel handlers below, which take them off the
        /// screen stack.
        /// </summary>
        MessageBoxScreen confirmAbortMessageBox = new MessageBoxScreen(" ");
        MessageBoxScreen confirmSaveAndQuitMessageBox = new MessageBoxScreen(" ");
        /// <summary>
        /// Holds the display text, built up by appending names. Example: Bob enrols as trainee 2,
        /// giving "Enrolled: Bob"; Ann then enrols as trainee 1 and, because trainee2Name is set,
        /// this becomes "Enrolled: Bob, Ann".
        /// </summary>
        string enrolledTraineeNames = "Enrolled: ";

        Rectangle traineeAdviceBgRectangle = Rectangle.Empty;
        string TraineeAdvice = string.Empty;
        int maxLevels;

        Rectangle MessageBgRectangle = Rectangle.Empty;


        public MainMenu()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(1.5);
        }
        
        /// <summary>
        /// This is a pending sign-in: the pad that asked for it, whether one is waiting, and which
        /// slot it is for (0 for trainee 1, 1 for trainee 2). Update finishes it.
        /// </summary>
        PlayerIndex indexShowingIntentToEnroll;
        bool playerIsShowingIntentToEnroll;
        int playerShowingIntentToEnrollIsTrainee1OrTrainee2;
        /// <summary>
        /// Set by Update whenever another screen has the focus. HandleInput clears it once no pad
        /// holds A or B.
        /// </summary>
        bool waitForRelease;

        /// <summary>
        /// Scans pads One to Four in order and acts on the first button branch that matches on each
        /// pad. Every branch except Y, stick and d-pad returns, so the later pads are not read that
        /// frame.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // An A or B still held from closing the screen that had the focus (a pop-up,
            // OtherTitles) is no menu press: the menu waits until it is let go. The purchase
            // pop-up has closed itself by then, so its flag goes too.
            if (waitForRelease)
            {
                // Every pad is checked, because the press that closed the other screen may have
                // come from any of them.
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                    if (GamePad.GetState(i).Buttons.A == ButtonState.Pressed || GamePad.GetState(i).Buttons.B == ButtonState.Pressed)
                        return;
                waitForRelease = false;
                isThereAPurchaseIssue = false;
            }

            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                // Left or right on the stick or d-pad only marks this pad as active. The loop then
                // moves on to the next pad.
                if (GamePad.GetState(i).IsButtonDown(Buttons.LeftThumbstickLeft) || GamePad.GetState(i).IsButtonDown(Buttons.LeftThumbstickRight) || GamePad.GetState(i).IsButtonDown(Buttons.DPadLeft) || GamePad.GetState(i).IsButtonDown(Buttons.DPadRight))
                    activeController = i;

                else if (GamePad.GetState(i).Buttons.A == ButtonState.Pressed)
                {
                    // Slot 0 is claimed only while it is free, and never by the pad that already
                    // holds slot 1. This keeps one pad from filling both slots.
                    if (trainee1SignedIn || (int)i == ScreenManager.ActiveControllers[1])
                        return;

                    // In XNA, SignedInGamers returns null for a pad with no profile. That case
                    // goes to the sign-in guide below.
                    SignedInGamer playerAsSignedInGamer = Gamer.SignedInGamers[i];
                    if (playerAsSignedInGamer != null)
                    {
                        activeController = i;
                        this.ScreenManager.ActiveControllers[0] = (int)i;
                        // Gamertags are cut to their first 20 characters, so a 25-character tag
                        // keeps only its first 20.
                        trainee1Name = playerAsSignedInGamer.Gamertag.Length > 20 ? playerAsSignedInGamer.Gamertag.Substring(0, 20) : playerAsSignedInGamer.Gamertag;
                        trainee1SignedIn = true;
                        // The comma depends on whether the other slot already has a name. Without
                        // it, the string would read "Enrolled: BobAnn".
                        enrolledTraineeNames += trainee2Name == string.Empty ? trainee1Name : ", " + trainee1Name;
                        // A sign-in still pending for this slot is dropped: the slot is taken.
                        if (playerShowingIntentToEnrollIsTrainee1OrTrainee2 == 0)
                            playerIsShowingIntentToEnroll = false;
                    }
                    else
                    {
                        // updateAdvice sets the text and its 240-update countdown whether or not
                        // the guide can be opened.
                        updateAdvice("Please sign in to a profile first before proceeding", Color.Yellow);
                        if (!Guide.IsVisible)
                        {
                            // The guide opens one sign-in pane that accepts local profiles. The
                            // result is not known here, so the request is recorded and Update
                            // polls this pad for a profile.
                            Guide.ShowSignIn(1, false);
                            indexShowingIntentToEnroll = i;
                            playerIsShowingIntentToEnroll = true;
                            playerShowingIntentToEnrollIsTrainee1OrTrainee2 = 0;
                        }
                    }
                    return;
                }
                else if (GamePad.GetState(i).Buttons.X == ButtonState.Pressed)
                {
                    // This mirrors the A branch for slot 1. A pad already holding slot 0 cannot
                    // take it.
                    if (trainee2SignedIn || (int)i == ScreenManager.ActiveControllers[0])
                        return;

                    SignedInGamer playerAsSignedInGamer = Gamer.SignedInGamers[i];
                    if (playerAsSignedInGamer != null)
                    {
                        activeController = i;
                        this.ScreenManager.ActiveControllers[1] = (int)i;
                        trainee2Name = playerAsSignedInGamer.Gamertag.Length > 20 ? playerAsSignedInGamer.Gamertag.Substring(0, 20) : playerAsSignedInGamer.Gamertag;
                        trainee2SignedIn = true;
                        enrolledTraineeNames += trainee1Name == string.Empty ? trainee2Name : ", " + trainee2Name;
                        if (playerShowingIntentToEnrollIsTrainee1OrTrainee2 == 1)
                            playerIsShowingIntentToEnroll = false;
                    }
                    else
                    {
                        updateAdvice("Please sign in to a profile first before proceeding", Color.Yellow);
                        if (!Guide.IsVisible)
                        {
                            Guide.ShowSignIn(1, false);
                            indexShowingIntentToEnroll = i;
                            playerIsShowingIntentToEnroll = true;
                            playerShowingIntentToEnrollIsTrainee1OrTrainee2 = 1;
                        }
                    }
                    return;
                }
                else if (GamePad.GetState(i).Buttons.Y == ButtonState.Pressed)
                    handlePurchase(i);
                else if (GamePad.GetState(i).Buttons.Back == ButtonState.Pressed)
                {
                    // OtherTitles is pushed on top. Closing it while A or B is held is then
                    // absorbed by waitForRelease.
                    this.ScreenManager.AddScreen(new OtherTitles());
                    return;
                }
                else if (GamePad.GetState(i).Buttons.Start == ButtonState.Pressed)
                {
                    // MaxLevels is copied before the check, so it is written even when the start
                    // is refused.
                    this.ScreenManager.MaxLevels = maxLevels;
                    // A match needs both slots filled. Scores are reset and the level flags set
                    // before the loading screen brings up Winner.
                    if (trainee1SignedIn && trainee2SignedIn)
                    {
                        this.ScreenManager.Gamer1Score =  this.ScreenManager.Gamer2Score = 0;
                        this.ScreenManager.LevelInitiated = true;
                        this.ScreenManager.LevelEnded = false;
                        LoadingScreen.Load(this.ScreenManager, true, new Winner());
                    }
                    else
                    {
                        this.ScreenManager.PopUpInformation("Enroll two players to start the game.");
                    }
                    return;
                }
                else if (GamePad.GetState(i).Buttons.B == ButtonState.Pressed)
                {
                    // While the purchase pop-up is up, B only dismisses it.
                    if (isThereAPurchaseIssue)
                    {
                        isThereAPurchaseIssue = false;
                        this.ScreenManager.ClosePopUp();
                        return;
                    }

                    // Only the pad holding slot 0 can sign out trainee 1. A pad whose number
                    // matches slot 0 returns here even when no name is set.
                    if ((int)i == ScreenManager.ActiveControllers[0])
                    {
                        // can sign out trainee if its current player 1
                        if (string.IsNullOrEmpty(trainee1Name))
                            return;
                        trainee1SignedIn = false;
                        // Up to three replacements remove the name in whatever position it sits.
                        // Example: from "Enrolled: Bob, Ann", taking out ", Ann" leaves "Enrolled:
                        // Bob", and the later calls find nothing more to remove.
                        enrolledTraineeNames = enrolledTraineeNames.Replace(", " + trainee1Name, "");
                        enrolledTraineeNames = enrolledTraineeNames.Replace(trainee1Name + ", ", "");
                        // A bare name is removed only when it was the only name. Otherwise the two
                        // comma forms above have already taken it out.
                        if (trainee2Name == string.Empty)
                            enrolledTraineeNames = enrolledTraineeNames.Replace(trainee1Name, "");
                        trainee1Name = string.Empty;
                        // -1 marks the slot as unclaimed. It matches no pad number from 0 to 3.
                        this.ScreenManager.ActiveControllers[0] = -1;
                        return;
                    }
                    // This is the same as the sign-out above, but for slot 1.
                    if ((int)i == ScreenManager.ActiveControllers[1] && !string.IsNullOrEmpty(trainee2Name))
                    {
                        trainee2SignedIn = false;
                        enrolledTraineeNames = enrolledTraineeNames.Replace(", " + trainee2Name, "");
                        enrolledTraineeNames = enrolledTraineeNames.Replace(trainee2Name + ", ", "");
                        if (trainee1Name == string.Empty)
                            enrolledTraineeNames = enrolledTraineeNames.Replace(trainee2Name, "");
                        trainee2Name = string.Empty;
                        this.ScreenManager.ActiveControllers[1] = -1;
                        return;
                    }
                    return;
                }
            }

        }


        /// <summary>
        /// Creates the content manager only once and clears both controller slots, then loads the
        /// font, lighting system, sprites and audio. The sprite positions are worked out from the
        /// menu picture, so it must load first.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            this.ScreenManager.ActiveControllers[0] = -1;
            this.ScreenManager.ActiveControllers[1] = -1;
            spriteFont = content.Load<SpriteFont>("Arial");

            lightingSystemManager = new LightingSystemManager(ScreenManager.Game.Services, content);
            // The splash component is added to the game here. Draw waits on its DisplayComplete
            // flag.
            SynapseGaming.LightingSystem.Rendering.SplashScreenGameComponent splashScreenGameComponent = new SynapseGaming.LightingSystem.Rendering.SplashScreenGameComponent(this.ScreenManager.Game, ScreenManager.graphics);
            ScreenManager.Game.Components.Add(splashScreenGameComponent);

            Viewport viewPort = ScreenManager.GraphicsDevice.Viewport;

            MenuBlock = new Sprite();
            MenuBlock.Scale = 1f;
            // The picture shown depends on whether the game is still a trial.
            if (Guide.IsTrialMode)
                MenuBlock.LoadContent(content, "MainMenu");//mainmenu
            else
                MenuBlock.LoadContent(content, "MainMenuAfterPurchase");
                                    
            // Integer centring: a 1280×720 viewport and a 1000×600 texture give a position of
            // (140, 60).
            MenuBlock.Position = new Vector2((viewPort.Width - MenuBlock.mSpriteTexture.Width) / 2, (viewPort.Height - MenuBlock.mSpriteTexture.Height) / 2);

            MenuBlockBackground = new Sprite();
            MenuBlockBackground.Scale = 1f;
            MenuBlockBackground.LoadContent(content, "WireMesh");//WireMesh

            MenuBlockBackground.Position = new Vector2((viewPort.Width - MenuBlockBackground.mSpriteTexture.Width) / 2, (viewPort.Height - MenuBlockBackground.mSpriteTexture.Height) / 2);

            GrayscaleButtonA = new Sprite();
            GrayscaleButtonA.Scale = 1.2f;
            GrayscaleButtonA.LoadContent(content, "GrayscaleButtonA");
            // The button icons and name overlay are offsets from the menu picture, so they move
            // with it.
            GrayscaleButtonA.Position = MenuBlock.Position + new Vector2(709, 151);

            GrayscaleButtonX = new Sprite();
            GrayscaleButtonX.Scale = 1.2f;
            GrayscaleButtonX.LoadContent(content, "GrayscaleButtonX");
            GrayscaleButtonX.Position = MenuBlock.Position + new Vector2(710, 208);

            EnrolledTraineeNamesOverlay = new Sprite();
            EnrolledTraineeNamesOverlay.Scale = 1f;
            EnrolledTraineeNamesOverlay.LoadContent(content, "EnrolledTraineeOverlay");
            EnrolledTraineeNamesOverlay.Position = MenuBlock.Position + new Vector2(673, 366);

            spriteBatch = ScreenManager.SpriteBatch;

            // The static flag makes sure audio content loads only once across every instance of
            // this screen.
            if (AudioManager.IsAudioManagerInitialized == false)
            {
                AudioManager.LoadContent();
                AudioManager.IsAudioManagerInitialized = true;
            }
            if (ScreenManager.IsMusicPlaying)
                AudioManager.PlayMusic();

            // The full-game picture is already loaded, so only the flag needs clearing.
            if (ScreenManager.UserStartedGameInTrialMode && !Guide.IsTrialMode)
            {
                ScreenManager.UserStartedGameInTrialMode = false;
            }
        }
        /// <summary>
        /// Releases everything loaded through this screen's content manager and lighting manager.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
            lightingSystemManager.Unload();
        }
        /// <summary>
        /// Timers, sign-out notices, the trial-to-full swap and pending sign-ins are handled only
        /// while the screen is active. The audio engine is updated every call, active or not.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Arms the release wait in HandleInput for when this screen gets the focus back.
            if (otherScreenHasFocus)
                waitForRelease = true;
            // The backdrop is darkened to two thirds of the transition alpha. At an alpha of 255
            // this gives 255 * 2 / 3 = 170.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            if (IsActive)
            {
                newKeyBoardState = Keyboard.GetState();
                player1GamePadState = GamePad.GetState(activeController);

                // A sign-out that reset progress elsewhere is reported once, and then the flag is
                // cleared.
                bool thrownOutBecauseOfSignOut = this.ScreenManager.ThrownoutBecauseOfSignOut;
                if (thrownOutBecauseOfSignOut)
                {
                    this.ScreenManager.ThrownoutBecauseOfSignOut = false;
                    this.ScreenManager.PopUpInformation("Oops! Gamer signed out. Progress reset.");
                }

                // The countdown from updateAdvice loses one per active update. When it drops below
                // zero the advice is cleared and the count is set back to 0. From then on the
                // advice is cleared on every active update until updateAdvice sets a new count.
                if (clearAdviceCounter >= 0)
                {
                    clearAdviceCounter--;

                    if (clearAdviceCounter < 0)
                    {
                        clearAdvice();
                        clearAdviceCounter = 0;
                    }
                }

                // This catches a purchase made while the menu is open and swaps in the full-game
                // picture.
                if (ScreenManager.UserStartedGameInTrialMode && !Guide.IsTrialMode)
                {
                    MenuBlock.LoadContent(content, "MainMenuAfterPurchase");
                    ScreenManager.UserStartedGameInTrialMode = false;
                }
                    

                // Polled every active frame until the sign-in guide leaves a profile on the pad
                // that asked; if none appears the request stays pending until another pad takes
                // its slot.
                if (playerIsShowingIntentToEnroll)
                {
                    SignedInGamer playerIndexAsSignedInGamer = Gamer.SignedInGamers[indexShowingIntentToEnroll];
                    if (playerIndexAsSignedInGamer != null)
                    {
                        activeController = indexShowingIntentToEnroll;
                        // The slot index stored at request time (0 or 1) picks both the controller
                        // entry and the trainee fields filled below.
                        this.ScreenManager.ActiveControllers[playerShowingIntentToEnrollIsTrainee1OrTrainee2] = (int)indexShowingIntentToEnroll;
                        if (playerShowingIntentToEnrollIsTrainee1OrTrainee2.Equals(0))
                        {
                            trainee1Name = playerIndexAsSignedInGamer.Gamertag.Length > 20 ? playerIndexAsSignedInGamer.Gamertag.Substring(0, 20) : playerIndexAsSignedInGamer.Gamertag;
                            enrolledTraineeNames += trainee2Name == string.Empty ? trainee1Name : ", " + trainee1Name;
                            trainee1SignedIn = true;
                        }
                        else
                        {
                            trainee2Name = playerIndexAsSignedInGamer.Gamertag.Length > 20 ? playerIndexAsSignedInGamer.Gamertag.Substring(0, 20) : playerIndexAsSignedInGamer.Gamertag;
                            enrolledTraineeNames += trainee1Name == string.Empty ? trainee2Name : ", " + trainee2Name;
                            trainee2SignedIn = true;
                        }
                        playerIsShowingIntentToEnroll = false;
                    }
                }


                // The current keyboard and pad states are kept as the previous ones at the end of
                // each active update.
                previousKeyboardState = newKeyBoardState;
                player1PreviousGamePadState = player1GamePadState;

            }
            // The audio engine is updated even when the screen is inactive, so sound keeps being
            // processed while it is covered.
            AudioManager.audioEngine.Update();
        }


        /// <summary>
        /// The menu is drawn only after the splash screen is done. The names appear only once
        /// someone has enrolled.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!SynapseGaming.LightingSystem.Rendering.SplashScreenGameComponent.DisplayComplete)
            {
                base.Draw(gameTime);
                return;
            }
            spriteBatch.Begin();


            MenuBlockBackground.Draw(spriteBatch);
            MenuBlock.Draw(spriteBatch);

            if (!string.IsNullOrEmpty(trainee1Name) || !string.IsNullOrEmpty(trainee2Name))
            {
                spriteBatch.Draw(EnrolledTraineeNamesOverlay.mSpriteTexture, EnrolledTraineeNamesOverlay.Position, Color.White);
                // The names are drawn twice at 0.7 scale: first black, then yellow 2 pixels up and
                // to the left. The black copy shows as a shadow.
                spriteBatch.DrawString(spriteFont, enrolledTraineeNames, EnrolledTraineeNamesOverlay.Position + new Vector2(38, 83), Color.Black, 0, Vector2.Zero, .7f, SpriteEffects.None, 0);
                spriteBatch.DrawString(spriteFont, enrolledTraineeNames, EnrolledTraineeNamesOverlay.Position + new Vector2(40, 85), Color.Yellow, 0, Vector2.Zero, .7f, SpriteEffects.None, 0);

                // An icon is shown for each filled slot: X for trainee 2 and A for trainee 1.
                if (!string.IsNullOrEmpty(trainee2Name))
                    GrayscaleButtonX.Draw(spriteBatch);


                if (!string.IsNullOrEmpty(trainee1Name))
                    GrayscaleButtonA.Draw(spriteBatch);


            }

            spriteBatch.End();

            // While the screen is moving in or out, it is faded by the rest of the transition
            // alpha.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }
        /// <summary>
        /// Works only in trial mode. The pad's profile must be signed in to Live with purchase
        /// privileges before the marketplace opens; any other case sets isThereAPurchaseIssue and
        /// shows the pop-up.
        /// </summary>
        void handlePurchase(PlayerIndex index)
        {
            if (Guide.IsTrialMode)
            {
                // This looks at the profile on the pad that pressed Y, not at the enrolled
                // players.
                SignedInGamer playerAsSignedInGamer = Gamer.SignedInGamers[index];
                if (playerAsSignedInGamer != null)
                {
                    if (playerAsSignedInGamer.IsSignedInToLive)
                    {
                        if (playerAsSignedInGamer.Privileges.AllowPurchaseContent)
                        {
                            isThereAPurchaseIssue = false;
                            this.ScreenManager.ClosePopUp();
                            Guide.ShowMarketplace(playerAsSignedInGamer.PlayerIndex);
                        }
                        else
                            isThereAPurchaseIssue = true;
                           
                    }
                    else
                        isThereAPurchaseIssue = true;
                }
                else
                {
                    // The guide asks for an online sign-in only when nobody at all is signed in.
                    // If another pad has a profile, this pad counts as a purchase issue.
                    if (Gamer.SignedInGamers.Count == 0 && !Guide.IsVisible)
                        Guide.ShowSignIn(1, true);
                    else
                        isThereAPurchaseIssue = true;
                }

                // A single message covers every failed case: no profile, no Live sign-in, or no
                // purchase privilege.
                if (isThereAPurchaseIssue)
                    this.ScreenManager.PopUpInformation("Account with purchase privileges required!");
            }
        }
        /// <summary>
        /// Pauses any music and then loads chapter 1's information screen and Level1 behind a
        /// loading screen.
        /// </summary>
        void ConfirmAbortMessageBoxAccepted(object sender, EventArgs e)
        {
            AudioManager.PauseAnyMusicThatMayBeOn();
            LoadingScreen.Load(this.ScreenManager, false, new ChapterInformation(1), new Level1());
        }

        /// <summary>
        /// Takes the confirm-abort box off the screen stack.
        /// </summary>
        void ConfirmAbortMessageBoxCancelled(object sender, EventArgs e)
        {
            this.ScreenManager.RemoveScreen(confirmAbortMessageBox);
        }

        /// <summary>
        /// Each call sets the advice text and colour, and restarts the countdown at 240 active
        /// updates.
        /// </summary>
        void updateAdvice(string advice, Color msgColor)
        {
            TraineeAdvice = advice;
            clearAdviceCounter = 4 * 60;
            MessageColor = msgColor;
        }
        void clearAdvice()
        {
            TraineeAdvice = string.Empty;
        }
        /// <summary>
        /// The countdown read by Update. It starts at 0, so the first active update clears the
        /// advice.
        /// </summary>
        int clearAdviceCounter;
        /// <summary>
        /// Adds Level1 directly on top of the menu, with no loading screen.
        /// </summary>
        void ConfirmLoseAllProgress(object sender, EventArgs e)
        {
            this.ScreenManager.AddScreen(new Level1());
        }

        /// <summary>
        /// Takes the save-and-quit box off the screen stack.
        /// </summary>
        void DenyLoseAllProgress(object sender, EventArgs e)
        {
            this.ScreenManager.RemoveScreen(confirmSaveAndQuitMessageBox);
        }

    }

    /// <summary>
    /// Holds three on/off switches for sounds, music and vibration, and all three start enabled.
    /// </summary>
    public class SessionCustomization
    {
        public bool gameSoundsEnabled = true;        
        public bool gameMusicEnabled = true;
        public bool gameVibrationEnabled = true;

    }
}
