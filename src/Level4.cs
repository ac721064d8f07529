/*
 * Runs one two-player paintball round on a single screen. Each update reads both gamepads, moves
 * and aims two players around a fixed obstacle, fires pooled paint balls and thrown blobs, and
 * lets two turrets join in once a player's ball has hit them. Damage builds up in a per-player hit
 * level, and the first player to reach 100 ends the round, scores it on the shared ScreenManager
 * and then waits for A or B to leave. LoadContent must run before Update or Draw, because it
 * builds every sprite, pixel mask, transform and pool they use. Collisions test bounding
 * rectangles first and run per-pixel tests against cached texture data where the code asks for
 * them, and Draw switches to a reduced picture while a countdown started by the Y button is
 * running.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace PaintBoll2
{
    /// <summary>
    /// Screen for this level. ScreenManager supplies controllers, scores, tuning values and
    /// particle effects, and this screen writes the round's result back to it.
    /// </summary>
    public class Level4 : GameScreen
    {
        #region MEMBERS DECLARATION
        /// <summary>
        /// Scratch sprite whose texture gives every player's collision size, origin and pixel mask.
        /// The move checks overwrite its Position.
        /// </summary>
        Sprite AlterEgo;
        Sprite CountersBackgroundGamer1;
        Sprite CountersBackgroundGamer2;
        Sprite Gamer1Crosshair;
        Sprite Gamer2Crosshair;
        Sprite Gamer1;
        Sprite Gamer2;
        Sprite Obstacles;
        Sprite Turret1;
        Sprite Turret2;
        Sprite BlobSplash;
        Sprite SplashBar;
        Sprite SplashColor;
        Sprite SceneBackground;
        Sprite Gamer1Thumbnail;
        Sprite Gamer2Thumbnail;
        Fireball BlobGamer1;
        Fireball BlobGamer2;

        Random random = new Random();
        SpriteBatch spriteBatch;
        Viewport vp;
        SpriteFont spriteFont;
        ContentManager content;
        /// <summary>
        /// Pixel data of AlterEgo's texture, used as the mask for both players in the pixel tests.
        /// </summary>
        Color[] GamerOneTextureData;
        /// <summary>
        /// Pixel data of the obstacle texture, read once at load.
        /// </summary>
        Color[] ObstacleTextureData;
        /// <summary>
        /// Pixel data of the first gamer-one ball. Every ball pool loads the same "Ball" asset, so
        /// this one mask serves all of them.
        /// </summary>
        Color[] ballTextureData;
        Color Gamer1SplashColor = Color.LightGreen;
        Color Gamer2SplashColor = Color.LightGreen;

        /// <summary>
        /// Active updates left before a running vibration is stopped. resetControllerVibration sets
        /// it back to 10.
        /// </summary>
        int vibrationCounter = 10;
        /// <summary>
        /// Which player turret 1 turns toward: 1 means Gamer1 and any other value means Gamer2.
        /// When a player's ball hits the turret, this is set to that shooter's opponent.
        /// </summary>
        int turret1Enemy = 1;
        int turret2Enemy = 2;
        /// <summary>
        /// Updates left in the reduced drawing mode. A fresh Y press sets it to 120, and it counts
        /// down to 0.
        /// </summary>
        int StealthCounter;
        /// <summary>
        /// Blobs left to throw this round. The count starts from ScreenManager.BlobCount and is
        /// never refilled here.
        /// </summary>
        int BlobsInHandGamer1;
        int BlobsInHandGamer2;
        /// <summary>
        /// Paint balls left before a reload. Pulling the trigger at 0 refills it to
        /// ScreenManager.PaintBallCount.
        /// </summary>
        int PaintBallCountGamer1;
        int PaintBallCountGamer2;
        /// <summary>
        /// Updates to wait, while the turret's ball is not in flight, before the turret fires
        /// again.
        /// </summary>
        int Turret1MissileRespawnInterval;
        int Turret2MissileRespawnInterval;
        /// <summary>
        /// Updates until Gamer1 may fire again: 15 after a shot and 150 after a reload.
        /// </summary>
        int reloadTime;
        int gun2reloadTime;
        /// <summary>
        /// Damage taken by Gamer1. A value of 100 or more ends the round, and the value is also the
        /// fill width of the splash bar in pixels.
        /// </summary>
        int Gamer1HitLevel;
        int Gamer2HitLevel;

        /// <summary>
        /// Passed to HelperClass.TurnToFace as the turn speed for both turrets on every update.
        /// </summary>
        const float TURRETTURNSPEED = 0.25f;
        /// <summary>
        /// Vibration strength used for hits. It is set to 0 when the round ends.
        /// </summary>
        float currentVibration = 0.15f;

        /// <summary>
        /// Score text shown at the top. It is rebuilt from ScreenManager's scores at load and again
        /// when a round ends.
        /// </summary>
        string gamerScores = "0 : 0";

        /// <summary>
        /// Set by HandleInput on pause or by Update on a controller disconnect. Update reads it
        /// only while the screen is inactive.
        /// </summary>
        bool isGamePaused;
        /// <summary>
        /// True while Gamer1's thrown blob is in flight. It blocks a second throw and makes Update
        /// advance the blob and Draw show it.
        /// </summary>
        bool BlobDroppedGamer1;
        bool BlobDroppedGamer2;
        bool isControllerVibrating;
        /// <summary>
        /// A turret neither fires nor advances its ball until a player's ball has hit it. The end
        /// of the round clears this flag.
        /// </summary>
        bool turret1IsActive;
        bool turret2IsActive;

        /// <summary>
        /// Facing of each player in radians. It is used for drawing the rotated sprite and as the
        /// direction of shots and blobs.
        /// </summary>
        float Gamer1Angle;
        float Gamer2Angle;
        float turret1Angle;
        float turret2Angle;

        /// <summary>
        /// LevelInProgress runs the full game loop. OverAndOut only waits for A or B and then
        /// leaves the screen.
        /// </summary>
        enum GameState
        {
            LevelInProgress,
            OverAndOut
        }
        GameState currentGameState;

        /// <summary>
        /// Fixed pools of Fireball objects: two per player and one per turret, so no more than that
        /// are ever in flight. Invisible entries are reused.
        /// </summary>
        List<Fireball> GamerOneBullets = new List<Fireball>();
        List<Fireball> GamerTwoBullets = new List<Fireball>();
        List<Fireball> Turret1Balls = new List<Fireball>();
        List<Fireball> Turret2Balls = new List<Fireball>();

        Vector2 splashPosition;
        /// <summary>
        /// Speed handed to Fire for thrown blobs.
        /// </summary>
        Vector2 BlobSpeed = new Vector2(600, 600);
        Vector2 Turret1Origin;
        Vector2 Turret2Origin;
        Vector2 Gamer1Origin;
        Vector2 Gamer2Origin;
        Vector2 alterEgoOrigin;
        Vector2 Gamer1PaintBallCounterPosition;
        Vector2 Gamer2PaintBallCounterPosition;
        Vector2 Gamer1BlobCounterPosition;
        Vector2 Gamer2BlobCounterPosition;
        /// <summary>
        /// Movement offset of the current player in this update. That player's aim check also reads
        /// it, so its value carries over from the move step.
        /// </summary>
        Vector2 positionVector;

        /// <summary>
        /// World transform and bounding box of the obstacle. They are built once at load because
        /// the obstacle never moves.
        /// </summary>
        Matrix ObstacleTransform;
        Rectangle ObstacleRectangle = Rectangle.Empty;
        /// <summary>
        /// Translation-only transforms and boxes for each player's current position. They are kept
        /// in step with each accepted move and read by every collision check against that player.
        /// </summary>
        Matrix GamerOneTransform;
        Matrix GamerTwoTransform;
        Rectangle GamerOneRectangle = Rectangle.Empty;
        Rectangle GamerTwoRectangle = Rectangle.Empty;
        Rectangle Turret1Rectangle;
        Rectangle Turret2Rectangle;
        Rectangle gamer1ThumbnailRectangle = Rectangle.Empty;
        Rectangle gamer2ThumbnailRectangle = Rectangle.Empty;

        /// <summary>
        /// Current and previous pad states. The Y button uses them for edge detection, so the
        /// previous state has to be saved at the end of each path through Update.
        /// </summary>
        GamePadState player1GamePadState;
        GamePadState player1PreviousGamePadState;
        GamePadState player2GamePadState;
        GamePadState player2PreviousGamePadState;

        /// <summary>
        /// Pads for Gamer1 and Gamer2, taken from slots 0 and 1 of ScreenManager.ActiveControllers.
        /// </summary>
        PlayerIndex controllingPlayer;
        PlayerIndex subordinatePlayer;
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Only sets the fade timings. All content and state are built in LoadContent.
        /// </summary>
        public Level4()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }
        #endregion

        #region HANDLE INPUT

        /// <summary>
        /// Clears isGamePaused on every call, so the flag stays true only for an update in which
        /// pause was requested.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            isGamePaused = false;

            if (input.PauseGame)
            {
                // Pausing a game usually happens in response to a "pause"
                // button being pressed. 
                {
                    isGamePaused = true;

                    // Vibration is stopped first so the pads do not keep rumbling under the pause
                    // menu.
                    resetControllerVibration();              
                    // otherwise tell the GameScreen to pause
                    ScreenManager.AddScreen(new PauseMenu());
                }
            }
        }
        #endregion

        #region LOAD CONTENT
        /// <summary>
        /// Builds the round. It reads controllers and tuning values from ScreenManager, loads every
        /// texture, caches the pixel masks, places players, obstacle and turrets, fills the ball
        /// pools and computes the first transforms. The counters are taken from ScreenManager each
        /// time, so every new Level4 starts with full stock.
        /// </summary>
        public override void LoadContent()
        {
            // Uses its own ContentManager so UnloadContent can free this level's assets all at
            // once.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            controllingPlayer = (PlayerIndex)ScreenManager.ActiveControllers[0];
            subordinatePlayer = (PlayerIndex)ScreenManager.ActiveControllers[1];
            vp = ScreenManager.GraphicsDevice.Viewport;

            // Scores carry over between levels on ScreenManager. Only the display string is built
            // here.
            gamerScores = ScreenManager.Gamer1Score.ToString() + " : " + ScreenManager.Gamer2Score.ToString();
            // Both players start with the same blob and ball stock from ScreenManager.
            BlobsInHandGamer2 = ScreenManager.BlobCount;
            BlobsInHandGamer1 = ScreenManager.BlobCount;

            PaintBallCountGamer1 = ScreenManager.PaintBallCount;
            PaintBallCountGamer2 = ScreenManager.PaintBallCount;

            Gamer1 = new Sprite();
            Gamer2 = new Sprite();
            Obstacles = new Sprite();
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

            // Each turret has a single ball. It starts in the pool and is first fired once the
            // turret is active and its interval has run out.
            Fireball ball1 = new Fireball();
            ball1.LoadContent(content, "Ball");
            Turret1Balls.Add(ball1);
            Fireball ball2 = new Fireball();
            ball2.LoadContent(content, "Ball");
            Turret2Balls.Add(ball2);
            // Resets the elapsed game time so the time spent loading does not count as one long
            // first frame.
            ScreenManager.Game.ResetElapsedTime();

            spriteBatch = ScreenManager.SpriteBatch;

            Gamer1.LoadContent(content, "Gamer1WithinCrosshair");
            Gamer1.Scale = 1.0f;
            // Gamer1 starts 30 pixels in from the left of the title-safe area and 100 pixels down.
            // Gamer2 mirrors this on the right and faces 180 degrees, toward Gamer1.
            Gamer1.Position = new Vector2(vp.TitleSafeArea.Left + 30, vp.TitleSafeArea.Y + 100);
            // Rotation and drawing pivot at the texture centre. For example, a 64 by 64 texture
            // gives (32, 32), and integer division drops the half pixel for odd sizes.
            Gamer1Origin = new Vector2(Gamer1.mSpriteTexture.Width / 2, Gamer1.mSpriteTexture.Height / 2);

            Gamer1Crosshair = new Sprite();
            Gamer1Crosshair.LoadContent(content, "CrosshairGamerOne");

            Gamer2Crosshair = new Sprite();
            Gamer2Crosshair.LoadContent(content, "CrosshairGamerTwo");

            // AlterEgo loads the same crosshair texture as Gamer1Crosshair. Its pixels become the
            // player mask read by every player collision test.
            AlterEgo = new Sprite();
            AlterEgo.LoadContent(content, "CrosshairGamerOne");
            AlterEgo.Scale = 1.0f;
            AlterEgo.Position = Gamer1.Position;
            alterEgoOrigin = new Vector2(AlterEgo.mSpriteTexture.Width / 2, AlterEgo.mSpriteTexture.Height / 2);

            GamerOneTextureData = new Color[AlterEgo.mSpriteTexture.Width * AlterEgo.mSpriteTexture.Height];
            AlterEgo.mSpriteTexture.GetData(GamerOneTextureData);

            Gamer2.LoadContent(content, "Gamer2WithinCrosshair");
            Gamer2.Scale = 1.0f;
            Gamer2.Position = new Vector2(vp.TitleSafeArea.Right - 30, vp.TitleSafeArea.Y + 100);
            Gamer2Angle = MathHelper.ToRadians(180);
            Gamer2Origin = new Vector2(Gamer2.mSpriteTexture.Width / 2, Gamer2.mSpriteTexture.Height / 2);

            Obstacles.LoadContent(content, "Level4_Obstacle");
            Obstacles.Scale = 1.0f;
            Obstacles.Position = new Vector2(424, 212);
            ObstacleTextureData = new Color[Obstacles.mSpriteTexture.Width * Obstacles.mSpriteTexture.Height];
            Obstacles.mSpriteTexture.GetData(ObstacleTextureData);

            // Translates by minus the sprite origin and then by the position, so the obstacle's
            // origin lands on (424, 212). No rotation or scale is applied.
            ObstacleTransform = Matrix.CreateTranslation(new Vector3(-Obstacles.Origin, 0.0f)) *
                        Matrix.CreateTranslation(new Vector3(Obstacles.Position, 0.0f));
            ObstacleRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, Obstacles.mSpriteTexture.Width, Obstacles.mSpriteTexture.Height), ObstacleTransform);

            Turret1.LoadContent(content, "Turret1");
            Turret1.Scale = 1.0f;
            Turret1.Position = new Vector2(640, vp.TitleSafeArea.Top + 30);
            // Turrets pivot 37 pixels in from the left edge of the texture and halfway down, both
            // for drawing and for aiming.
            Turret1Origin = new Vector2(37, Turret1.mSpriteTexture.Height / 2);

            Turret2.LoadContent(content, "Turret1");
            Turret2.Scale = 1.0f;
            Turret2.Position = new Vector2(640, vp.TitleSafeArea.Bottom - 30);
            Turret2Origin = new Vector2(37, Turret2.mSpriteTexture.Height / 2);

            // Fixed 70 by 70 hit boxes for the turrets. Player balls are tested against them,
            // while turret balls ignore them.
            Turret1Rectangle = new Rectangle(603, vp.TitleSafeArea.Top - 5, 70, 70);
            Turret2Rectangle = new Rectangle(603, vp.TitleSafeArea.Bottom - 65, 70, 70);

            BlobSplash.LoadContent(content, "BlobSplash");
            BlobSplash.Scale = 1.0f;

            SceneBackground = new Sprite();
            SceneBackground.Scale = 1.0f;
            SceneBackground.LoadContent(content, "Background4");
            SceneBackground.Position = new Vector2(0, 0);

            spriteFont = content.Load<SpriteFont>("Arial");

            BlobGamer1 = new Fireball();
            BlobGamer1.LoadContent(content, "Blob");

            BlobGamer2 = new Fireball();
            BlobGamer2.LoadContent(content, "Blob");

            CountersBackgroundGamer1 = new Sprite();
            CountersBackgroundGamer1.Scale = 1.0f;
            CountersBackgroundGamer1.LoadContent(content, "CountersBackground");

            // A thumbnail is made only when a gamer is signed in on that pad. Otherwise
            // Gamer1Thumbnail stays null, and Draw and UnloadContent skip it.
            if (Gamer.SignedInGamers[controllingPlayer] != null)
            {
                GamerProfile gamer1Profile = Gamer.SignedInGamers[controllingPlayer].GetProfile();

                Gamer1Thumbnail = new Sprite();
                Gamer1Thumbnail.Scale = 0.5f;
                // The texture is made straight from the profile picture stream, outside the
                // content manager.
                using (System.IO.Stream picture = gamer1Profile.GetGamerPicture())
                    Gamer1Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);

                // Square thumbnail whose side equals the height of the counters background, placed
                // at the top-left of the title-safe area.
                gamer1ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Left, vp.TitleSafeArea.Top, CountersBackgroundGamer1.mSpriteTexture.Height, CountersBackgroundGamer1.mSpriteTexture.Height);
            }

            // The counters background sits just right of the thumbnail slot, whether or not a
            // thumbnail exists. The two counters are written 80 pixels in, at 10 and 35 pixels
            // down.
            CountersBackgroundGamer1.Position = new Vector2(vp.TitleSafeArea.Left + CountersBackgroundGamer1.mSpriteTexture.Height, vp.TitleSafeArea.Top);
            Gamer1PaintBallCounterPosition = new Vector2(CountersBackgroundGamer1.Position.X + 80, CountersBackgroundGamer1.Position.Y + 10);
            Gamer1BlobCounterPosition = new Vector2(CountersBackgroundGamer1.Position.X + 80, CountersBackgroundGamer1.Position.Y + 35);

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
                // Same layout as Gamer1's, placed at the right edge.
                gamer2ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height, vp.TitleSafeArea.Top, CountersBackgroundGamer2.mSpriteTexture.Height, CountersBackgroundGamer2.mSpriteTexture.Height);
            }

            // Example: with the safe area's right edge at 1200 and a 60 by 200 background, the
            // thumbnail starts at x 1140 and the background at 1200 - 60 - 200 = 940.
            CountersBackgroundGamer2.Position = new Vector2(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height - CountersBackgroundGamer2.mSpriteTexture.Width, vp.TitleSafeArea.Top);
            Gamer2PaintBallCounterPosition = new Vector2(CountersBackgroundGamer2.Position.X + 80, CountersBackgroundGamer2.Position.Y + 10);
            Gamer2BlobCounterPosition = new Vector2(CountersBackgroundGamer2.Position.X + 80, CountersBackgroundGamer2.Position.Y + 35);

            Fireball gamer1BallOne = new Fireball();
            gamer1BallOne.LoadContent(content, "Ball");
            gamer1BallOne._fireBall_Life = ScreenManager.BulletLife;
            GamerOneBullets.Add(gamer1BallOne);
            // Only this first ball's pixels are read. The other balls load the same asset and
            // share the mask.
            ballTextureData = new Color[gamer1BallOne.mSpriteTexture.Width * gamer1BallOne.mSpriteTexture.Height];
            gamer1BallOne.mSpriteTexture.GetData(ballTextureData);

            Fireball gamer1BallTwo = new Fireball();
            gamer1BallTwo.LoadContent(content, "Ball");
            gamer1BallTwo._fireBall_Life = ScreenManager.BulletLife;
            GamerOneBullets.Add(gamer1BallTwo);

            Fireball gamer2BallOne = new Fireball();
            gamer2BallOne.LoadContent(content, "Ball");
            gamer2BallOne._fireBall_Life = ScreenManager.BulletLife;
            GamerTwoBullets.Add(gamer2BallOne);

            Fireball gamer2BallTwo = new Fireball();
            gamer2BallTwo.LoadContent(content, "Ball");
            gamer2BallTwo._fireBall_Life = ScreenManager.BulletLife;
            GamerTwoBullets.Add(gamer2BallTwo);

            // Marks the presence of every signed-in gamer as Paused, with value 4.
            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                signedInGamer.Presence.PresenceMode = GamerPresenceMode.Paused;
                signedInGamer.Presence.PresenceValue = 4;
            }

            // The obstacle and turrets never move and Update never updates them, so this is their
            // only Update call.
            Obstacles.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            Turret1.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            Turret2.Update(new GameTime(), Vector2.Zero, Vector2.Zero);

            // Each turret waits a full respawn interval before its first shot.
            Turret1MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
            Turret2MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;

            // First player transforms and boxes. Both move checks test against the other player's
            // box, so these must exist before the first move.
            GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                        Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0.0f));
            GamerOneRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerOneTransform);

            GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                        Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0.0f));
            GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerTwoTransform);
        }

        #endregion

        #region UNLOAD CONTENT
        /// <summary>
        /// Frees everything loaded through this screen's ContentManager, then the two profile
        /// textures that were made outside it.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
            // The profile pictures were made from streams, outside the content manager.
            if (Gamer1Thumbnail != null)
                Gamer1Thumbnail.mSpriteTexture.Dispose();
            if (Gamer2Thumbnail != null)
                Gamer2Thumbnail.mSpriteTexture.Dispose();
        }
        #endregion

        #region UPDATE
        /// <summary>
        /// Runs one frame of the round. While active, it reads the pads, handles the end of the
        /// round, stealth, disconnects and the vibration countdown. It then moves and aims Gamer1
        /// and then Gamer2, resolves blobs, player fire and turret fire, and turns the turrets.
        /// When inactive and paused, it only refreshes the pad states.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // this is vital
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player2GamePadState = GamePad.GetState(subordinatePlayer);

                // After the round ends nothing moves or fires. A or B on either pad leaves the
                // screen; only the current state is checked, so holding the button works.
                if (currentGameState == GameState.OverAndOut)
                {
                    if ((player1GamePadState.IsButtonDown(Buttons.B)) ||
                        (player2GamePadState.IsButtonDown(Buttons.B)) ||
                        (player1GamePadState.IsButtonDown(Buttons.A)) || 
                        (player2GamePadState.IsButtonDown(Buttons.A)))
                    {
                        moveOnToNextScreen();
                    }

                    resetControllerVibration();

                    player1PreviousGamePadState = player1GamePadState;
                    player2PreviousGamePadState = player2GamePadState;
                    return;
                }

                // Counts the reduced drawing mode down by one each active update.
                if (StealthCounter > 0)
                    StealthCounter--;

                // Only a fresh press counts, because the previous state must show Y up. Holding Y
                // does not keep extending the mode.
                if ((player1GamePadState.IsButtonDown(Buttons.Y) && player1PreviousGamePadState.IsButtonUp(Buttons.Y)) ||
                    (player2GamePadState.IsButtonDown(Buttons.Y) && player2PreviousGamePadState.IsButtonUp(Buttons.Y)))
                    StealthCounter = 120;

                // If either pad loses its connection, the game pauses and the cause is flagged on
                // ScreenManager. Returning here skips saving the previous pad states.
                if (!player1GamePadState.IsConnected || !player2GamePadState.IsConnected)
                {
                    {
                        isGamePaused = true;

                        resetControllerVibration();              
                        // otherwise tell the GameScreen to pause
                        ScreenManager.ThrownoutBecauseOfControllerDisconnect = true;
                        ScreenManager.AddScreen(new PauseMenu());
                        return;
                    }
                }

                // Vibration started by a hit lasts 10 active updates. Another hit during that time
                // does not restart the count.
                if (isControllerVibrating)
                {
                    vibrationCounter--;
                    if (vibrationCounter.Equals(0))
                    {
                        resetControllerVibration();
                    }
                }

                // Reload waits count down once per active update and stop at 0.
                if (reloadTime > 0)
                    reloadTime--;

                if (gun2reloadTime > 0)
                    gun2reloadTime--;

                // Cleared so that Gamer1's aim check uses no offset unless a move is accepted
                // below.
                positionVector = new Vector2(0, 0);

                // Any non-zero left stick value moves Gamer1. Apart from whatever GamePad.GetState
                // applies, there is no dead zone here.
                if ((player1GamePadState.ThumbSticks.Left.Y != 0) || (player1GamePadState.ThumbSticks.Left.X != 0))
                {
                    //Set this guys forward vector equal to his orientation
                    float angle = (float)Math.Atan2(player1GamePadState.ThumbSticks.Left.Y, -player1GamePadState.ThumbSticks.Left.X);
                    // The direction is the unit vector of (-X, Y) from the stick. It is subtracted
                    // from the position below, which gives a screen move of (+X, -Y). Example:
                    // stick full right (1, 0) gives angle pi and direction (-1, 0), so the
                    // position grows by GamerMoveSpeed in X.
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

                    float angleBeforeMove = Gamer1Angle;

                    //His turret points at the angle of the movement
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Left.Y, player1GamePadState.ThumbSticks.Left.X);
                    // Apply some speed
                    positionVector = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;

                    // The candidate position is tested before moving. A refused move leaves Gamer1
                    // where it is and restores the previous facing.
                    if (goNoGoDecisionGamer1(Gamer1.Position - positionVector))
                    {
                        Gamer1.Position -= (positionVector);
                        // The clamp to the title-safe area happens after the check, so the clamped
                        // position itself is not tested again.
                        Gamer1.Position.X = MathHelper.Clamp(Gamer1.Position.X, vp.TitleSafeArea.Left, vp.TitleSafeArea.Right);
                        Gamer1.Position.Y = MathHelper.Clamp(Gamer1.Position.Y, vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);

                        // Transform and box are refreshed so that hits and Gamer2's move check see
                        // the new position.
                        GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                                            Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0.0f));
                        GamerOneRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerOneTransform);
                    }
                    else
                    {
                        Gamer1Angle = angleBeforeMove;
                        // Zeroed so the aim check below does not add the offset of a refused move.
                        positionVector = new Vector2(0, 0);
                    }
                }

                // The right stick sets facing only. The new facing is kept only if the check at
                // the position plus positionVector passes.
                if ((player1GamePadState.ThumbSticks.Right.Y != 0) || (player1GamePadState.ThumbSticks.Right.X != 0))
                {
                    float angleBeforeAim = Gamer1Angle;
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Right.Y, player1GamePadState.ThumbSticks.Right.X);

                    if (!(goNoGoDecisionGamer1(new Vector2(Gamer1.Position.X + positionVector.X, Gamer1.Position.Y + positionVector.Y))))
                    {
                        Gamer1Angle = angleBeforeAim;
                    }               
                }

                // Gamer 2's aim check starts from no offset, not from Gamer 1's move.
                positionVector = new Vector2(0, 0);
                // Same steps as Gamer1's move, using Gamer2's state and tested against Gamer1's
                // box.
                if ((player2GamePadState.ThumbSticks.Left.Y != 0) || (player2GamePadState.ThumbSticks.Left.X != 0))
                {
                    //Set this guys forward vector equal to his orientation
                    float angle = (float)Math.Atan2(player2GamePadState.ThumbSticks.Left.Y, -player2GamePadState.ThumbSticks.Left.X);
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

                    //Store orientation to revert in case of invalid move
                    float angleBeforeMove = Gamer2Angle;

                    //His turret points at the angle of the movement
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Left.Y, player2GamePadState.ThumbSticks.Left.X);

                    // Apply some speed
                    positionVector = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;

                    if (goNoGoDecisionGamer2(Gamer2.Position - positionVector))
                    {
                        Gamer2.Position -= (positionVector);
                        Gamer2.Position.X = MathHelper.Clamp(Gamer2.Position.X, vp.TitleSafeArea.Left, vp.TitleSafeArea.Right);
                        Gamer2.Position.Y = MathHelper.Clamp(Gamer2.Position.Y, vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);

                        GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                                                Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0.0f));
                        GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerTwoTransform);
                    }
                    else
                    {
                        Gamer2Angle = angleBeforeMove;
                        positionVector = new Vector2(0, 0);
                    }

                }

                if ((player2GamePadState.ThumbSticks.Right.Y != 0) || (player2GamePadState.ThumbSticks.Right.X != 0))
                {
                    float angleBeforeAim = Gamer2Angle;
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Right.Y, player2GamePadState.ThumbSticks.Right.X);

                    if (!(goNoGoDecisionGamer2(new Vector2(Gamer2.Position.X + positionVector.X, Gamer2.Position.Y + positionVector.Y))))
                    {
                        Gamer2Angle = angleBeforeAim;
                    }
                }

                // Holding the right shoulder with no blob in flight throws one if any are left.
                // With a blob already in flight, the else branch advances it whether or not the
                // button is held.
                if ((player1GamePadState.IsButtonDown(Buttons.RightShoulder)) && (!BlobDroppedGamer1))
                {
                    if (!BlobsInHandGamer1.Equals(0))
                    {
                        BlobDroppedGamer1 = true;
                        BlobsInHandGamer1--;
                        // The blob travels along the facing. A life of 500 is handed to the
                        // Fireball before it is fired.
                        Vector2 motion = new Vector2((float)Math.Cos(Gamer1Angle), (float)Math.Sin(Gamer1Angle));
                        BlobGamer1._fireBall_Life = 500;
                        BlobGamer1.Fire(Gamer1.Position, BlobSpeed, motion);
                    }
                }
                else if (BlobDroppedGamer1)
                {

                    BlobGamer1.Update(gameTime);
                    // Once the Fireball reports the blob as no longer visible, the blob bursts
                    // where it stopped.
                    if (!BlobGamer1.Visible)
                    {

                        AudioManager.PlaySound("BlobBurst");

                        BlobDroppedGamer1 = false;
                        // The splash sprite is placed 200 up and left of the blob, and the
                        // particles at the blob plus (15, 0). Example: a blob at (500, 300) puts
                        // the sprite at (300, 100) and the particles at (515, 300).
                        BlobSplash.Position = new Vector2(BlobGamer1.Position.X - 200, BlobGamer1.Position.Y - 200);
                        splashPosition = BlobSplash.Position + new Vector2(215, 200);
                        ScreenManager.mercuryEffectBlobExplosion.Trigger(splashPosition);    
                        ScreenManager.MercuryParticleFired = true;
                        // Updated here, after positioning and before its Size is read for the hit
                        // test.
                        BlobSplash.Update(gameTime, Vector2.Zero, Vector2.Zero);

                        // A splash damages only the opponent, using a rectangle test, and is worth
                        // four paint ball hits. Example: with a SplashIncrement of 5, a splash
                        // adds 20.
                        if (BlobSplash.Size.Intersects(GamerTwoRectangle))
                        {
                            Gamer2HitLevel += ScreenManager.SplashIncrement * 4;

                            if (Gamer2HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer1.Position, 0);
                            }
                        }
                    }
                }

                // Same throw and burst steps for Gamer2, with the splash damaging Gamer1.
                if ((player2GamePadState.IsButtonDown(Buttons.RightShoulder)) && (!BlobDroppedGamer2))
                {

                    if (!BlobsInHandGamer2.Equals(0))
                    {
                        BlobDroppedGamer2 = true;
                        BlobsInHandGamer2--;
                        Vector2 motion = new Vector2((float)Math.Cos(Gamer2Angle), (float)Math.Sin(Gamer2Angle));
                        BlobGamer2._fireBall_Life = 500;
                        BlobGamer2.Fire(Gamer2.Position, BlobSpeed, motion);
                    }
                }
                else if (BlobDroppedGamer2)
                {

                    BlobGamer2.Update(gameTime);
                    if (!BlobGamer2.Visible)
                    {

                        AudioManager.PlaySound("BlobBurst");

                        BlobDroppedGamer2 = false;
                        BlobSplash.Position = new Vector2(BlobGamer2.Position.X - 200, BlobGamer2.Position.Y - 200);
                        splashPosition = BlobSplash.Position + new Vector2(215, 200);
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

                // Player fire runs before turret fire, so a player ball that switches a turret on
                // lets that turret act in the same update.
                updateGamer1Firing(gameTime);
                updateGamer2Firing(gameTime);

                if (turret1IsActive)
                    updateTurret1Firing(gameTime);
                if (turret2IsActive)
                    updateTurret2Firing(gameTime);

                // The turrets turn toward their target on every update, even while inactive, so
                // they are already facing it when they start firing.
                turret1Angle = HelperClass.TurnToFace(Turret1.Position, (turret1Enemy == 1) ? Gamer1.Position : Gamer2.Position,
                    turret1Angle, TURRETTURNSPEED);

                turret2Angle = HelperClass.TurnToFace(Turret2.Position, (turret2Enemy == 1) ? Gamer1.Position : Gamer2.Position,
                    turret2Angle, TURRETTURNSPEED);

                // Saved last so the next update can detect a fresh Y press.
                player1PreviousGamePadState = player1GamePadState;
                player2PreviousGamePadState = player2GamePadState;

                // Advances the shared audio engine once per active update.
                AudioManager.audioEngine.Update();
                return;
            }

            // While another screen is on top, copying the current state into the previous one
            // stops a button held at the moment of resuming from counting as a fresh press.
            if (isGamePaused)
            {
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player1PreviousGamePadState = player1GamePadState;
                player2GamePadState = GamePad.GetState(subordinatePlayer);
                player2PreviousGamePadState = player2GamePadState;
            }
        }

        /// <summary>
        /// Advances Gamer1's balls and resolves their hits, then handles the fire trigger. Each
        /// visible ball is tested in order against Gamer2, the obstacle and then each turret, and
        /// only the first overlapping rectangle is handled.
        /// </summary>
        private void updateGamer1Firing(GameTime theGameTime)
        {
            foreach (Fireball fireBall in GamerOneBullets)
            {
                if (fireBall.Visible)
                {
                    // Moved first so the tests below see its new position.
                    fireBall.Update(theGameTime);

                    // Translation only, to match the obstacle transform used in the pixel test.
                    Matrix ballTransform = Matrix.CreateTranslation(new Vector3(fireBall.Position, 0.0f));
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height), ballTransform);

                    // A hit on Gamer2 uses a rectangle test only. It vibrates Gamer2's pad and
                    // adds one SplashIncrement.
                    if (fireBall.Size.Intersects(GamerTwoRectangle))
                    {
                        isControllerVibrating = true;
                        GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);
                        Gamer2HitLevel += ScreenManager.SplashIncrement;
                        if (Gamer2HitLevel >= 100)
                        {
                            manageOverAndOutProcedure(Gamer1.Position, 0);
                        }

                        fireBall.Visible = false;

                        AudioManager.PlaySound("GamerHit");
                        ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                        ScreenManager.MercuryParticleFired = true;
                    }

                       else if (fireBall.Size.Intersects(ObstacleRectangle))
                        {
                        
                            // Inside the obstacle's box, the ball stops only when opaque pixels
                            // overlap. A near miss keeps flying and skips the turret tests for
                            // this update.
                            if (HelperClass.IntersectPixels(ballTransform, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height, ballTextureData,
                                ObstacleTransform, Obstacles.mSpriteTexture.Width, Obstacles.mSpriteTexture.Height, ObstacleTextureData))
                            {
                            fireBall.Visible = false;
                        }
                    }
                    else if (fireBall.Size.Intersects(Turret1Rectangle))
                    {
                        // Hitting a turret switches it on and points it at Gamer2, the shooter's
                        // opponent.
                        fireBall.Visible = false;

                        turret1IsActive = true;
                        turret1Enemy = 2;

                        ScreenManager.mercuryEffectMagicTrail.Trigger(Turret1.Position);
                        ScreenManager.MercuryParticleFired = true;

                        AudioManager.PlaySound("TurretHit");
                    }
                    else if (fireBall.Size.Intersects(Turret2Rectangle))
                    {
                        fireBall.Visible = false;

                        turret2IsActive = true;
                        turret2Enemy = 2;

                        ScreenManager.mercuryEffectMagicTrail.Trigger(Turret2.Position);
                        ScreenManager.MercuryParticleFired = true;

                        AudioManager.PlaySound("TurretHit");
                    }

                }
            }

            // With the trigger held, Gamer1 fires when stock is left, the wait is over and a
            // pooled ball is free. At zero stock, the same held trigger starts a 150-update reload
            // and refills the stock at once.
            if (player1GamePadState.IsButtonDown(Buttons.RightTrigger))
            {
                if (PaintBallCountGamer1 > 0)
                {
                    if (reloadTime.Equals(0) && GamerOneBullets.Exists(ball => !ball.Visible))
                    {
                        PaintBallCountGamer1--;
                        ShootBullet(Gamer1, ref GamerOneBullets, Gamer1Angle);
                        // 15 updates between shots, so a held trigger fires no more than once
                        // every 15 active updates.
                        reloadTime = 15;
                    }
                }
                else if (PaintBallCountGamer1 == 0)
                {
                    // The stock refills at once, but reloadTime blocks firing until the count of
                    // 150 reaches 0.
                    reloadTime = 150;
                    AudioManager.PlaySound("GunReload");
                    PaintBallCountGamer1 = ScreenManager.PaintBallCount;
                }
            }
        }

        /// <summary>
        /// Same as Gamer1's firing but for Gamer2. Its balls hit Gamer1, the obstacle or a turret,
        /// and a turret they hit is pointed at Gamer1.
        /// </summary>
        private void updateGamer2Firing(GameTime theGameTime)
        {
            foreach (Fireball fireBall in GamerTwoBullets)
            {
                if (fireBall.Visible)
                {
                    fireBall.Update(theGameTime);

                    Matrix ballTransform = Matrix.CreateTranslation(new Vector3(fireBall.Position, 0.0f));
                   
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height), ballTransform);

                    if (fireBall.Size.Intersects(GamerOneRectangle))
                    {
                        isControllerVibrating = true;
                        GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);
                        Gamer1HitLevel += ScreenManager.SplashIncrement;
                        if (Gamer1HitLevel >= 100)
                        {
                            manageOverAndOutProcedure(Gamer2.Position, 1);
                        }
                        fireBall.Visible = false;

                        AudioManager.PlaySound("GamerHit");
                        ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                        ScreenManager.MercuryParticleFired = true;
                    }
                else if (fireBall.Size.Intersects(ObstacleRectangle))
                {
                    // Same pixel-level obstacle test as for Gamer1.
                    if (HelperClass.IntersectPixels(ballTransform, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height, ballTextureData, ObstacleTransform, Obstacles.mSpriteTexture.Width, Obstacles.mSpriteTexture.Height, ObstacleTextureData))
                    {
                            fireBall.Visible = false;
                        }
                    }
                    else if (fireBall.Size.Intersects(Turret1Rectangle))
                    {
                        fireBall.Visible = false;

                        turret1IsActive = true;
                        turret1Enemy = 1;

                        ScreenManager.mercuryEffectMagicTrail.Trigger(Turret1.Position);
                        ScreenManager.MercuryParticleFired = true;

                        AudioManager.PlaySound("TurretHit");
                    }
                    else if (fireBall.Size.Intersects(Turret2Rectangle))
                    {
                        fireBall.Visible = false;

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
                    // Gamer2 has its own wait, gun2reloadTime, so the two players' fire rates are
                    // independent.
                    if (gun2reloadTime.Equals(0) && GamerTwoBullets.Exists(ball => !ball.Visible))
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
        /// Advances turret 1's ball and resolves its hits, or counts down and fires it again when
        /// it is not in flight. Unlike player balls, it ignores the turret boxes and also tests
        /// players by pixels, so it can hit either player, not only its target.
        /// </summary>
        private void updateTurret1Firing(GameTime theGameTime)
        {
            foreach (Fireball fireBall in Turret1Balls)
            {
                if (fireBall.Visible)
                {
                    bool hit = false;

                    fireBall.Update(theGameTime);

                    Matrix ballTransform = Matrix.CreateTranslation(new Vector3(fireBall.Position, 0.0f));
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height), ballTransform);

                    // The obstacle is tested first. Inside the obstacle's box the player tests are
                    // skipped for this update, even when the pixels miss.
                    if (fireBall.Size.Intersects(ObstacleRectangle))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height, ballTextureData,
                            ObstacleTransform, Obstacles.mSpriteTexture.Width, Obstacles.mSpriteTexture.Height, ObstacleTextureData))
                        {
                            fireBall.Visible = false;
                        }

                    }
                    else if (fireBall.Size.Intersects(GamerOneRectangle))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height, ballTextureData,
                            GamerOneTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            // hit gathers the steps shared by both player cases below: the sound
                            // and removing the ball.
                            hit = true;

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
                    else if (fireBall.Size.Intersects(GamerTwoRectangle) && HelperClass.IntersectPixels(ballTransform, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height, ballTextureData,
                        GamerTwoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                    {
                        hit = true;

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

                    // The ball vanishes only on a player hit or an obstacle pixel hit. Otherwise
                    // it keeps flying until the Fireball ends it.
                    if (hit)
                    {
                        AudioManager.PlaySound("GamerHit");
                        isControllerVibrating = true;
                        fireBall.Visible = false;
                    }
                }
                else
                {
                    // A new shot waits until the interval counts down to 0, counted once per
                    // update while the ball is away. Example: with an interval of 3, the invisible
                    // ball is seen at 3, 2 and 1, and the turret fires on the fourth such update.
                    if (Turret1MissileRespawnInterval.Equals(0))
                    {
                        fireBall.Visible = true;
                        // Turret balls get a life of 700, longer than the 500 given to blobs.
                        fireBall._fireBall_Life = 700;
                        Vector2 motion = new Vector2((float)Math.Cos(turret1Angle), (float)Math.Sin(turret1Angle));
                        // Fired from the turret's pivot along its current angle.
                        fireBall.Fire(Turret1.Position, ScreenManager.TurretBallShootingSpeed, motion);
                        Turret1MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
                    }
                    else
                    {
                        // Reached only when the interval is not 0, so this lowers it by one.
                        Turret1MissileRespawnInterval = Turret1MissileRespawnInterval.Equals(0) ? 0 : Turret1MissileRespawnInterval -= 1;
                    }
                }
            }
        }

        /// <summary>
        /// Same as updateTurret1Firing, but for turret 2 with its own ball, angle and interval.
        /// </summary>
        private void updateTurret2Firing(GameTime theGameTime)
        {
            foreach (Fireball fireBall in Turret2Balls)
            {
                if (fireBall.Visible)
                {
                    bool hit = false;

                    fireBall.Update(theGameTime);

                    Matrix ballTransform = Matrix.CreateTranslation(new Vector3(fireBall.Position, 0.0f));
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height), ballTransform);

                    if (fireBall.Size.Intersects(ObstacleRectangle))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height, ballTextureData,
                            ObstacleTransform, Obstacles.mSpriteTexture.Width, Obstacles.mSpriteTexture.Height, ObstacleTextureData))
                        {
                            fireBall.Visible = false;
                        }

                    }
                    else if (fireBall.Size.Intersects(GamerOneRectangle))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height, ballTextureData,
                            GamerOneTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hit = true;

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
                    else if (fireBall.Size.Intersects(GamerTwoRectangle) && HelperClass.IntersectPixels(ballTransform, fireBall.mSpriteTexture.Width, fireBall.mSpriteTexture.Height, ballTextureData,
                        GamerTwoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                    {
                        hit = true;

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

                    if (hit)
                    {
                        AudioManager.PlaySound("GamerHit");
                        isControllerVibrating = true;
                        fireBall.Visible = false;
                    }
                }
                else
                {
                    if (Turret2MissileRespawnInterval.Equals(0))
                    {
                        fireBall.Visible = true;
                        fireBall._fireBall_Life = 700;
                        Vector2 motion = new Vector2((float)Math.Cos(turret2Angle), (float)Math.Sin(turret2Angle));
                        fireBall.Fire(Turret2.Position, ScreenManager.TurretBallShootingSpeed, motion);
                        Turret2MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
                    }
                    else
                    {
                        Turret2MissileRespawnInterval = Turret2MissileRespawnInterval.Equals(0) ? 0 : Turret2MissileRespawnInterval -= 1;
                    }
                }
            }
        }

        /// <summary>
        /// Scores the winner (0 for Gamer1, anything else for Gamer2) and records LevelWinner. It
        /// then plays effects and sound, switches to OverAndOut, stops blobs, turrets and
        /// vibration, and shows the winner's gamertag. If no gamer is signed in on the winning pad,
        /// the tag shown is empty.
        /// </summary>
        private void manageOverAndOutProcedure(Vector2 triggerPosition, int winningGamer)
        {
            // A chapter ends once: a later hit in the same update does not score it again.
            if (currentGameState == GameState.OverAndOut)
                return;
            SignedInGamer winningGamerObject = null;
            string winningGamerTag = String.Empty;
            if (winningGamer == 0)
            {
                ScreenManager.Gamer1Score++;
                ScreenManager.LevelWinner = 0; // Mercy ain't happening on this level, going out with a bang!

                // Looks up the winner's signed-in gamer by pad. The result is null when nobody is
                // signed in there.
                winningGamerObject = Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[0]];
            }
            else
            {
                ScreenManager.Gamer2Score++;
                ScreenManager.LevelWinner = 1;      // Mercy ain't happening on this level, going out with a bang!

                winningGamerObject = Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[1]];
            }

            // Rebuilt so the score line shows the new score straight away.
            gamerScores = ScreenManager.Gamer1Score.ToString() + " : " + ScreenManager.Gamer2Score.ToString();

            ScreenManager.mercuryEffectStarTrail.Trigger(triggerPosition);
            ScreenManager.MercuryParticleFired = true;

            // Set the cue name and Play()
            AudioManager.PlaySound("Applause");

            currentGameState = GameState.OverAndOut;

            // Clearing these stops blob updates and drawing, so no burst happens later.
            BlobDroppedGamer1 = false;
            BlobDroppedGamer2 = false;

            if (winningGamerObject != null)
                winningGamerTag = winningGamerObject.Gamertag;

            resetControllerVibration();

            turret1IsActive = false;
            turret2IsActive = false;

            // Player hits can still be processed after this call in the same update. With a
            // strength of zero, their SetVibration calls set zero vibration.
            currentVibration = 0;
            resetControllerVibration();
            ScreenManager.PopUpInformation("Level winner: " + winningGamerTag);
        }

        /// <summary>
        /// Fires the first ball in the pool that is not visible, and does nothing when all are in
        /// flight. The ball starts at the gamer position offset by
        /// ScreenManager.diffBetweenNozzleAgent rotated by the angle, and moves along (cos, sin) of
        /// that angle; an angle of 0 gives (1, 0), straight right.
        /// </summary>
        private void ShootBullet(Sprite Gamer, ref List<Fireball> GamerBullets,float GamerAngle)
        {
                Vector2 motion = new Vector2((float)Math.Cos(GamerAngle), (float)Math.Sin(GamerAngle));
                foreach (Fireball bullet in GamerBullets)
                {
                    if (!bullet.Visible)
                    {
                        bullet.Fire(HelperClass.RotatePosDiffAroundCenter(Gamer.Position, ScreenManager.diffBetweenNozzleAgent,GamerAngle), ScreenManager.GamerShootingSpeed, motion);
                        break;
                    }
                }
        }

        /// <summary>
        /// Returns true when the proposed position is free. A position
        /// is refused when the player's mask overlaps the obstacle pixels or the other player's
        /// mask. AlterEgo is used as a scratch sprite, so its Position is overwritten on every
        /// call.
        /// </summary>
        private bool goNoGoDecisionGamer1(Vector2 newPosition)
        {
            bool isPermittedMove = true;
            AlterEgo.Position = newPosition;
            // Translation only. Facing is ignored, so the result depends on the position alone.
            Matrix changedGamer1Transform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) * 
                                        Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0.0f));
            Rectangle gamer1Rectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), changedGamer1Transform);

            // The box test comes first so the more costly pixel test runs only when the boxes
            // overlap.
            if (gamer1Rectangle.Intersects(ObstacleRectangle) && (HelperClass.IntersectPixels(changedGamer1Transform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData, ObstacleTransform, Obstacles.mSpriteTexture.Width, Obstacles.mSpriteTexture.Height, ObstacleTextureData)))
            {
                isPermittedMove = false;
            }
            
            // The other player's mask is the same AlterEgo pixel data, placed at the other
            // player's current transform.
            if (gamer1Rectangle.Intersects(GamerTwoRectangle) && (HelperClass.IntersectPixels(changedGamer1Transform, Gamer1.mSpriteTexture.Width, Gamer1.mSpriteTexture.Height, GamerOneTextureData, GamerTwoTransform, Gamer2.mSpriteTexture.Width, Gamer2.mSpriteTexture.Height, GamerOneTextureData)))
            {
                isPermittedMove = false;
            }

            return isPermittedMove;
        }

        /// <summary>
        /// Does for Gamer2 what goNoGoDecisionGamer1 does for Gamer1. It refuses a move on obstacle
        /// pixels or on overlap with Gamer1's current mask, and it also overwrites
        /// AlterEgo.Position.
        /// </summary>
        private bool goNoGoDecisionGamer2(Vector2 newPosition)
        {
            bool isPermittedMove = true;
            AlterEgo.Position = newPosition;
            Matrix changedGamer2Transform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                                        Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0.0f));
            Rectangle gamer2Rectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), changedGamer2Transform);

            if (gamer2Rectangle.Intersects(ObstacleRectangle) && (HelperClass.IntersectPixels(changedGamer2Transform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData, ObstacleTransform, Obstacles.mSpriteTexture.Width, Obstacles.mSpriteTexture.Height, ObstacleTextureData)))
            {
                isPermittedMove = false;
            }

            if (gamer2Rectangle.Intersects(GamerOneRectangle) && (HelperClass.IntersectPixels(changedGamer2Transform, Gamer2.mSpriteTexture.Width, Gamer2.mSpriteTexture.Height, GamerOneTextureData, GamerOneTransform, Gamer1.mSpriteTexture.Width, Gamer1.mSpriteTexture.Height, GamerOneTextureData)))
            {
                isPermittedMove = false;
            }

            return isPermittedMove;
        }
        #endregion

        #region DRAW
        /// <summary>
        /// While StealthCounter is above 0, only blobs, all balls, thumbnails, the score and the
        /// counters are drawn. Background, players, crosshairs, splash bars and turrets are left
        /// out. Otherwise DrawNormal draws the full scene.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (StealthCounter <= 0)
            {
                DrawNormal(gameTime);
                return;
            }
            spriteBatch.Begin();

            if (BlobDroppedGamer1)
            {
                spriteBatch.Draw(BlobGamer1.mSpriteTexture, BlobGamer1.Position, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }
            if (BlobDroppedGamer2)
            {
                spriteBatch.Draw(BlobGamer2.mSpriteTexture, BlobGamer2.Position, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }

            foreach (Fireball fbturret1 in Turret1Balls)
            {
                fbturret1.Draw(spriteBatch);
            }

            foreach (Fireball fbturret2 in Turret2Balls)
            {
                fbturret2.Draw(spriteBatch);
            }

            foreach (Fireball fbGamer1 in GamerOneBullets)
            {
                fbGamer1.Draw(spriteBatch);
            }

            foreach (Fireball fbGamer2 in GamerTwoBullets)
            {
                fbGamer2.Draw(spriteBatch);
            }

            // display gamer thumbnails
            if (Gamer1Thumbnail != null)
                spriteBatch.Draw(Gamer1Thumbnail.mSpriteTexture, gamer1ThumbnailRectangle, Color.White);

            if (Gamer2Thumbnail != null)
                spriteBatch.Draw(Gamer2Thumbnail.mSpriteTexture, gamer2ThumbnailRectangle, Color.White);

            // The score string is drawn at a fixed x of 600 on the top row of the title-safe area.
            spriteBatch.DrawString(ScreenManager.Font, gamerScores, new Vector2(600, vp.TitleSafeArea.Top), Color.White);

            CountersBackgroundGamer1.Draw(spriteBatch);
            // Counters are drawn at 0.4 scale over their backgrounds.
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer1.ToString(), Gamer1PaintBallCounterPosition, Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, BlobsInHandGamer1.ToString(), Gamer1BlobCounterPosition, Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);

            CountersBackgroundGamer2.Draw(spriteBatch);
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer2.ToString(), Gamer2PaintBallCounterPosition, Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, BlobsInHandGamer2.ToString(), Gamer2BlobCounterPosition, Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            spriteBatch.End();

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// Draws the whole scene in one sprite batch, back to front. The order is background,
        /// blobs, each player's balls under that player, the players, splash bars, turret balls,
        /// turrets, and then counters, score and thumbnails on top. It fades to black during
        /// transitions.
        /// </summary>
        public void DrawNormal(GameTime gameTime)
        {
            // Draw levelPicture
            spriteBatch.Begin();
            SceneBackground.Draw(spriteBatch);

                if (BlobDroppedGamer1)
                {
                spriteBatch.Draw(BlobGamer1.mSpriteTexture, BlobGamer1.Position, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                }
                if (BlobDroppedGamer2)
                {
                spriteBatch.Draw(BlobGamer2.mSpriteTexture, BlobGamer2.Position, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                }


                foreach (Fireball fbGamer1 in GamerOneBullets)
            {
                   fbGamer1.Draw(spriteBatch);
            }

            // The crosshair is drawn unrotated and the player sprite is rotated by its facing,
            // both around Gamer1Origin.
            spriteBatch.Draw(Gamer1Crosshair.mSpriteTexture, Gamer1.Position, null, Color.White, 0, Gamer1Origin, 1, SpriteEffects.None, 0);
            spriteBatch.Draw(Gamer1.mSpriteTexture, Gamer1.Position, null, Color.White, Gamer1Angle, Gamer1Origin, 1, SpriteEffects.None, 0);

            foreach (Fireball fbGamer2 in GamerTwoBullets)
            {
                   fbGamer2.Draw(spriteBatch);
            }

            spriteBatch.Draw(Gamer2Crosshair.mSpriteTexture, Gamer2.Position, null, Color.White, 0, Gamer2Origin, 1, SpriteEffects.None, 0);
            spriteBatch.Draw(Gamer2.mSpriteTexture, Gamer2.Position, null, Color.White, Gamer2Angle, Gamer2Origin, 1, SpriteEffects.None, 0);

            {
                // The bar sits 30 pixels left of and 60 pixels above the player. The fill
                // rectangle's width is the hit level, so 40 damage shows 40 pixels of colour.
                Vector2 BarLocation = new Vector2(Gamer1.Position.X - 30, Gamer1.Position.Y - 60);
                spriteBatch.Draw(SplashBar.mSpriteTexture, BarLocation, Color.White);

                spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)BarLocation.X, (int)BarLocation.Y,
                    Gamer1HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

                BarLocation = new Vector2(Gamer2.Position.X - 30, Gamer2.Position.Y - 60);
                spriteBatch.Draw(SplashBar.mSpriteTexture, BarLocation, Color.White);

                spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)BarLocation.X, (int)BarLocation.Y,
                    Gamer2HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

                // Draw the bullets
                foreach (Fireball fbturret1 in Turret1Balls)
                {
                    fbturret1.Draw(spriteBatch);
                }

                foreach (Fireball fbturret2 in Turret2Balls)
                {
                    fbturret2.Draw(spriteBatch);
                }
                
                // Turrets are drawn rotated around their 37-pixel pivot by the same angle they aim
                // with.
                spriteBatch.Draw(Turret1.mSpriteTexture, Turret1.Position, null, Color.White, turret1Angle, Turret1Origin, 1, SpriteEffects.None, 0);
                spriteBatch.Draw(Turret2.mSpriteTexture, Turret2.Position, null, Color.White, turret2Angle, Turret2Origin, 1, SpriteEffects.None, 0);

                CountersBackgroundGamer1.Draw(spriteBatch);
                spriteBatch.DrawString(spriteFont, PaintBallCountGamer1.ToString(), Gamer1PaintBallCounterPosition, Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None,0);
                spriteBatch.DrawString(spriteFont, BlobsInHandGamer1.ToString(), Gamer1BlobCounterPosition, Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);

                CountersBackgroundGamer2.Draw(spriteBatch);
                spriteBatch.DrawString(spriteFont, PaintBallCountGamer2.ToString(), Gamer2PaintBallCounterPosition, Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
                spriteBatch.DrawString(spriteFont, BlobsInHandGamer2.ToString(), Gamer2BlobCounterPosition, Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
                
                spriteBatch.DrawString(ScreenManager.Font, gamerScores, new Vector2(600, vp.TitleSafeArea.Top), Color.White);

                if (Gamer1Thumbnail != null)
                    spriteBatch.Draw(Gamer1Thumbnail.mSpriteTexture, gamer1ThumbnailRectangle, Color.White);

                if (Gamer2Thumbnail != null)
                    spriteBatch.Draw(Gamer2Thumbnail.mSpriteTexture, gamer2ThumbnailRectangle, Color.White);

                spriteBatch.End();

                if (TransitionPosition > 0)
                    ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }

        }
        #endregion

        #region UTILITY FUNCTION
        /// <summary>
        /// Stops both pads, clears the vibration flag and restores the 10-update countdown. Calling
        /// it again has no further effect.
        /// </summary>
        private void resetControllerVibration()
        {
            GamePad.SetVibration(controllingPlayer, 0f, 0f);
            GamePad.SetVibration(subordinatePlayer, 0f, 0f);

            isControllerVibrating = false;
            vibrationCounter = 10;
        }

        /// <summary>
        /// Stops vibration, tells ScreenManager the level has ended and removes this screen.
        /// </summary>
        private void moveOnToNextScreen()
        {
            resetControllerVibration();
            ScreenManager.LevelEnded = true;
            ExitScreen(); 
        }
        #endregion
    }
}
