#region File Description
//-----------------------------------------------------------------------------
// Level5.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements

using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

#endregion

namespace PaintBoll2
{
    /// <summary>
    /// Level5 the main game screen with two controllers for 2-player-play.
    /// </summary>
    public class Level5 : GameScreen
    {
        #region Fields and Constants

        private Random random = new Random();

        /// <summary>
        /// Maximum turn step handed to HelperClass.TurnToFace on every active update, so the turret
        /// swings toward its target over several updates instead of snapping to it.
        /// </summary>
        const float TURRETTURNSPEED = .25f;

        // Animating sprites
        Sprite AlterEgo;
        Sprite CountersBackgroundGamer1;
        Sprite CountersBackgroundGamer2;
        /// <summary>
        /// Drawn unrotated at Gamer1's position with Gamer1Origin as pivot, so only the gamer
        /// sprite on top of it turns with Gamer1Angle.
        /// </summary>
        Sprite Gamer1Crosshair;
        Sprite Gamer2Crosshair;
        /// <summary>
        /// Gamer1.Position is the authoritative centre of player one; movement, collision
        /// transforms, blob throws, bullet nozzles and the splash bar all derive from it.
        /// </summary>
        Sprite Gamer1;
        Sprite Gamer2;
        /// <summary>
        /// Drawn rotated by turret1Angle around Turret1Origin; its Position is also the launch
        /// point for the turret's ball.
        /// </summary>
        Sprite Turret1;
        /// <summary>
        /// One splash sprite is shared by both gamers' blobs; it is moved to each burst point just
        /// before its Size is tested against the opponent.
        /// </summary>
        Sprite BlobSplash;
        /// <summary>
        /// SplashBar is the empty bar frame; SplashColor is stretched over it to a width equal to
        /// the gamer's hit level.
        /// </summary>
        Sprite SplashBar;
        Sprite SplashColor;
        Sprite SceneBackground;
        /// <summary>
        /// Built from the profile picture stream rather than the content manager, so UnloadContent
        /// disposes it separately; stays null when no gamer is signed in on that controller.
        /// </summary>
        Sprite Gamer1Thumbnail;
        Sprite Gamer2Thumbnail;
        /// <summary>
        /// Drawn after every gameplay sprite and before the score and counters, so it covers the
        /// playfield but not the HUD.
        /// </summary>
        Sprite LevelOverlay;

        /// <summary>
        /// Each gamer owns one blob; BlobDroppedGamer1 or BlobDroppedGamer2 marks it as in flight,
        /// so a gamer can have at most one blob out at a time.
        /// </summary>
        Fireball BlobGamer1;
        Fireball BlobGamer2;

        /// <summary>
        /// The railing sprites are not drawn in Draw; they only supply texture data and fixed
        /// transforms for the pixel tests in goNoGoDecisionGamer1 and goNoGoDecisionGamer2.
        /// </summary>
        Sprite RailingTopRect;
        Sprite RailingBottomRect;

        /// <summary>
        /// Pixel data of the AlterEgo texture; it serves as the collision mask for both gamers in
        /// every per-pixel test.
        /// </summary>
        Color[] GamerOneTextureData;
        /// <summary>
        /// Taken from the last gamer-one bullet; every ball here loads the same "Ball" asset, so it
        /// also serves as the mask for the turret's ball.
        /// </summary>
        Color[] ballTextureData;
        Color[] rectTopTextureData;
        Color[] rectBottomTextureData;

        /// <summary>
        /// Rotation pivot for the turret sprite: a fixed 37 pixels across and half the texture
        /// height down.
        /// </summary>
        Vector2 Turret1Origin;
        Vector2 Gamer1Origin;
        Vector2 Gamer2Origin;

        /// <summary>
        /// Half the AlterEgo texture size; every gamer transform subtracts it so that a gamer's
        /// Position is the centre of the mask rather than its corner.
        /// </summary>
        Vector2 alterEgoOrigin;

        /// <summary>
        /// The counter text sits 80 pixels right of the counter background, paintballs 10 pixels
        /// down and blobs 35 pixels down.
        /// </summary>
        Vector2 Gamer1PaintBallCounterPosition;
        Vector2 Gamer2PaintBallCounterPosition;
        Vector2 Gamer1BlobCounterPosition;
        Vector2 Gamer2BlobCounterPosition;

        SpriteBatch spriteBatch;
        Viewport vp;

        /// <summary>
        /// Bullet pools of two balls per gamer; a visible ball is in flight and ShootBullet reuses
        /// the first invisible one, so each gamer has at most two shots airborne.
        /// </summary>
        List<Fireball> GamerOneBullets = new List<Fireball>();
        List<Fireball> GamerTwoBullets = new List<Fireball>();
        /// <summary>
        /// The turret's pool holds one ball, so the turret has at most one shot in flight.
        /// </summary>
        List<Fireball> Turret1Balls = new List<Fireball>();

        /// <summary>
        /// Velocity passed to Fireball.Fire for blob throws; the throw direction comes separately
        /// from the gamer's angle.
        /// </summary>
        Vector2 BlobSpeed = new Vector2(600, 600);

        /// <summary>
        /// Axis-aligned bounding boxes of each gamer's mask; recomputed in LoadContent and whenever
        /// that gamer actually moves, and read by bullets, blobs, the turret and the other gamer's
        /// move check.
        /// </summary>
        Rectangle GamerOneRectangle = Rectangle.Empty;
        Rectangle GamerTwoRectangle = Rectangle.Empty;

        SpriteFont spriteFont;
        ContentManager content;

        Color Gamer1SplashColor = Color.LightGreen;
        Color Gamer2SplashColor = Color.LightGreen;

        // Rectangles for the colission-detection
        Rectangle Obstacle1Rectangle = new Rectangle(304, 314, 171, 180);
        /// <summary>
        /// The three railing bands tile Obstacle1Rectangle exactly: top y 314 to 329, middle 329 to
        /// 473, bottom 473 to 494 (314 + 180), all 171 wide from x 304.
        /// </summary>
        Rectangle RailingInnerRectTop = new Rectangle(304, 314, 171, 15);
        Rectangle RailingMidRect = new Rectangle(304, 329, 171, 144);
        Rectangle RailingInnerRectBottom = new Rectangle(304, 473, 171, 21);
        /// <summary>
        /// Obstacle2 has no pixel mask; any bounding-box overlap blocks movement and stops balls.
        /// </summary>
        Rectangle Obstacle2Rectangle = new Rectangle(668, 507, 69, 165);
        /// <summary>
        /// Hit box for shots at the turret; it contains Turret1's position (150, 250), spanning x
        /// 113 to 183 and y 215 to 285.
        /// </summary>
        Rectangle Turret1Rectangle = new Rectangle(113, 215, 70, 70);

        /// <summary>
        /// Stay Rectangle.Empty unless a gamer is signed in on that controller; they are only drawn
        /// when the matching thumbnail exists.
        /// </summary>
        Rectangle gamer1ThumbnailRectangle = Rectangle.Empty;
        Rectangle gamer2ThumbnailRectangle = Rectangle.Empty;

        /// <summary>
        /// Offset of the current gamer's move in this update; reset to zero before each gamer's
        /// left stick is read and reused by that gamer's right-stick check.
        /// </summary>
        Vector2 positionVector;
        /// <summary>
        /// Each pad state is fetched once per active update and shared by movement, blobs and both
        /// firing methods.
        /// </summary>
        GamePadState player1GamePadState;
        GamePadState player1PreviousGamePadState;
        GamePadState player2GamePadState;
        GamePadState player2PreviousGamePadState;
        /// <summary>
        /// Player one and player two are the first and second entries of
        /// ScreenManager.ActiveControllers, cast to PlayerIndex.
        /// </summary>
        PlayerIndex controllingPlayer;
        PlayerIndex subordinatePlayer;

