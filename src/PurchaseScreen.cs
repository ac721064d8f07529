#region File Description
//-----------------------------------------------------------------------------
// PurchaseScreen.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System;
#endregion

namespace PaintBoll2
{
    /// <summary>
    /// Upsell pop-up for trial mode. X on a pad starts a purchase for that pad's player. B either
    /// dismisses a purchase-problem message or leaves for the main menu. The screen exits by itself
    /// once the game is no longer in trial mode.
    /// </summary>
    public class PurchaseScreen : GameScreen
    {
        #region Fields
        /// <summary>
        /// Set by handlePurchase when the player at the pressing pad cannot buy. While it is true,
        /// B only closes the information pop-up and keeps this screen open; otherwise B leaves to
        /// the main menu.
        /// </summary>
        bool isThereAPurchaseIssue;

        SpriteBatch spriteBatch;
        private Sprite MenuBlock;

        KeyboardState newKeyBoardState;
        KeyboardState previousKeyboardState;

        ContentManager content;

        PlayerIndex activeController;
        GamePadState player1GamePadState;
        GamePadState player1PreviousGamePadState;

        /// <summary>
        /// Buttons are ignored until Update sets this, which happens once more than holdMe whole
        /// seconds have passed since entryTime was recorded.
        /// </summary>
        bool timeToMoveOn;
        int entryTime;
        int elapsedSeconds;
        int holdMe = 1;
        /// <summary>
        /// Set in Update on any frame where another screen has focus, such as the information
        /// pop-up. It stops the button that closed that screen from firing again here.
        /// </summary>
        bool waitForRelease;
        #endregion

        #region Initialization
        public PurchaseScreen()
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }
        #endregion

