/*
 * Runs one two-player paintball round. Each update reads both gamepads, aims each gamer with the
 * right stick, moves gamer bullets and turret balls, tests hits and teleports gamers to the A and
 * X pads, while Draw paints the scene and HUD from the same fields. LoadContent must run first: it
 * reads controller indices, counts and speeds from ScreenManager and builds the sprites and ball
 * pools the update relies on. Hits raise a gamer's hit level by ScreenManager.SplashIncrement, and
 * at 100 manageOverAndOutProcedure scores the round once and switches the state; after that, A or
 * B on either pad leaves the screen. Turrets stay idle until a gamer's bullet strikes one, and
 * then they aim at the other gamer. Rumble, reload and pad timers count update calls, not seconds.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ProjectMercury;

namespace PaintBoll2
{
    /// <summary>
    /// Overrides GameScreen's LoadContent, HandleInput, Update, Draw and UnloadContent, and its
    /// methods share state only through the fields below.
    /// </summary>
    public class Level6 : GameScreen
    {
         /// <summary>
         /// Two phases: play, and a finished round in which Update only waits for A or B.
         /// </summary>
         private enum GameState
         {
             LevelInProgress,
             OverAndOut
         }

        // Our actual enum
        private GameState currentGameState;

        /// <summary>
        /// Not drawn. Its texture, size and origin supply the pixel data and shape used in
        /// collision tests for both gamers, and goNoGoDecision moves it to trial positions.
        /// </summary>
        Sprite AlterEgo;
        
		// Counters
         Sprite CountersBackgroundGamer1;
         Sprite CountersBackgroundGamer2;
         SpriteBatch spriteBatch;
         SpriteFont spriteFont;
         
         Sprite Gamer1Crosshair;
         Sprite Gamer2Crosshair;
         Sprite Gamer1;
         Sprite Gamer2;
         Sprite Turret1;
         Sprite Turret2;
         Sprite SplashBar;
         Sprite SplashColor;
         // Scene
         Sprite SceneBackground;

         // Thumbnails
         Sprite Gamer1Thumbnail;
         Sprite Gamer2Thumbnail;

         // Buttons that trigger turrets
         Sprite ButtonA;
         Sprite ButtonX;

         // Splash color
         Color Gamer1SplashColor = Color.LightGreen;
         Color Gamer2SplashColor = Color.LightGreen;

         // Pixel color arrays
         Color[] GamerOneTextureData;
         /// <summary>
         /// Pixels of the "Ball" texture, copied once in LoadContent from gamer one's first ball.
         /// Turret hit tests use it for every ball, since each ball is loaded from "Ball".
         /// </summary>
         Color[] ballTextureData;

         /// <summary>
         /// World transforms of the two gamers for the current update. Update rebuilds them before
         /// any hit test, and the turret pixel tests and goNoGoDecision read them.
         /// </summary>
         Matrix GamerOneTransform;
         Matrix GamerTwoTransform;


         // Section: constants
         private const float TURRETTURNSPEED = 0.25f; // Percentage

         // Section: variables

         // Origins
         Vector2 Turret1Origin;
         Vector2 Turret2Origin;
         Vector2 Gamer1Origin;
         Vector2 Gamer2Origin;
         Vector2 alterEgoOrigin;

         /// <summary>
         /// Where the remaining-shot numbers are drawn: 80 pixels right of and 10 pixels below each
         /// counter background's top-left.
         /// </summary>
         Vector2 Gamer1PaintBallCounterPosition;
         Vector2 Gamer2PaintBallCounterPosition;
         Vector2 positionVector;

         /// <summary>
         /// Current pad positions, picked from ButtonAPositions and ButtonXPositions each time
         /// HoldAX runs out; a teleport moves a gamer onto one of them.
         /// </summary>
         Vector2 AButtonPos;
         Vector2 XButtonPos;

         // Player 1 and player 2 indexes
         GamePadState player1GamePadState;
         /// <summary>
         /// Pad states from the previous update. Comparing them with the current state turns a held
         /// button into a single press.
         /// </summary>
         GamePadState player1PreviousGamePadState;
         GamePadState player2GamePadState;
         GamePadState player2PreviousGamePadState;
         /// <summary>
         /// Pad indices taken from ScreenManager.ActiveControllers[0] and [1] in LoadContent. Gamer
         /// 1 is read from controllingPlayer and gamer 2 from subordinatePlayer throughout.
         /// </summary>
         PlayerIndex controllingPlayer;
         PlayerIndex subordinatePlayer;
         // PAINTBALL COUNTING
         int PaintBallCountGamer1;
         /// <summary>
         /// Shots left before a reload. Both start at ScreenManager.PaintBallCount, and a reload
         /// refills to that same value.
         /// </summary>
         int PaintBallCountGamer2;

         // MISSILE RESPAWN INTERVAL VARIABLES
         int Turret1MissileRespawnInterval;
         /// <summary>
         /// While a turret's ball is hidden, this counts down by one per update; when it reads 0
         /// the ball is relaunched and the count is reset to
         /// ScreenManager.TurretBallRespawnInterval.
         /// </summary>
         int Turret2MissileRespawnInterval;

         // Section: Fireball program variables
         int reloadTime; 
         /// <summary>
         /// Updates until gamer 2 may fire again: 15 after a shot and 150 after a reload.
         /// reloadTime does the same for gamer 1.
         /// </summary>
         int gun2reloadTime;
         bool isGamePaused;
         bool isControllerVibrating;

         /// <summary>
         /// An inactive turret neither moves nor fires its ball. A hit from a gamer's bullet sets
         /// the flag, and manageOverAndOutProcedure clears both flags.
         /// </summary>
         bool turret1IsActive = false;
         bool turret2IsActive = false;

         /// <summary>
         /// The gamer each turret aims at: 1 targets Gamer1 and any other value targets Gamer2. A
         /// hit from one gamer's bullet points the turret at the other gamer.
         /// </summary>
         int turret1Enemy = 1;
         int turret2Enemy = 2;

         // SPLASH AND WIN - ADD-ONs
         int vibrationCounter = 10;
         /// <summary>
         /// Rumble strength used on hits; it is set to 0 when the round ends. vibrationCounter is
         /// how many updates a rumble lasts before both pads are stopped.
         /// </summary>
         float currentVibration = 0.15f;
         /// <summary>
         /// Splash level of each gamer. Each hit adds ScreenManager.SplashIncrement, the level is
         /// also the filled width in pixels of that gamer's splash bar, and reaching 100 ends the
         /// round with a win for the other gamer.
         /// </summary>
         int Gamer1HitLevel = 0;
         int Gamer2HitLevel = 0;
         /// <summary>
         /// Score text drawn at the top. It is refreshed from ScreenManager in LoadContent and
         /// again after a win.
         /// </summary>
         string gamerScores = "0 : 0";

         /// <summary>
         /// Ball pools. LoadContent gives each gamer two balls and each turret one. A ball is in
         /// flight while Visible, and firing reuses a hidden ball rather than adding to the list.
         /// </summary>
         List<Fireball> GamerOneBullets = new List<Fireball>();
         List<Fireball> GamerTwoBullets = new List<Fireball>();
         List<Fireball> Turret1Balls = new List<Fireball>();
         List<Fireball> Turret2Balls = new List<Fireball>();

         /// <summary>
         /// Axis-aligned collision boxes of the two gamers, rebuilt each active update from the
         /// gamer transforms.
         /// </summary>
         Rectangle GamerOneRectangle = Rectangle.Empty;
         Rectangle GamerTwoRectangle = Rectangle.Empty;

         /// <summary>
         /// Fixed turret hit boxes. Turret1's box spans x 163 to 233 and y 165 to 235, a 70-pixel
         /// square around its position (200, 200); Turret2's box has the same shape around (900,
         /// 200).
         /// </summary>
         Rectangle Turret1Rectangle = new Rectangle(163, 165, 70, 70);
         Rectangle Turret2Rectangle = new Rectangle(863, 165, 70, 70);

         /// <summary>
         /// These stay Empty when no gamer is signed in on that pad; Draw then skips the thumbnail
         /// because it is null.
         /// </summary>
         Rectangle gamer1ThumbnailRectangle = Rectangle.Empty;
         Rectangle gamer2ThumbnailRectangle = Rectangle.Empty;
        
         
         /// <summary>
         /// Viewport captured in LoadContent. Its TitleSafeArea places the score, counters and
         /// thumbnails.
         /// </summary>
         Viewport vp;

         /// <summary>
         /// Aim angles in radians. Gamer1 starts at 0, so its shots go toward +X, and Gamer2 starts
         /// at π, so its shots go toward -X. An angle changes only while the right stick is off
         /// centre, so releasing the stick keeps the last aim.
         /// </summary>
         float Gamer1Angle;
         float Gamer2Angle;
         float turret1Angle;
         float turret2Angle;

         Random random = new Random();

         ContentManager content;

         Vector2 splashPosition = new Vector2();

         /// <summary>
         /// Countdown to the next reshuffle of the A and X pads. Because it starts at 0, the first
         /// active update picks pads at once.
         /// </summary>
         int HoldAX = 0;
         /// <summary>
         /// Set when a gamer teleports onto that pad, so the other gamer cannot land there until
         /// the next reshuffle frees it.
         /// </summary>
         bool isAButtonPositionTaken = false;
         bool isXButtonPositionTaken = false;

         /// <summary>
         /// Candidate pad positions, each picked with equal chance. Gamer1's start (300, 180) and
         /// Gamer2's start (500, 580) both appear in ButtonAPositions.
         /// </summary>
         List<Vector2> ButtonAPositions = new List<Vector2>();
         List<Vector2> ButtonXPositions = new List<Vector2>();

         /// <summary>
         /// Sets only the transition lengths; everything else is built in LoadContent.
         /// </summary>
         public Level6()
         {
             TransitionOnTime = TimeSpan.FromSeconds(0.5);
             TransitionOffTime = TimeSpan.FromSeconds(0.2);
         }
        
        /// <summary>
        /// isGamePaused is cleared on every call and set only on a pause request. Update's inactive
        /// branch reads it to keep the previous pad states in step while the pause menu is up.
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
                
                // Rumble is stopped before the menu opens, so a pad does not keep shaking behind
                // it.
                resetControllerVibration();

                ScreenManager.AddScreen(new PauseMenu());
            }
        }

        /// <summary>
        /// Builds everything Update and Draw touch. ScreenManager.ActiveControllers needs at least
        /// two entries here.
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created only once. UnloadContent calls Unload on it to free
            // what it loaded.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            // The first active controller becomes gamer 1 and the second gamer 2 for input,
            // rumble, profile lookup and thumbnails.
            controllingPlayer = (PlayerIndex)ScreenManager.ActiveControllers[0];
            subordinatePlayer = (PlayerIndex)ScreenManager.ActiveControllers[1];

            // The viewport is read once, so HUD positions are fixed for the life of the screen.
            vp = ScreenManager.GraphicsDevice.Viewport;

            // Load score
            gamerScores = ScreenManager.Gamer1Score + " : " + ScreenManager.Gamer2Score;

            // Paintball counts
            PaintBallCountGamer1 = ScreenManager.PaintBallCount;
            // Both gamers start with a full magazine.
            PaintBallCountGamer2 = ScreenManager.PaintBallCount;

            Gamer1 = new Sprite();
            Gamer2 = new Sprite();
            Turret1 = new Sprite();
            Turret2 = new Sprite();
            ButtonA = new Sprite();
            ButtonX = new Sprite();

            // The splash bar frame and its fill texture are drawn above each gamer; the fill is
            // stretched to the hit level in Draw.
            SplashBar = new Sprite();
            SplashBar.Scale = 1f;
            SplashBar.LoadContent(content, "SplashBar");

            SplashColor = new Sprite();
            SplashColor.Scale = 1f;
            SplashColor.LoadContent(content, "SplashColor1");

            currentGameState = GameState.LevelInProgress;

            // Each turret gets a single ball, so a turret never has more than one ball in the air.
            Fireball fb = new Fireball();
            fb.LoadContent(content, "Ball");
            Turret1Balls.Add(fb);

            Fireball fb2 = new Fireball();
            fb2.LoadContent(content, "Ball");
            Turret2Balls.Add(fb2);

            // Resetting elapsed time keeps the time spent loading from counting as one long first
            // update.
            ScreenManager.Game.ResetElapsedTime();
            spriteBatch = ScreenManager.SpriteBatch;

            // Gamer 1
            Gamer1.LoadContent(content, "Gamer1WithinCrosshair");
            Gamer1.Scale = 1f;
            Gamer1.Position = new Vector2(300,180);
            // The texture centre is the pivot for both the crosshair and the gamer sprite in Draw.
            Gamer1Origin = new Vector2(Gamer1.mSpriteTexture.Width / 2, Gamer1.mSpriteTexture.Height / 2);

            // Player one crosshair
            Gamer1Crosshair = new Sprite();
            Gamer1Crosshair.LoadContent(content, "CrosshairGamerOne");

            // Player two crosshair
            Gamer2Crosshair = new Sprite();
            Gamer2Crosshair.LoadContent(content, "CrosshairGamerTwo");

            // AlterEgo uses the gamer-one crosshair texture, and its centre becomes
            // alterEgoOrigin, the pivot of both gamer transforms.
            AlterEgo = new Sprite();
            AlterEgo.LoadContent(content, "CrosshairGamerOne");
            AlterEgo.Scale = 1f;
            AlterEgo.Position = Gamer1.Position;
            alterEgoOrigin = new Vector2(AlterEgo.mSpriteTexture.Width / 2, AlterEgo.mSpriteTexture.Height / 2);
            // One Color per texel, filled row by row from the AlterEgo texture; every pixel test
            // in this class reads this array for the gamer side.
            GamerOneTextureData = new Color[AlterEgo.mSpriteTexture.Width * AlterEgo.mSpriteTexture.Height];
            AlterEgo.mSpriteTexture.GetData(GamerOneTextureData);

            // Gamer 2                       
            Gamer2.LoadContent(content, "Gamer2WithinCrosshair");            
            Gamer2.Scale = 1f;
            Gamer2.Position = new Vector2(500,580);
            Gamer2Angle = MathHelper.ToRadians(180); // START ANGLE -> Pi RADIANSs
            Gamer2Origin = new Vector2(Gamer2.mSpriteTexture.Width / 2, Gamer2.mSpriteTexture.Height / 2);

            // Turret 1
            Turret1.LoadContent(content, "Turret1");
            Turret1.Scale = 1f;
            Turret1.Position = new Vector2(200, 200);            
            // The turret rotates about a point 37 pixels from the texture's left edge and halfway
            // down. Turret2 uses the same texture and pivot.
            Turret1Origin = new Vector2(37, Turret1.mSpriteTexture.Height / 2);

            // Turret 2
            Turret2.LoadContent(content, "Turret1");
            Turret2.Scale = 1f;
            Turret2.Position = new Vector2(900, 200);
            Turret2Origin = new Vector2(37, Turret2.mSpriteTexture.Height / 2);

            // Button A
            ButtonA.LoadContent(content, "GrayscaleButtonA");
            ButtonA.Scale = 1f;
            ButtonA.Position = new Vector2(250, 200);
            // This starting position is replaced by a pad position on the first active update.
            ButtonA.Origin = new Vector2(ButtonA.mSpriteTexture.Width / 2, ButtonA.mSpriteTexture.Height / 2);

            // Button X
            ButtonX.LoadContent(content, "GrayscaleButtonX");
            ButtonX.Scale = 1f;
            ButtonX.Position = new Vector2(850, 400);
            ButtonX.Origin = new Vector2(ButtonX.mSpriteTexture.Width / 2, ButtonX.mSpriteTexture.Height / 2);

            // Scene background
            SceneBackground = new Sprite();
            SceneBackground.Scale = 1f;
            SceneBackground.LoadContent(content, "WireMesh");
            SceneBackground.Position = new Vector2(0, 0);

            // Load the score font
            spriteFont = content.Load<SpriteFont>("Arial");

            ///// SCORE BARS
            CountersBackgroundGamer1 = new Sprite();
            CountersBackgroundGamer1.Scale = 1f;
            CountersBackgroundGamer1.LoadContent(content, "CountersBackground");
            // A thumbnail is made only when a gamer is signed in on that pad. Otherwise
            // Gamer1Thumbnail stays null, and Draw and UnloadContent skip it.
            if (Gamer.SignedInGamers[controllingPlayer] != null)
            {
                GamerProfile playerOneProfile = Gamer.SignedInGamers[controllingPlayer].GetProfile();
                Gamer1Thumbnail = new Sprite();
                Gamer1Thumbnail.Scale = 0.5f;
                using (System.IO.Stream picture = playerOneProfile.GetGamerPicture())
                    Gamer1Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);
                // A square whose side equals the counter background's height, at the title-safe
                // top-left. The gamer picture is stretched into it when drawn.
                gamer1ThumbnailRectangle = new Rectangle(
                    vp.TitleSafeArea.Left,
                    vp.TitleSafeArea.Top,
                    CountersBackgroundGamer1.mSpriteTexture.Height,
                    CountersBackgroundGamer1.mSpriteTexture.Height);
            }

            // The counter background sits just right of that square, whether or not a thumbnail is
            // drawn.
            CountersBackgroundGamer1.Position = new Vector2(
                    vp.TitleSafeArea.Left + CountersBackgroundGamer1.mSpriteTexture.Height,
                    vp.TitleSafeArea.Top);

            Gamer1PaintBallCounterPosition = new Vector2(
                CountersBackgroundGamer1.Position.X + 80,
                CountersBackgroundGamer1.Position.Y + 10);

            CountersBackgroundGamer2 = new Sprite();
            CountersBackgroundGamer2.Scale = 1f;
            CountersBackgroundGamer2.LoadContent(content, "CountersBackground");
            if (Gamer.SignedInGamers[subordinatePlayer] != null)
            {
                GamerProfile playerTwoProfile = Gamer.SignedInGamers[subordinatePlayer].GetProfile();
                Gamer2Thumbnail = new Sprite();
                Gamer2Thumbnail.Scale = 0.5f;
                using (System.IO.Stream picture = playerTwoProfile.GetGamerPicture())
                    Gamer2Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);
                // Mirror of gamer one's layout: the square sits flush against the title-safe right
                // edge.
                gamer2ThumbnailRectangle = new Rectangle(
                    vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height,
                    vp.TitleSafeArea.Top,
                    CountersBackgroundGamer2.mSpriteTexture.Height,
                    CountersBackgroundGamer2.mSpriteTexture.Height);
            }

            // Right-aligned left of the thumbnail square. For example, with a safe-area right edge
            // of 1200 and a background 64 high and 200 wide, it starts at x = 1200 - 64 - 200 =
            // 936.
            CountersBackgroundGamer2.Position = new Vector2(
                vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height - CountersBackgroundGamer2.mSpriteTexture.Width,
                vp.TitleSafeArea.Top);

            Gamer2PaintBallCounterPosition = new Vector2(
                CountersBackgroundGamer2.Position.X + 80,
                CountersBackgroundGamer2.Position.Y + 10);

            // Gamer one's two balls, each given ScreenManager.BulletLife. The first also supplies
            // ballTextureData.
            Fireball fbOne = new Fireball();
            fbOne.LoadContent(content, "Ball");
            fbOne._fireBall_Life = ScreenManager.BulletLife;
            GamerOneBullets.Add(fbOne);
            ballTextureData = new Color[fbOne.mSpriteTexture.Width * fbOne.mSpriteTexture.Height];
            fbOne.mSpriteTexture.GetData(ballTextureData);

            Fireball fbTwo = new Fireball();
            fbTwo.LoadContent(content, "Ball");
            fbTwo._fireBall_Life = ScreenManager.BulletLife;
            GamerOneBullets.Add(fbTwo);
            // Gamer two's two balls, set up the same way.
            Fireball fbOneT = new Fireball();

            fbOneT.LoadContent(content, "Ball");
            fbOneT._fireBall_Life = ScreenManager.BulletLife;
            GamerTwoBullets.Add(fbOneT);

            Fireball fbTwoT = new Fireball();
            fbTwoT.LoadContent(content, "Ball");
            fbTwoT._fireBall_Life = ScreenManager.BulletLife;
            GamerTwoBullets.Add(fbTwoT);

            // Sets every signed-in gamer's presence to the fixed mode and value written here.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = (GamerPresenceMode)33;
                gamer.Presence.PresenceValue = 4;
            }

            // One Update call per sprite with a fresh GameTime and zero vectors before the first
            // frame.
            Turret1.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            Turret2.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            Gamer1.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            Gamer2.Update(new GameTime(), Vector2.Zero, Vector2.Zero);

            // Set interval gap between shooting missiles
            Turret1MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
            Turret2MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;

            // Update picks one entry from each list at every reshuffle.
            ButtonAPositions.Add(new Vector2(300, 180));
            ButtonAPositions.Add(new Vector2(700, 180));
            ButtonAPositions.Add(new Vector2(400, 300));
            ButtonAPositions.Add(new Vector2(800, 300));
            ButtonAPositions.Add(new Vector2(100, 500));
            ButtonAPositions.Add(new Vector2(500, 580));
            ButtonAPositions.Add(new Vector2(900, 550));

            ButtonXPositions.Add(new Vector2(500, 180));
            ButtonXPositions.Add(new Vector2(200, 300));
            ButtonXPositions.Add(new Vector2(600, 300));
            ButtonXPositions.Add(new Vector2(1000, 300));
            ButtonXPositions.Add(new Vector2(300, 580));
            ButtonXPositions.Add(new Vector2(700, 550));
        }

        public override void UnloadContent()
        {
            content.Unload();
            // The profile pictures were made from streams, outside the content manager.
            if (Gamer1Thumbnail != null)
                Gamer1Thumbnail.mSpriteTexture.Dispose();
            if (Gamer2Thumbnail != null)
                Gamer2Thumbnail.mSpriteTexture.Dispose();
        }

        /// <summary>
        /// Order of each active update: read pads, take the finished-round or disconnect exits,
        /// tick rumble and reload timers, aim, rebuild gamer transforms, run gamer bullets and then
        /// turret balls, turn the turrets, reshuffle pads and teleport, and finally store previous
        /// pad states. The transforms must be rebuilt before the firing updates, because every hit
        /// test reads them.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Once transitioned...
            if (IsActive)
            {
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player2GamePadState = GamePad.GetState(subordinatePlayer);

                if (currentGameState == GameState.OverAndOut)
                {
                    // Checked with IsButtonDown, so A or B only has to be held on either pad, not
                    // freshly pressed.
                    if (((player1GamePadState.IsButtonDown(Buttons.B) || player2GamePadState.IsButtonDown(Buttons.B)) ||
                        (player1GamePadState.IsButtonDown(Buttons.A) || player2GamePadState.IsButtonDown(Buttons.A))))
                    {
                        moveOnToNextScreen();
                    }
                    
                    // Rumble is stopped on every update while the round is finished.
                    resetControllerVibration();

                    player1PreviousGamePadState = player1GamePadState;
                    player2PreviousGamePadState = player2GamePadState;

                    return;
                }

                // If either pad is lost, the game pauses, stops rumble, sets
                // ScreenManager.ThrownoutBecauseOfControllerDisconnect and returns before anything
                // moves or the previous pad states are stored.
                if (!player1GamePadState.IsConnected || !player2GamePadState.IsConnected)
                {
                    isGamePaused = true;

                    // reset controller vibration
                    resetControllerVibration();

                    ScreenManager.ThrownoutBecauseOfControllerDisconnect = true;

                    ScreenManager.AddScreen(new PauseMenu());
                    return;
                }

                // Turn off controller vibration - reset
                if(isControllerVibrating)
                {
                    // A rumble lasts 10 updates from when it started: the counter runs from 10
                    // down to 0, then both pads stop and the counter is set back to 10. A new hit
                    // during those updates does not restart the count.
                    vibrationCounter--;

                    if (vibrationCounter.Equals(0))
                        resetControllerVibration();
                }

                // RELOAD COUNTDOWNS
                if (reloadTime > 0)
                    reloadTime--;

                // Both reload timers drop by one per update and stop at 0; firing needs exactly 0.
                if (gun2reloadTime > 0)
                    gun2reloadTime--;

                // Stick values run from -1 to 1 with Y up, while screen Y grows downward, so Y is
                // negated. A stick pushed straight up (X 0, Y 1) gives Atan2(-1, 0) = -π/2, which
                // points up the screen.
                if (player1GamePadState.ThumbSticks.Right.Y != 0f || 
                    player1GamePadState.ThumbSticks.Right.X != 0f)
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Right.Y, player1GamePadState.ThumbSticks.Right.X);

                // Calculate gamer 2 angle
                if (player2GamePadState.ThumbSticks.Right.Y != 0f ||
                    player2GamePadState.ThumbSticks.Right.X != 0f)
                {
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Right.Y, player2GamePadState.ThumbSticks.Right.X);
                }

                // Maps texture space to world: shift so the AlterEgo origin sits at 0, rotate by
                // the aim, then move to the gamer's position.
                // HelperClass.CalculateBoundingRectangle then turns the texture rectangle and this
                // transform into GamerOneRectangle.
                GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0f)) *
                                Matrix.CreateRotationZ(Gamer1Angle) *
                                Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0f));
                GamerOneRectangle = HelperClass.CalculateBoundingRectangle(
                    new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height),
                    GamerOneTransform);

                // Gamer two uses the same AlterEgo origin and size, so both gamers collide with
                // the same shape.
                GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0f)) *
                                Matrix.CreateRotationZ(Gamer2Angle) *
                                Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0f));
                GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(
                    new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height),
                    GamerTwoTransform);

                // Gamer bullets are handled before turret balls. A win inside any of these calls
                // switches the state, and the guard in manageOverAndOutProcedure keeps later hits
                // in the same update from scoring again.
                updateGamer1Firing(gameTime);
                updateGamer2Firing(gameTime);
                

                // Turn on the turrets and start firing

                // TURRET STUFF
                if(turret1IsActive)
                {
                    updateTurret1Firing(gameTime);
                }

                if (turret2IsActive)
                {
                    updateTurret2Firing(gameTime);
                }

                // Both turret angles are updated on every active update, even while the turret is
                // inactive, with TURRETTURNSPEED passed as the turn rate.
                turret1Angle = HelperClass.TurnToFace(Turret1.Position, (turret1Enemy == 1 ? Gamer1.Position : Gamer2.Position), turret1Angle, TURRETTURNSPEED);
                turret2Angle = HelperClass.TurnToFace(Turret2.Position, (turret2Enemy == 1 ? Gamer1.Position : Gamer2.Position), turret2Angle, TURRETTURNSPEED);
               

                // JUMP PUZZLE
                HoldAX--;

                // HoldAX is 0 on the first update, so it reaches -1 and pads are chosen at once.
                // It is then reset to 300, so a reshuffle happens every 301 updates, and each
                // reshuffle frees both pads.
                if(HoldAX < 0)
                {
                    // Shift button positions
                    AButtonPos = ButtonAPositions[random.Next(ButtonAPositions.Count)];
                    XButtonPos = ButtonXPositions[random.Next(ButtonXPositions.Count)];

                    ButtonA.Position = AButtonPos;
                    ButtonX.Position = XButtonPos;

                    isAButtonPositionTaken = false;
                    isXButtonPositionTaken = false;

                    HoldAX = 300;                    
                }



                // While on A or X, do not respond to the other gamer pressing the same button

                // Section: Go to A

                // First player active
                if (player1GamePadState.IsButtonDown(Buttons.A) && player1PreviousGamePadState.IsButtonUp(Buttons.A))
                {                    
                    // A press counts only on the update the button goes down. Player 1's press is
                    // tested first, and when it occurs, player 2's A press in the same update is
                    // not looked at, even if the pad was already taken.
                    if (!isAButtonPositionTaken)
                    {
                        // The gamer jumps straight onto the pad without a check against the other
                        // gamer's position, and the beam effect plays there.
                        Gamer1.Position = AButtonPos;
                        isAButtonPositionTaken = true;

                        ScreenManager.mercuryEffectBeamMeUp.Trigger(AButtonPos);
                        ScreenManager.MercuryParticleFired = true;
                    }
                }
                else if (player2GamePadState.IsButtonDown(Buttons.A) && player2PreviousGamePadState.IsButtonUp(Buttons.A))
                {
                    // Check if the other player is in the spot
                    if (!isAButtonPositionTaken)
                    {
                        // Player 2 reaches this only when player 1 did not freshly press A in the
                        // same update.
                        Gamer2.Position = AButtonPos;
                        isAButtonPositionTaken = true;

                        ScreenManager.mercuryEffectBeamMeUp.Trigger(AButtonPos);
                        ScreenManager.MercuryParticleFired = true;
                    }                    
                }

                // Section: Go to X
                if (player1GamePadState.IsButtonDown(Buttons.X) && player1PreviousGamePadState.IsButtonUp(Buttons.X))
                {
                    // Same rules as the A pad, tracked by its own taken flag, so one gamer can
                    // hold A while the other takes X.
                    if (!isXButtonPositionTaken)
                    {
                        Gamer1.Position = XButtonPos;
                        isXButtonPositionTaken = true;

                        ScreenManager.mercuryEffectBeamMeUp.Trigger(XButtonPos);
                        ScreenManager.MercuryParticleFired = true;
                    }
                }
                else if (player2GamePadState.IsButtonDown(Buttons.X) && player2PreviousGamePadState.IsButtonUp(Buttons.X))
                {
                    if (!isXButtonPositionTaken)
                    {
                        Gamer2.Position = XButtonPos;
                        isXButtonPositionTaken = true;

                        ScreenManager.mercuryEffectBeamMeUp.Trigger(XButtonPos);
                        ScreenManager.MercuryParticleFired = true;
                    }
                }

                // Stored last, so the next update can spot fresh presses. The finished-round
                // branch stores them too.
                player1PreviousGamePadState = player1GamePadState;
                player2PreviousGamePadState = player2GamePadState;

                // The audio engine is updated once per active update.
                AudioManager.audioEngine.Update();
                
                return;
            }

            // While another screen is on top and the game was paused, both previous states are set
            // equal to the current ones, so a button held when play resumes is not taken as a new
            // press.
            if (isGamePaused)
            {
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player1PreviousGamePadState = player1GamePadState;

                player2GamePadState = GamePad.GetState(subordinatePlayer);
                player2PreviousGamePadState = player2GamePadState;
            }   
        }

        /// <summary>
        /// Moves gamer one's visible balls and tests each against gamer two's box and the two
        /// turret boxes by rectangle overlap only, with no pixel test, then handles the trigger.
        /// Because of the else-if chain, a ball has at most one outcome per update, and every
        /// outcome hides it.
        /// </summary>
        private void updateGamer1Firing(GameTime theGameTime)
        {
            // Go through first set of bullets
            foreach (Fireball FireBall in GamerOneBullets)
            {
                if (FireBall.Visible == true)
                {
                    FireBall.Update(theGameTime);
                    Matrix ballTransform = Matrix.CreateTranslation(
                        new Vector3(FireBall.Position, 0f));
                    HelperClass.CalculateBoundingRectangle(
                        new Rectangle(0, 0, FireBall.mSpriteTexture.Width, FireBall.mSpriteTexture.Height),
                        ballTransform);

                    // Check collision
                    if (FireBall.Size.Intersects(GamerTwoRectangle))
                    {
                        isControllerVibrating = true;
                        // Rumble goes to the pad of the gamer who was hit.
                        GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);

                        // For example, with SplashIncrement 10, the tenth hit takes the level from
                        // 90 to 100 and ends the round. The level can pass 100 when the increment
                        // does not divide 100 evenly.
                        Gamer2HitLevel = Gamer2HitLevel + ScreenManager.SplashIncrement;

                        if (Gamer2HitLevel >= 100)
                        {
                            // Gamer 1 wins (index 0), and the stars appear at the shooter's
                            // position.
                            manageOverAndOutProcedure(Gamer1.Position, 0);
                        }

                        FireBall.Visible = false;

                        AudioManager.PlaySound("GamerHit");

                        ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                        ScreenManager.MercuryParticleFired = true;
                    }
                    else if (FireBall.Size.Intersects(Turret1Rectangle))
                    {                        
                        // Striking a turret wakes it and points it at gamer two. A later hit from
                        // gamer two's ball turns it back toward gamer one.
                        FireBall.Visible = false;
                        turret1IsActive = true;
                        turret1Enemy = 2;
                        ScreenManager.mercuryEffectMagicTrail.Trigger(Turret1.Position);
                        ScreenManager.MercuryParticleFired = true;

                        AudioManager.PlaySound("TurretHit");
                    }
                    else if (FireBall.Size.Intersects(Turret2Rectangle))
                    {                       
                        FireBall.Visible = false;
                        turret2IsActive = true;
                        turret2Enemy = 2;
                        ScreenManager.mercuryEffectMagicTrail.Trigger(Turret2.Position);
                        ScreenManager.MercuryParticleFired = true;

                        AudioManager.PlaySound("TurretHit");
                    }
                }
            }

            // The trigger is read as held, so holding it fires every 15 updates while paint balls
            // remain and a ball is hidden.
            if(player1GamePadState.IsButtonDown(Buttons.RightTrigger))
            {
                if (PaintBallCountGamer1 > 0)
                {
                    if (reloadTime.Equals(0) && GamerOneBullets.Exists(ball => !ball.Visible))
                    {
                        PaintBallCountGamer1--;
                        // ShootBullet reuses the first invisible ball in the list. Each player has
                        // two balls, so at most two shots are in flight; with no free ball the
                        // trigger waits and costs no paint ball.
                        ShootBullet(Gamer1, ref GamerOneBullets, Gamer1Angle);
                        reloadTime = 15;
                    }
                }
                else if (PaintBallCountGamer1 == 0)
                {
                    // An empty magazine refills at once but blocks firing for 150 updates. This
                    // happens only while the trigger is held at zero: with PaintBallCount 10, the
                    // tenth shot empties it and the next held update starts the reload.
                    reloadTime = 150;
                    AudioManager.PlaySound("GunReload");
                    PaintBallCountGamer1 = ScreenManager.PaintBallCount;
                }
            }
            
        } // END OF OUR ANALYSIS FOR FIRST PLAYER's FIREBALLS


        /// <summary>
        /// Mirror of updateGamer1Firing for gamer two's balls. Hits raise gamer one's level, and a
        /// turret that is hit is set to target gamer one.
        /// </summary>
        private void updateGamer2Firing(GameTime theGameTime)
        {
            foreach (Fireball FireBall in GamerTwoBullets)
            {
                if (FireBall.Visible == true)
                {
                    FireBall.Update(theGameTime);
                    Matrix ballTransform = Matrix.CreateTranslation(
                        new Vector3(FireBall.Position, 0f));

                    HelperClass.CalculateBoundingRectangle(
                        new Rectangle(0, 0, FireBall.mSpriteTexture.Width, FireBall.mSpriteTexture.Height),
                        ballTransform);

                    // Check collision                    

                    if(FireBall.Size.Intersects(GamerOneRectangle))
                    {
                        isControllerVibrating = true;
                        GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);

                        Gamer1HitLevel = Gamer1HitLevel + ScreenManager.SplashIncrement;

                        if (Gamer1HitLevel >= 100)
                        {
                            // Gamer 2 wins (index 1), and the stars appear at gamer two's
                            // position.
                            manageOverAndOutProcedure(Gamer2.Position, 1);
                        }

                        FireBall.Visible = false;

                        AudioManager.PlaySound("GamerHit");

                        ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                        ScreenManager.MercuryParticleFired = true;
                    }
                    else if (FireBall.Size.Intersects(Turret1Rectangle))
                    {
                        FireBall.Visible = false;
                        turret1IsActive = true;
                        turret1Enemy = 1;
                        ScreenManager.mercuryEffectMagicTrail.Trigger(Turret1.Position);
                        ScreenManager.MercuryParticleFired = true;

                        AudioManager.PlaySound("TurretHit");
                    }
                    else if (FireBall.Size.Intersects(Turret2Rectangle))
                    {
                        FireBall.Visible = false;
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
                    if (gun2reloadTime.Equals(0) && GamerTwoBullets.Exists(ball => !ball.Visible))
                    {
                        PaintBallCountGamer2--;
                        ShootBullet(Gamer2, ref GamerTwoBullets, Gamer2Angle);
                        // Same 15-update gap between shots as gamer one.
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
        /// Called only while turret one is active. A visible ball is moved and tested against each
        /// gamer: the box test filters first, then IntersectPixels compares ball pixels with
        /// AlterEgo pixels under that gamer's transform, so a ball whose box meets a gamer's box
        /// without a pixel overlap keeps flying. A hidden ball drives the respawn countdown
        /// instead.
        /// </summary>
        private void updateTurret1Firing(GameTime theGameTime)
        {
            foreach (Fireball FireBall in Turret1Balls)
            {

                if (FireBall.Visible == true)
                {
                    bool hitGamer = false;

                    FireBall.Update(theGameTime);
                    Matrix ballTransform = Matrix.CreateTranslation(
                        new Vector3(FireBall.Position, 0f));

                    HelperClass.CalculateBoundingRectangle(
                        new Rectangle(0, 0, FireBall.mSpriteTexture.Width, FireBall.mSpriteTexture.Height),
                        ballTransform);

                    // Check collision
                    if (FireBall.Size.Intersects(GamerOneRectangle))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, FireBall.mSpriteTexture.Width, FireBall.mSpriteTexture.Height, ballTextureData,
                                             GamerOneTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hitGamer = true;

                            // Effects and rumble fire only once IntersectPixels confirms the
                            // overlap.
                            ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                            ScreenManager.MercuryParticleFired = true;

                            isControllerVibrating = true;
                            GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);

                            Gamer1HitLevel = Gamer1HitLevel + ScreenManager.SplashIncrement;

                            if (Gamer1HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer2.Position, 1);
                            }
                        }
                    }
                    else if (FireBall.Size.Intersects(GamerTwoRectangle))
                    {
                        // Gamer two is also tested with GamerOneTextureData, because both gamers
                        // take their collision shape from AlterEgo. This branch runs only when the
                        // ball's box missed gamer one's box.
                        if (HelperClass.IntersectPixels(ballTransform, FireBall.mSpriteTexture.Width, FireBall.mSpriteTexture.Height, ballTextureData,
                                            GamerTwoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hitGamer = true;

                            ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                            ScreenManager.MercuryParticleFired = true;

                            isControllerVibrating = true;
                            GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);

                            Gamer2HitLevel = Gamer2HitLevel + ScreenManager.SplashIncrement;

                            if (Gamer2HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer1.Position, 0);
                            }
                        }
                    }

                    // Only a pixel-confirmed hit hides the ball. Turret balls are not tested
                    // against turrets or against other balls.
                    if (hitGamer)
                    {
                        AudioManager.PlaySound("GamerHit");

                        isControllerVibrating = true;

                        FireBall.Visible = false;
                    }
                }// END OF TURRET BALL ANALYSIS
                else if (Turret1MissileRespawnInterval.Equals(0))
                {
                    // Relaunches from the turret's position along its current angle, with a fixed
                    // life of 700. For example, an angle of π/2 gives a fireVector of (0, 1),
                    // straight down the screen.
                    FireBall.Visible = true;
                    FireBall._fireBall_Life = 700;

                    

                    Vector2 fireVector = new Vector2(
                        (float)Math.Cos(turret1Angle),
                        (float)Math.Sin(turret1Angle));

                    FireBall.Fire(Turret1.Position, ScreenManager.TurretBallShootingSpeed, fireVector);
                    // The countdown ticks once per update per hidden ball. With one ball and an
                    // interval of 100, a hidden ball waits 100 updates and is relaunched on the
                    // 101st.
                    Turret1MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
                }
                else
                    Turret1MissileRespawnInterval = Turret1MissileRespawnInterval.Equals(0) ? 0 : Turret1MissileRespawnInterval - 1; 
            }
        }

        /// <summary>
        /// Same as updateTurret1Firing, but with Turret2, its ball, its angle and its own
        /// countdown.
        /// </summary>
        private void updateTurret2Firing(GameTime theGameTime)
        {
            foreach (Fireball FireBall in Turret2Balls)
            {

                if (FireBall.Visible == true)
                {
                    bool hitGamer = false;

                    FireBall.Update(theGameTime);
                    Matrix ballTransform = Matrix.CreateTranslation(
                        new Vector3(FireBall.Position, 0f));

                    HelperClass.CalculateBoundingRectangle(
                        new Rectangle(0, 0, FireBall.mSpriteTexture.Width, FireBall.mSpriteTexture.Height),
                        ballTransform);

                    // Check collision
                    if (FireBall.Size.Intersects(GamerOneRectangle))
                    {
                        // Same box-then-pixel test as turret one, against gamer one's transform.
                        if (HelperClass.IntersectPixels(ballTransform, FireBall.mSpriteTexture.Width, FireBall.mSpriteTexture.Height, ballTextureData,
                                             GamerOneTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hitGamer = true;

                            ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                            ScreenManager.MercuryParticleFired = true;

                            isControllerVibrating = true;
                            GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);

                            Gamer1HitLevel = Gamer1HitLevel + ScreenManager.SplashIncrement;

                            if (Gamer1HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer2.Position, 1);
                            }
                        }
                    }
                    else if (FireBall.Size.Intersects(GamerTwoRectangle))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, FireBall.mSpriteTexture.Width, FireBall.mSpriteTexture.Height, ballTextureData,
                                            GamerTwoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hitGamer = true;

                            ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                            ScreenManager.MercuryParticleFired = true;

                            isControllerVibrating = true;
                            GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);

                            Gamer2HitLevel = Gamer2HitLevel + ScreenManager.SplashIncrement;

                            // Gamer 1 wins when gamer two's level reaches 100 from a turret hit as
                            // well.
                            if (Gamer2HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer1.Position, 0);
                            }
                        }
                    }

                    if (hitGamer == true)
                    {
                        AudioManager.PlaySound("GamerHit");

                        isControllerVibrating = true;

                        FireBall.Visible = false;
                    }
                }// END OF TURRET BALL ANALYSIS
                else if (Turret2MissileRespawnInterval.Equals(0))
                {
                    // Relaunched with a life of 700 along turret2Angle, like turret one's ball.
                    FireBall.Visible = true;
                    FireBall._fireBall_Life = 700;

                    

                    Vector2 fireVector = new Vector2(
                        (float)Math.Cos(turret2Angle),
                        (float)Math.Sin(turret2Angle));

                    FireBall.Fire(Turret2.Position, ScreenManager.TurretBallShootingSpeed, fireVector);
                    Turret2MissileRespawnInterval = ScreenManager.TurretBallRespawnInterval;
                }
                else
                    Turret2MissileRespawnInterval = Turret2MissileRespawnInterval.Equals(0) ? 0 : Turret2MissileRespawnInterval - 1;
            }
        }

        /// <summary>
        /// winningGamer 0 means gamer 1 and any other value means gamer 2, and triggerPosition is
        /// where the star effect plays. The method updates the shared scores, LevelWinner and the
        /// score text, stops both turrets and rumble, and shows the winner's gamertag.
        /// </summary>
        private void manageOverAndOutProcedure(Vector2 triggerPosition, int winningGamer)
        {
            // A chapter ends once: a later hit in the same update does not score it again.
            if (currentGameState == GameState.OverAndOut)
                return;
            SignedInGamer winner;
            string winnerGamertag = string.Empty;

            if (winningGamer==0)
            {
                ScreenManager.Gamer1Score++;
                ScreenManager.LevelWinner = 0;
                // Finds the winner's signed-in profile on ActiveControllers[0], the same pad as
                // controllingPlayer. It is null when no one is signed in there, which leaves the
                // gamertag empty.
                winner = Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[0]];
            }
            else
            {
                ScreenManager.Gamer2Score++;
                ScreenManager.LevelWinner = 1;
                winner = Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[1]];
            }

            // Rebuilt from ScreenManager's totals, so the overlay shows the running score across
            // levels.
            gamerScores = ScreenManager.Gamer1Score + " : " + ScreenManager.Gamer2Score;

            // Keep the spoils
            ScreenManager.mercuryEffectStarTrail.Trigger(triggerPosition);
            ScreenManager.MercuryParticleFired = true;

            AudioManager.PlaySound("Applause");

            // Once the state changes, the guard above rejects repeats and Update takes the
            // finished branch on its next call.
            currentGameState = GameState.OverAndOut;

            if (winner != null)
                winnerGamertag = winner.Gamertag;

            resetControllerVibration();
            
            turret1IsActive = false;
            turret2IsActive = false;
            
            // With the strength at 0, any SetVibration from a hit later in the same update is
            // silent.
            currentVibration = 0f;
            resetControllerVibration();
            
            // With an empty gamertag, the popup reads only "Level winner: ".
            ScreenManager.PopUpInformation("Level winner: " + winnerGamertag);
        }

        /// <summary>
        /// Launches the first hidden ball in the list from the point
        /// HelperClass.RotatePosDiffAroundCenter computes from the gamer position,
        /// ScreenManager.diffBetweenNozzleAgent and the angle. The direction is the cosine and sine
        /// of the aim: angle 0 gives (1, 0) and -π/2 gives (0, -1). If no ball is hidden, nothing
        /// is launched, and the callers check for this before spending a shot.
        /// </summary>
        private void ShootBullet(Sprite Gamer, ref List<Fireball> GamerBullets, float GamerAngle)
        {
            Vector2 directionVector = new Vector2(
                   (float)Math.Cos(GamerAngle),
                   (float)Math.Sin(GamerAngle));

            foreach (Fireball fb in GamerBullets)
            {
                if (fb.Visible.Equals(false))
                {
                    fb.Fire(HelperClass.RotatePosDiffAroundCenter(
                        Gamer.Position, ScreenManager.diffBetweenNozzleAgent, GamerAngle),
                        ScreenManager.GamerShootingSpeed,
                        directionVector);
                    // Stops after one launch, so each call fires at most one ball.
                    break;
                }
            }
        }

        /// <summary>
        /// Tests whether the gamer could stand at newPosition with the given angle without
        /// overlapping the other gamer: box test first, then a pixel test with AlterEgo's data. As
        /// a side effect it leaves AlterEgo.Position at newPosition.
        /// </summary>
        private bool goNoGoDecision(Vector2 newPosition, float GamerAngle, bool IsGamer1)
        {
            // This method checks if the gamer can have the new position
            // True indicates yes, false indicates no
            bool getGo = true;
            AlterEgo.Position = newPosition;
            Matrix gamerTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0f)) *
                                    Matrix.CreateRotationZ(GamerAngle) *
                                    Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0f));
            Rectangle alterEgoBounds = HelperClass.CalculateBoundingRectangle(
                new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height),
                gamerTransform);

            if (IsGamer1)
            {
                // The pixel test runs only when the boxes overlap, because && short-circuits.
                if (alterEgoBounds.Intersects(GamerTwoRectangle) &&
                        HelperClass.IntersectPixels(gamerTransform, Gamer1.mSpriteTexture.Width, Gamer1.mSpriteTexture.Height, GamerOneTextureData,
                                             GamerTwoTransform, Gamer2.mSpriteTexture.Width, Gamer2.mSpriteTexture.Height, GamerOneTextureData))
                {
                    getGo = false;
                }
            }
            else
            {
                if (alterEgoBounds.Intersects(GamerOneRectangle) &&
                        HelperClass.IntersectPixels(gamerTransform, Gamer2.mSpriteTexture.Width, Gamer2.mSpriteTexture.Height, GamerOneTextureData,
                                             GamerOneTransform, Gamer1.mSpriteTexture.Width, Gamer1.mSpriteTexture.Height, GamerOneTextureData))
                {
                    getGo = false;
                }
            }

            return getGo;
        }

        /// <summary>
        /// One SpriteBatch pass with the default Begin, so later draws cover earlier ones:
        /// background, pads, turret balls, turrets, each gamer's balls, crosshair and body, splash
        /// bars, and finally the HUD on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            
            // Scene
            SceneBackground.Draw(spriteBatch);

            // AButton
            ButtonA.Draw(spriteBatch);

            // XButton
            ButtonX.Draw(spriteBatch);

            // Draw our turret fireballs
            foreach (Fireball FireBall in Turret1Balls)
            {
                FireBall.Draw(spriteBatch);
            }

            // Draw our turret fireballs
            foreach (Fireball FireBall in Turret2Balls)
            {
                FireBall.Draw(spriteBatch);
            }

            // Turrets
            spriteBatch.Draw(Turret1.mSpriteTexture, Turret1.Position, null,
                Color.White, turret1Angle, Turret1Origin, 1f, SpriteEffects.None, 0f);
            // Turrets are drawn rotated by their current angle about the pivot set in LoadContent.
            spriteBatch.Draw(Turret2.mSpriteTexture, Turret2.Position, null,
                Color.White, turret2Angle, Turret2Origin, 1f, SpriteEffects.None, 0f);

            // Player one in view                
            foreach (Fireball FireBall in GamerOneBullets)
            {
                FireBall.Draw(spriteBatch);
            }

            // Player one's crosshair
            spriteBatch.Draw(Gamer1Crosshair.mSpriteTexture, Gamer1.Position, null,
                Color.White, 0f, Gamer1Origin, 1f, SpriteEffects.None, 0f);

            // The crosshair is drawn unrotated and the gamer sprite rotated by the aim, both about
            // Gamer1Origin at the gamer's position.
            spriteBatch.Draw(Gamer1.mSpriteTexture, Gamer1.Position, null,
                Color.White, Gamer1Angle, Gamer1Origin, 1f, SpriteEffects.None, 0f);

            // Draw our gamer two fireballs
            foreach (Fireball FireBall in GamerTwoBullets)
            {
                FireBall.Draw(spriteBatch);
            }

            // Player two's crosshair
            spriteBatch.Draw(Gamer2Crosshair.mSpriteTexture, Gamer2.Position, null,
                Color.White, 0f, Gamer2Origin, 1f, SpriteEffects.None, 0f);

            // Player two's character
            spriteBatch.Draw(Gamer2.mSpriteTexture, Gamer2.Position, null,
                Color.White, Gamer2Angle, Gamer2Origin, 1f, SpriteEffects.None, 0f);

            // PLAYER 1 SPLASH BARS
            Vector2 splashPosition = new Vector2(Gamer1.Position.X - 30, Gamer1.Position.Y - 60);
            // The bar sits 30 pixels left of and 60 pixels above the gamer's position and moves
            // with the gamer.
            spriteBatch.Draw(SplashBar.mSpriteTexture, splashPosition, Color.White); // we will fill in the color for this gamer after drawing the splash bar but before we are done
            // The fill width equals the hit level in pixels: a level of 40 stretches SplashColor
            // into a 40-pixel-wide strip at the bar's top-left.
            spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)splashPosition.X, (int)splashPosition.Y, Gamer1HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

            // PLAYER 2 SPLASH BARS            
            splashPosition = new Vector2(Gamer2.Position.X - 30, Gamer2.Position.Y - 60);
            spriteBatch.Draw(SplashBar.mSpriteTexture, splashPosition, Color.White); // we will fill in the color for this gamer after drawing the splash bar but before we are done
            // Same bar for gamer two, sized by Gamer2HitLevel.
            spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)splashPosition.X, (int)splashPosition.Y, Gamer2HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

            // Draw score overlay
            spriteBatch.DrawString(ScreenManager.Font, gamerScores, new Vector2(600, vp.TitleSafeArea.Top), Color.White);

            // Paintball counters
            CountersBackgroundGamer1.Draw(spriteBatch);
            // Counter digits are drawn at 0.4 scale over the counter background.
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer1.ToString(), Gamer1PaintBallCounterPosition, Color.White, 0f, Vector2.Zero, .4f, SpriteEffects.None, 0f);

            CountersBackgroundGamer2.Draw(spriteBatch);
            spriteBatch.DrawString(
                                        spriteFont,
                                        PaintBallCountGamer2.ToString(),
                                        Gamer2PaintBallCounterPosition,
                                        Color.White,
                                        0f,
                                        Vector2.Zero,
                                        .4f,
                                        SpriteEffects.None,
                                        0f);

            // Draw gamer pictures
            if (Gamer1Thumbnail != null)
                spriteBatch.Draw(Gamer1Thumbnail.mSpriteTexture, gamer1ThumbnailRectangle, Color.White);

            // Thumbnails are drawn only for gamers who were signed in when the level loaded.
            if (Gamer2Thumbnail != null)
                spriteBatch.Draw(Gamer2Thumbnail.mSpriteTexture, gamer2ThumbnailRectangle, Color.White);

            // The fade is drawn after End, over the finished frame, whenever the screen is
            // transitioning.
            spriteBatch.End();

            // If the game is transitioning on or off, fade it out to black.

             if (TransitionPosition > 0)
                 ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);            
        }

        /// <summary>
        /// Stops rumble on both pads and resets the 10-update countdown. It is called on pause,
        /// disconnect, round end and exit.
        /// </summary>
        private void resetControllerVibration()
        {
            GamePad.SetVibration(controllingPlayer, 0f, 0f);
            GamePad.SetVibration(subordinatePlayer, 0f, 0f);

            isControllerVibrating = false;
            vibrationCounter = 10;
        }

        /// <summary>
        /// Stops rumble, marks the level as ended in ScreenManager and removes this screen.
        /// </summary>
        private void moveOnToNextScreen()
        {
            // reset controller vibration
            resetControllerVibration();

            ScreenManager.LevelEnded = true;
            ExitScreen();
        }
    }
}
