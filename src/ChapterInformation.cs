/*
 * Shows a pop-up card for one chapter: a centred background image with a title and a block of
 * rules text chosen by chapter number. LoadContent picks the text and its positions. Update counts
 * time while the screen is active. After a short hold, HandleInput lets any of the four gamepads
 * close the card with B. The screen also closes itself when its update countdown runs out.
 */
#region Using Directives

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace PaintBoll2
{
    public class ChapterInformation : GameScreen
    {
        private SpriteBatch spriteBatch;
        Sprite MenuBlock;

        KeyboardState newKeyBoardState;
        KeyboardState previousKeyboardState;

        ContentManager content;

        private PlayerIndex activeController;

        GamePadState player1GamePadState;
        GamePadState player1PreviousGamePadState;


        /// <summary>
        /// Counts down once per active Update. Starting from 300, the screen exits on the 301st
        /// active update, when the count reaches -1.
        /// </summary>
        int timeOutCounter = 300; //5 seconds.
        bool timeToMoveOn;
        /// <summary>
        /// Whole game seconds at the first active update; zero means it has not been recorded yet.
        /// </summary>
        int entryTime;
        int elapsedSeconds;
        /// <summary>
        /// Minimum hold before B is accepted. Because Update uses a strict greater-than, the
        /// whole-second difference must reach 2: entry at 10 allows B once the truncated time reads
        /// 12.
        /// </summary>
        int holdMe = 1; //In seconds.

        string ChapterText;
        string InfoText;

        int ChapterNumber = 1;

        Vector2 ChapterTextPosition;
        Vector2 ChapterInfoPosition;

        /// <summary>
        /// chapterNum selects the title and rules text in LoadContent; values outside 1 to 10 fall
        /// to the default text.
        /// </summary>
        public ChapterInformation(int chapterNum )
        {
            ChapterNumber = chapterNum;

            /*
             *Not to be confused with AlwaysTrue for pop-up transitions, this makes sure that the screen that presents the chapter information and rules is the only one active, and everything else is halted until this is completed.
              */
            IsPopup = true;

            /*
             * These are set for pop-up screens specifically.
             */
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Carry out anything required to make this all seamless.
        /// </summary>
        /// <param name="input">an InputState, just making sure it exists.</param>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            for (PlayerIndex controller = PlayerIndex.One;
                 controller <= PlayerIndex.Four;
                 ++controller)
            {
                // B is ignored until Update has set timeToMoveOn. The first controller found
                // pressing B exits the screen and the loop stops, so ExitScreen runs at most once
                // per call.
                if (timeToMoveOn == true)
                {
                    if (GamePad.GetState(controller).Buttons.B == ButtonState.Pressed)
                    {
                        ExitScreen();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Get all things that are initialized and updated to work.
        /// </summary>
        public override void LoadContent()
        {
            // The ContentManager is created once and reused if LoadContent runs again;
            // UnloadContent releases what it loaded.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
           

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            spriteBatch = ScreenManager.SpriteBatch;

            MenuBlock = new Sprite();
            MenuBlock.Scale = 1.0f;
            MenuBlock.LoadContent(content, @"ChapterBackground");

            // Integer division centres the texture: a 1280-wide viewport and an 800-wide texture
            // give X = 240. The text positions are offsets from this corner, so they move with the
            // card.
            MenuBlock.Position = new Vector2((viewport.Width - MenuBlock.mSpriteTexture.Width) / 2, (viewport.Height - MenuBlock.mSpriteTexture.Height) / 2); //put in the middle

            ChapterTextPosition = MenuBlock.Position + new Vector2(50, 50);
            ChapterInfoPosition = MenuBlock.Position + new Vector2(75, 150);

            switch (ChapterNumber)
            {
                case 1:
                    ChapterText = "Chapter 1: Make a Splash";
                    InfoText = "Score the most hits to win this level.\nThis is just a warmup session. \n -Press RT to shoot paint balls. \n -LS to move and RS for direction.";
                    break;
                case 2:
                    ChapterText = "Chapter 2: \nWho controls the turrets?";
                    // The title moves up from 50 to 10, which makes room for its two-line text.
                    ChapterTextPosition = MenuBlock.Position + new Vector2(50, 10);
                    InfoText = "Shoot at the turrets to make 'em \n your own and get additional \n splash power.";
                    break;
                case 3:
                    ChapterText = "Chapter 3: We got blobs";
                    InfoText = "Blobs make a big splash.\nOnly three of 'em, use wisely. \n -Press RB to throw blobs.";
                    break;
                case 4:
                    ChapterText = "Chapter 4: Stealth";
                    InfoText = "Hide under the cover of darkness \n -Press Y for stealth.";
                    break;
                case 5:
                    ChapterText = "Chapter 5: Parking lot";
                    InfoText = "Lots of places to hide. \n -No stealth";
                    break;
                case 6:
                    ChapterText = "Chapter 6: Teleport";
                    InfoText = "You cannot move. \nYou can only teleport. \n -No stealth. \n -No blobs.";
                    break;
                case 7:
                    ChapterText = "Chapter 7: Under the covers";
                    InfoText = "Hide and shoot. \n -No stealth. \n -No blobs.";
                    break;
                case 8:
                    ChapterText = "Chapter 8: The medallions";
                    InfoText = "Medallions restore health. \n Turrets are not friends. \n Prepare for a long fight.";
                    break;
                case 9:
                    ChapterText = "Chapter 9: Tie Breaker";
                    InfoText = "These rings protect you. \n -No blobs \n -No stealth";
                    break;
                case 10:
                    ChapterText = "Chapter 10: Face off";
                    InfoText = "Pending implementation.\nPending implementation";
                    break;
                default:
                    ChapterText = "Chapterxxxxx";
                    InfoText = "Blah blah";
                    break;
            }

            // SetSplashIncrements receives the chapter number as given, including numbers that
            // reach the default case.
            ScreenManager.SetSplashIncrements(ChapterNumber);


        }
        public override void UnloadContent()
        {
            // Releases the assets loaded through this screen's own ContentManager, including the
            // ChapterBackground texture.
            content.Unload();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Base update runs first so IsActive is current before it is used below.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Nothing below runs while IsActive is false, so neither the hold timer nor the
            // countdown advances then.
            if (IsActive)
            {
                newKeyBoardState = Keyboard.GetState();
                player1GamePadState = GamePad.GetState(activeController);

                if (entryTime == 0)
                {
                    entryTime = (int)gameTime.TotalGameTime.TotalSeconds;
                }

                elapsedSeconds = (int)gameTime.TotalGameTime.TotalSeconds;

                // Seconds are truncated, so the real wait varies: entry at 10.9 s records 10 and
                // the hold ends at 12.0 s, about 1.1 s later, while entry at 10.0 s waits a full 2
                // s.
                if ((elapsedSeconds - entryTime) > holdMe)
                {
                    timeToMoveOn = true;
                }

                timeOutCounter--;

                if (timeOutCounter < 0)
                {
                    ExitScreen();
                    // Returning skips storing the previous input states once the exit has begun.
                    return;
                }


                previousKeyboardState = newKeyBoardState;
                player1PreviousGamePadState = player1GamePadState;
            }
        }
        /// <summary>
        /// Draws all that starts the game!
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // The fade amount is two thirds of the transition alpha: an alpha of 255 gives 170.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3); //just to make it darken a little out of view of the pop-up.

            spriteBatch.Begin();

            MenuBlock.Draw(spriteBatch);

            spriteBatch.DrawString(ScreenManager.Font, ChapterText, ChapterTextPosition, Color.White, 0, Vector2.Zero, 1.2f, SpriteEffects.None, 0);
            spriteBatch.DrawString(ScreenManager.Font, InfoText, ChapterInfoPosition, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
            spriteBatch.End();

            // While the screen transitions on or off, a second fade of 255 minus TransitionAlpha
            // is laid over the card itself, so the card fades in and out.
            if (TransitionPosition > 0)
            {
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
        }
    }
}
