/*
 * Runs one two-player arena level: each active Update reads both gamepads, moves and turns each
 * gamer only when a go/no-go probe at the candidate spot finds no obstacle or opponent, then runs
 * paint-ball firing for both gamers and for any activated turret. A hit raises the victim's hit
 * level by ScreenManager.SplashIncrement, and reaching 100 calls manageOverAndOutProcedure, which
 * scores the round and switches to OverAndOut; after that only A or B matters, and either one
 * exits through moveOnToNextScreen. The AlterEgo sprite is a shared probe for both gamers' moves,
 * and its crosshair pixels (GamerOneTextureData) act as the collision mask for both gamers.
 * LoadContent must run before Update and Draw, because it sets the pads, textures, transforms and
 * rectangles that they read.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace PaintBoll2 
{
    #region Level2 Class
    /// <summary>
    /// Level 2 screen first test level to be played in the game
    /// </summary>
    public class Level2 : GameScreen
    {
        #region Declarations

        // -- Sprite Declarations
        // Gamer Sprites
        Sprite AlterEgo;
        /// <summary>
        /// Counter backgrounds are drawn at the top of the title-safe area, each next to a square
        /// that the gamer's profile picture fills when one is available.
        /// </summary>
        Sprite CountersBackgroundGamer1;
        Sprite CountersBackgroundGamer2;
        /// <summary>
        /// The crosshair sprites only supply textures; their positions are never set, and Draw
        /// places each one unrotated at its gamer's position.
        /// </summary>
        Sprite Gamer1Crosshair;
        Sprite Gamer2Crosshair;
        /// <summary>
        /// A gamer's Position is its center, since Draw and the transforms use the half-size
        /// origin; Gamer1Angle and Gamer2Angle hold its rotation.
        /// </summary>
        Sprite Gamer1;
        Sprite Gamer2;

        // Other Sprites
        Sprite LevelOverlay;
        /// <summary>
        /// Turrets are drawn rotated by turret1Angle and turret2Angle around their origins; their
        /// hit boxes are the fixed Turret1Rectangle and Turret2Rectangle, not taken from the
        /// sprites.
        /// </summary>
        Sprite Turret1;
        Sprite Turret2;
        /// <summary>
        /// SplashBar is the frame above each gamer; SplashColor is stretched inside it to a width
        /// in pixels equal to that gamer's hit level.
        /// </summary>
        Sprite SplashBar;
        Sprite SplashColor;
        Sprite SceneBackground;
        /// <summary>
        /// Thumbnails exist only when a gamer is signed in on that pad; otherwise they stay null,
        /// and Draw and UnloadContent check for that.
        /// </summary>
        Sprite Gamer1Thumbnail;
        Sprite Gamer2Thumbnail;
        /// <summary>
        /// Railing sprites are never drawn; they exist only to supply pixel data and fixed
        /// transforms for the fine checks in the go/no-go methods.
        /// </summary>
        Sprite RailingTopRect;
        Sprite RailingBottomRect;

        // Graphics Declarations
        protected SpriteBatch spriteBatch;
        /// <summary>
        /// Captured once in LoadContent; its TitleSafeArea clamps movement and places the HUD.
        /// </summary>
        protected Viewport vp;
        /// <summary>
        /// Used only for the paint-ball counters at scale 0.4; the score uses ScreenManager.Font.
        /// </summary>
        protected SpriteFont spriteFont;

        // Content Declaration
        ContentManager content;


        // -- Texture Color Declarations
        Color[] GamerOneTextureData;
        /// <summary>
        /// Pixels of the first gamer ball; every ball loads the same "Ball" asset, so the turret
        /// pixel tests use this one array for every ball.
        /// </summary>
        Color[] ballTextureData;
        /// <summary>
        /// Pixels of the two railing sprites, compared against the crosshair mask when a gamer's
        /// move is tested near Obstacle1.
        /// </summary>
        Color[] rectTopTextureData;
        Color[] rectBottomTextureData;
        Color Gamer1SplashColor = Color.LightGreen;
        Color Gamer2SplashColor = Color.LightGreen;
        

        // -- Origins and Matrices
        Vector2 Turret1Origin;
        /// <summary>
        /// Turret origins are rotation pivots; the gamer origins put the texture center at
        /// Position.
        /// </summary>
        Vector2 Turret2Origin;
        Vector2 Gamer1Origin;
        Vector2 Gamer2Origin;
        /// <summary>
        /// Center of the crosshair texture. Both gamers' transforms subtract it, so both gamers
        /// collide as the crosshair shape at their position.
        /// </summary>
        Vector2 alterEgoOrigin;

        /// <summary>
        /// World transform of each gamer's mask: shift by minus alterEgoOrigin, then by the gamer's
        /// position. Rotation is not included, so turning never changes a collision. It is kept in
        /// step with the matching rectangle, and both change only when a move is accepted.
        /// </summary>
        Matrix GamerOneTransform;
        Matrix GamerTwoTransform;
        /// <summary>
        /// Fixed after LoadContent because the railings never move.
        /// </summary>
        Matrix RectTopTransform;
        Matrix RectBottomTransform;


        // -- Bullet Declarations (Recycle-approach List)
        List<Fireball> GamerOneBullets = new List<Fireball>();
        /// <summary>
        /// All four pools are filled in LoadContent: two balls per gamer and one per turret.
        /// Nothing is added later; balls are reused by toggling Visible, so a gamer has at most two
        /// balls in flight and a turret one.
        /// </summary>
        List<Fireball> GamerTwoBullets = new List<Fireball>();
        List<Fireball> Turret1Balls = new List<Fireball>();
        List<Fireball> Turret2Balls = new List<Fireball>();


        // -- Rectangle Declarations for some intersection detection and processes
        Rectangle GamerOneRectangle = Rectangle.Empty;
        /// <summary>
        /// Axis-aligned bounds of each gamer's mask, set in LoadContent and after each accepted
        /// move; used for the coarse ball and go/no-go tests.
        /// </summary>
        Rectangle GamerTwoRectangle = Rectangle.Empty;
        /// <summary>
        /// A fixed 70x70 box spanning x 463..533 and y 65..135, centered near Turret1.Position
        /// (500, 100); Turret2Rectangle is the same box 500 pixels lower.
        /// </summary>
        Rectangle Turret1Rectangle = new Rectangle(463, 65, 70, 70);
        Rectangle Turret2Rectangle = new Rectangle(463, 565, 70, 70);
        Rectangle gamer1ThumbnailRectangle = Rectangle.Empty;
        Rectangle gamer2ThumbnailRectangle = Rectangle.Empty;
        /// <summary>
        /// Outer box of the railing obstacle, x 301..362 and y 186..401. Balls that touch it vanish
        /// outright. Gamer moves that touch it go on to the finer railing checks below.
        /// </summary>
        Rectangle Obstacle1Rectangle = new Rectangle(301, 186, 61, 215);
        /// <summary>
        /// Inner parts of the railing: the top part (y 194..266) and the bottom part (y 344..401)
        /// get pixel tests, while the middle bar (x 312..352, y 258..344) blocks on rectangle
        /// overlap alone.
        /// </summary>
        Rectangle RailingInnerRectTop = new Rectangle(306, 194, 61, 72);
        Rectangle RailingMidRect = new Rectangle(312, 258, 40, 86);
        Rectangle RailingInnerRectBottom = new Rectangle(306, 344, 61, 57);
        /// <summary>
        /// Box x 750..825, y 340..415; it stops balls and gamer moves on rectangle overlap alone.
        /// </summary>
        Rectangle Obstacle2Rectangle = new Rectangle(750, 340, 75, 75);
        

        // -- Input Declarations - Both Players
        GamePadState player1GamePadState;
        /// <summary>
        /// Each previous state is set equal to the current state at the end of an active update, on
        /// the ended-level path and while paused.
        /// </summary>
        GamePadState player1PreviousGamePadState;
        GamePadState player2GamePadState;
        GamePadState player2PreviousGamePadState;
        /// <summary>
        /// Gamer1 is driven by ActiveControllers[0] and Gamer2 by ActiveControllers[1], both set in
        /// LoadContent.
        /// </summary>
        PlayerIndex controllingPlayer;
        PlayerIndex subordinatePlayer;


        // -- Timers and Counters declarations
        #region Timers and Counters
        int PaintBallCountGamer1;
        /// <summary>
        /// Ammo left per gamer; refilled to ScreenManager.PaintBallCount only when the trigger is
        /// held at zero.
        /// </summary>
        int PaintBallCountGamer2;
        /// <summary>
        /// Frames a hidden turret ball waits before it is relaunched; counted down only inside the
        /// turret firing method, so only while that turret is active.
        /// </summary>
        int Turret1MissileRespawnInterval = 0;
        int Turret2MissileRespawnInterval = 0;
        /// <summary>
        /// Per-gamer shot cooldown in active updates: 15 after a shot, 150 after a refill. Update
        /// lowers it by one down to 0, and a shot needs exactly 0.
        /// </summary>
        int reloadTime = 0;
        int gun2reloadTime = 0;
        /// <summary>
        /// Hit levels start at 0 and grow by SplashIncrement per hit; reaching 100 ends the level.
        /// The value is also the splash fill width in pixels and can pass 100.
        /// </summary>
        int Gamer1HitLevel = 0;
        int Gamer2HitLevel = 0;
        /// <summary>
        /// Active updates left in the current vibration burst. A new hit during a burst does not
        /// restart it; only resetControllerVibration restores 10.
        /// </summary>
        int vibrationCounter = 10;
        /// <summary>
        /// 1 makes the turret aim at Gamer1, any other value at Gamer2. A gamer's ball hitting a
        /// turret points it at the other gamer.
        /// </summary>
        int turret1Enemy = 1;
        int turret2Enemy = 2;
        /// <summary>
        /// Motor strength for hit feedback; manageOverAndOutProcedure sets it to 0.
        /// </summary>
        float currentVibration = 0.15f;
        #endregion 


        // -- Booleans
        #region Booleans
        bool isGamePaused;
        bool isControllerVibrating;
        /// <summary>
        /// Turrets stay idle until a gamer's ball hits them, and manageOverAndOutProcedure switches
        /// both off.
        /// </summary>
        bool turret1IsActive;
        bool turret2IsActive;
        #endregion


        // -- Misc. Declarations
        const float TURRETTURNSPEED = 0.25f;
        /// <summary>
        /// Radians, with 0 facing +X. Because screen Y grows downward, the Atan2(-Y, X) forms below
        /// map stick up (0, 1) to -pi/2, which points up the screen.
        /// </summary>
        float Gamer1Angle;
        float Gamer2Angle;
        float turret1Angle;
        float turret2Angle;
        /// <summary>
        /// LevelInProgress runs normal play; OverAndOut freezes play until A or B is pressed.
        /// </summary>
        enum GameState { LevelInProgress, OverAndOut };
        GameState currentGameState = GameState.LevelInProgress;
        /// <summary>
        /// Cached score text, rebuilt only in LoadContent and when a round is won.
        /// </summary>
        string gamerScores = "0 : 0";
        System.Random random = new System.Random();
        Vector2 splashPosition;
        
        /// <summary>
        /// Counter text sits 80 pixels right and 10 down from its background's top-left corner.
        /// </summary>
        Vector2 Gamer1PaintBallCounterPosition;
        Vector2 Gamer2PaintBallCounterPosition;
        /// <summary>
        /// This frame's movement step for the gamer being handled. It is zero when the left stick
        /// is idle or the move was rejected, and the right-stick turn check reads it.
        /// </summary>
        Vector2 positionVector;
        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        public Level2()
        {
            // Fade durations used by the GameScreen base for the transition drawn in Draw.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            
        }

        /// <summary>
        /// Responds to user input, pausing the game when requested.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // A null input state is rejected rather than ignored.
            if (input == null)
                throw new ArgumentNullException("input");

            // The flag is cleared on every input pass, so it only stays set when a pause was
            // requested on this pass or Update paused for a disconnect.
            isGamePaused = false;

            // Pause game through pause button
            if (input.PauseGame)
            {
                // Motors are stopped before the pause menu covers the screen, because the
                // vibration countdown only runs while the level is active.
                isGamePaused = true;
                resetControllerVibration();
                ScreenManager.AddScreen(new PauseMenu());
            }
        }



        /// <summary>
        /// Loads graphics for the level
        /// </summary>
        public override void LoadContent()
        {
            // Reuses the content manager if LoadContent runs again on this screen.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            // Set game player indexes
            controllingPlayer = (PlayerIndex)ScreenManager.ActiveControllers[0];
            // ActiveControllers needs at least two entries; manageOverAndOutProcedure reads the
            // same two indices to find the winner's profile.
            subordinatePlayer = (PlayerIndex)ScreenManager.ActiveControllers[1];

            // Initialize viewport
            vp = ScreenManager.GraphicsDevice.Viewport;

            // Initialize gamer's score 
            gamerScores = ScreenManager.Gamer1Score + " : " + ScreenManager.Gamer2Score;

            // Set gamer's ammo
            PaintBallCountGamer1 = ScreenManager.PaintBallCount;
            // Both gamers start with the same ammo.
            PaintBallCountGamer2 = ScreenManager.PaintBallCount;


            // Create and scale textures for objects
            Gamer1 = new Sprite();
            Gamer2 = new Sprite();
            Turret1 = new Sprite();
            Turret2 = new Sprite();
            SplashBar = new Sprite();
            // The splash sprites are drawn raw in Draw, so only their textures matter.
            SplashBar.Scale = 1;
            SplashBar.LoadContent(content, "SplashBar");
            SplashColor = new Sprite();
            SplashColor.Scale = 1;
            SplashColor.LoadContent(content, "SplashColor1");

            // Set game state
            currentGameState = GameState.LevelInProgress;

            // Add initial balls to the turret ball arrays
            Fireball turret1Ball = new Fireball();
            // Each turret gets exactly one ball; its respawn countdown only runs while that ball
            // is hidden.
            turret1Ball.LoadContent(content, "Ball");
            Turret1Balls.Add(turret1Ball);
            Fireball turret2Ball = new Fireball();
            turret2Ball.LoadContent(content, "Ball");
            Turret2Balls.Add(turret2Ball);

            // Clear GameTime. This is very important for preventing "hitches" in gameplay.
            ScreenManager.Game.ResetElapsedTime();

            // Get a reference to the SpriteBatch from the screenmanager
            spriteBatch = ScreenManager.SpriteBatch;


            // Set initial gamer resources
            Gamer1.LoadContent(content, "Gamer1WithinCrosshair");
            // Gamer1 starts 30 pixels inside the left edge of the title-safe area and 100 pixels
            // below its top; its origin is the texture center.
            Gamer1.Scale = 1;
            Gamer1.Position = new Vector2(vp.TitleSafeArea.Left + 30, vp.TitleSafeArea.Y + 100);
            Gamer1Origin = new Vector2(Gamer1.mSpriteTexture.Width / 2, Gamer1.mSpriteTexture.Height / 2);
            // reference cursors
            Gamer1Crosshair = new Sprite();
            // Only the textures are used; Draw places both crosshairs at the gamers' positions.
            Gamer1Crosshair.LoadContent(content, "CrosshairGamerOne");
            Gamer2Crosshair = new Sprite();
            Gamer2Crosshair.LoadContent(content, "CrosshairGamerTwo");
            // used for gamer boundaries 
            AlterEgo = new Sprite();
            // The probe uses the crosshair texture, so its pixel array serves as the collision
            // mask for both gamers and for every move test.
            AlterEgo.LoadContent(content, "CrosshairGamerOne");
            AlterEgo.Scale = 1;
            AlterEgo.Position = Gamer1.Position;
            alterEgoOrigin = new Vector2(AlterEgo.mSpriteTexture.Width / 2, AlterEgo.mSpriteTexture.Height / 2);
            // GetData fills the array row by row, so its length must be width times height.
            GamerOneTextureData = new Color[AlterEgo.mSpriteTexture.Width * AlterEgo.mSpriteTexture.Height];
            AlterEgo.mSpriteTexture.GetData(GamerOneTextureData);

            Gamer2.LoadContent(content, "Gamer2WithinCrosshair");
            Gamer2.Scale = 1;
            // Gamer2 starts 30 pixels inside the right edge and 200 pixels down, and faces -X (180
            // degrees) toward Gamer1.
            Gamer2.Position = new Vector2(vp.TitleSafeArea.Right - 30, vp.TitleSafeArea.Y + 200);
            Gamer2Angle = MathHelper.ToRadians(180);

            Gamer2Origin = new Vector2(Gamer2.mSpriteTexture.Width / 2, Gamer2.mSpriteTexture.Height / 2);

            // Load other level sprites
            LevelOverlay = new Sprite();
            LevelOverlay.Scale = 1;
            // The overlay is drawn after the turrets, above the playfield and under the HUD.
            LevelOverlay.LoadContent(content, "Level2_Overlay");
            LevelOverlay.Position = new Vector2(0, 0);

            RailingTopRect = new Sprite();
            RailingTopRect.LoadContent(content, "Level2_Obstacle_Top");
            RailingTopRect.Scale = 1;
            // Placed at the top-left corner of Obstacle1Rectangle (301, 186), so its pixels line
            // up with the outer box used for the coarse test.
            RailingTopRect.Position = new Vector2(301, 186); 
            rectTopTextureData = new Color[RailingTopRect.mSpriteTexture.Width * RailingTopRect.mSpriteTexture.Height];
            RailingTopRect.mSpriteTexture.GetData(rectTopTextureData);
            // Same shape as the gamer transforms: minus the sprite's Origin, then plus its
            // Position.
            RectTopTransform = Matrix.CreateTranslation(new Vector3(-RailingTopRect.Origin, 0.0f)) *
                               Matrix.CreateTranslation(new Vector3(RailingTopRect.Position, 0.0f));

            RailingBottomRect = new Sprite();
            RailingBottomRect.LoadContent(content, "Level2_Obstacle_Bottom");
            RailingBottomRect.Scale = 1;
            // Matches the top-left corner of RailingInnerRectBottom (306, 344).
            RailingBottomRect.Position = new Vector2(306, 344);
            rectBottomTextureData = new Color[RailingBottomRect.mSpriteTexture.Width * RailingBottomRect.mSpriteTexture.Height];
            RailingBottomRect.mSpriteTexture.GetData(rectBottomTextureData);
            RectBottomTransform = Matrix.CreateTranslation(new Vector3(-RailingBottomRect.Origin, 0.0f)) *
                                  Matrix.CreateTranslation(new Vector3(RailingBottomRect.Position, 0.0f)); 

            Turret1.LoadContent(content, "Turret1");
            Turret1.Scale = 1;
            Turret1.Position = new Vector2(500, 100);
            // Pivot 37 pixels from the left edge at mid height; Draw rotates the turret around it.
            Turret1Origin = new Vector2(37, Turret1.mSpriteTexture.Height / 2);

            // Turret2 reuses the "Turret1" asset.
            Turret2.LoadContent(content, "Turret1");
            Turret2.Scale = 1;
            Turret2.Position = new Vector2(500, 600);
            Turret2Origin = new Vector2(37, Turret2.mSpriteTexture.Height / 2);


            SceneBackground = new Sprite();
            SceneBackground.Scale = 1;
            SceneBackground.LoadContent(content, "Background2");
            SceneBackground.Position = new Vector2(0, 0);


            // Font for the ammo counters.
            spriteFont = content.Load<SpriteFont>("Arial");


            // read in counter artwork
            CountersBackgroundGamer1 = new Sprite();
            CountersBackgroundGamer1.Scale = 1;
            CountersBackgroundGamer1.LoadContent(content, "CountersBackground");

            // Get data for gamer thumbnails
            if (Gamer.SignedInGamers[controllingPlayer] != null)
            {
                // Only runs when a gamer is signed in on Gamer1's pad. The picture becomes a
                // square thumbnail at the top-left of the safe area, whose side equals the counter
                // background's height.
                GamerProfile gamerOne = Gamer.SignedInGamers[controllingPlayer].GetProfile();
                Gamer1Thumbnail = new Sprite();
                Gamer1Thumbnail.Scale = .5f;
                using (System.IO.Stream picture = gamerOne.GetGamerPicture())
                    Gamer1Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);
                // The texture comes from a stream rather than the content manager, so
                // content.Unload does not release it.
                gamer1ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Left, vp.TitleSafeArea.Top, 
                    CountersBackgroundGamer1.mSpriteTexture.Height, CountersBackgroundGamer1.mSpriteTexture.Height);
            }

            // The counter background is shifted right by its own height to leave room for the
            // square thumbnail, whether or not a picture was loaded.
            CountersBackgroundGamer1.Position = new Vector2(vp.TitleSafeArea.Left + CountersBackgroundGamer1.mSpriteTexture.Height, vp.TitleSafeArea.Top);
            Gamer1PaintBallCounterPosition = new Vector2(CountersBackgroundGamer1.Position.X + 80, CountersBackgroundGamer1.Position.Y + 10);

            //Gamer2             
            CountersBackgroundGamer2 = new Sprite();
            CountersBackgroundGamer2.Scale = 1;
            CountersBackgroundGamer2.LoadContent(content, "CountersBackground");


            // Get data for gamer thumbnails
            if (Gamer.SignedInGamers[subordinatePlayer] != null)
            {
                GamerProfile gamerTwo = Gamer.SignedInGamers[subordinatePlayer].GetProfile();
                Gamer2Thumbnail = new Sprite();
                Gamer2Thumbnail.Scale = .5f;
                using (System.IO.Stream picture = gamerTwo.GetGamerPicture())
                    Gamer2Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);
                // Gamer2's thumbnail is the same square, placed against the right edge of the safe
                // area.
                gamer2ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height, 
                    vp.TitleSafeArea.Top, CountersBackgroundGamer2.mSpriteTexture.Height, CountersBackgroundGamer2.mSpriteTexture.Height);
            }


            // The background ends where the thumbnail begins. With Right 1200, height 64 and width
            // 200, X = 1200 - 64 - 200 = 936 and the thumbnail starts at 1136.
            CountersBackgroundGamer2.Position = new Vector2(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height - CountersBackgroundGamer2.mSpriteTexture.Width, vp.TitleSafeArea.Top);
            Gamer2PaintBallCounterPosition = new Vector2(CountersBackgroundGamer2.Position.X + 80, CountersBackgroundGamer2.Position.Y + 10);

            // Load paint balls
            Fireball ball = new Fireball();
            ball.LoadContent(content, "Ball");
            // Gamer balls take their life from ScreenManager.BulletLife, while turret balls are
            // set to 700 each time they are fired.
            ball._fireBall_Life = ScreenManager.BulletLife;
            GamerOneBullets.Add(ball);
            // Read once from the first ball; the turret pixel tests reuse it for every ball.
            ballTextureData = new Color[ball.mSpriteTexture.Width * ball.mSpriteTexture.Height];
            ball.mSpriteTexture.GetData(ballTextureData);

            Fireball ball1 = new Fireball();
            ball1.LoadContent(content, "Ball");
            ball1._fireBall_Life = ScreenManager.BulletLife;
            GamerOneBullets.Add(ball1);

            Fireball ball2 = new Fireball();
            ball2.LoadContent(content, "Ball");
            ball2._fireBall_Life = ScreenManager.BulletLife;
            GamerTwoBullets.Add(ball2);

            Fireball ball3 = new Fireball();
            ball3.LoadContent(content, "Ball");
            ball3._fireBall_Life = ScreenManager.BulletLife;
            GamerTwoBullets.Add(ball3);

            // Update presence for both gamers
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                // Applied to every signed-in gamer, not only the two active pads.
                gamer.Presence.PresenceMode = (GamerPresenceMode)33;
                gamer.Presence.PresenceValue = 4;
            }

            Turret1.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            Turret2.Update(new GameTime(), Vector2.Zero, Vector2.Zero);

            // Countdowns start full, so an activated turret waits one full interval before its
            // first shot.
            Turret1MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
            Turret2MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;

            // Start processing collision detection - several rectangles, several pixel level check (arrays)
            // Gamer1 is always Gamer with Resources Object
            GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                                Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0.0f));
            // Initial transforms and rectangles are needed before the first Update, because ball
            // hits and go/no-go tests read them and they are refreshed only on accepted moves.
            // Both gamers use the crosshair origin and size.
            GamerOneRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0,
                                AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerOneTransform);

            GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                                Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0.0f));
            GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0,
                                AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerTwoTransform);
        }


        /// <summary>
        /// Unload all assets
        /// </summary>
        public override void UnloadContent()
        {
            // Releases every asset loaded through this content manager.
            content.Unload();
            // The profile pictures were made from streams, outside the content manager.
            if (Gamer1Thumbnail != null)
                Gamer1Thumbnail.mSpriteTexture.Dispose();
            if (Gamer2Thumbnail != null)
                Gamer2Thumbnail.mSpriteTexture.Dispose();
        }


        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base call updates the transition state and IsActive, which the rest of this
            // method depends on.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update both gamers separately
            if (IsActive)
            {
                // Both pads are read once per frame; every later check in this update uses these
                // two snapshots.
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player2GamePadState = GamePad.GetState(subordinatePlayer);

                // Once a round is over, nothing moves, fires or turns; the early return skips all
                // of that.
                if (currentGameState == GameState.OverAndOut)
                {
                    if (player1GamePadState.IsButtonDown(Buttons.B) || player2GamePadState.IsButtonDown(Buttons.B) ||
                        (player1GamePadState.IsButtonDown(Buttons.A) || player2GamePadState.IsButtonDown(Buttons.A)))
                    {
                        // Either pad's A or B ends the level screen.
                        moveOnToNextScreen();
                    }

                    // Motors are stopped on every frame of the ended state.
                    resetControllerVibration();
                    player1PreviousGamePadState = player1GamePadState;
                    player2PreviousGamePadState = player2GamePadState;
                    return;
                }


                // If either pad drops out, the level pauses and flags ScreenManager with the
                // reason before the pause menu is added; the return skips this frame's play.
                if (!player1GamePadState.IsConnected || !player2GamePadState.IsConnected)
                {
                    isGamePaused = true;
                    resetControllerVibration();
                    ScreenManager.ThrownoutBecauseOfControllerDisconnect = true;
                    ScreenManager.AddScreen(new PauseMenu());
                    return;
                }

                // With the counter at 10, ten active updates after a burst starts it reaches 0 and
                // the motors stop. More hits in the meantime only keep the flag set.
                if (isControllerVibrating)
                {
                    vibrationCounter--;
                    if (vibrationCounter.Equals(0))
                    {
                        resetControllerVibration();
                    }
                }

                // Update the reload time in case there's a current delay applied
                if (reloadTime > 0) reloadTime--;
                // Both cooldowns fall by one per active update and stop at 0, before the firing
                // methods test them.
                if (gun2reloadTime > 0) gun2reloadTime--;

                // Initial position vector
                positionVector = new Vector2(0, 0);

                // Determine direction gamers are facing (Left Stick) and is not going anywhere centrally.
                // Then try to move out of potential obstacles. Otherwise keep position where it is.
                if (player1GamePadState.ThumbSticks.Left.Y != 0 ||
                    player1GamePadState.ThumbSticks.Left.X != 0)
                {
                    // Atan2(Y, -X) gives the direction of the negated step, and the position is
                    // later reduced by it. For stick right (1, 0): angle pi, direction (-1, 0), so
                    // the position gains +X. For stick up (0, 1): angle pi/2, direction (0, 1), so
                    // the position loses Y and moves up the screen. Stick tilt is lost, so speed
                    // does not depend on how far the stick is pushed.
                    float movementAngle = (float)Math.Atan2(player1GamePadState.ThumbSticks.Left.Y,
                        -player1GamePadState.ThumbSticks.Left.X);

                    // Stored on the shared ScreenManager; Gamer2's handling below overwrites it in
                    // the same frame.
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(movementAngle),
                        (float)(Math.Sin(movementAngle)));

                    // Kept so a rejected move also undoes the turn.
                    float holdCurrentAngle = Gamer1Angle;
                    
                    // Facing follows the stick: (1, 0) gives 0, which matches the +X step above.
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Left.Y,
                        player1GamePadState.ThumbSticks.Left.X);

                    // GamerMoveSpeed times a unit vector, so each step has the same length.
                    positionVector = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;

                    // go/no-go decision for gamer
                    if (goNoGoDecisionGamer1(Gamer1.Position - positionVector))
                    {
                        // The step is applied only if the probe at the candidate position reported
                        // no obstacle or opponent. Clamping then keeps the center inside the
                        // title-safe area, while the sprite can still reach half its size past the
                        // edge.
                        Gamer1.Position -= positionVector;

                        // update boundaries - and checks against boundaries
                        Gamer1.Position.X = MathHelper.Clamp(Gamer1.Position.X,
                            vp.TitleSafeArea.Left, vp.TitleSafeArea.Right);
                        Gamer1.Position.Y = MathHelper.Clamp(Gamer1.Position.Y,
                            vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);

                        // update gamer rectangle and transform
                        GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                                            Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0.0f));
                        // The transform and rectangle change together, so this frame's hit tests
                        // see the new spot.
                        GamerOneRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0,
                                            AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerOneTransform);
                    }
                    else
                    {
                        // due to go-noGo decision, do not turn gamer
                        Gamer1Angle = holdCurrentAngle;

                         // ensure that no position will be stored for the decision below if thumbsticks left is not neutral 
                        positionVector = new Vector2(0, 0);
                    }
                }

                // Determine direction gamers are facing (Right Stick)
                if (player1GamePadState.ThumbSticks.Right.Y != 0 ||
                    player1GamePadState.ThumbSticks.Right.X != 0)
                {
                    // The right stick only turns the gamer and never moves it; it overrides the
                    // facing set by the left stick.
                    float holdCurrentAngle = Gamer1Angle;

                    // Same mapping as the left stick: (0, 1) gives -pi/2, which is up the screen.
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Right.Y,
                        player1GamePadState.ThumbSticks.Right.X);

                    // check whether gamer touches boundary - but only if the gamer is not moving otherwise
                    if (!goNoGoDecisionGamer1(new Vector2(Gamer1.Position.X + positionVector.X,
                        Gamer1.Position.Y + positionVector.Y)))
                    {
                        // The test point is the current position plus positionVector. After an
                        // accepted move of step v from P, the gamer is at P - v, so the point is
                        // P; with no move it is the current position. Since collision ignores
                        // rotation, only the position decides.
                        Gamer1Angle = holdCurrentAngle;
                    }
                }


                // Determine direction gamers are facing (Left Stick); Gamer2's turn check starts
                // from no offset, not from Gamer1's step.
                positionVector = new Vector2(0, 0);
                if (player2GamePadState.ThumbSticks.Left.Y != 0 ||
                    player2GamePadState.ThumbSticks.Left.X != 0)
                {
                    // Same mapping as for Gamer1.
                    float movementAngle = (float)Math.Atan2(player2GamePadState.ThumbSticks.Left.Y,
                        -player2GamePadState.ThumbSticks.Left.X);
                    // Overwrites the direction Gamer1's handling stored.
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(movementAngle),
                        (float)(Math.Sin(movementAngle)));
                    float holdCurrentAngle = Gamer2Angle;
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Left.Y,
                        player2GamePadState.ThumbSticks.Left.X);
                    // Gamer2's step has the same length as Gamer1's.
                    positionVector = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;

                    // go/no-go decision for gamer
                    if (goNoGoDecisionGamer2(Gamer2.Position - positionVector))
                    {
                        // update position, boundaries and check against boundaries
                        Gamer2.Position -= positionVector;
                        // Same clamp to the title-safe area as Gamer1.
                        Gamer2.Position.X = MathHelper.Clamp(Gamer2.Position.X,
                            vp.TitleSafeArea.Left, vp.TitleSafeArea.Right);
                        Gamer2.Position.Y = MathHelper.Clamp(Gamer2.Position.Y,
                            vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);

                        // update gamer rectangle and transform
                        GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                                            Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0.0f));
                        // Gamer2's transform also uses the crosshair origin and size.
                        GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0,
                                            AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerTwoTransform);
                    }
                    else
                    {
                        // due to go-noGo decision, do not turn gamer
                        Gamer2Angle = holdCurrentAngle;

                        // ensure that no position will be stored for the decision below if thumbsticks left is not neutral 
                        positionVector = new Vector2(0, 0);
                    }
                }

                // Determine direction gamers are facing (Right Stick)
                if (player2GamePadState.ThumbSticks.Right.Y != 0 ||
                    player2GamePadState.ThumbSticks.Right.X != 0)
                {
                    float holdCurrentAngle = Gamer2Angle;

                    // Turning Gamer2 is checked the same way as turning Gamer1.
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Right.Y,
                        player2GamePadState.ThumbSticks.Right.X);

                    // check whether gamer touches boundary - but only if the gamer is not moving otherwise
                    if (!goNoGoDecisionGamer2(new Vector2(Gamer2.Position.X + positionVector.X,
                        Gamer2.Position.Y + positionVector.Y)))
                    {
                        // Restores the facing when the position check fails.
                        Gamer2Angle = holdCurrentAngle;
                    }
                }

                // Firing runs after both moves, so ball hits are tested against this frame's
                // rectangles.
                updateGamer1Firing(gameTime);
                updateGamer2Firing(gameTime);

                // Only fire on gamers once the turret has been activated
                if (turret1IsActive)
                        updateTurret1Firing(gameTime);
                if (turret2IsActive)
                    updateTurret2Firing(gameTime);


                // Continue to turn to face the enemy gamers
                turret1Angle = HelperClass.TurnToFace(Turret1.Position,
                    turret1Enemy == 1 ? Gamer1.Position : Gamer2.Position, turret1Angle, TURRETTURNSPEED);
                // Turrets keep turning toward their target even while inactive, so they already
                // face the target when switched on.
                turret2Angle = HelperClass.TurnToFace(Turret2.Position,
                    turret2Enemy == 1 ? Gamer1.Position : Gamer2.Position, turret2Angle, TURRETTURNSPEED);


                // Current states become previous ones for the next update.
                player1PreviousGamePadState = player1GamePadState;
                player2PreviousGamePadState = player2GamePadState;

                #region Sound
                // The audio engine is updated once per active frame.
                AudioManager.audioEngine.Update();
                #endregion
                return;
            }


            // Keep gamepad states current while the level is not active
            if (isGamePaused)
            {
                // While paused, previous is set equal to current so both hold the same reading
                // after the pause.
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player1PreviousGamePadState = player1GamePadState;

                player2GamePadState = GamePad.GetState(subordinatePlayer);
                player2PreviousGamePadState = player2GamePadState;
            }
        }


        /// <summary>
        /// Update gamer for firing and fire once button is pressed - and check hits
        /// </summary>
        /// <param name="theGameTime"></param>
        private void updateGamer1Firing(GameTime theGameTime)
        {
            // Each visible ball moves, then is tested in order against Gamer2, Obstacle1,
            // Obstacle2, Turret1 and Turret2, and the first overlap wins. Gamer balls use
            // rectangle overlap only, with no pixel test, and are never tested against their own
            // shooter.
            foreach (Fireball ball in GamerOneBullets)
            {
                if (ball.Visible)
                {
                    ball.Update(theGameTime);

                    // Check for ball intersecting gamer's rectangle
                    if (ball.Size.Intersects(GamerTwoRectangle))
                    {
                        // Splash vibrating motors
                        isControllerVibrating = true;
                        // The victim's pad vibrates.
                        GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);

                        // Each hit adds SplashIncrement to the victim's hit level, with no upper
                        // limit.
                        Gamer2HitLevel += ScreenManager.SplashIncrement;

                        if (Gamer2HitLevel >= 100)
                        {
                            // Winner 0 is Gamer1; the star effect is placed on the winner.
                            manageOverAndOutProcedure(Gamer1.Position, 0);
                        }

                        // Hide fireball
                        ball.Visible = false;

                        // Sound Cue call
                        AudioManager.PlaySound("GamerHit");

                        // Trigger particle system on gamer hit
                        this.ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                        this.ScreenManager.MercuryParticleFired = true;
                    }
                    // Check for ball with obstacle
                    else if (ball.Size.Intersects(Obstacle1Rectangle))
                    {
                        // Obstacle hits just hide the ball and move on to the next one.
                        ball.Visible = false;
                        continue;
                    }
                    else if (ball.Size.Intersects(Obstacle2Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }
                    // Check for ball intersecting a turret 
                    else if (ball.Size.Intersects(Turret1Rectangle))
                    {
                        // Hitting a turret switches it on and aims it at Gamer2, the shooter's
                        // opponent. It stays on until the round ends, and a later hit by Gamer2
                        // aims it back at Gamer1.
                        ball.Visible = false;
                        turret1IsActive = true;
                        turret1Enemy = 2;

                        // Trigger particle system on turret hit
                        this.ScreenManager.mercuryEffectMagicTrail.Trigger(Turret1.Position);
                        this.ScreenManager.MercuryParticleFired = true;

                        // Sound Cue call
                        AudioManager.PlaySound("TurretHit");
                    }
                    else if (ball.Size.Intersects(Turret2Rectangle))
                    {
                        // Same handling for Turret2.
                        ball.Visible = false;
                        turret2IsActive = true;
                        turret2Enemy = 2;
                        this.ScreenManager.mercuryEffectMagicTrail.Trigger(Turret2.Position);
                        this.ScreenManager.MercuryParticleFired = true;
                        AudioManager.PlaySound("TurretHit");
                    }
                }
            }

            // Fire when a players chooses
            if (player1GamePadState.IsButtonDown(Buttons.RightTrigger))
            {
                // The trigger is level-triggered: holding it fires whenever the cooldown is 0. A
                // shot sets 15, Update lowers it to 0 fifteen updates later, so a held trigger
                // fires once per 15 updates.
                if (PaintBallCountGamer1 > 0)
                {
                    // A shot also needs a hidden ball, so at most two of this gamer's balls are in
                    // flight.
                    if (reloadTime.Equals(0) && GamerOneBullets.Exists(ball => !ball.Visible))
                    {
                        PaintBallCountGamer1--;
                        ShootBullet(Gamer1, ref GamerOneBullets, Gamer1Angle);

                        // Add artificial reload delay time
                        reloadTime = 15;
                    }
                }
                else if (PaintBallCountGamer1 == 0)
                {
                    // Reload gun with paint ball counter to base value
                    reloadTime = 150;
                    // A refill happens only while the trigger is held with zero ammo. The count is
                    // restored at once, but the 150-update cooldown delays the next shot.
                    AudioManager.PlaySound("GunReload");
                    PaintBallCountGamer1 = ScreenManager.PaintBallCount;
                }
            }
        }


        /// <summary>
        /// Update gamer for firing and fire once button is pressed - and check hits
        /// </summary>
        /// <param name="theGameTime"></param>
        private void updateGamer2Firing(GameTime theGameTime)
        {

            // Mirror of updateGamer1Firing: Gamer2's balls are tested against Gamer1, the
            // obstacles and the turrets, in that order.
            foreach (Fireball ball in GamerTwoBullets)
            {
                if (ball.Visible)
                {
                    ball.Update(theGameTime);

                    // Check for ball intersecting gamer's rectangle
                    if (ball.Size.Intersects(GamerOneRectangle))
                    {
                        // Splash vibrating motors
                        isControllerVibrating = true;
                        // Gamer1's pad vibrates.
                        GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);

                        Gamer1HitLevel += ScreenManager.SplashIncrement;

                        if (Gamer1HitLevel >= 100)
                        {
                            // Winner 1 is Gamer2; the star effect is placed on Gamer2.
                            manageOverAndOutProcedure(Gamer2.Position, 1);
                        }

                        // Hide fireball
                        ball.Visible = false;

                        // Sound Cue call
                        AudioManager.PlaySound("GamerHit");

                        // Trigger particle system on gamer hit
                        this.ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                        this.ScreenManager.MercuryParticleFired = true;
                    }
                    // Check for ball with obstacle
                    else if (ball.Size.Intersects(Obstacle1Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }
                    else if (ball.Size.Intersects(Obstacle2Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }
                    // Check for ball intersecting a turret 
                    else if (ball.Size.Intersects(Turret1Rectangle))
                    {
                        ball.Visible = false;
                        turret1IsActive = true;
                        // A hit by Gamer2 aims Turret1 at Gamer1.
                        turret1Enemy = 1;
                        this.ScreenManager.mercuryEffectMagicTrail.Trigger(Turret1.Position);
                        this.ScreenManager.MercuryParticleFired = true;
                        AudioManager.PlaySound("TurretHit");
                    }
                    else if (ball.Size.Intersects(Turret2Rectangle))
                    {
                        ball.Visible = false;
                        turret2IsActive = true;
                        // A hit by Gamer2 aims Turret2 at Gamer1.
                        turret2Enemy = 1;
                        this.ScreenManager.mercuryEffectMagicTrail.Trigger(Turret2.Position);
                        this.ScreenManager.MercuryParticleFired = true;
                        AudioManager.PlaySound("TurretHit");
                    }
                }
            }


            // Fire when a players chooses
            if (player2GamePadState.IsButtonDown(Buttons.RightTrigger))
            {
                if (PaintBallCountGamer2 > 0)
                {
                    // Same 15-update cadence and two-ball limit as Gamer1, using gun2reloadTime.
                    if (gun2reloadTime.Equals(0) && GamerTwoBullets.Exists(ball => !ball.Visible))
                    {
                        PaintBallCountGamer2--;
                        ShootBullet(Gamer2, ref GamerTwoBullets, Gamer2Angle);

                        // Add artificial reload delay time
                        gun2reloadTime = 15;
                    }
                }
                else if (PaintBallCountGamer2 == 0)
                {
                    // Reload gun with paint ball counter to base value
                    gun2reloadTime = 150;
                    // Same refill rule as Gamer1.
                    AudioManager.PlaySound("GunReload");
                    PaintBallCountGamer2 = ScreenManager.PaintBallCount;
                }
            }
        }


        /// <summary>
        /// Update turret 1 gun for firing and fire continuous - and check hits on both gamers
        /// </summary>
        /// <param name="theGameTime"></param>
        private void updateTurret1Firing(GameTime theGameTime)
        {
            // A visible ball is moved and tested. A hidden ball is relaunched when the countdown
            // is 0, otherwise the countdown drops by one. The wait therefore starts when the ball
            // vanishes.
            foreach (Fireball ball in Turret1Balls)
            {
                if (ball.Visible)
                {
                    // Check for a hit in within turret's range . . .
                    bool hit = false;

                    ball.Update(theGameTime);
                    // Translation only, placing the ball texture's top-left at ball.Position for
                    // the pixel test.
                    Matrix ballTransform = Matrix.CreateTranslation(new Vector3(ball.Position, 0.0f));
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, ball.mSpriteTexture.Width,
                        ball.mSpriteTexture.Height), ballTransform);

                    // Turret balls hurt either gamer and need a pixel overlap after the coarse
                    // rectangle test. Because of else-if, a rectangle overlap with Gamer1 that
                    // misses on pixels skips the Gamer2 and obstacle tests this frame.
                    if (ball.Size.Intersects(GamerOneRectangle))
                    {
                        // first check transrect
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height, 
                            ballTextureData, GamerOneTransform, AlterEgo.mSpriteTexture.Width, 
                            AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            // The ball is hidden below, after the hit is scored.
                            hit = true;

                            this.ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                            this.ScreenManager.MercuryParticleFired = true;

                            // Splash vibrating motors
                            isControllerVibrating = true;
                            GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);

                            // Turret hits raise the hit level the same way as gamer hits.
                            Gamer1HitLevel += ScreenManager.SplashIncrement;

                            if (Gamer1HitLevel >= 100)
                            {
                                // A gamer finished by a turret counts as a win for the other
                                // gamer.
                                manageOverAndOutProcedure(Gamer2.Position, 1);
                            }
                        }
                    }
                    // Check for ball intersecting gamer's rectangle
                    else if (ball.Size.Intersects(GamerTwoRectangle))
                    {
                        // Gamer2 is tested with the same crosshair mask, placed by
                        // GamerTwoTransform.
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height,
                            ballTextureData, GamerTwoTransform, AlterEgo.mSpriteTexture.Width,
                            AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hit = true;

                            this.ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                            this.ScreenManager.MercuryParticleFired = true;

                            // Splash vibrating motors
                            isControllerVibrating = true;
                            GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);

                            Gamer2HitLevel += ScreenManager.SplashIncrement;

                            if (Gamer2HitLevel >= 100)
                            {
                                // Gamer2 reaching 100 gives the win to Gamer1.
                                manageOverAndOutProcedure(Gamer1.Position, 0);
                            }
                        }
                    }
                    // Check for ball within an obstacle
                    else if (ball.Size.Intersects(Obstacle1Rectangle))
                    {
                        // Obstacles hide turret balls on rectangle overlap alone.
                        ball.Visible = false;
                        continue;
                    }
                    else if (ball.Size.Intersects(Obstacle2Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }


                    // Sound Cue call
                    if (hit)
                    {
                        // Only a pixel-confirmed hit hides the ball; a rectangle-only overlap
                        // leaves it flying.
                        AudioManager.PlaySound("GamerHit");
                        isControllerVibrating = true;

                        // Hide fireball
                        ball.Visible = false;
                    }
                }
                else if (Turret1MissileRespawnInterval.Equals(0))
                {
                    // The relaunch sets life to 700 and fires from the turret's pivot along its
                    // current angle.
                    ball.Visible = true;
                    ball._fireBall_Life = 700;
                    Vector2 turret1Direction = new Vector2((float)(Math.Cos(turret1Angle)), (float)(Math.Sin(turret1Angle)));
                    ball.Fire(Turret1.Position, ScreenManager.TurretBallShootingSpeed, turret1Direction);
                    // Restarts the wait for the next time the ball vanishes.
                    Turret1MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
                }
                else
                {
                    // Here the countdown is above 0, so it drops by one. With interval 3: 3 to 2,
                    // 2 to 1, 1 to 0, and the fourth hidden update relaunches.
                    Turret1MissileRespawnInterval =
                        Turret1MissileRespawnInterval.Equals(0) ? 0 : Turret1MissileRespawnInterval - 1;
                }
            }
        }


        /// <summary>
        /// Update turret 2 gun for firing and fire continuous - and check hits on both gamers
        /// </summary>
        /// <param name="theGameTime"></param>
        private void updateTurret2Firing(GameTime theGameTime)
        {
            // Same cycle as updateTurret1Firing, for Turret2 and its own countdown.
            foreach (Fireball ball in Turret2Balls)
            {
                if (ball.Visible)
                {
                    // Check for a hit in within turret's range . . .
                    bool hit = false;

                    ball.Update(theGameTime);
                    // Translation only, as for Turret1's ball.
                    Matrix ballTransform = Matrix.CreateTranslation(new Vector3(ball.Position, 0.0f));
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, ball.mSpriteTexture.Width,
                        ball.mSpriteTexture.Height), ballTransform);

                    if (ball.Size.Intersects(GamerOneRectangle))
                    {
                        // first check transrect
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height,
                            ballTextureData, GamerOneTransform, AlterEgo.mSpriteTexture.Width,
                            AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hit = true;

                            this.ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                            this.ScreenManager.MercuryParticleFired = true;

                            // Splash vibrating motors
                            isControllerVibrating = true;
                            GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);

                            Gamer1HitLevel += ScreenManager.SplashIncrement;

                            if (Gamer1HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer2.Position, 1);
                            }
                        }
                    }
                    // Check for ball intersecting gamer's rectangle
                    else if (ball.Size.Intersects(GamerTwoRectangle))
                    {
                        // Gamer2 again uses the crosshair mask with GamerTwoTransform.
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height,
                            ballTextureData, GamerTwoTransform, AlterEgo.mSpriteTexture.Width,
                            AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hit = true;

                            this.ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                            this.ScreenManager.MercuryParticleFired = true;

                            // Splash vibrating motors
                            isControllerVibrating = true;
                            GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);

                            Gamer2HitLevel += ScreenManager.SplashIncrement;

                            if (Gamer2HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer1.Position, 0);
                            }
                        }
                    }
                    // Check for ball within an obstacle
                    else if (ball.Size.Intersects(Obstacle1Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }
                    else if (ball.Size.Intersects(Obstacle2Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }


                    // Sound Cue call
                    if (hit)
                    {
                        AudioManager.PlaySound("GamerHit");
                        isControllerVibrating = true;

                        // Hide fireball
                        ball.Visible = false;
                    }
                }
                else if (Turret2MissileRespawnInterval.Equals(0))
                {
                    // Fires along turret2Angle with life 700.
                    ball.Visible = true;
                    ball._fireBall_Life = 700;
                    Vector2 turret2Direction = new Vector2((float)(Math.Cos(turret2Angle)), (float)(Math.Sin(turret2Angle)));
                    ball.Fire(Turret2.Position, ScreenManager.TurretBallShootingSpeed, turret2Direction);
                    Turret2MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
                }
                else
                {
                    // Counts down while the ball is hidden, as for Turret1.
                    Turret2MissileRespawnInterval =
                        Turret2MissileRespawnInterval.Equals(0) ? 0 : Turret2MissileRespawnInterval - 1;
                }
            }
        }


        /// <summary>
        /// Process Over And Out Procedure - There is a winner, Gamer1 or Gamer2, and provide handling information
        /// </summary>
        /// <param name="triggerPosition"></param>
        /// <param name="winningGamer"></param>
        private void manageOverAndOutProcedure(Vector2 triggerPosition, int winningGamer)
        {
            // A chapter ends once: a later hit in the same update does not score it again.
            if (currentGameState == GameState.OverAndOut)
                return;
            // Looked up through the same controller indices as LoadContent; it is null when no
            // gamer is signed in on that pad, which leaves the name empty.
            SignedInGamer winningPlayer;

            // update gamer scores
            string winnerName = string.Empty;
            // 0 credits Gamer1; any other value credits Gamer2.
            if (winningGamer == 0)
            {
                ScreenManager.Gamer1Score++;
                ScreenManager.LevelWinner = 0;
                winningPlayer =
                    Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[0]];
            }
            else
            {
                ScreenManager.Gamer2Score++;
                ScreenManager.LevelWinner = 1;
                winningPlayer =
                    Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[1]];
            }
            // Score text is rebuilt so Draw shows the new totals.
            gamerScores = ScreenManager.Gamer1Score + " : " + ScreenManager.Gamer2Score;


            // Callers pass the winner's position here.
            this.ScreenManager.mercuryEffectStarTrail.Trigger(triggerPosition);
            this.ScreenManager.MercuryParticleFired = true;

            // Sound Cue call
            AudioManager.PlaySound("Applause");

            // Change Game State
            currentGameState = GameState.OverAndOut;


            // Get winner's gamertag
            if (winningPlayer != null)
            {
                winnerName = winningPlayer.Gamertag;
            }
            // Both turrets go idle. Strength is set to 0 so hits still handled later in the same
            // update, since the firing loops keep running, do not start the motors again.
            resetControllerVibration();
            turret1IsActive = false;
            turret2IsActive = false;
            currentVibration = 0.0f;
            resetControllerVibration();
            // The popup shows an empty name when the winner is not signed in.
            ScreenManager.PopUpInformation("Level winner: " + winnerName);
        }


        /// <summary>
        /// Fireball information processed
        /// </summary>
        /// <param name="Gamer"></param>
        /// <param name="GamerBullets"></param>
        /// <param name="GamerAngle"></param>
        private void ShootBullet(Sprite Gamer, ref List<Fireball> GamerBullets, float GamerAngle)
        {
            // Unit vector along the gamer's facing; it matches the angle used to place the muzzle.
            Vector2 bulletMoveDirection = new Vector2((float)(Math.Cos(GamerAngle)), (float)(Math.Sin(GamerAngle)));

            // Balls are reused: the first hidden ball is relaunched. LoadContent gives each gamer
            // two balls, and the caller fires only while one of them is hidden.
            foreach (Fireball ball in GamerBullets)
            {
                if (!ball.Visible)
                {
                    // The start point comes from HelperClass.RotatePosDiffAroundCenter using the
                    // gamer's center, ScreenManager.diffBetweenNozzleAgent and the facing angle.
                    ball.Fire(HelperClass.RotatePosDiffAroundCenter(Gamer.Position, 
                        ScreenManager.diffBetweenNozzleAgent, GamerAngle),
                        ScreenManager.GamerShootingSpeed, bulletMoveDirection);
                    // Only one ball is launched per call.
                    break;
                }
            }
        }


        /// <summary>
        /// Handle Decide to move Gamer1 or not
        /// </summary>
        /// <param name="newPosition"></param>
        private bool goNoGoDecisionGamer1(Vector2 newPosition)
        {
            // Starts as allowed, and any blocking check sets it to false. There is no early
            // return, so every check runs.
            bool goDecision = true;

            // Update alterEgo "GamerOne" to tested newPosition
            AlterEgo.Position = newPosition;

            // Recalculate rectangle for "GamerOne" when applied
            Matrix alterEgoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                                       Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0.0f));
            // Moving AlterEgo is a side effect shared by both gamers' checks; AlterEgo is never
            // drawn, so only its transform and rectangle matter.
            Rectangle alterEgoRect = HelperClass.CalculateBoundingRectangle(
                new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), alterEgoTransform);

            // The outer box only gates the finer checks. The top pixel test wins over the bottom
            // when both overlap. For a probe spanning y 250..290, which touches top (194..266) and
            // middle (258..344), the move is blocked by the middle bar whatever the pixels say.
            if (alterEgoRect.Intersects(Obstacle1Rectangle))
            {
                // get close and check top or bottom and mid railing
                if (alterEgoRect.Intersects(RailingInnerRectTop))
                {
                    // Pixel test of the top railing sprite against the crosshair mask at the
                    // candidate spot.
                    if (HelperClass.IntersectPixels(RectTopTransform, RailingTopRect.mSpriteTexture.Width,
                        RailingTopRect.mSpriteTexture.Height, rectTopTextureData, alterEgoTransform,
                        AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height,
                        GamerOneTextureData))
                    {
                        goDecision = false;
                    }
                }
                else if (alterEgoRect.Intersects(RailingInnerRectBottom))
                {
                    // Same pixel test for the bottom railing.
                    if (HelperClass.IntersectPixels(RectBottomTransform, RailingBottomRect.mSpriteTexture.Width,
                        RailingBottomRect.mSpriteTexture.Height, rectBottomTextureData, alterEgoTransform,
                        AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height,
                        GamerOneTextureData))
                    {
                        goDecision = false;
                    }
                }

                if (alterEgoRect.Intersects(RailingMidRect))
                {
                    // The middle bar blocks on rectangle overlap alone.
                    goDecision = false;
                }
            }
            else if (alterEgoRect.Intersects(Obstacle2Rectangle))
            {
                // Tested only when the railing box was not touched; overlap alone blocks.
                goDecision = false;  // For now do not penetrate possible those areas
            }

            // The move is also blocked when the probe's pixels meet Gamer2's. The crosshair pixel
            // array serves both sides.
            if (alterEgoRect.Intersects(GamerTwoRectangle))
            {
                // Check for a hit in within Gamers 2 and 1
                if (HelperClass.IntersectPixels(alterEgoTransform, Gamer1.mSpriteTexture.Width,
                                 Gamer1.mSpriteTexture.Height, GamerOneTextureData, GamerTwoTransform,
                                 Gamer2.mSpriteTexture.Width, Gamer2.mSpriteTexture.Height, GamerOneTextureData))
                {
                    goDecision = false;
                }
            }

            // true lets the caller apply the move or turn.
            return goDecision;
        }


        /// <summary>
        /// Handle Decide to move Gamer2 or not
        /// </summary>
        /// <param name="newPosition"></param>
        private bool goNoGoDecisionGamer2(Vector2 newPosition)
        {
            // Same probe logic as goNoGoDecisionGamer1, for Gamer2.
            bool goDecision = true;

            // Update alterEgo "GamerOne" to tested newPosition
            AlterEgo.Position = newPosition;

            // Recalculate rectangle for "GamerOneAlterEgo" when applied
            Matrix alterEgoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                                       Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0.0f));
            Rectangle alterEgoRect = HelperClass.CalculateBoundingRectangle(
                new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), alterEgoTransform);

            // The outer box gates the railing checks in the same way.
            if (alterEgoRect.Intersects(Obstacle1Rectangle))
            {
                // get close and check top or bottom
                if (alterEgoRect.Intersects(RailingInnerRectTop))
                {
                    if (HelperClass.IntersectPixels(RectTopTransform, RailingTopRect.mSpriteTexture.Width,
                        RailingTopRect.mSpriteTexture.Height, rectTopTextureData, alterEgoTransform,
                        AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height,
                        GamerOneTextureData))
                    {
                        goDecision = false;
                    }
                }
                else if (alterEgoRect.Intersects(RailingInnerRectBottom))
                {
                    if (HelperClass.IntersectPixels(RectBottomTransform, RailingBottomRect.mSpriteTexture.Width,
                        RailingBottomRect.mSpriteTexture.Height, rectBottomTextureData, alterEgoTransform,
                        AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height,
                        GamerOneTextureData))
                    {
                        goDecision = false;
                    }
                }

                if (alterEgoRect.Intersects(RailingMidRect))
                {
                    // The middle bar blocks on rectangle overlap alone here too.
                    goDecision = false;
                }
            }
            else if (alterEgoRect.Intersects(Obstacle2Rectangle))
            {
                // The second obstacle blocks on rectangle overlap alone.
                goDecision = false;
            }

            // Gamer2's move is tested against Gamer1's current rectangle and transform.
            if (alterEgoRect.Intersects(GamerOneRectangle))
            {
                // Check for a hit in within Gamers 1 and 2
                if (HelperClass.IntersectPixels(alterEgoTransform, Gamer2.mSpriteTexture.Width,
                                 Gamer2.mSpriteTexture.Height, GamerOneTextureData, GamerOneTransform,
                                 Gamer1.mSpriteTexture.Width, Gamer1.mSpriteTexture.Height, GamerOneTextureData))
                {
                    goDecision = false;
                }
            }

            // true lets Update apply Gamer2's move or turn.
            return goDecision;
        }


        /// <summary>
        /// Draw all
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // Draw order sets the layers: background, each gamer's balls with the crosshair and
            // then the gamer, splash bars, turret balls, turrets, overlay, then score, counters
            // and thumbnails on top.
            spriteBatch.Begin();

            {
                SceneBackground.Draw(spriteBatch);

                foreach (Fireball ball in GamerOneBullets)
                {
                    ball.Draw(spriteBatch);
                }

                // The crosshair is drawn unrotated (angle 0) and centered on the gamer, under the
                // rotated gamer sprite.
                spriteBatch.Draw(Gamer1Crosshair.mSpriteTexture, Gamer1.Position, null, 
                    Color.White, 0, Gamer1Origin, 1,
                    SpriteEffects.None, 0);
                // The gamer is rotated by Gamer1Angle around the texture center.
                spriteBatch.Draw(Gamer1.mSpriteTexture, Gamer1.Position, null, Color.White, Gamer1Angle,
                    Gamer1Origin, 1, SpriteEffects.None, 0);


                foreach (Fireball ball in GamerTwoBullets)
                {
                    ball.Draw(spriteBatch);
                }

                spriteBatch.Draw(Gamer2Crosshair.mSpriteTexture, Gamer2.Position, null, Color.White, 0, Gamer2Origin, 1,
                    SpriteEffects.None, 0);
                spriteBatch.Draw(Gamer2.mSpriteTexture, Gamer2.Position, null, Color.White, Gamer2Angle, Gamer2Origin, 1,
                    SpriteEffects.None, 0);


                // Draw the color splash above the gamers . . . 
                Vector2 splashPosition = new Vector2(Gamer1.Position.X - 30, Gamer1.Position.Y - 60);
                // The bar sits 30 pixels left of and 60 pixels above the gamer's center. The fill
                // is stretched to the hit level, so a level of 40 draws a fill 40 pixels wide.
                spriteBatch.Draw(SplashBar.mSpriteTexture, splashPosition, Color.White);
                spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)splashPosition.X, (int)splashPosition.Y,
                    Gamer1HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

                // . . . for Gamer 2
                splashPosition = new Vector2(Gamer2.Position.X - 30, Gamer2.Position.Y - 60);
                // Gamer2's bar is drawn the same way.
                spriteBatch.Draw(SplashBar.mSpriteTexture, splashPosition, Color.White);
                spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)splashPosition.X, (int)splashPosition.Y,
                    Gamer2HitLevel, SplashColor.mSpriteTexture.Height), Color.White);


                // Turret balls come after the gamers, so they appear over them.
                foreach (Fireball ball in Turret1Balls)
                {
                    ball.Draw(spriteBatch);
                }

                foreach (Fireball ball in Turret2Balls)
                {
                    ball.Draw(spriteBatch);
                }

                // Turrets come after their balls, so a newly fired ball starts under the barrel.
                spriteBatch.Draw(Turret1.mSpriteTexture, Turret1.Position, null, Color.White, turret1Angle, Turret1Origin, 1,
                      SpriteEffects.None, 0);
                spriteBatch.Draw(Turret2.mSpriteTexture, Turret2.Position, null, Color.White, turret2Angle, Turret2Origin, 1,
                      SpriteEffects.None, 0);

                //Draw level overlay
                LevelOverlay.Draw(spriteBatch);

                // Draw score
                spriteBatch.DrawString(ScreenManager.Font, gamerScores,
                                       new Vector2(600, vp.TitleSafeArea.Top), Color.White);

                // Draw gamer profile and paint ball counter
                CountersBackgroundGamer1.Draw(spriteBatch);
                // The ammo count is drawn at scale 0.4 at the offset set in LoadContent.
                spriteBatch.DrawString(spriteFont, PaintBallCountGamer1.ToString(), Gamer1PaintBallCounterPosition, Color.White,
                    0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);

                // Pictures are drawn only when a profile was available when the level loaded.
                if (Gamer1Thumbnail != null)
                {
                    spriteBatch.Draw(Gamer1Thumbnail.mSpriteTexture, gamer1ThumbnailRectangle, null,
                        Color.White);
                }

                // Draw gamer profile and paint ball counter
                CountersBackgroundGamer2.Draw(spriteBatch);
                // Gamer2's count is drawn the same way.
                spriteBatch.DrawString(spriteFont, PaintBallCountGamer2.ToString(), Gamer2PaintBallCounterPosition, Color.White,
                    0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);

                if (Gamer2Thumbnail != null)
                {
                    spriteBatch.Draw(Gamer2Thumbnail.mSpriteTexture, gamer2ThumbnailRectangle, null,
                        Color.White);
                }


                // The batch is closed before the fade, so the fade is drawn over the finished
                // scene.
                spriteBatch.End();


                // If the game is transitioning on or off, fade it out to black.
                if (TransitionPosition > 0)
                    ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
        }


        /// <summary>
        /// Reset controller vibration
        /// </summary>
        void resetControllerVibration()
        {
            // Stops both motors and restores the 10-update counter for the next burst.
            GamePad.SetVibration(controllingPlayer, 0f, 0f);
            GamePad.SetVibration(subordinatePlayer, 0f, 0f);
            isControllerVibrating = false;
            vibrationCounter = 10;
        }


        /// <summary>
        /// Method for handling level accomplished transition
        /// </summary>
        void moveOnToNextScreen()
        {
            // Motors stop before the screen exits, since no further Update will reset them.
            resetControllerVibration();

            // Screen Management -> Adjustment required for unlocking menu and proper goback
            ScreenManager.LevelEnded = true;

            // Exit current screen
            ExitScreen();
        }
    }
    #endregion
}