        /// <summary>
        /// Decremented on each blob throw and not refilled anywhere in this screen, unlike the
        /// paintball counts.
        /// </summary>
        int BlobsInHandGamer1;
        int BlobsInHandGamer2;

        /// <summary>
        /// Decremented per shot; when a gamer pulls the trigger at zero, it is refilled to
        /// ScreenManager.PaintBallCount and a long reload starts.
        /// </summary>
        int PaintBallCountGamer1;
        int PaintBallCountGamer2;

        /// <summary>
        /// Updates left before the turret's ball may be relaunched; counts down only while the ball
        /// is not in flight and the turret is active.
        /// </summary>
        int Turret1MissileRespawnInterval;
        /// <summary>
        /// Cooldowns counted in active updates: 15 after a shot, 150 after a reload; a gamer can
        /// fire only at 0.
        /// </summary>
        int reloadTime;
        int gun2reloadTime;

        /// <summary>
        /// Hit levels grow with every hit and end the level at 100 or more; Draw also uses them
        /// directly as the splash-bar fill width in pixels.
        /// </summary>
        int Gamer1HitLevel;
        int Gamer2HitLevel;

        /// <summary>
        /// Cleared by every HandleInput call and set when a pause menu is pushed; the inactive
        /// branch of Update refreshes pad states only while it is set.
        /// </summary>
        bool isGamePaused;

        bool BlobDroppedGamer1;
        bool BlobDroppedGamer2;
        /// <summary>
        /// While vibrating, the counter falls by one per active update; at 0
        /// resetControllerVibration stops both pads and restores it to 10.
        /// </summary>
        bool isControllerVibrating;
        int vibrationCounter = 10;
        
        /// <summary>
        /// False at start; the first gamer bullet that hits Turret1Rectangle switches the turret on
        /// for the rest of the level.
        /// </summary>
        bool turret1IsActive;

        /// <summary>
        /// 1 aims the turret at Gamer1, any other value at Gamer2; a hit by a gamer's bullet sets
        /// it to the other gamer.
        /// </summary>
        int turret1Enemy = 1;

        /// <summary>
        /// Strength used for every hit rumble; set to 0 at level end so later SetVibration calls in
        /// the same update do not rumble.
        /// </summary>
        float currentVibration = 0.15f;

        /// <summary>
        /// Facing angles in radians in screen space (Y grows downward); 0 faces right.
        /// </summary>
        float Gamer1Angle;
        float Gamer2Angle;
        
        /// <summary>
        /// Updated every active update by HelperClass.TurnToFace and used as the turret's draw
        /// rotation and ball direction.
        /// </summary>
        float turret1Angle;

        GameState currentGameState; // controls if the gamers are still in play or have been thrown out

        /// <summary>
        /// Particle origin for the last blob burst, 15 pixels right of the burst point.
        /// </summary>
        Vector2 splashPosition;

        /// <summary>
        /// Score text drawn at the top of the screen; rebuilt in LoadContent and when a gamer wins
        /// the level.
        /// </summary>
        string gamerScores = "0 : 0";

        /// <summary>
        /// Pure translations (no rotation or scale), matching the unrotated collision masks; the
        /// gamer ones follow movement, the railing ones are fixed after LoadContent.
        /// </summary>
        Matrix GamerOneTransform;
        Matrix GamerTwoTransform;
        Matrix RectTopTransform;
        Matrix RectBottomTransform;

        #endregion

        /// <summary>
        /// LevelInProgress runs the game; manageOverAndOutProcedure switches to OverAndOut, after
        /// which Update only waits for A or B to leave the screen.
        /// </summary>
        enum GameState { LevelInProgress, OverAndOut };

        #region Initialization

        /// <summary>
        /// Constructs a new Level5 screen
        /// </summary>
        public Level5()
        {
            // Fade-in and fade-out durations; Draw darkens the back buffer while
            // TransitionPosition is above 0.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        /// <summary>
        /// Clears the pause flag each call and sets it again only when pause input arrives,
        /// stopping rumble first so the pads do not keep vibrating under the menu.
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
                this.ScreenManager.AddScreen(new PauseMenu());
            }
        }

        /// <summary>
        /// Load graphics content for the level.
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created once and reused if LoadContent runs again;
            // UnloadContent releases everything loaded through it.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }
            
            // ScreenManager.ActiveControllers must hold at least two entries; index 0 is player
            // one and index 1 player two for the whole level.
            controllingPlayer = (PlayerIndex)ScreenManager.ActiveControllers[0];
            subordinatePlayer = (PlayerIndex)ScreenManager.ActiveControllers[1];

            // Viewport is cached once; all title-safe layout below and the movement clamps use
            // this copy.
            vp = ScreenManager.GraphicsDevice.Viewport;

            // Scores live on ScreenManager so they carry over between levels; this screen only
            // formats and increments them.
            gamerScores = ScreenManager.Gamer1Score + " : " + ScreenManager.Gamer2Score;

            // Both gamers start with the same blob and paintball counts taken from ScreenManager.
            BlobsInHandGamer2 = ScreenManager.BlobCount;
            BlobsInHandGamer1 = ScreenManager.BlobCount;

            PaintBallCountGamer1 = ScreenManager.PaintBallCount;
            PaintBallCountGamer2 = ScreenManager.PaintBallCount;

            Gamer1 = new Sprite();
            Gamer2 = new Sprite();
            BlobSplash = new Sprite();
            Turret1 = new Sprite();

            SplashBar = new Sprite();
            SplashBar.Scale = 1.0f;
            SplashBar.LoadContent(content, "SplashBar");

            SplashColor = new Sprite();
            SplashColor.Scale = 1.0f;
            SplashColor.LoadContent(content, "SplashColor1");

            // The state must be LevelInProgress before any update, or Update would go straight to
            // the wait-for-button branch.
            currentGameState = GameState.LevelInProgress; // level has started

            // create one bullet for the turret1 and add it to its bullet-list
            Fireball newTurretBullet1 = new Fireball();
            // The turret's single ball; its life and velocity are set each time the turret fires
            // it.
            newTurretBullet1.LoadContent(content, "Ball");
            Turret1Balls.Add(newTurretBullet1);

            // Reset elapsed time
            ScreenManager.Game.ResetElapsedTime();

            // fetch the spritebatch from the manager
            spriteBatch = ScreenManager.SpriteBatch;

            Gamer1.LoadContent(content, "Gamer1WithinCrosshair");
            Gamer1.Scale = 1.0f;
            // Player one starts at the left edge of the title-safe area, 580 pixels down; player
            // two starts near the right side.
            Gamer1.Position.X = vp.TitleSafeArea.X;
            Gamer1.Position.Y = 580;
            // Integer division gives the pixel centre used as rotation pivot, for example a 64 by
            // 48 texture yields (32, 24).
            Gamer1Origin = new Vector2(Gamer1.mSpriteTexture.Width / 2, Gamer1.mSpriteTexture.Height / 2);

            Gamer1Crosshair = new Sprite();
            Gamer1Crosshair.LoadContent(content, "CrosshairGamerOne");

            Gamer2Crosshair = new Sprite();
            Gamer2Crosshair.LoadContent(content, "CrosshairGamerTwo");

            // AlterEgo is one representation for both gamers during movement
            AlterEgo = new Sprite();
            // AlterEgo reuses the player-one crosshair texture; its size and pixels define the
            // collision shape of both gamers, and it is not drawn.
            AlterEgo.LoadContent(content, "CrosshairGamerOne");
            AlterEgo.Scale = 1.0f;
            // Moved to each candidate position by the go/no-go checks before every move test.
            AlterEgo.Position = Gamer1.Position;

            // Size of sprite
            alterEgoOrigin = new Vector2(AlterEgo.mSpriteTexture.Width / 2, AlterEgo.mSpriteTexture.Height / 2);