        #region Handle Input
        public override void HandleInput(InputState input)
        {
            if (input == null) throw new ArgumentNullException("input");
            // A B or X still held from closing the pop-up is no press here: input waits until it
            // is let go. The pop-up has closed itself by then, so its flag goes too.
            if (waitForRelease)
            {
                // Only B and X are polled on all four pads; one held button on any pad keeps all
                // input blocked for this frame.
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                    if (GamePad.GetState(i).Buttons.B == ButtonState.Pressed || GamePad.GetState(i).Buttons.X == ButtonState.Pressed)
                        return;
                waitForRelease = false;
                isThereAPurchaseIssue = false;
            }
            // Iterate through the controllers.
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                // Until timeToMoveOn is set, no pad is read at all, so presses during the first
                // second or two on screen are lost rather than queued.
                if (timeToMoveOn)
                {
                    // Grab the current controller state.
                    GamePadState currentState = GamePad.GetState(index);
                    // Pads are checked in order One to Four, so if several hold X, the
                    // lowest-numbered pad's player is the one checked for purchase.
                    if (currentState.Buttons.X == ButtonState.Pressed )
                    {
                      handlePurchase(index);
                      return;
                    }
                    if (GamePad.GetState(index).Buttons.B == ButtonState.Pressed)
                    {
                        if (isThereAPurchaseIssue)
                        {
                            isThereAPurchaseIssue = false;
                            ScreenManager.ClosePopUp();
                            return;
                        }
                        AudioManager.PauseAnyMusicThatMayBeOn();
                        // All paths return right after acting, so one press produces exactly one
                        // action per frame.
                        LoadingScreen.Load(ScreenManager, false, new MainMenu());
                        return;
                    }
                }
            }
        }
        #endregion

        #region Load / Unload Content
       /// <summary>
       /// A private ContentManager means UnloadContent frees only this screen's Upsell texture. The
       /// sprite is centred with integer division: a 1280x720 viewport and an 800x400 texture give
       /// position (240,160).
       /// </summary>
       public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(
                                    ScreenManager.Game.Services,
                                    "Content");
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            MenuBlock = new Sprite();
            MenuBlock.Scale = 1f;
            MenuBlock.LoadContent(content, "Upsell");
            MenuBlock.Position = new Vector2((viewport.Width - MenuBlock.mSpriteTexture.Width) / 2, (viewport.Height - MenuBlock.mSpriteTexture.Height) / 2);

            spriteBatch = ScreenManager.SpriteBatch;
        }

        public override void UnloadContent()
        {
            content.Unload();
        }
        #endregion

        #region Update
        /// <summary>
        /// base.Update runs first so the transition state and IsActive are current before they are
        /// used below.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (otherScreenHasFocus)
                waitForRelease = true;
            // Dims whatever lies beneath to two thirds of the transition alpha; at full alpha of
            // 255 this gives 170.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            if (IsActive)
            {
                //handle input
                newKeyBoardState = Keyboard.GetState();
                player1GamePadState = GamePad.GetState(activeController);

                // Zero means no entry time yet. If the game clock is still under one second, it
                // truncates to 0 and is recorded again on the next frame.
                if (entryTime.Equals(0))
                {
                    entryTime = (int)gameTime.TotalGameTime.TotalSeconds;

                }
                elapsedSeconds = (int)gameTime.TotalGameTime.TotalSeconds;
                // Seconds are truncated, so with entryTime 12 and holdMe 1, input opens at 14 (14
                // - 12 = 2 > 1), between one and two real seconds after entry.
                if (elapsedSeconds - entryTime> holdMe)
                {
                    timeToMoveOn = true;
                }

                //skip if not in the trial version
                if (!Guide.IsTrialMode)
                {
                    // Checked every active frame, so as soon as trial mode ends this screen
                    // removes itself.
                    ExitScreen();
                }
                // Save the current KB state as the old state.
                previousKeyboardState = newKeyBoardState;
                player1PreviousGamePadState = player1GamePadState;
            }
        }
        #endregion

        #region Handle Input
        /// <summary>
        /// Does nothing outside trial mode. A gamer signed in on that pad, on Live and allowed to
        /// buy content, goes to the marketplace for that pad. Such a gamer without Live or without
        /// the purchase privilege sets the issue flag. If no gamer is on that pad, the sign-in
        /// guide opens only when nobody is signed in and the guide is hidden; otherwise the issue
        /// flag is set.
        /// </summary>
        private void handlePurchase(PlayerIndex index)
        {

            if (Guide.IsTrialMode)
            {
                SignedInGamer whoToCheck = Gamer.SignedInGamers[index];
                if (whoToCheck != null)
                {
                    if (whoToCheck.IsSignedInToLive)
                    { //gamer is signed in with live and can purchase
                        if (whoToCheck.Privileges.AllowPurchaseContent) //account is set to allow purchase---single account
                        {
                          

                            isThereAPurchaseIssue = false;
                            ScreenManager.ClosePopUp(); 
                            
                            Guide.ShowMarketplace(index);

                        }
                        else
                        {
                            isThereAPurchaseIssue = true;
                           
                        }
                    }
                    else
                    {
                        isThereAPurchaseIssue = true;
                     
                    }
                }
                else
                {
                    if (Gamer.SignedInGamers.Count == 0 && !Guide.IsVisible)
                    {
                        // Asks for one sign-in pane restricted to online profiles. The flag is not
                        // set on this path, so no message appears.
                        Guide.ShowSignIn(1, true);
                    }
                    else
                    {
                        isThereAPurchaseIssue = true;
                    }
                }
                // A single message covers all the failure cases above.
                if (isThereAPurchaseIssue)
                {
                    ScreenManager.PopUpInformation("Account with purchase privileges required!");
                }
            }
        }
        #endregion


        #region Draw
        /// <summary>
        /// The fade only runs while TransitionPosition is above zero, so a fully shown screen gets
        /// no extra fade.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(); MenuBlock.Draw(spriteBatch);
            spriteBatch.End();
            // Fade the popup alpha during transitions.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }
        #endregion
    }
    #region How to Play
    /// <summary>
    /// Screen showing a thank-you image for a short while.
    /// </summary>
    public class OtherTitles : GameScreen
    {
        #region Fields

        /// <summary>
        /// Counts Update calls made while the screen is active. At 500, the thank-you screen exits,
        /// about 8.3 seconds if Update runs 60 times a second. Frames where the screen is covered
        /// do not count.
        /// </summary>
        int displayFrameCount;
        SpriteBatch spriteBatch;
        private Sprite OtherTitlesSprite;
        ContentManager content;

        #endregion

        #region Initialization

        public OtherTitles()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// A or B on any pad ends the screen early instead of waiting for the frame count.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Look for input from any player.
            for (PlayerIndex index = PlayerIndex.One;
                index <= PlayerIndex.Four; index++)
            {
                // Grab the current controller state.
                GamePadState currentState =
                    GamePad.GetState(index);
                if (currentState.Buttons.B == ButtonState.Pressed ||
                                GamePad.GetState(index).Buttons.A == ButtonState.Pressed)
                {
                    ExitScreen();
                    return;
                }
            }
        }

        #endregion

        #region Load / Unload Content

        /// <summary>
        /// The ThankYou image is drawn unscaled from the top-left corner, with assets held in this
        /// screen's own ContentManager.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(
              ScreenManager.Game.Services,
              "Content");
            spriteBatch = ScreenManager.SpriteBatch;
            OtherTitlesSprite = new Sprite();
            OtherTitlesSprite.Scale = 1f;
            OtherTitlesSprite.LoadContent(content, "ThankYou");
            OtherTitlesSprite.Position = new Vector2(0f, 0f);
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        #endregion
        #region Update

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                if (displayFrameCount < 500)
                    displayFrameCount++;
                else
                    ExitScreen();
            }
        }

        #endregion
       

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            // Unlike the upsell pop-up, this screen clears the whole back buffer to black first,
            // so nothing beneath it shows through.
            ScreenManager.GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin();
            OtherTitlesSprite.Draw(spriteBatch);

            spriteBatch.End();

            // Fade the popup alpha during transitions.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        #endregion
    }
    #endregion
}
