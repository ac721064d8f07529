/*
 * Runs one two-player paintball round on a screen driven by ScreenManager. LoadContent builds the
 * sprites, counters and collision data. Update moves both gamers from their pads, then fires paint
 * balls, blobs and the two turrets, and Draw renders the scene with splash bars and counters. The
 * firing methods run in a fixed order within Update, and each can raise the hit levels. The first
 * hit that pushes a level to 100 or more calls manageOverAndOutProcedure, which scores the round
 * and switches to the OverAndOut state, where Update only waits for A or B to leave the screen.
 */
#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using ProjectMercury;
using ProjectMercury.Renderers;
using Microsoft.Xna.Framework.Content;
#endregion

namespace PaintBoll2
{
    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    public class Level3 : GameScreen
    {
        #region Fields

        /// <summary>
        /// Turn speed handed to HelperClass.TurnToFace for both turrets on every active update,
        /// together with each turret's current angle and the position of the gamer it targets.
        /// </summary>
        private const float TURRETTURNSPEED = 0.25f;

        // Gameplay data.       
        Sprite AlterEgo;
        Sprite CountersBackgroundGamer1;
        Sprite CountersBackgroundGamer2;
        Sprite Gamer1Crosshair;
        Sprite Gamer2Crosshair;
        Sprite Gamer1;
        Sprite Gamer2;
        Sprite Obstacle1;
        Sprite Obstacle2;
        Sprite Turret1;
        Sprite Turret2;
        Sprite BlobSplash;
        Sprite SplashBar;
        Sprite SplashColor;
        Sprite SceneBackground;
        Sprite Gamer1Thumbnail;
        Sprite Gamer2Thumbnail;
        /// <summary>
        /// One reusable blob projectile per gamer. BlobDroppedGamer1/2 says whether it is in
        /// flight, and Update only advances it while that flag is set.
        /// </summary>
        Fireball BlobGamer1;
        Fireball BlobGamer2;

        SpriteBatch spriteBatch;
        Viewport vp;
        SpriteFont spriteFont;
        private ContentManager content;

        /// <summary>
        /// Colour data for the pixel tests. GamerOneTextureData comes from the AlterEgo texture and
        /// serves both gamers' checks. ObstacleTextureData comes from the first Train texture and
        /// serves both obstacles. ballTextureData comes from the first Ball and serves every paint
        /// ball and turret ball, since all of them load the same assets.
        /// </summary>
        Color[] GamerOneTextureData;
        Color[] ObstacleTextureData;
        Color[] ballTextureData;

        Vector2 Turret1Origin;
        Vector2 Turret2Origin;
        Vector2 Gamer1Origin;
        Vector2 Gamer2Origin;
        Vector2 alterEgoOrigin;
        Vector2 Gamer1PaintBallCounterPosition;
        Vector2 Gamer2PaintBallCounterPosition;
        Vector2 Gamer1BlobCounterPosition;
        Vector2 Gamer2BlobCounterPosition;
        Vector2 positionVector;

        /// <summary>
        /// Pad states are sampled once per active update, so every check in that frame reads the
        /// same snapshot.
        /// </summary>
        GamePadState player1GamePadState;
        GamePadState player1PreviousGamePadState;
        GamePadState player2GamePadState;
        GamePadState player2PreviousGamePadState;
        /// <summary>
        /// controllingPlayer is gamer one and subordinatePlayer is gamer two, taken from
        /// ScreenManager.ActiveControllers[0] and [1] in LoadContent.
        /// </summary>
        PlayerIndex controllingPlayer;
        PlayerIndex subordinatePlayer;

        /// <summary>
        /// Ammunition per gamer. Blobs are never refilled on this screen. Paint balls refill to
        /// ScreenManager.PaintBallCount when a gamer pulls the trigger with none left.
        /// </summary>
        int BlobsInHandGamer1;
        int BlobsInHandGamer2;
        int PaintBallCountGamer1;
        int PaintBallCountGamer2;
        /// <summary>
        /// Frames left before a turret may fire again. The count only goes down while the turret is
        /// active and its ball is not in flight.
        /// </summary>
        int Turret1MissileRespawnInterval;
        int Turret2MissileRespawnInterval;
        /// <summary>
        /// Frames until gamer one (reloadTime) or gamer two (gun2reloadTime) may shoot again.
        /// Update lowers each by one per active frame, stopping at zero.
        /// </summary>
        int reloadTime;
        int gun2reloadTime;
        /// <summary>
        /// How much paint each gamer has taken. A value of 100 or more ends the round, and Draw
        /// uses the value directly as the pixel width of that gamer's splash colour bar.
        /// </summary>
        int Gamer1HitLevel;
        int Gamer2HitLevel;
        /// <summary>
        /// X limits that keep each gamer on its own side of the central obstacle column. Gamer one
        /// may not go right of the first limit, and gamer two may not go left of the second.
        /// </summary>
        int gamer1XRestrictingPosition;
        int gamer2XRestrictingPosition;

        /// <summary>
        /// Set by HandleInput when the pause menu is opened and cleared again on its next call.
        /// </summary>
        bool isGamePaused;
        /// <summary>
        /// True from the moment a blob is thrown until it stops being visible and bursts.
        /// </summary>
        bool BlobDroppedGamer1;
        bool BlobDroppedGamer2;
        bool isControllerVibrating;
        /// <summary>
        /// A turret stays idle, only turning, until a gamer's paint ball hits it. From then on it
        /// fires until the round ends.
        /// </summary>
        bool turret1IsActive;
        bool turret2IsActive;

        float Gamer1Angle;
        float Gamer2Angle;
        float turret1Angle;
        float turret2Angle;

        GameState currentGameState;
        Vector2 splashPosition;

        Matrix Obstacle1Transform;
        Rectangle Obstacle1Rectangle;
        Matrix Obstacle2Transform;
        Rectangle Obstacle2Rectangle;
        Matrix GamerOneTransform;
        Matrix GamerTwoTransform;

        Random random = new Random();
        Color Gamer1SplashColor = Color.LightGreen;
        Color Gamer2SplashColor = Color.LightGreen;
        /// <summary>
        /// Number of update frames a hit's rumble lasts. resetControllerVibration stops the rumble
        /// and restores this count to 10.
        /// </summary>
        int vibrationCounter = 10;
        /// <summary>
        /// Which gamer each turret turns toward and fires at: 1 is gamer one, 2 is gamer two. A
        /// paint ball hitting a turret sets this to the shooter's opponent.
        /// </summary>
        int turret1Enemy = 1;
        int turret2Enemy = 2;
        /// <summary>
        /// Strength given to both rumble motors on a hit. manageOverAndOutProcedure sets it to
        /// zero.
        /// </summary>
        float currentVibration = 0.15f;
        /// <summary>
        /// Score line in the form gamer one : gamer two. It is rebuilt from the ScreenManager
        /// scores in LoadContent and after each round win.
        /// </summary>
        string gamerScores = "0 : 0";

        /// <summary>
        /// Two paint balls per gamer and one ball per turret, created in LoadContent and reused. A
        /// ball is free to fire whenever it is not visible.
        /// </summary>
        List<Fireball> GamerOneBullets = new List<Fireball>();
        List<Fireball> GamerTwoBullets = new List<Fireball>();
        List<Fireball> Turret1Balls = new List<Fireball>();
        List<Fireball> Turret2Balls = new List<Fireball>();

        /// <summary>
        /// Speed passed to Fireball.Fire for both gamers' blobs.
        /// </summary>
        Vector2 BlobSpeed = new Vector2(600f, 600f);
        /// <summary>
        /// Bounding rectangles of the gamers under GamerOneTransform and GamerTwoTransform. They
        /// are built in LoadContent and rebuilt whenever that gamer moves.
        /// </summary>
        Rectangle GamerOneRectangle = Rectangle.Empty;
        Rectangle GamerTwoRectangle = Rectangle.Empty;
        /// <summary>
        /// Fixed 70 by 70 hit boxes for the turrets. Turret1Rectangle spans x 363 to 433 and y 325
        /// to 395, which encloses Turret1's position (400, 360). Turret2Rectangle is the same box
        /// shifted 500 pixels right, around (900, 360).
        /// </summary>
        Rectangle Turret1Rectangle = new Rectangle(363, 325, 70, 70);
        Rectangle Turret2Rectangle = new Rectangle(863, 325, 70, 70);
        Rectangle gamer1ThumbnailRectangle = Rectangle.Empty;
        Rectangle gamer2ThumbnailRectangle = Rectangle.Empty;

        /// <summary>
        /// LevelInProgress runs play. OverAndOut is entered once a gamer wins, and in it Update
        /// only waits for A or B.
        /// </summary>
        private enum GameState
        {
            LevelInProgress,
            OverAndOut
        }

        #endregion

        #region Initialization


        public Level3()
            : base()
        {
            // Fade-in and fade-out durations. Draw darkens the frame while TransitionPosition is
            // above zero.
            TransitionOnTime = TimeSpan.FromSeconds(.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.2f);            
        }


        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created only on the first load and owns every asset loaded
            // through it, so UnloadContent releases them together.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }
            // Index 0 of ActiveControllers is gamer one and index 1 is gamer two. Every pad read,
            // rumble call and profile lookup in this screen goes through these two values.
            controllingPlayer = (PlayerIndex) ScreenManager.ActiveControllers[0];
            subordinatePlayer = (PlayerIndex)ScreenManager.ActiveControllers[1];
            vp = ScreenManager.GraphicsDevice.Viewport;
            // Scores and ammunition come from ScreenManager, so scores carry over between levels
            // and both gamers start with equal counts.
            gamerScores = ScreenManager.Gamer1Score  + " : " +  ScreenManager.Gamer2Score;
            BlobsInHandGamer2 = ScreenManager.BlobCount;
            BlobsInHandGamer1 = ScreenManager.BlobCount;
            PaintBallCountGamer1 = ScreenManager.PaintBallCount;
            PaintBallCountGamer2 = ScreenManager.PaintBallCount;
            Gamer1 = new Sprite();
            Gamer2 = new Sprite();

            Obstacle1 = new Sprite();           
            Obstacle2 = new Sprite();  

            BlobSplash = new Sprite();
            Turret1 = new Sprite();
            Turret2 = new Sprite();

            SplashBar = new Sprite();
            SplashBar.Scale = 1.0f;               
            SplashBar.LoadContent(content, "SplashBar");

            SplashColor = new Sprite();
            SplashColor.Scale = 1.0f;
            SplashColor.LoadContent(content, "SplashColor1");
            currentGameState = GameState.LevelInProgress;

            // Each turret gets exactly one ball, so a turret never has more than one shot in
            // flight.
            Fireball turret1Ball = new Fireball();
            turret1Ball.LoadContent(content, "Ball");
            Turret1Balls.Add(turret1Ball);

            Fireball turret2Ball = new Fireball();
            turret2Ball.LoadContent(content, "Ball");
            Turret2Balls.Add(turret2Ball);

            // once the load has finished, we use ResetElapsedTime to tell the game's
            // timing mechanism that we have just finished a very long frame, and that
            // it should not try to catch up.
            ScreenManager.Game.ResetElapsedTime();

            // Shares ScreenManager's SpriteBatch for all drawing on this screen.
            spriteBatch = ScreenManager.SpriteBatch;

            Obstacle1.LoadContent(content, "Train");
            Obstacle1.Scale = 1.0f;
            // Centres the obstacle horizontally, 3 pixels left of centre, at the top edge. With a
            // 1280-wide viewport and a 100-wide texture, X is (1280 - 100) / 2 - 3 = 587.
            Obstacle1.Position = new Vector2((vp.Width - Obstacle1.mSpriteTexture.Width) / 2 - 3, 0f);
            ObstacleTextureData = new Color[Obstacle1.mSpriteTexture.Width * Obstacle1.mSpriteTexture.Height];
            Obstacle1.mSpriteTexture.GetData<Color>(ObstacleTextureData);

            Obstacle2.LoadContent(content, "Train");
            Obstacle2.Scale = 1.0f;
            // The second obstacle starts directly below the first, so the two form an unbroken
            // column that Update scrolls upward and wraps.
            Obstacle2.Position = new Vector2((vp.Width - Obstacle2.mSpriteTexture.Width) / 2 - 3, Obstacle1.Position.Y + Obstacle1.mSpriteTexture.Height);

            Gamer1.LoadContent(content, "Gamer1WithinCrosshair");
            Gamer1.Scale = 1.0f;
            // Gamer one starts 30 pixels inside the left of the title-safe area and 100 below its
            // top. Gamer two mirrors this on the right.
            Gamer1.Position = new Vector2(vp.TitleSafeArea.Left + 30, vp.TitleSafeArea.Y + 100);
            Gamer1Origin = new Vector2(Gamer1.mSpriteTexture.Width / 2, Gamer1.mSpriteTexture.Height / 2);
            // With a 1280-wide viewport and a 100-wide obstacle this is (1280 - 100) / 2 - 100 =
            // 490, which keeps gamer one's centre 100 pixels left of the obstacle column.
            gamer1XRestrictingPosition = (vp.Width - Obstacle1.mSpriteTexture.Width) / 2 - 100;

            Gamer1Crosshair = new Sprite();
            Gamer1Crosshair.LoadContent(content, "CrosshairGamerOne");
            Gamer2Crosshair = new Sprite();
            Gamer2Crosshair.LoadContent(content, "CrosshairGamerTwo");

            // AlterEgo is never drawn. It supplies the texture size, origin and colour data used
            // for both gamers' hit boxes and pixel tests.
            AlterEgo = new Sprite();
            AlterEgo.LoadContent(content, "CrosshairGamerOne");
            AlterEgo.Scale = 1.0f;
            AlterEgo.Position = Gamer1.Position;
            alterEgoOrigin = new Vector2(AlterEgo.mSpriteTexture.Width / 2, AlterEgo.mSpriteTexture.Height / 2);
            GamerOneTextureData = new Color[AlterEgo.mSpriteTexture.Width * AlterEgo.mSpriteTexture.Height];
            AlterEgo.mSpriteTexture.GetData<Color>(GamerOneTextureData);

            Gamer2.LoadContent(content, "Gamer2WithinCrosshair");
            Gamer2.Scale = 1.0f;
            Gamer2.Position = new Vector2(vp.TitleSafeArea.Right - 30, vp.TitleSafeArea.Y + 100);
            // Gamer two starts facing left (180 degrees), while gamer one keeps angle 0 and faces
            // right, so the two aim at each other from the first frame.
            Gamer2Angle = MathHelper.ToRadians(180f);
            Gamer2Origin = new Vector2(Gamer2.mSpriteTexture.Width / 2, Gamer2.mSpriteTexture.Height / 2);
            // Mirror of gamer one's limit: (1280 + 100) / 2 + 100 = 790 for a 1280-wide viewport
            // and a 100-wide obstacle.
            gamer2XRestrictingPosition = (vp.Width + Obstacle1.mSpriteTexture.Width) / 2 + 100;

            Turret1.LoadContent(content, "Turret1");
            Turret1.Scale = 1.0f;
            Turret1.Position = new Vector2(400f, 360f);
            // Rotation origin for drawing the turret. Both turrets share the Turret1 texture.
            Turret1Origin = new Vector2(37f, Turret1.mSpriteTexture.Height / 2);

            Turret2.LoadContent(content, "Turret1");
            Turret2.Scale = 1.0f;
            Turret2.Position = new Vector2(900f, 360f);
            Turret2Origin = new Vector2(37f, Turret2.mSpriteTexture.Height / 2);

            BlobSplash.LoadContent(content, "BlobSplash");
            BlobSplash.Scale = 1.0f;

            SceneBackground = new Sprite();
            SceneBackground.Scale = 1.0f;
            SceneBackground.LoadContent(content, "Background3");
            SceneBackground.Position = new Vector2(0f, 0f);

            spriteFont = content.Load<SpriteFont>("Arial");

            BlobGamer1 = new Fireball();
            BlobGamer1.LoadContent(content, "Blob");
            BlobGamer2 = new Fireball();
            BlobGamer2.LoadContent(content, "Blob");

            CountersBackgroundGamer1 = new Sprite();
            CountersBackgroundGamer1.Scale = 1.0f;
            CountersBackgroundGamer1.LoadContent(content, "CountersBackground");
            // A thumbnail is built only for a signed-in gamer. Otherwise Gamer1Thumbnail stays
            // null, and Draw and UnloadContent skip it.
            if (Gamer.SignedInGamers[controllingPlayer] != null)
            {
                GamerProfile gamer1Profile = Gamer.SignedInGamers[controllingPlayer].GetProfile();
                Gamer1Thumbnail = new Sprite();
                Gamer1Thumbnail.Scale = 0.5f;
                using (System.IO.Stream picture = gamer1Profile.GetGamerPicture())
                    Gamer1Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);
                // The thumbnail is a square as high as the counters background, placed in the
                // top-left corner of the title-safe area.
                gamer1ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Left, vp.TitleSafeArea.Top, CountersBackgroundGamer1.mSpriteTexture.Height, CountersBackgroundGamer1.mSpriteTexture.Height);
            }
            // The counters panel is shifted right by that square's size, so it sits beside the
            // thumbnail whether or not one exists. The two counter texts sit 80 pixels into the
            // panel, at 10 and 35 pixels down.
            CountersBackgroundGamer1.Position = new Vector2(vp.TitleSafeArea.Left + CountersBackgroundGamer1.mSpriteTexture.Height, vp.TitleSafeArea.Top);
            Gamer1PaintBallCounterPosition = new Vector2(CountersBackgroundGamer1.Position.X + 80f, CountersBackgroundGamer1.Position.Y + 10f);
            Gamer1BlobCounterPosition = new Vector2(CountersBackgroundGamer1.Position.X + 80f, CountersBackgroundGamer1.Position.Y + 35f);

            CountersBackgroundGamer2 = new Sprite();
            CountersBackgroundGamer2.Scale = 1.0f;
            CountersBackgroundGamer2.LoadContent(content, "CountersBackground");
            if (Gamer.SignedInGamers[subordinatePlayer] != null)
            {
                GamerProfile gamer2Profile = Gamer.SignedInGamers[subordinatePlayer].GetProfile();
                Gamer2Thumbnail = new Sprite();
                Gamer2Thumbnail.Scale = 0.5f;
                using (System.IO.Stream picture = gamer2Profile.GetGamerPicture())
                    Gamer2Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);
                gamer2ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height, vp.TitleSafeArea.Top, CountersBackgroundGamer2.mSpriteTexture.Height, CountersBackgroundGamer2.mSpriteTexture.Height);
            }
            // Mirrors gamer one's layout: the thumbnail square sits against the right of the
            // title-safe area, and the panel ends where that square begins.
            CountersBackgroundGamer2.Position = new Vector2(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height - CountersBackgroundGamer2.mSpriteTexture.Width, vp.TitleSafeArea.Top);
            Gamer2PaintBallCounterPosition = new Vector2(CountersBackgroundGamer2.Position.X + 80f, CountersBackgroundGamer2.Position.Y + 10f);
            Gamer2BlobCounterPosition = new Vector2(CountersBackgroundGamer2.Position.X + 80f, CountersBackgroundGamer2.Position.Y + 35f);

            // Two paint balls per gamer. ballTextureData is read from the first one and reused for
            // every ball, since all of them load Ball.
            Fireball gamer1BallOne = new Fireball();
            gamer1BallOne.LoadContent(content, "Ball");
            gamer1BallOne._fireBall_Life = 1000;
            GamerOneBullets.Add(gamer1BallOne);
            ballTextureData = new Color[gamer1BallOne.mSpriteTexture.Width * gamer1BallOne.mSpriteTexture.Height];
            gamer1BallOne.mSpriteTexture.GetData<Color>(ballTextureData);

            Fireball gamer1BallTwo = new Fireball();
            gamer1BallTwo.LoadContent(content, "Ball");
            gamer1BallTwo._fireBall_Life = 1000;
            GamerOneBullets.Add(gamer1BallTwo);

            Fireball gamer2BallOne = new Fireball();
            gamer2BallOne.LoadContent(content, "Ball");
            gamer2BallOne._fireBall_Life = 1000;
            GamerTwoBullets.Add(gamer2BallOne);

            Fireball gamer2BallTwo = new Fireball();
            gamer2BallTwo.LoadContent(content, "Ball");
            gamer2BallTwo._fireBall_Life = 1000;
            GamerTwoBullets.Add(gamer2BallTwo);

            // Presence is set for every signed-in gamer on the machine, not only the two playing.
            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                signedInGamer.Presence.PresenceMode = GamerPresenceMode.Paused;
                signedInGamer.Presence.PresenceValue = 4;
            }

            // Runs Sprite.Update once on the fixed sprites with a fresh GameTime and zero vectors,
            // so they have been updated before the first frame tests them.
            Obstacle1.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            Obstacle2.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            Turret1.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            Turret2.Update(new GameTime(), Vector2.Zero, Vector2.Zero);

            // Once a turret becomes active, it waits a full respawn interval before its first
            // shot.
            Turret1MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
            Turret2MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;

            // The transform translates by minus the origin and then by the position, so the hit
            // box is centred on the gamer. Gamer two also uses AlterEgo's origin and size. These
            // starting values let turret balls hit a gamer who has not moved yet.
            GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0f)) * Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0f));
            GamerOneRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerOneTransform);
            GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0f)) * Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0f));
            GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerTwoTransform);
        }


        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // Releases every asset this screen's content manager loaded, including the Train, Ball
            // and Blob textures that several sprites share.
            content.Unload();
            // The profile pictures were made from streams, outside the content manager.
            if (Gamer1Thumbnail != null)
                Gamer1Thumbnail.mSpriteTexture.Dispose();
            if (Gamer2Thumbnail != null)
                Gamer2Thumbnail.mSpriteTexture.Dispose();
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Throws on null input. Otherwise it clears isGamePaused on each call, and when pause
        /// input is seen it stops rumble and pushes a PauseMenu over this screen.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            isGamePaused = false;
            if (input.PauseGame)
            {
                isGamePaused = true;
                resetControllerVibration();
                ScreenManager.AddScreen(new PauseMenu());
            }
        }

        #endregion
       
        #region Update and Draw

        /// <summary>
        /// Runs a frame of play only while the screen is active. It samples both pads, then applies
        /// rumble timing, reload countdowns, movement, aiming, blobs, scrolling obstacles, paint
        /// balls and turrets, in that order. Because the steps run in a fixed sequence, if two hits
        /// cross 100 in the same frame, the earlier step's winner is the one scored. When the
        /// screen is inactive and paused, it only refreshes the stored pad states.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player2GamePadState = GamePad.GetState(subordinatePlayer);

                // After a win nothing moves. Holding A or B on either pad leaves the screen; the
                // test is for a button being down, not newly pressed.
                if (currentGameState == GameState.OverAndOut)
                {
                    if (player1GamePadState.IsButtonDown(Buttons.B) || player2GamePadState.IsButtonDown(Buttons.B) ||
                        player1GamePadState.IsButtonDown(Buttons.A) || player2GamePadState.IsButtonDown(Buttons.A))
                    {
                        moveOnToNextScreen();
                    }
                    resetControllerVibration();
                    player1PreviousGamePadState = player1GamePadState;
                    player2PreviousGamePadState = player2GamePadState;
                    return;
                }

                // If either pad is disconnected, the game pauses and ScreenManager is flagged, so
                // the pause menu can tell why it was opened.
                if (!player1GamePadState.IsConnected || !player2GamePadState.IsConnected)
                {
                    isGamePaused = true;
                    resetControllerVibration();
                    ScreenManager.ThrownoutBecauseOfControllerDisconnect = true;
                    ScreenManager.AddScreen(new PauseMenu());
                    return;
                }

                // Rumble lasts for vibrationCounter frames. When the count reaches zero, both
                // motors stop and the count is restored.
                if (isControllerVibrating)
                {
                    vibrationCounter--;
                    if (vibrationCounter == 0)
                    {
                        resetControllerVibration();
                    }
                }

                if (reloadTime > 0)
                {
                    reloadTime--;
                }
                if (gun2reloadTime > 0)
                {
                    gun2reloadTime--;
                }

                positionVector = new Vector2(0f, 0f);

                // Gamer 1 movement
                if (player1GamePadState.ThumbSticks.Left.Y != 0f || player1GamePadState.ThumbSticks.Left.X != 0f)
                {
                    // The move direction is (-X, Y) normalised, and subtracting it moves the gamer
                    // by (X, -Y) times GamerMoveSpeed. For example, stick right gives atan2(0, -1)
                    // = pi and direction (-1, 0), so X grows by GamerMoveSpeed. The speed does not
                    // depend on how far the stick is pushed.
                    float gamer1MoveAngle = (float)Math.Atan2(player1GamePadState.ThumbSticks.Left.Y, -player1GamePadState.ThumbSticks.Left.X);
                    // The direction is stored on ScreenManager, and gamer two's movement below
                    // overwrites it in the same frame.
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(gamer1MoveAngle), (float)Math.Sin(gamer1MoveAngle));
                    // Facing follows the move stick in screen space, where Y grows downward. The
                    // aim stick below overrides it when used.
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Left.Y, player1GamePadState.ThumbSticks.Left.X);
                    positionVector = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;
                    Gamer1.Position -= positionVector;
                    // Gamer one is clamped between the viewport's left edge and
                    // gamer1XRestrictingPosition, and vertically to the title-safe area.
                    Gamer1.Position.X = MathHelper.Clamp(Gamer1.Position.X, vp.X, gamer1XRestrictingPosition);
                    Gamer1.Position.Y = MathHelper.Clamp(Gamer1.Position.Y, vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);
                    // The hit box is rebuilt only here, since this is the only place the gamer's
                    // position changes.
                    GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0f)) * Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0f));
                    GamerOneRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerOneTransform);
                }

                // Gamer 1 aiming
                if (player1GamePadState.ThumbSticks.Right.Y != 0f || player1GamePadState.ThumbSticks.Right.X != 0f)
                {
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Right.Y, player1GamePadState.ThumbSticks.Right.X);
                }

                // Gamer 2 movement
                if (player2GamePadState.ThumbSticks.Left.Y != 0f || player2GamePadState.ThumbSticks.Left.X != 0f)
                {
                    // Same movement as gamer one's, but clamped between gamer2XRestrictingPosition
                    // and the viewport width.
                    float gamer2MoveAngle = (float)Math.Atan2(player2GamePadState.ThumbSticks.Left.Y, -player2GamePadState.ThumbSticks.Left.X);
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(gamer2MoveAngle), (float)Math.Sin(gamer2MoveAngle));
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Left.Y, player2GamePadState.ThumbSticks.Left.X);
                    positionVector = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;
                    Gamer2.Position -= positionVector;
                    Gamer2.Position.X = MathHelper.Clamp(Gamer2.Position.X, gamer2XRestrictingPosition, vp.Width);
                    Gamer2.Position.Y = MathHelper.Clamp(Gamer2.Position.Y, vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);
                    GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0f)) * Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0f));
                    GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerTwoTransform);
                }

                // Gamer 2 aiming
                if (player2GamePadState.ThumbSticks.Right.Y != 0f || player2GamePadState.ThumbSticks.Right.X != 0f)
                {
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Right.Y, player2GamePadState.ThumbSticks.Right.X);
                }

                // Gamer 1 blob
                if (player1GamePadState.IsButtonDown(Buttons.RightShoulder) && !BlobDroppedGamer1)
                {
                    // Reached only with the shoulder down and no blob in flight; with no blobs
                    // left the press does nothing. While a blob flies the outer test fails, so the
                    // else branch below advances it every frame whether or not the shoulder is
                    // held.
                    if (BlobsInHandGamer1 != 0)
                    {
                        BlobDroppedGamer1 = true;
                        BlobsInHandGamer1--;
                        // The blob flies along the gamer's current facing. At a facing of 0 the
                        // direction is (1, 0), straight right.
                        Vector2 blob1Direction = new Vector2((float)Math.Cos(Gamer1Angle), (float)Math.Sin(Gamer1Angle));
                        BlobGamer1._fireBall_Life = 500;
                        BlobGamer1.Fire(Gamer1.Position, BlobSpeed, blob1Direction);
                    }
                }
                else if (BlobDroppedGamer1)
                {
                    BlobGamer1.Update(gameTime);
                    // The blob bursts once it is no longer visible. The splash sprite is placed
                    // 200 pixels up and left of the blob, so the particle point works out to 15
                    // pixels right of the blob's position. Only the opponent's hit box is tested.
                    if (!BlobGamer1.Visible)
                    {
                        AudioManager.PlaySound("BlobBurst");
                        BlobDroppedGamer1 = false;
                        BlobSplash.Position = new Vector2(BlobGamer1.Position.X - 200f, BlobGamer1.Position.Y - 200f);
                        splashPosition = BlobSplash.Position + new Vector2(215f, 200f);
                        ScreenManager.mercuryEffectBlobExplosion.Trigger(splashPosition);
                        ScreenManager.MercuryParticleFired = true;
                        BlobSplash.Update(gameTime, Vector2.Zero, Vector2.Zero);
                        if (BlobSplash.Size.Intersects(GamerTwoRectangle))
                        {
                            // A blob splash counts as four paint-ball hits. If SplashIncrement
                            // were 5, it would add 20, so five splashes would reach 100.
                            Gamer2HitLevel += ScreenManager.SplashIncrement * 4;
                            if (Gamer2HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer1.Position, 0);
                            }
                        }
                    }
                }

                // Gamer 2 blob
                if (player2GamePadState.IsButtonDown(Buttons.RightShoulder) && !BlobDroppedGamer2)
                {
                    if (BlobsInHandGamer2 != 0)
                    {
                        BlobDroppedGamer2 = true;
                        BlobsInHandGamer2--;
                        Vector2 blob2Direction = new Vector2((float)Math.Cos(Gamer2Angle), (float)Math.Sin(Gamer2Angle));
                        BlobGamer2._fireBall_Life = 500;
                        BlobGamer2.Fire(Gamer2.Position, BlobSpeed, blob2Direction);
                    }
                }
                else if (BlobDroppedGamer2)
                {
                    // Same burst as gamer one's blob, but the splash tests gamer one's hit box.
                    BlobGamer2.Update(gameTime);
                    if (!BlobGamer2.Visible)
                    {
                        AudioManager.PlaySound("BlobBurst");
                        BlobDroppedGamer2 = false;
                        BlobSplash.Position = new Vector2(BlobGamer2.Position.X - 200f, BlobGamer2.Position.Y - 200f);
                        splashPosition = BlobSplash.Position + new Vector2(215f, 200f);
                        ScreenManager.mercuryEffectBlobExplosion.Trigger(splashPosition);
                        ScreenManager.MercuryParticleFired = true;
                        BlobSplash.Update(gameTime, Vector2.Zero, Vector2.Zero);
                        if (BlobSplash.Size.Intersects(GamerOneRectangle))
                        {
                            Gamer1HitLevel += ScreenManager.SplashIncrement * 4;
                            if (Gamer1HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer2.Position, 1);
                            }
                        }
                    }
                }

                // Scrolling obstacles
                Obstacle1.Position.Y -= 0.5f;
                Obstacle2.Position.Y -= 0.5f;
                // Once an obstacle is fully above the top edge, it is moved directly below the
                // other one, so the column repeats endlessly. With 720-high textures starting at 0
                // and 720, the first wraps after 1441 frames, from -720.5 to -0.5 + 720 = 719.5.
                if (Obstacle1.Position.Y < -Obstacle1.mSpriteTexture.Height)
                {
                    Obstacle1.Position.Y = Obstacle2.Position.Y + Obstacle2.mSpriteTexture.Height;
                }
                if (Obstacle2.Position.Y < -Obstacle2.mSpriteTexture.Height)
                {
                    Obstacle2.Position.Y = Obstacle1.Position.Y + Obstacle1.mSpriteTexture.Height;
                }
                Obstacle1.Update(gameTime, Vector2.Zero, Vector2.Zero);
                Obstacle2.Update(gameTime, Vector2.Zero, Vector2.Zero);

                // Obstacle transforms and rectangles are rebuilt every frame because the obstacles
                // move every frame. The firing methods called next read them.
                Obstacle1Transform = Matrix.CreateTranslation(new Vector3(-Obstacle1.Origin, 0f)) * Matrix.CreateTranslation(new Vector3(Obstacle1.Position, 0f));
                Obstacle1Rectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, Obstacle1.mSpriteTexture.Width, Obstacle1.mSpriteTexture.Height), Obstacle1Transform);
                Obstacle2Transform = Matrix.CreateTranslation(new Vector3(-Obstacle2.Origin, 0f)) * Matrix.CreateTranslation(new Vector3(Obstacle2.Position, 0f));
                Obstacle2Rectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, Obstacle2.mSpriteTexture.Width, Obstacle2.mSpriteTexture.Height), Obstacle2Transform);

                // Paint balls are processed before the turrets, so a turret activated this frame
                // starts its firing logic in the same frame.
                updateGamer1Firing(gameTime);
                updateGamer2Firing(gameTime);

                if (turret1IsActive)
                {
                    updateTurret1Firing(gameTime);
                }
                if (turret2IsActive)
                {
                    updateTurret2Firing(gameTime);
                }

                // Turrets keep turning toward their target gamer even while inactive, so a newly
                // activated turret is already aimed.
                turret1Angle = HelperClass.TurnToFace(Turret1.Position, turret1Enemy == 1 ? Gamer1.Position : Gamer2.Position, turret1Angle, TURRETTURNSPEED);
                turret2Angle = HelperClass.TurnToFace(Turret2.Position, turret2Enemy == 1 ? Gamer1.Position : Gamer2.Position, turret2Angle, TURRETTURNSPEED);

                player1PreviousGamePadState = player1GamePadState;
                player2PreviousGamePadState = player2GamePadState;
                AudioManager.audioEngine.Update();
                return;
            }

            // The screen is covered or unfocused. While paused, the stored pad states are kept
            // current.
            if (isGamePaused)
            {
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player1PreviousGamePadState = player1GamePadState;
                player2GamePadState = GamePad.GetState(subordinatePlayer);
                player2PreviousGamePadState = player2GamePadState;
            }
        }


        /// <summary>
        /// Moves each of gamer one's visible paint balls and resolves at most one hit per ball per
        /// frame. It then handles the trigger: a shot needs ammunition, reloadTime at 0 and a free
        /// ball. Pulling the trigger with no ammunition starts a 150-frame reload and refills the
        /// count at once.
        /// </summary>
        private void updateGamer1Firing(GameTime theGameTime)
        {
            foreach (Fireball bullet in GamerOneBullets)
            {
                if (bullet.Visible)
                {
                    bullet.Update(theGameTime);
                    Matrix bulletTransform = Matrix.CreateTranslation(new Vector3(bullet.Position, 0f));
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, bullet.mSpriteTexture.Width, bullet.mSpriteTexture.Height), bulletTransform);

                    // The tests form one chain, so the first match wins. The opponent is tested
                    // first, by bounding rectangle only, then the obstacles, then the turrets. A
                    // ball over an obstacle's rectangle whose pixels miss it is not tested against
                    // the turrets that frame. The shooter's own hit box is never tested.
                    if (bullet.Size.Intersects(GamerTwoRectangle))
                    {
                        isControllerVibrating = true;
                        GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);
                        Gamer2HitLevel += ScreenManager.SplashIncrement;
                        if (Gamer2HitLevel >= 100)
                        {
                            manageOverAndOutProcedure(Gamer1.Position, 0);
                        }
                        bullet.Visible = false;
                        AudioManager.PlaySound("GamerHit");
                        ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                        ScreenManager.MercuryParticleFired = true;
                    }
                    else if (bullet.Size.Intersects(Obstacle1.Size))
                    {
                        // The rectangle overlap only gates the finer HelperClass.IntersectPixels
                        // test, which compares the ball's and the obstacle's colour data under
                        // their transforms. Only a pixel hit stops the ball.
                        if (HelperClass.IntersectPixels(bulletTransform, bullet.mSpriteTexture.Width, bullet.mSpriteTexture.Height, ballTextureData, Obstacle1Transform, Obstacle1.mSpriteTexture.Width, Obstacle1.mSpriteTexture.Height, ObstacleTextureData))
                        {
                            bullet.Visible = false;
                        }
                    }
                    else if (bullet.Size.Intersects(Obstacle2.Size))
                    {
                        if (HelperClass.IntersectPixels(bulletTransform, bullet.mSpriteTexture.Width, bullet.mSpriteTexture.Height, ballTextureData, Obstacle2Transform, Obstacle2.mSpriteTexture.Width, Obstacle2.mSpriteTexture.Height, ObstacleTextureData))
                        {
                            bullet.Visible = false;
                        }
                    }
                    else if (bullet.Size.Intersects(Turret1Rectangle))
                    {
                        // Hitting a turret wakes it and points it at gamer two, the shooter's
                        // opponent. A later hit by gamer two's ball turns it back on gamer one.
                        bullet.Visible = false;
                        turret1IsActive = true;
                        turret1Enemy = 2;
                        ScreenManager.mercuryEffectMagicTrail.Trigger(Turret1.Position);
                        ScreenManager.MercuryParticleFired = true;
                        AudioManager.PlaySound("TurretHit");
                    }
                    else if (bullet.Size.Intersects(Turret2Rectangle))
                    {
                        bullet.Visible = false;
                        turret2IsActive = true;
                        turret2Enemy = 2;
                        ScreenManager.mercuryEffectMagicTrail.Trigger(Turret2.Position);
                        ScreenManager.MercuryParticleFired = true;
                        AudioManager.PlaySound("TurretHit");
                    }
                }
            }

            if (player1GamePadState.IsButtonDown(Buttons.RightTrigger))
            {
                if (PaintBallCountGamer1 > 0)
                {
                    // With reloadTime set to 15 after each shot, a gamer fires at most once every
                    // 15 frames.
                    if (reloadTime == 0 && GamerOneBullets.Exists(ball => !ball.Visible))
                    {
                        PaintBallCountGamer1--;
                        // Only two bullets exist per gamer. ShootBullet launches the first
                        // invisible one; none is spent while both are in flight.
                        ShootBullet(Gamer1, ref GamerOneBullets, Gamer1Angle);
                        reloadTime = 15;
                    }
                }
                else if (PaintBallCountGamer1 == 0)
                {
                    // Pulling the trigger with an empty count refills it immediately, but
                    // reloadTime 150 blocks shooting for the next 150 frames. For example, after a
                    // gamer's last ball is fired, a pull at zero makes them wait 150 frames before
                    // the next shot.
                    reloadTime = 150;
                    AudioManager.PlaySound("GunReload");
                    PaintBallCountGamer1 = ScreenManager.PaintBallCount;
                }
            }
        }


        /// <summary>
        /// Mirror of updateGamer1Firing for gamer two, using gun2reloadTime. Here a turret hit
        /// points the turret at gamer one.
        /// </summary>
        private void updateGamer2Firing(GameTime theGameTime)
        {
            foreach (Fireball bullet in GamerTwoBullets)
            {
                if (bullet.Visible)
                {
                    bullet.Update(theGameTime);
                    Matrix bulletTransform = Matrix.CreateTranslation(new Vector3(bullet.Position, 0f));
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, bullet.mSpriteTexture.Width, bullet.mSpriteTexture.Height), bulletTransform);

                    // Same chain order as for gamer one: the opponent first by rectangle, then the
                    // obstacles, then the turrets.
                    if (bullet.Size.Intersects(GamerOneRectangle))
                    {
                        isControllerVibrating = true;
                        GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);
                        Gamer1HitLevel += ScreenManager.SplashIncrement;
                        if (Gamer1HitLevel >= 100)
                        {
                            manageOverAndOutProcedure(Gamer2.Position, 1);
                        }
                        bullet.Visible = false;
                        AudioManager.PlaySound("GamerHit");
                        ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                        ScreenManager.MercuryParticleFired = true;
                    }
                    else if (bullet.Size.Intersects(Obstacle1.Size))
                    {
                        if (HelperClass.IntersectPixels(bulletTransform, bullet.mSpriteTexture.Width, bullet.mSpriteTexture.Height, ballTextureData, Obstacle1Transform, Obstacle1.mSpriteTexture.Width, Obstacle1.mSpriteTexture.Height, ObstacleTextureData))
                        {
                            bullet.Visible = false;
                        }
                    }
                    else if (bullet.Size.Intersects(Obstacle2.Size))
                    {
                        if (HelperClass.IntersectPixels(bulletTransform, bullet.mSpriteTexture.Width, bullet.mSpriteTexture.Height, ballTextureData, Obstacle2Transform, Obstacle2.mSpriteTexture.Width, Obstacle2.mSpriteTexture.Height, ObstacleTextureData))
                        {
                            bullet.Visible = false;
                        }
                    }
                    else if (bullet.Size.Intersects(Turret1Rectangle))
                    {
                        bullet.Visible = false;
                        turret1IsActive = true;
                        turret1Enemy = 1;
                        ScreenManager.mercuryEffectMagicTrail.Trigger(Turret1.Position);
                        ScreenManager.MercuryParticleFired = true;
                        AudioManager.PlaySound("TurretHit");
                    }
                    else if (bullet.Size.Intersects(Turret2Rectangle))
                    {
                        bullet.Visible = false;
                        turret2IsActive = true;
                        turret2Enemy = 1;
                        ScreenManager.mercuryEffectMagicTrail.Trigger(Turret2.Position);
                        ScreenManager.MercuryParticleFired = true;
                        AudioManager.PlaySound("TurretHit");
                    }
                }
            }

            if (player2GamePadState.IsButtonDown(Buttons.RightTrigger))
            {
                if (PaintBallCountGamer2 > 0)
                {
                    if (gun2reloadTime == 0 && GamerTwoBullets.Exists(ball => !ball.Visible))
                    {
                        PaintBallCountGamer2--;
                        ShootBullet(Gamer2, ref GamerTwoBullets, Gamer2Angle);
                        gun2reloadTime = 15;
                    }
                }
                else if (PaintBallCountGamer2 == 0)
                {
                    gun2reloadTime = 150;
                    AudioManager.PlaySound("GunReload");
                    PaintBallCountGamer2 = ScreenManager.PaintBallCount;
                }
            }
        }


        /// <summary>
        /// Advances turret one's ball and, unlike paint balls, tests it against both gamers, each
        /// with a rectangle check followed by a pixel test. While the ball is not in flight, the
        /// respawn countdown runs one step per frame. When it reaches 0, the ball is fired along
        /// turret1Angle and the countdown restarts from ScreenManager.TurretBallRespawnInterval.
        /// </summary>
        private void updateTurret1Firing(GameTime theGameTime)
        {
            foreach (Fireball ball in Turret1Balls)
            {
                if (ball.Visible)
                {
                    bool gamerHit = false;
                    ball.Update(theGameTime);
                    Matrix ballTransform = Matrix.CreateTranslation(new Vector3(ball.Position, 0f));
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height), ballTransform);

                    // Obstacles come first in the chain, so a ball overlapping an obstacle's
                    // rectangle is not tested against either gamer that frame.
                    if (ball.Size.Intersects(Obstacle1.Size))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height, ballTextureData, Obstacle1Transform, Obstacle1.mSpriteTexture.Width, Obstacle1.mSpriteTexture.Height, ObstacleTextureData))
                        {
                            ball.Visible = false;
                        }
                    }
                    else if (ball.Size.Intersects(Obstacle2.Size))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height, ballTextureData, Obstacle2Transform, Obstacle2.mSpriteTexture.Width, Obstacle2.mSpriteTexture.Height, ObstacleTextureData))
                        {
                            ball.Visible = false;
                        }
                    }
                    else if (ball.Size.Intersects(GamerOneRectangle))
                    {
                        // Both gamers are tested with the AlterEgo colour data and size, each
                        // under their own transform.
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height, ballTextureData, GamerOneTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            gamerHit = true;
                            ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                            ScreenManager.MercuryParticleFired = true;
                            isControllerVibrating = true;
                            GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);
                            Gamer1HitLevel += ScreenManager.SplashIncrement;
                            if (Gamer1HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer2.Position, 1);
                            }
                        }
                    }
                    else if (ball.Size.Intersects(GamerTwoRectangle) && HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height, ballTextureData, GamerTwoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                    {
                        gamerHit = true;
                        ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                        ScreenManager.MercuryParticleFired = true;
                        isControllerVibrating = true;
                        GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);
                        Gamer2HitLevel += ScreenManager.SplashIncrement;
                        if (Gamer2HitLevel >= 100)
                        {
                            manageOverAndOutProcedure(Gamer1.Position, 0);
                        }
                    }

                    // A gamer hit stops the ball here, after the sound and rumble. Obstacle hits
                    // stop it above.
                    if (gamerHit)
                    {
                        AudioManager.PlaySound("GamerHit");
                        isControllerVibrating = true;
                        ball.Visible = false;
                    }
                }
                else if (Turret1MissileRespawnInterval == 0)
                {
                    // The ball is fired from the turret's position toward where the turret
                    // currently faces. If TurretBallRespawnInterval were 60, an active turret
                    // whose ball has just stopped counts down for 60 frames and fires on the 61st.
                    ball.Visible = true;
                    ball._fireBall_Life = 700;
                    Vector2 turret1Direction = new Vector2((float)Math.Cos(turret1Angle), (float)Math.Sin(turret1Angle));
                    ball.Fire(Turret1.Position, ScreenManager.TurretBallShootingSpeed, turret1Direction);
                    Turret1MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
                }
                else
                {
                    Turret1MissileRespawnInterval = Turret1MissileRespawnInterval == 0 ? 0 : Turret1MissileRespawnInterval - 1;
                }
            }
        }


        /// <summary>
        /// Same as updateTurret1Firing for turret two, which fires along turret2Angle from
        /// Turret2's position.
        /// </summary>
        private void updateTurret2Firing(GameTime theGameTime)
        {
            foreach (Fireball ball in Turret2Balls)
            {
                if (ball.Visible)
                {
                    bool gamerHit = false;
                    ball.Update(theGameTime);
                    Matrix ballTransform = Matrix.CreateTranslation(new Vector3(ball.Position, 0f));
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height), ballTransform);

                    if (ball.Size.Intersects(Obstacle1.Size))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height, ballTextureData, Obstacle1Transform, Obstacle1.mSpriteTexture.Width, Obstacle1.mSpriteTexture.Height, ObstacleTextureData))
                        {
                            ball.Visible = false;
                        }
                    }
                    else if (ball.Size.Intersects(Obstacle2.Size))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height, ballTextureData, Obstacle2Transform, Obstacle2.mSpriteTexture.Width, Obstacle2.mSpriteTexture.Height, ObstacleTextureData))
                        {
                            ball.Visible = false;
                        }
                    }
                    else if (ball.Size.Intersects(GamerOneRectangle))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height, ballTextureData, GamerOneTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            gamerHit = true;
                            ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                            ScreenManager.MercuryParticleFired = true;
                            isControllerVibrating = true;
                            GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);
                            Gamer1HitLevel += ScreenManager.SplashIncrement;
                            if (Gamer1HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer2.Position, 1);
                            }
                        }
                    }
                    else if (ball.Size.Intersects(GamerTwoRectangle) && HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height, ballTextureData, GamerTwoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                    {
                        gamerHit = true;
                        ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                        ScreenManager.MercuryParticleFired = true;
                        isControllerVibrating = true;
                        GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);
                        Gamer2HitLevel += ScreenManager.SplashIncrement;
                        if (Gamer2HitLevel >= 100)
                        {
                            manageOverAndOutProcedure(Gamer1.Position, 0);
                        }
                    }

                    if (gamerHit)
                    {
                        AudioManager.PlaySound("GamerHit");
                        isControllerVibrating = true;
                        ball.Visible = false;
                    }
                }
                else if (Turret2MissileRespawnInterval == 0)
                {
                    ball.Visible = true;
                    ball._fireBall_Life = 700;
                    Vector2 turret2Direction = new Vector2((float)Math.Cos(turret2Angle), (float)Math.Sin(turret2Angle));
                    ball.Fire(Turret2.Position, ScreenManager.TurretBallShootingSpeed, turret2Direction);
                    Turret2MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
                }
                else
                {
                    Turret2MissileRespawnInterval = Turret2MissileRespawnInterval == 0 ? 0 : Turret2MissileRespawnInterval - 1;
                }
            }
        }


        /// <summary>
        /// Ends the level in favour of winningGamer (0 is the controlling player, anything else the
        /// subordinate one). Several hits checked after the first one that crosses 100 call it again
        /// in the same frame; only the first call scores, the later ones return.
        /// </summary>
        private void manageOverAndOutProcedure(Vector2 triggerPosition, int winningGamer)
        {
            // A chapter ends once: a later hit in the same update does not score it again.
            if (currentGameState == GameState.OverAndOut)
                return;
            SignedInGamer winner;
            string winnerGamertag = string.Empty;

            // A win by gamer one raises Gamer1Score and sets LevelWinner to 0; otherwise
            // Gamer2Score rises and LevelWinner is 1. The winner's SignedInGamer is null when no
            // gamer is signed in on that pad, and only a non-null one supplies a gamertag.
            if (winningGamer == 0)
            {
                ScreenManager.Gamer1Score++;
                ScreenManager.LevelWinner = 0;
                winner = Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[0]];
            }
            else
            {
                ScreenManager.Gamer2Score++;
                ScreenManager.LevelWinner = 1;
                winner = Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[1]];
            }

            gamerScores = ScreenManager.Gamer1Score + " : " + ScreenManager.Gamer2Score;
            ScreenManager.mercuryEffectStarTrail.Trigger(triggerPosition);
            ScreenManager.MercuryParticleFired = true;
            AudioManager.PlaySound("Applause");
            // Switching state stops all play in Update from the next frame. Clearing the blob
            // flags also hides any blobs still in flight in Draw.
            currentGameState = GameState.OverAndOut;
            BlobDroppedGamer1 = false;
            BlobDroppedGamer2 = false;

            if (winner != null)
            {
                winnerGamertag = winner.Gamertag;
            }

            resetControllerVibration();
            // The turrets stop, rumble is stopped and currentVibration is zeroed. Any rumble calls
            // made later in this frame by the remaining hit checks therefore run at zero strength.
            turret1IsActive = false;
            turret2IsActive = false;
            currentVibration = 0f;
            resetControllerVibration();
            ScreenManager.PopUpInformation("Level winner: " + winnerGamertag);
        }


        /// <summary>
        /// Fires the first invisible ball in the list along GamerAngle. The launch point comes from
        /// HelperClass.RotatePosDiffAroundCenter, using the gamer's position,
        /// ScreenManager.diffBetweenNozzleAgent and the angle. If every ball is visible, nothing is
        /// fired. Callers check for a free ball before calling, so a paint ball is only counted
        /// when one is launched.
        /// </summary>
        private void ShootBullet(Sprite Gamer, ref List<Fireball> GamerBullets, float GamerAngle)
        {
            Vector2 direction = new Vector2((float)Math.Cos(GamerAngle), (float)Math.Sin(GamerAngle));
            foreach (Fireball bullet in GamerBullets)
            {
                if (!bullet.Visible)
                {
                    bullet.Fire(HelperClass.RotatePosDiffAroundCenter(Gamer.Position, ScreenManager.diffBetweenNozzleAgent, GamerAngle), ScreenManager.GamerShootingSpeed, direction);
                    break;
                }
            }
        }


        /// <summary>
        /// Draws everything in one SpriteBatch pass with default settings, so later calls cover
        /// earlier ones. The order is background, obstacles, blobs, each gamer's balls, crosshair
        /// and body, splash bars, turret balls, turrets, and finally the score and counters on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();

            SceneBackground.Draw(spriteBatch);
            Obstacle1.Draw(spriteBatch);
            Obstacle2.Draw(spriteBatch);

            if (BlobDroppedGamer1)
            {
                // Blobs are drawn only while in flight, placed by their top-left corner and
                // unrotated.
                spriteBatch.Draw(BlobGamer1.mSpriteTexture, BlobGamer1.Position, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
            if (BlobDroppedGamer2)
            {
                spriteBatch.Draw(BlobGamer2.mSpriteTexture, BlobGamer2.Position, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }

            foreach (Fireball bullet in GamerOneBullets)
            {
                bullet.Draw(spriteBatch);
            }
            // The crosshair is drawn unrotated and the gamer body rotated by its facing, both
            // around Gamer1Origin at the gamer's position, so the body turns inside a fixed
            // crosshair.
            spriteBatch.Draw(Gamer1Crosshair.mSpriteTexture, Gamer1.Position, null, Color.White, 0f, Gamer1Origin, 1f, SpriteEffects.None, 0f);
            spriteBatch.Draw(Gamer1.mSpriteTexture, Gamer1.Position, null, Color.White, Gamer1Angle, Gamer1Origin, 1f, SpriteEffects.None, 0f);

            foreach (Fireball bullet in GamerTwoBullets)
            {
                bullet.Draw(spriteBatch);
            }
            spriteBatch.Draw(Gamer2Crosshair.mSpriteTexture, Gamer2.Position, null, Color.White, 0f, Gamer2Origin, 1f, SpriteEffects.None, 0f);
            spriteBatch.Draw(Gamer2.mSpriteTexture, Gamer2.Position, null, Color.White, Gamer2Angle, Gamer2Origin, 1f, SpriteEffects.None, 0f);

            // Each splash bar sits 30 pixels left of and 60 above its gamer. The colour fill is
            // Gamer1HitLevel pixels wide, so a hit level of 40 fills 40 pixels.
            Vector2 gamer1SplashBarPosition = new Vector2(Gamer1.Position.X - 30f, Gamer1.Position.Y - 60f);
            spriteBatch.Draw(SplashBar.mSpriteTexture, gamer1SplashBarPosition, Color.White);
            spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)gamer1SplashBarPosition.X, (int)gamer1SplashBarPosition.Y, Gamer1HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

            Vector2 gamer2SplashBarPosition = new Vector2(Gamer2.Position.X - 30f, Gamer2.Position.Y - 60f);
            spriteBatch.Draw(SplashBar.mSpriteTexture, gamer2SplashBarPosition, Color.White);
            spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)gamer2SplashBarPosition.X, (int)gamer2SplashBarPosition.Y, Gamer2HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

            foreach (Fireball ball in Turret1Balls)
            {
                ball.Draw(spriteBatch);
            }
            foreach (Fireball ball in Turret2Balls)
            {
                ball.Draw(spriteBatch);
            }
            // Turrets are drawn after their balls, so a ball leaving the barrel appears under the
            // turret.
            spriteBatch.Draw(Turret1.mSpriteTexture, Turret1.Position, null, Color.White, turret1Angle, Turret1Origin, 1f, SpriteEffects.None, 0f);
            spriteBatch.Draw(Turret2.mSpriteTexture, Turret2.Position, null, Color.White, turret2Angle, Turret2Origin, 1f, SpriteEffects.None, 0f);

            // The score line is drawn at a fixed X of 600, at the top of the title-safe area.
            spriteBatch.DrawString(ScreenManager.Font, gamerScores, new Vector2(600f, vp.TitleSafeArea.Top), Color.White);

            CountersBackgroundGamer1.Draw(spriteBatch);
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer1.ToString(), Gamer1PaintBallCounterPosition, Color.White, 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(spriteFont, BlobsInHandGamer1.ToString(), Gamer1BlobCounterPosition, Color.White, 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f);

            CountersBackgroundGamer2.Draw(spriteBatch);
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer2.ToString(), Gamer2PaintBallCounterPosition, Color.White, 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(spriteFont, BlobsInHandGamer2.ToString(), Gamer2BlobCounterPosition, Color.White, 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f);

            // Thumbnails exist only for gamers who were signed in when the level loaded. Each is
            // stretched into the square set up in LoadContent.
            if (Gamer1Thumbnail != null)
            {
                spriteBatch.Draw(Gamer1Thumbnail.mSpriteTexture, gamer1ThumbnailRectangle, null, Color.White);
            }
            if (Gamer2Thumbnail != null)
            {
                spriteBatch.Draw(Gamer2Thumbnail.mSpriteTexture, gamer2ThumbnailRectangle, null, Color.White);
            }

            spriteBatch.End();

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0f)
            {
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
        }


        /// <summary>
        /// Stops both pads' motors, clears the vibrating flag and restores the 10-frame rumble
        /// count. It is called on pause, disconnect, rumble timeout, round end and screen exit, so
        /// no rumble outlasts play.
        /// </summary>
        private void resetControllerVibration()
        {
            GamePad.SetVibration(controllingPlayer, 0f, 0f);
            GamePad.SetVibration(subordinatePlayer, 0f, 0f);
            isControllerVibrating = false;
            vibrationCounter = 10;
        }


        /// <summary>
        /// Stops rumble, marks the level ended and exits this screen. In trial mode, a
        /// PurchaseScreen is added before exiting.
        /// </summary>
        private void moveOnToNextScreen()
        {
            resetControllerVibration();
            if (Guide.IsTrialMode)
            {
                ScreenManager.AddScreen(new PurchaseScreen());
                ScreenManager.LevelEnded = true;
                ExitScreen();
                return;
            }
            ScreenManager.LevelEnded = true;
            ExitScreen();
        }

        #endregion
    }
}