            // Get texture data for pixel perfect 
            GamerOneTextureData = new Color[AlterEgo.mSpriteTexture.Width * AlterEgo.mSpriteTexture.Height];

            // GetData fills the array row by row, width times height entries, matching the size
            // allocated above.
            AlterEgo.mSpriteTexture.GetData(GamerOneTextureData);

            Gamer2.LoadContent(content, "Gamer2WithinCrosshair");
            Gamer2.Scale = 1.0f;
            // Player two starts 200 pixels left of the title-safe right edge and 300 below its
            // top, facing left (180 degrees).
            Gamer2.Position.X = vp.TitleSafeArea.Right - 200;
            Gamer2.Position.Y = vp.TitleSafeArea.Y + 300;
            Gamer2Angle = MathHelper.ToRadians(180);
            Gamer2Origin = new Vector2(Gamer2.mSpriteTexture.Width / 2, Gamer2.mSpriteTexture.Height / 2);

            Turret1.LoadContent(content, "Turret1");
            Turret1.Scale = 1.0f;
            Turret1.Position.X = 150;
            Turret1.Position.Y = 250;
            // Turret pivot sits 37 pixels into the texture horizontally, so the sprite turns
            // around that point rather than its centre.
            Turret1Origin = new Vector2(37, Turret1.mSpriteTexture.Height / 2);

            BlobSplash.LoadContent(content, "BlobSplash");
            BlobSplash.Scale = 1.0f;

            SceneBackground = new Sprite();
            SceneBackground.Scale = 1.0f;
            SceneBackground.LoadContent(content, "Background5");
            SceneBackground.Position.X = 0;
            SceneBackground.Position.Y = 0;

            spriteFont = content.Load<SpriteFont>("Arial");

            BlobGamer1 = new Fireball();
            BlobGamer1.LoadContent(content, "Blob");

            BlobGamer2 = new Fireball();
            BlobGamer2.LoadContent(content, "Blob");

            LevelOverlay = new Sprite();
            LevelOverlay.Scale = 1.0f;
            LevelOverlay.LoadContent(content, "Level5_Overlay");
            LevelOverlay.Position.X = 0;
            LevelOverlay.Position.Y = 0;

            RailingTopRect = new Sprite();
            RailingTopRect.LoadContent(content, "Level5_Obstacle_Top");
            RailingTopRect.Scale = 1.0f;
            RailingTopRect.Position.X = 304;
            RailingTopRect.Position.Y = 314;

            rectTopTextureData = new Color[RailingTopRect.mSpriteTexture.Width * RailingTopRect.mSpriteTexture.Height];
            RailingTopRect.mSpriteTexture.GetData(rectTopTextureData);

            // Computed once because the railing never moves; it shifts the texture by minus its
            // Origin and then to its Position, the same form as the gamer transforms.
            RectTopTransform = Matrix.CreateTranslation(new Vector3(-RailingTopRect.Origin, 0.0f)) * Matrix.CreateTranslation(new Vector3(RailingTopRect.Position, 0.0f));

            RailingBottomRect = new Sprite();
            RailingBottomRect.LoadContent(content, "Level5_Obstacle_Bottom");
            RailingBottomRect.Scale = 1.0f;
            RailingBottomRect.Position.X = 304;
            RailingBottomRect.Position.Y = 473;

            rectBottomTextureData = new Color[RailingBottomRect.mSpriteTexture.Width * RailingBottomRect.mSpriteTexture.Height];
            RailingBottomRect.mSpriteTexture.GetData(rectBottomTextureData);

            // Same construction for the bottom railing band, placed at y 473 to match
            // RailingInnerRectBottom.
            RectBottomTransform = Matrix.CreateTranslation(new Vector3(-RailingBottomRect.Origin, 0.0f)) * Matrix.CreateTranslation(new Vector3(RailingBottomRect.Position, 0.0f));

            // When positioned inside the for loop OR straight before and after the respective foreach loop the games performance suffers significantly!!!
            foreach (SignedInGamer tempGamer in Gamer.SignedInGamers)
            {
                // Sets rich presence for every signed-in gamer, not only the two players of this
                // level.
                tempGamer.Presence.PresenceMode = GamerPresenceMode.PlayingWithFriends;
                tempGamer.Presence.PresenceValue = 4; // 4 is the value of the level in the XLAST-file that contains all the location- and presence-information
            }

            Turret1.Update(new GameTime(), Vector2.Zero, Vector2.Zero);

            // Fill a list with bullets for gamer 1 && gamer 2
            Fireball bullet = null;
            // Exactly two bullets per gamer, which caps each gamer's shots in flight at two.
            for (int i = 0; i < 2; i++)
            {
                bullet = new Fireball();
                bullet.LoadContent(content, "Ball");
                // Each bullet's lifetime comes from ScreenManager.BulletLife and is not reset when
                // ShootBullet refires it.
                bullet._fireBall_Life = ScreenManager.BulletLife;
                GamerOneBullets.Add(bullet);
            }

            // Get texture data from ball, defining it as defautlOne
            ballTextureData = new Color[bullet.mSpriteTexture.Width * bullet.mSpriteTexture.Height];
            // Must run after the loop so that bullet is not null.
            bullet.mSpriteTexture.GetData(ballTextureData);

            // Now for gamer 2
            for (int i = 0; i < 2; i++)
            {
                bullet = new Fireball();
                bullet.LoadContent(content, "Ball");
                bullet._fireBall_Life = ScreenManager.BulletLife;
                GamerTwoBullets.Add(bullet);
            }

            // The turret's countdown starts full, so its first shot comes only after a whole
            // interval of active turret updates.
            Turret1MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;

            // Transform origin of texture
            GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) * Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0.0f));
            // Initial bounding boxes are needed before anyone moves, since bullets and the other
            // gamer's move check read them from the first update.
            GamerOneRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerOneTransform);

            GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) * Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0.0f));
            GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerTwoTransform); 

            // Load content for the background
            CountersBackgroundGamer1 = new Sprite();
            CountersBackgroundGamer1.Scale = 1.0f;
            CountersBackgroundGamer1.LoadContent(content, "CountersBackground");

            // Indexing SignedInGamers by PlayerIndex yields null when nobody is signed in on that
            // controller; the thumbnail then stays null and is neither drawn nor disposed.
            if (Gamer.SignedInGamers[controllingPlayer] != null)
            {
                GamerProfile gamerProfileGamer1 = Gamer.SignedInGamers[controllingPlayer].GetProfile();
                Gamer1Thumbnail = new Sprite();
                Gamer1Thumbnail.Scale = 0.5f;
                // The picture stream is closed by the using block right after the texture has been
                // created from it.
                using (Stream picture = gamerProfileGamer1.GetGamerPicture())
                    Gamer1Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);

                // Needs a Rectangle for drawing on SpriteBatch
                gamer1ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Left,
                                                         vp.TitleSafeArea.Top,
                                                         CountersBackgroundGamer1.mSpriteTexture.Height,
                                                         CountersBackgroundGamer1.mSpriteTexture.Height);
            }

            // The counter background always sits one background-height to the right of the safe
            // left edge, leaving the thumbnail's square free even when no thumbnail exists.
            CountersBackgroundGamer1.Position = new Vector2(vp.TitleSafeArea.Left + CountersBackgroundGamer1.mSpriteTexture.Height, vp.TitleSafeArea.Top);

            // 1. Paintball Counter
            Gamer1PaintBallCounterPosition = new Vector2(CountersBackgroundGamer1.Position.X + 80, CountersBackgroundGamer1.Position.Y + 10);

            // 2. Blob Counter
            Gamer1BlobCounterPosition = new Vector2(CountersBackgroundGamer1.Position.X + 80, CountersBackgroundGamer1.Position.Y + 35);

            CountersBackgroundGamer2 = new Sprite();
            CountersBackgroundGamer2.Scale = 1.0f;
            CountersBackgroundGamer2.LoadContent(content, "CountersBackground");

            // Player two's thumbnail mirrors player one's, anchored to the right edge of the
            // title-safe area.
            if (Gamer.SignedInGamers[subordinatePlayer] != null)
            {
                GamerProfile gamerProfileGamer2 = Gamer.SignedInGamers[subordinatePlayer].GetProfile();
                Gamer2Thumbnail = new Sprite();
                Gamer2Thumbnail.Scale = 0.5f;
                using (Stream picture = gamerProfileGamer2.GetGamerPicture())
                    Gamer2Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);

                // Needs a Rectangle for drawing on SpriteBatch
                gamer2ThumbnailRectangle = new Rectangle((vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height),
                                                         vp.TitleSafeArea.Top,
                                                         CountersBackgroundGamer2.mSpriteTexture.Height,
                                                         CountersBackgroundGamer2.mSpriteTexture.Height);

            }

            // Mirrors player one: for example with a safe right edge at 1200, a background 60 high
            // and 300 wide, it is placed at x 1200 - 60 - 300 = 840.
            CountersBackgroundGamer2.Position = new Vector2(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height - CountersBackgroundGamer2.mSpriteTexture.Width, vp.TitleSafeArea.Top);

            // 3. Paintball Counter
            Gamer2PaintBallCounterPosition = new Vector2(CountersBackgroundGamer2.Position.X + 80, CountersBackgroundGamer2.Position.Y + 10);

            // 4. Blob Counter
            Gamer2BlobCounterPosition = new Vector2(CountersBackgroundGamer2.Position.X + 80, CountersBackgroundGamer2.Position.Y + 35);
        }

        /// <summary>
        /// Unloads the content for the level.
        /// </summary>
        public override void UnloadContent()
        {
            // Unload content
            content.Unload();
            // The profile pictures were made from streams, outside the content manager.
            if (Gamer1Thumbnail != null)
                Gamer1Thumbnail.mSpriteTexture.Dispose();
            // Either thumbnail may be null when its controller had no signed-in gamer.
            if (Gamer2Thumbnail != null)
                Gamer2Thumbnail.mSpriteTexture.Dispose();
       }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the state of the game. When the level is over, it only waits for a button
        /// press to move on; otherwise it handles movement, firing, blobs and the turret.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // The inherited update runs before any level logic in this method.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // All gameplay happens only while the screen is active; otherwise the branch at the
            // end just refreshes pad states while paused.
            if (IsActive)
            {
                // The states are read once here and reused by every later step of this update.
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player2GamePadState = GamePad.GetState(subordinatePlayer);

                // After a level end, only A or B on either pad leaves the screen; rumble is forced
                // off on every update while waiting.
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
                    // Returning here skips movement, firing, turret and audio updates for the rest
                    // of the level's life.
                    return;
                }

                // Losing either pad pushes a pause menu, sets
                // ThrownoutBecauseOfControllerDisconnect on ScreenManager and skips the rest of
                // this update.
                if (player1GamePadState.IsConnected == false || player2GamePadState.IsConnected == false)
                {
                    isGamePaused = true;
                    resetControllerVibration();
                    ScreenManager.ThrownoutBecauseOfControllerDisconnect = true;
                    this.ScreenManager.AddScreen(new PauseMenu());
                    return;
                }

                // A hit starts the rumble; ten active updates later it is stopped. Further hits
                // during the countdown do not restart it from 10.
                if (isControllerVibrating)
                {
                    vibrationCounter--;
                    if (vibrationCounter.Equals(0))
                    {
                        resetControllerVibration();
                    }
                }

                // One tick per active update, so a cooldown of 15 means 15 updates before the next
                // shot.
                if (reloadTime > 0)
                {
                    reloadTime--;
                }

                if (gun2reloadTime > 0)
                {
                    gun2reloadTime--;
                }

                // Cleared so that player one's right-stick check uses no offset when the left
                // stick is idle.
                positionVector = new Vector2(0, 0);

                // ***********************************************************
                // * 
                // * POSITIONING THE GAMERS ON THE SCREEN
                // *
                // *********************************************************** 

                if (player1GamePadState.ThumbSticks.Left.Y != 0 || player1GamePadState.ThumbSticks.Left.X != 0)
                {
                    // diese Besonderheit der Atan2()-Methode ausnutzen, um die Position des Controllers in eine Richtung umzurechnen
                    float currentGamerDirection = (float)Math.Atan2(player1GamePadState.ThumbSticks.Left.Y, -player1GamePadState.ThumbSticks.Left.X);
                    // Atan2 on the stick with X negated, then cos and sin, gives the unit vector
                    // (-x, y) scaled to length 1, so movement speed ignores how far the stick is
                    // pushed. The shared ScreenManager.GamerMoveDirection is overwritten by each
                    // gamer in turn.
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(currentGamerDirection), (float)Math.Sin(currentGamerDirection));

                    // richte den Spieler in die Richtung aus, die der Gamer mit dem linken Sticks angibt, den Rest des Drehwinkels führt er mit dem rechten Stick aus
                    float gamerAngleTemp = Gamer1Angle;
                    // Atan2 with Y negated turns stick-up into screen-up: stick (0, 1) gives -90
                    // degrees, which points up on screen because Y grows downward.
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Left.Y, player1GamePadState.ThumbSticks.Left.X);

                    // Subtracting this offset below moves the gamer the way the stick points:
                    // stick (1, 0) gives direction (-1, 0), and Position minus speed times (-1, 0)
                    // adds speed to X.
                    positionVector = (ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection);

                    // The candidate position is tested before the gamer is moved; on refusal both
                    // the angle and the offset are rolled back.
                    if (goNoGoDecisionGamer1(Gamer1.Position - positionVector) == true)
                    {
                        Gamer1.Position -= positionVector;

                        // X is kept between 70 pixels in from the viewport's left and 15 pixels
                        // short of its width; Y is kept inside the title-safe area.
                        Gamer1.Position.X = MathHelper.Clamp(Gamer1.Position.X, vp.X + 70, vp.Width - 15);
                        Gamer1.Position.Y = MathHelper.Clamp(Gamer1.Position.Y, vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);

                        // Rectangle Solution
                        GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) * Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0.0f));
                        // The bounding box is refreshed only after a real move, so it always
                        // describes the gamer's current position for bullets and the other gamer.
                        GamerOneRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerOneTransform);
                    }
                    else
                    {
                        Gamer1Angle = gamerAngleTemp;
                        // Zeroing the offset makes the following right-stick check test the
                        // gamer's current spot.
                        positionVector = new Vector2(0.0f, 0.0f);
                    }
                }

                // *** rechter Stick für Drehen des Gamers ***
                if (player1GamePadState.ThumbSticks.Right.Y != 0 || player1GamePadState.ThumbSticks.Right.X != 0)
                {
                    // The right stick sets facing only. Because the collision masks are never
                    // rotated, the go/no-go check ignores the angle and depends solely on the
                    // position tested.
                    float gamerAngleTemp = Gamer1Angle;
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Right.Y, player1GamePadState.ThumbSticks.Right.X);

                    // After a successful move, Position already has the offset subtracted, so
                    // adding it back tests the pre-move spot; with no left-stick input it tests
                    // the current spot.
                    if (goNoGoDecisionGamer1(new Vector2(Gamer1.Position.X + positionVector.X, Gamer1.Position.Y + positionVector.Y)) == false)
                    {
                        Gamer1Angle = gamerAngleTemp;
                    }
                }

                // This is the same movement logic as for player 1, using player 2's pad and
                // goNoGoDecisionGamer2; player 2's aim check starts from no offset.
                positionVector = new Vector2(0, 0);
                if (player2GamePadState.ThumbSticks.Left.Y != 0 || player2GamePadState.ThumbSticks.Left.X != 0)
                {
                    float currentGamerDirection = (float)Math.Atan2(player2GamePadState.ThumbSticks.Left.Y, -player2GamePadState.ThumbSticks.Left.X);
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(currentGamerDirection), (float)Math.Sin(currentGamerDirection));

                    // richte den Spieler in die Richtung aus, die der Gamer mit dem linken Sticks angibt, den Rest des Drehwinkels führt er mit dem rechten Stick aus 
                    float gamer2AngleTemp = Gamer2Angle;
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Left.Y, player2GamePadState.ThumbSticks.Left.X);

                    positionVector = (ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection);

                    // Player two's move is checked against GamerOneRectangle, which may already
                    // have been refreshed by player one's move in this same update.
                    if (goNoGoDecisionGamer2(Gamer2.Position - positionVector) == true)
                    {
                        Gamer2.Position -= positionVector;

                        Gamer2.Position.X = MathHelper.Clamp(Gamer2.Position.X, vp.X + 70, vp.Width - 15);
                        Gamer2.Position.Y = MathHelper.Clamp(Gamer2.Position.Y, vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);

                        // Rectangle Solution
                        GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) * Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0.0f));
                        GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerTwoTransform);
                    }
                    else
                    {
                        Gamer2Angle = gamer2AngleTemp;
                        positionVector = new Vector2(0.0f, 0.0f);
                    }
                }

                // *** rechter Stick für Drehen des Gamers ***
                if (player2GamePadState.ThumbSticks.Right.Y != 0 || player2GamePadState.ThumbSticks.Right.X != 0)
                {
                    float gamer2AngleTemp = Gamer2Angle;
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Right.Y, player2GamePadState.ThumbSticks.Right.X);

                    if (goNoGoDecisionGamer2(new Vector2(Gamer2.Position.X + positionVector.X, Gamer2.Position.Y + positionVector.Y)) == false)
                    {
                        Gamer2Angle = gamer2AngleTemp;
                    }
                }

                // A throw needs the shoulder button down and no blob already in flight; otherwise
                // the else branch advances a blob that is in flight, even while the button is
                // held.
                if (player1GamePadState.IsButtonDown(Buttons.RightShoulder) && !BlobDroppedGamer1)
                {
                    // if Gamer is right trigger, drop BlobDroppedGamer1 at Gamer's position
                    if (!BlobsInHandGamer1.Equals(0))
                    {
                        BlobDroppedGamer1 = true;

                        BlobsInHandGamer1--;

                        // The blob flies along the gamer's facing, from the gamer's position, with
                        // a life of 500 given to the Fireball.
                        Vector2 blobDirection = new Vector2((float)Math.Cos(Gamer1Angle), (float)Math.Sin(Gamer1Angle));
                        BlobGamer1._fireBall_Life = 500;
                        BlobGamer1.Fire(Gamer1.Position, BlobSpeed, blobDirection);
                    }
                }
                else
                {
                    if (BlobDroppedGamer1)
                    {
                        // The blob is not updated on the update it is thrown, only from the next
                        // one on.
                        BlobGamer1.Update(gameTime);

                        // Check for collision between Splash and Gamer

                        if (!BlobGamer1.Visible)
                        {
                            // The burst happens once Fireball.Update has left the blob invisible.
                            AudioManager.PlaySound("BlobBurst");

                            BlobDroppedGamer1 = false;
                            // The splash sprite is placed 200 pixels up-left of the blob and the
                            // particles 15 pixels right of the blob: a blob at (500, 300) puts the
                            // splash at (300, 100) and the particles at (515, 300).
                            BlobSplash.Position.X = BlobGamer1.Position.X - 200;
                            BlobSplash.Position.Y = BlobGamer1.Position.Y - 200;

                            splashPosition = BlobSplash.Position + new Vector2(215, 200);
                            ScreenManager.mercuryEffectBlobExplosion.Trigger(splashPosition);
                            ScreenManager.MercuryParticleFired = true;

                            // The splash sprite is updated at its new position before its Size is
                            // read for the hit test.
                            BlobSplash.Update(gameTime, Vector2.Zero, Vector2.Zero);
                            // A blob only scores against the opponent, using bounding boxes
                            // without a pixel test.
                            if (BlobSplash.Size.Intersects(GamerTwoRectangle))
                            {
                                // A blob splash adds four times SplashIncrement, compared with one
                                // SplashIncrement for a paintball or turret hit.
                                Gamer2HitLevel += ScreenManager.SplashIncrement * 4; //50

                                if (Gamer2HitLevel >= 100)
                                {
                                    // Winner code 0 means player one; the star particles start at
                                    // the winner's position.
                                    manageOverAndOutProcedure(Gamer1.Position, 0);
                                }
                            }
                        }
                    }
                }

                // Same throw, flight and burst handling for player two's blob, scoring against
                // player one.
                if (player2GamePadState.IsButtonDown(Buttons.RightShoulder) && !BlobDroppedGamer2)
                {
                    // if Gamer is right trigger, drop BlobDroppedGamer2 at Gamer's position
                    if (!BlobsInHandGamer2.Equals(0))
                    {
                        BlobDroppedGamer2 = true;

                        BlobsInHandGamer2--;

                        Vector2 blobDirection = new Vector2((float)Math.Cos(Gamer2Angle), (float)Math.Sin(Gamer2Angle));
                        BlobGamer2._fireBall_Life = 500;
                        BlobGamer2.Fire(Gamer2.Position, BlobSpeed, blobDirection);
                    }
                }
                else
                {
                    if (BlobDroppedGamer2)
                    {
                        BlobGamer2.Update(gameTime);

                        if (!BlobGamer2.Visible)
                        {
                            AudioManager.PlaySound("BlobBurst");

                            BlobDroppedGamer2 = false;
                            BlobSplash.Position.X = BlobGamer2.Position.X - 200;
                            BlobSplash.Position.Y = BlobGamer2.Position.Y - 200;

                            splashPosition = BlobSplash.Position + new Vector2(215, 200);
                            ScreenManager.mercuryEffectBlobExplosion.Trigger(splashPosition);
                            ScreenManager.MercuryParticleFired = true;

                            BlobSplash.Update(gameTime, Vector2.Zero, Vector2.Zero);
                            if (BlobSplash.Size.Intersects(GamerOneRectangle))
                            {
                                // A splash from player two's blob raises player one's hit level by
                                // four increments.
                                Gamer1HitLevel += ScreenManager.SplashIncrement * 4;

                                if (Gamer1HitLevel >= 100)
                                {
                                    // Winner code 1 means player two.
                                    manageOverAndOutProcedure(Gamer2.Position, 1);
                                }
                            }
                        }
                    }
                }

                // Gamer one's shots are resolved before gamer two's and the turret's; if an
                // earlier step ends the level, the later steps still run in this update, and
                // manageOverAndOutProcedure ignores repeated calls.
                updateGamer1Firing(gameTime);
                updateGamer2Firing(gameTime);
                // The turret and its ball stay idle until a gamer's bullet first hits it.
                if (turret1IsActive)
                {
                    updateTurret1Firing(gameTime);
                }

                // ***********************************************************
                // * 
                // * CALCULATING THE TURRET'S ROTATION ANGLE
                // *       
                // ***********************************************************

                // calculate the desired rotation of the turret
                turret1Angle = HelperClass.TurnToFace(Turret1.Position, (turret1Enemy == 1) ? Gamer1.Position : Gamer2.Position,
                                                        turret1Angle, TURRETTURNSPEED);

                // Both pad states are stored at the end of every active update.
                player1PreviousGamePadState = player1GamePadState;
                player2PreviousGamePadState = player2GamePadState;

                // The audio engine is pumped once per active update while the level is in
                // progress.
                AudioManager.audioEngine.Update();
                return;
            }
            // While paused, current and previous pad states are made equal so both hold the latest
            // reading.
            if (isGamePaused)
            {
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player1PreviousGamePadState = player1GamePadState;

                player2GamePadState = GamePad.GetState(subordinatePlayer);
                player2PreviousGamePadState = player2GamePadState;
            }
        }

        // Updates operations from Gamer One alone, in order to keep other methods less complex
        private void updateGamer1Firing(GameTime theGameTime)
        {
            // Update the firing bullets for gamer 1
            foreach (Fireball ball in GamerOneBullets)
            {
                // Only balls in flight are advanced and tested; the first matching test wins, in
                // the order opponent, turret, Obstacle1, Obstacle2.
                if (ball.Visible)
                {
                    ball.Update(theGameTime);

                    // Bullets use only bounding boxes, and Obstacle1 stops them over its whole
                    // box, unlike movement, which tests the railing bands more finely.
                    if (ball.Size.Intersects(GamerTwoRectangle))
                    {
                        isControllerVibrating = true;
                        GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);
                        // Each paintball hit adds one SplashIncrement; once the total reaches 100,
                        // player one wins the level.
                        Gamer2HitLevel += this.ScreenManager.SplashIncrement;

                        if (Gamer2HitLevel >= 100)
                        {
                            manageOverAndOutProcedure(Gamer1.Position, 0);
                        }

                        ball.Visible = false;

                        AudioManager.PlaySound("GamerHit");
                        this.ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                        this.ScreenManager.MercuryParticleFired = true;
                    }
                    else if (ball.Size.Intersects(Turret1Rectangle))
                    {
                        ball.Visible = false;

                        // Hitting the turret switches it on and turns it against the opponent:
                        // gamer one's shot sets the target to gamer two.
                        turret1IsActive = true;
                        turret1Enemy = 2;

                        this.ScreenManager.mercuryEffectMagicTrail.Trigger(Turret1.Position);
                        this.ScreenManager.MercuryParticleFired = true;

                        AudioManager.PlaySound("TurretHit");
                    }
                    else if (ball.Size.Intersects(Obstacle1Rectangle))
                    {
                        ball.Visible = false;
                    }
                    else if (ball.Size.Intersects(Obstacle2Rectangle))
                    {
                        ball.Visible = false;
                    }
                }
            }

            // Check for button input from gamer 1
            if (player1GamePadState.IsButtonDown(Buttons.RightTrigger))
            {
                // shoot only if paintballs are left
                if (PaintBallCountGamer1 > 0)
                {
                    // A shot needs the cooldown at 0 and a free ball; holding the trigger then
                    // fires once every 15 active updates, at most two balls in flight.
                    if (reloadTime == 0 && GamerOneBullets.Exists(ball => !ball.Visible))
                    {
                        PaintBallCountGamer1--;
                        // PaintBallCountGamer1 is decremented only while a bullet slot is free,
                        // so ShootBullet always fires one.
                        ShootBullet(Gamer1, ref GamerOneBullets, Gamer1Angle);
                        // Starts the 15-update cooldown for the next shot.
                        reloadTime = 15;
                    }
                }
                else if (PaintBallCountGamer1 == 0)
                {
                    // Pulling the trigger at zero refills the count at once but blocks firing for
                    // 150 updates. The count cannot go negative because it is decremented only
                    // while above 0.
                    reloadTime = 150;
                    AudioManager.PlaySound("GunReload");
                    PaintBallCountGamer1 = this.ScreenManager.PaintBallCount;
                }
            }
        }

        // Updates operations from Gamer Two alone, in order to keep other methods less complex
        private void updateGamer2Firing(GameTime theGameTime)
        {
            // Update the firing bullets for gamer 2
            foreach (Fireball ball in GamerTwoBullets)
            {
                if (ball.Visible)
                {
                    ball.Update(theGameTime);

                    if (ball.Size.Intersects(GamerOneRectangle))
                    {
                        isControllerVibrating = true;
                        GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);
                        Gamer1HitLevel += this.ScreenManager.SplashIncrement;

                        if (Gamer1HitLevel >= 100)
                        {
                            manageOverAndOutProcedure(Gamer2.Position, 1);
                        }

                        ball.Visible = false;

                        AudioManager.PlaySound("GamerHit");
                        this.ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                        this.ScreenManager.MercuryParticleFired = true;
                    }
                    else if (ball.Size.Intersects(Turret1Rectangle))
                    {
                        ball.Visible = false;

                        turret1IsActive = true;
                        turret1Enemy = 1;

                        this.ScreenManager.mercuryEffectMagicTrail.Trigger(Turret1.Position);
                        this.ScreenManager.MercuryParticleFired = true;

                        AudioManager.PlaySound("TurretHit");
                    }
                    else if (ball.Size.Intersects(Obstacle1Rectangle))
                    {
                        ball.Visible = false;
                    }
                    else if (ball.Size.Intersects(Obstacle2Rectangle))
                    {
                        ball.Visible = false;
                    }
                }
            }

            // Check for button input from gamer 2
            if (player2GamePadState.IsButtonDown(Buttons.RightTrigger))
            {
                if (PaintBallCountGamer2 > 0)
                {
                    // Same rules as player one, using gun2reloadTime as player two's own cooldown.
                    if (gun2reloadTime == 0 && GamerTwoBullets.Exists(ball => !ball.Visible))
                    {
                        PaintBallCountGamer2--;
                        ShootBullet(Gamer2, ref GamerTwoBullets, Gamer2Angle);
                        gun2reloadTime = 15;
                    }
                }
                else if (PaintBallCountGamer2 == 0)
                {
                    // Player two's empty gun: a 150-update reload and an immediate refill.
                    gun2reloadTime = 150;
                    AudioManager.PlaySound("GunReload");
                    PaintBallCountGamer2 = this.ScreenManager.PaintBallCount;
                }
            }
        }

        // Updates operations from Turret One alone, in order to keep other methods less complex
        private void updateTurret1Firing(GameTime theGameTime)
        {
            // Update the firing bullets for TURRET one, aka manage the turret itself
            foreach (Fireball ball in Turret1Balls)
            {
                if (ball.Visible)
                {
                    // Collects whether this ball should disappear; a gamer overlap without a pixel
                    // hit leaves it flying.
                    bool collision = false;

                    // The ball is advanced before any test, so the tests use its new position.
                    ball.Update(theGameTime);

                    // Rectangle Solution balls
                    Matrix ballTransform = Matrix.CreateTranslation(new Vector3(ball.Position, 0.0f));
                    // The returned rectangle is discarded; the tests below use ball.Size.
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height), ballTransform);

                    // For gamer one
                    if (ball.Size.Intersects(GamerOneRectangle))
                    {
                        // Check pixel by pixel for a real hit
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height, ballTextureData, GamerOneTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            // A pixel-perfect overlap of the ball and player one's mask counts as
                            // a hit; bounding-box overlap alone is not enough.
                            collision = true;
                            this.ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                            this.ScreenManager.MercuryParticleFired = true;

                            isControllerVibrating = true;
                            GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);
                            // A turret hit adds one SplashIncrement, like a paintball.
                            Gamer1HitLevel += this.ScreenManager.SplashIncrement;

                            if (Gamer1HitLevel >= 100)
                            {
                                // When the turret knocks out player one, player two wins the
                                // level.
                                manageOverAndOutProcedure(Gamer2.Position, 1);
                            }
                        }

                    }
                    else if (ball.Size.Intersects(GamerTwoRectangle))
                    {
                        // Check pixel by pixel for a real hit
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height, ballTextureData, GamerTwoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            // Same pixel-exact test against player two's mask and transform.
                            collision = true;
                            this.ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                            this.ScreenManager.MercuryParticleFired = true;

                            isControllerVibrating = true;
                            GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);
                            Gamer2HitLevel += this.ScreenManager.SplashIncrement;
                            if (Gamer2HitLevel >= 100)
                            {
                                // When the turret knocks out player two, player one wins.
                                manageOverAndOutProcedure(Gamer1.Position, 0);
                            }
                        }
                    }
                    else if (ball.Size.Intersects(Obstacle1Rectangle))
                    {
                        // The turret's ball stops on either obstacle's bounding box, with no pixel
                        // test.
                        collision = true;
                    }
                    else if (ball.Size.Intersects(Obstacle2Rectangle))
                    {
                        collision = true;
                    }

                    // Any collision plays the hit sound, starts the rumble countdown and hides the
                    // ball, freeing it for the next launch.
                    if (collision)
                    {
                        AudioManager.PlaySound("GamerHit");
                        isControllerVibrating = true;
                        ball.Visible = false;
                    }
                }
                else if (Turret1MissileRespawnInterval.Equals(0))
                {
                    // Create a missile if time has elapsed
                    ball.Visible = true;
                    // Each launch gives the ball a life of 700 and fires it from the turret's
                    // position along turret1Angle at ScreenManager.TurretBallShootingSpeed.
                    ball._fireBall_Life = 700;

                    // Calculate the ball's moving direction
                    Vector2 dir = new Vector2((float)Math.Cos(turret1Angle), (float)Math.Sin(turret1Angle));

                    // Set the fireball's position and velocity
                    ball.Fire(Turret1.Position, ScreenManager.TurretBallShootingSpeed, dir);
                    // The countdown restarts at launch and does not move while the ball is in
                    // flight.
                    Turret1MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
                }
                else
                {
                    // With an interval of N, the ball is relaunched on the (N + 1)th active update
                    // after it was hidden: N updates count down, then the zero case fires.
                    Turret1MissileRespawnInterval = (Turret1MissileRespawnInterval.Equals(0)) ? 0 : Turret1MissileRespawnInterval - 1;
                }
            }
        }

        // Activates the end-of-the-level popup window
        private void manageOverAndOutProcedure(Vector2 triggerPosition, int winningGamer)
        {
            // A chapter ends once: a later hit in the same update does not score it again.
            if (currentGameState == GameState.OverAndOut)
                return;
            // The winner's gamer record is looked up by controller; it is null when nobody is
            // signed in there, leaving the gamertag empty.
            SignedInGamer winner;
            string winnerGamertag = String.Empty;

            // 0 selects player one as winner; any other value selects player two.
            if (winningGamer == 0)
            {
                this.ScreenManager.Gamer1Score += 1;

                // winner Gamer One
                this.ScreenManager.LevelWinner = 0;
                winner = Gamer.SignedInGamers[(PlayerIndex)this.ScreenManager.ActiveControllers[0]];
            }
            else
            {
                this.ScreenManager.Gamer2Score += 1;

                // winner Gamer Two
                this.ScreenManager.LevelWinner = 1;
                winner = Gamer.SignedInGamers[(PlayerIndex)this.ScreenManager.ActiveControllers[1]];
            }
            
            // The score text is rebuilt from ScreenManager's totals so the new score shows right
            // away.
            gamerScores = ScreenManager.Gamer1Score + " : " + ScreenManager.Gamer2Score;

            ScreenManager.mercuryEffectStarTrail.Trigger(triggerPosition);
            ScreenManager.MercuryParticleFired = true;

            AudioManager.PlaySound("Applause");
            // After this, Update only waits for A or B; blobs are marked as not in flight so they
            // are neither updated nor drawn.
            currentGameState = GameState.OverAndOut;
            BlobDroppedGamer1 = false;
            BlobDroppedGamer2 = false;
            if (winner != null)
            {
                winnerGamertag = winner.Gamertag;
            }
            resetControllerVibration();
            // Stopping the turret keeps its ball from being updated or relaunched during the
            // end-of-level wait.
            turret1IsActive = false;
            // With the strength at 0, any hit still processed in this update starts no rumble.
            currentVibration = 0;

            resetControllerVibration();

            // The popup shows the winner's gamertag, or nothing after the colon when no gamer was
            // signed in.
            this.ScreenManager.PopUpInformation("Level winner: " + winnerGamertag);
        }

        /// <summary>
        /// Fires the first free ball in the list, if any. Callers check for a free ball first so
        /// that every decremented paintball produces a shot.
        /// </summary>
        private void ShootBullet(Sprite Gamer, ref List<Fireball> GamerBullets, float GamerAngle)
        {
            // Calculate the ball's moving direction
            Vector2 dir = new Vector2((float)Math.Cos(GamerAngle), (float)Math.Sin(GamerAngle));

            foreach (Fireball ball in GamerBullets)
            {
                // A ball that is not visible is free for reuse.
                if (!ball.Visible)
                {
                    // Set the fireball's position and velocity
                    // muss hier exakt die Position des Nozzles im Vektor angegeben werden ^
                    ball.Fire(HelperClass.RotatePosDiffAroundCenter(Gamer.Position, ScreenManager.diffBetweenNozzleAgent, GamerAngle), ScreenManager.GamerShootingSpeed, dir);

                    // Stopping at the first free ball keeps one trigger pull to one shot.
                    break;
                }
            }
        }

        /// <summary>
        /// Tests whether player one's mask at newPosition would overlap an obstacle or player two.
        /// It moves the undrawn AlterEgo sprite to the candidate position as a side effect.
        /// </summary>
        private bool goNoGoDecisionGamer1(Vector2 newPosition)
        {
            bool isPermittedMove = true;

            AlterEgo.Position = newPosition;

            //Rectangle Solution
            Matrix alterEgoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) * Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0.0f));
            // The candidate's bounding box comes from the same translation as GamerOneTransform,
            // only at the new position.
            Rectangle alterEgoRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), alterEgoTransform);

            // Check for obstacle hit
            if (alterEgoRectangle.Intersects(Obstacle1Rectangle))
            {
                // Check pixel per pixel if hit is real
                if (alterEgoRectangle.Intersects(RailingInnerRectTop))
                {
                    if (HelperClass.IntersectPixels(RectTopTransform, RailingTopRect.mSpriteTexture.Width, RailingTopRect.mSpriteTexture.Height,
                                            rectTopTextureData, alterEgoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                    {
                        isPermittedMove = false;
                    }
                }
                else if (alterEgoRectangle.Intersects(RailingInnerRectBottom))
                {
                    if (HelperClass.IntersectPixels(RectBottomTransform, RailingBottomRect.mSpriteTexture.Width, RailingBottomRect.mSpriteTexture.Height,
                                            rectBottomTextureData, alterEgoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                    {
                        isPermittedMove = false;
                    }

                }
                // The middle band has no pixel test; any overlap with it blocks the move, whatever
                // the top and bottom results were.
                if (alterEgoRectangle.Intersects(RailingMidRect))
                {
                    isPermittedMove = false;
                }
            }
            else if (alterEgoRectangle.Intersects(Obstacle2Rectangle))
            {
                isPermittedMove = false;
            }

            // The opponent check runs even when an obstacle has already blocked the move; both
            // gamers use the AlterEgo mask at their own transforms.
            if (alterEgoRectangle.Intersects(GamerTwoRectangle))
            {
                if (HelperClass.IntersectPixels(alterEgoTransform, Gamer1.mSpriteTexture.Width, Gamer1.mSpriteTexture.Height, GamerOneTextureData,
                                                GamerTwoTransform, Gamer2.mSpriteTexture.Width, Gamer2.mSpriteTexture.Height, GamerOneTextureData))
                {
                    isPermittedMove = false;
                }
            }

            // True only if none of the checks above refused the move.
            return isPermittedMove;
        }

        /// <summary>
        /// Mirror of goNoGoDecisionGamer1 for player two; the opponent test uses player one's
        /// current bounding box and transform.
        /// </summary>
        private bool goNoGoDecisionGamer2(Vector2 newPosition)
        {
            bool isPermittedMove = true;

            AlterEgo.Position = newPosition;

            //Rectangle Solution
            Matrix alterEgoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) * Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0.0f));
            Rectangle alterEgoRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), alterEgoTransform);

            // Check for obstacle hit
            if (alterEgoRectangle.Intersects(Obstacle1Rectangle))
            {
                // Check pixel per pixel if hit is real
                if (alterEgoRectangle.Intersects(RailingInnerRectTop))
                {
                    if (HelperClass.IntersectPixels(RectTopTransform, RailingTopRect.mSpriteTexture.Width, RailingTopRect.mSpriteTexture.Height,
                                            rectTopTextureData, alterEgoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                    {
                        isPermittedMove = false;
                    }
                }
                else if (alterEgoRectangle.Intersects(RailingInnerRectBottom))
                {
                    if (HelperClass.IntersectPixels(RectBottomTransform, RailingBottomRect.mSpriteTexture.Width, RailingBottomRect.mSpriteTexture.Height,
                                            rectBottomTextureData, alterEgoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                    {
                        isPermittedMove = false;
                    }
                }
                if (alterEgoRectangle.Intersects(RailingMidRect))
                {
                    isPermittedMove = false;
                }
            }
            else if (alterEgoRectangle.Intersects(Obstacle2Rectangle))
            {
                isPermittedMove = false;
            }

            // Player two is blocked only by a pixel overlap with player one at player one's
            // current position.
            if (alterEgoRectangle.Intersects(GamerOneRectangle))
            {
                if (HelperClass.IntersectPixels(alterEgoTransform, Gamer2.mSpriteTexture.Width, Gamer2.mSpriteTexture.Height, GamerOneTextureData,
                                     GamerOneTransform, Gamer1.mSpriteTexture.Width, Gamer1.mSpriteTexture.Height, GamerOneTextureData))
                {
                    isPermittedMove = false;
                }
            }

            return isPermittedMove;
        }

        /// <summary>
        /// Draw the level.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Sprites are drawn in painter's order: background, blobs, each gamer's bullets under
            // that gamer, splash bars, turret, overlay, then the HUD on top.
            spriteBatch.Begin();
            SceneBackground.Draw(spriteBatch);

            if (BlobDroppedGamer1)
            {
                // Blobs are drawn with a zero origin, so their Position is their top-left corner
                // rather than their centre.
                spriteBatch.Draw(BlobGamer1.mSpriteTexture, BlobGamer1.Position, null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            }
            if (BlobDroppedGamer2)
            {
                spriteBatch.Draw(BlobGamer2.mSpriteTexture, BlobGamer2.Position, null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            }

            foreach (Fireball ball in GamerOneBullets)
                ball.Draw(spriteBatch);

            spriteBatch.Draw(Gamer1Crosshair.mSpriteTexture, Gamer1.Position, null, Color.White, 0,
        Gamer1Origin, 1.0f, SpriteEffects.None, 0);
            // Only the gamer sprite is rotated; the crosshair under it stays upright.
            spriteBatch.Draw(Gamer1.mSpriteTexture, Gamer1.Position, null, Color.White, Gamer1Angle,
                Gamer1Origin, 1.0f, SpriteEffects.None, 0);

            foreach (Fireball ball in GamerTwoBullets)
                ball.Draw(spriteBatch);

            spriteBatch.Draw(Gamer2Crosshair.mSpriteTexture, Gamer2.Position, null, Color.White, 0,
                Gamer2Origin, 1.0f, SpriteEffects.None, 0);
            spriteBatch.Draw(Gamer2.mSpriteTexture, Gamer2.Position, null, Color.White, Gamer2Angle,
                Gamer2Origin, 1.0f, SpriteEffects.None, 0);

            // Draw Splashbars above both gamers
            Vector2 splashbarPosition1 = new Vector2(Gamer1.Position.X - 30, Gamer1.Position.Y - 60);
            // The bar sits 30 pixels left of and 60 pixels above the gamer's centre.
            spriteBatch.Draw(SplashBar.mSpriteTexture, splashbarPosition1, Color.White);
            // The fill width is the hit level in pixels: a hit level of 40 draws a 40-pixel-wide
            // coloured strip over the bar, and 0 draws nothing.
            spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)splashbarPosition1.X, (int)splashbarPosition1.Y, Gamer1HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

            Vector2 splashbarPosition2 = new Vector2(Gamer2.Position.X - 30, Gamer2.Position.Y - 60);
            spriteBatch.Draw(SplashBar.mSpriteTexture, splashbarPosition2, Color.White);
            spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)splashbarPosition2.X, (int)splashbarPosition2.Y, Gamer2HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

            foreach (Fireball ball in Turret1Balls)
                ball.Draw(spriteBatch);

            spriteBatch.Draw(Turret1.mSpriteTexture, Turret1.Position, null, Color.White,
                turret1Angle, Turret1Origin, 1.0f, SpriteEffects.None, 0);

            LevelOverlay.Draw(spriteBatch);
            // The score is drawn at x 600 on the top edge of the title-safe area, using
            // ScreenManager's font rather than spriteFont.
            spriteBatch.DrawString(ScreenManager.Font, gamerScores, new Vector2(600, vp.TitleSafeArea.Top), Color.White);

            // Background for player 1
            CountersBackgroundGamer1.Draw(spriteBatch);
            // Counters are drawn at 0.4 scale inside the counter backgrounds.
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer1.ToString(), Gamer1PaintBallCounterPosition, Color.White, 0f, Vector2.Zero, 0.40f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(spriteFont, BlobsInHandGamer1.ToString(), Gamer1BlobCounterPosition, Color.White, 0f, Vector2.Zero, 0.40f, SpriteEffects.None, 0f);

            // Background for player 2
            CountersBackgroundGamer2.Draw(spriteBatch);
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer2.ToString(), Gamer2PaintBallCounterPosition, Color.White, 0f, Vector2.Zero, 0.40f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(spriteFont, BlobsInHandGamer2.ToString(), Gamer2BlobCounterPosition, Color.White, 0f, Vector2.Zero, 0.40f, SpriteEffects.None, 0f);

            if (Gamer1Thumbnail != null)
            {
                // Drawing into the rectangle sizes the picture to the square next to the counters;
                // the sprite's Scale does not apply to this call.
                spriteBatch.Draw(Gamer1Thumbnail.mSpriteTexture, gamer1ThumbnailRectangle, null, Color.White);
            }
            if (Gamer2Thumbnail != null)
            {
                spriteBatch.Draw(Gamer2Thumbnail.mSpriteTexture, gamer2ThumbnailRectangle, null, Color.White);
            }
            spriteBatch.End();

            // During a transition the back buffer is darkened according to TransitionAlpha.
            if (TransitionPosition > 0)
            {
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
        }

        /// <summary>
        /// Stops both pads and rearms the countdown at 10, so the next hit rumbles for a full ten
        /// active updates.
        /// </summary>
        private void resetControllerVibration()
        {
            GamePad.SetVibration(controllingPlayer, 0f, 0f);
            GamePad.SetVibration(subordinatePlayer, 0f, 0f);
            isControllerVibrating = false;
            vibrationCounter = 10;
        }

        /// <summary>
        /// Sets LevelEnded on ScreenManager and exits this screen; rumble is cleared first so it
        /// does not outlive the level.
        /// </summary>
        void moveOnToNextScreen()
        {
            resetControllerVibration();
            this.ScreenManager.LevelEnded = true;
            ExitScreen();
        }
        #endregion
    }
}
