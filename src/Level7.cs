/*
 * Runs one round of a two-player paintball duel: each player moves a shooter with the left stick,
 * aims with the right stick and fires from a two-ball pool with the right trigger, and every hit
 * widens the opponent's splash bar. LoadContent takes the controller order, scores, ammo size and
 * ball life from ScreenManager and builds the sprites and pools. Each active Update reads both
 * pads, handles disconnects, counts down the vibration and reload timers, and moves or turns a
 * gamer only when goNoGoDecision finds no pixel overlap with the other gamer. Update then rebuilds
 * both transforms and bounding rectangles, which the firing pass uses in the same frame and the
 * collision checks use in the next one. Once a splash level reaches 100, manageOverAndOutProcedure
 * scores the round a single time and switches to OverAndOut, after which Update only waits for A
 * or B to leave the screen.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using ProjectMercury;
#endregion
namespace PaintBoll2
{
    /// <summary>
    /// Screen for a single level whose game state lives entirely in the fields below, so
    /// LoadContent must run before Update or Draw reads the sprites, pools and controller indices.
    /// </summary>
    public class Level7 : GameScreen
    {
        #region Game State

        // Private enum that will be used to determine the state of the game -> [ Over And Out (level complete or a player has collided into another colored splash region) || Level In Progress ]
        private enum GameState
        {
            LevelInProgress,
            OverAndOut
        }
        #endregion

        #region Data Members

        System.Random random = new Random();

        /// <summary>
        /// Probe sprite that goNoGoDecision moves to each candidate position; its origin and its
        /// texture size also set the registration and the bounding box for both gamers.
        /// </summary>
        Sprite AlterEgo;
        Sprite CountersBackgroundGamer1;
        Sprite CountersBackgroundGamer2;
        Sprite Gamer1Crosshair;
        Sprite Gamer2Crosshair;
        Sprite Gamer1;
        Sprite Gamer2;
        Sprite SplashBar;
        Sprite SplashColor;
        Sprite SceneBackground;
        Sprite ShadeOverlay;
        Sprite Gamer1Thumbnail;
        Sprite Gamer2Thumbnail;

        SpriteBatch spriteBatch;
        Viewport vp;
        SpriteFont spriteFont;
        ContentManager content;

        Color Gamer1SplashColor = Color.LightGreen;
        Color Gamer2SplashColor = Color.LightGreen;
        /// <summary>
        /// Filled from the AlterEgo texture and passed as the pixel mask for both sides of every
        /// per-pixel test in goNoGoDecision.
        /// </summary>
        Color[] GamerOneTextureData; // Private array used to place the splash hitbox around the ball
        Color[] ballTextureData;

        /// <summary>
        /// Both gamer rectangles stay Rectangle.Empty until the first active Update; an empty
        /// rectangle has no area, so no collision or hit can register before then.
        /// </summary>
        Rectangle GamerOneRectangle = Rectangle.Empty; // Defining private rectangle for GamerOne Sprite Bounds 
        Rectangle GamerTwoRectangle = Rectangle.Empty; // Defining private rectangle for GamerTwo Sprite Bounds
        /// <summary>
        /// Square thumbnail bounds whose side is the counters background height, pinned to the
        /// top-left and top-right corners of the title-safe area.
        /// </summary>
        Rectangle gamer1ThumbnailRectangle = Rectangle.Empty;
        Rectangle gamer2ThumbnailRectangle = Rectangle.Empty;
        

        /// <summary>
        /// Texture centres, so the crosshair and the shooter are drawn and rotated around the
        /// middle of the sprite.
        /// </summary>
        Vector2 Gamer1Origin;
        Vector2 Gamer2Origin;
        Vector2 alterEgoOrigin;
        /// <summary>
        /// Each counter text sits 80 pixels right and 10 pixels below the top-left corner of its
        /// counters background.
        /// </summary>
        Vector2 Gamer1PaintBallCounterPosition;
        Vector2 Gamer2PaintBallCounterPosition;
        /// <summary>
        /// This frame's movement offset, shared in turn by both gamers' movement and rotation
        /// sections: it is zeroed at the start of each active frame, set by a move and zeroed again
        /// when a move is refused.
        /// </summary>
        Vector2 positionVector;
        
        GamePadState player1GamePadState;
        GamePadState player1PreviousGamePadState;
        GamePadState player2GamePadState;
        GamePadState player2PreviousGamePadState;
        
        PlayerIndex controllingPlayer; // Defining variable to save the player who is controlling the session
        PlayerIndex subordinatePlayer; // Defining variable to save the player who is not controlling the session
        
        /// <summary>
        /// Balls left in each clip: they start at ScreenManager.PaintBallCount, drop by one per
        /// shot and refill when the trigger is pulled at zero.
        /// </summary>
        int PaintBallCountGamer1;
        int PaintBallCountGamer2;
        /// <summary>
        /// Reload delays counted in active Update calls, not in time: a shot sets 15 and a reload
        /// sets 150, and a gamer can fire again only once the value is back at 0.
        /// </summary>
        int reloadTime;
        int gun2reloadTime;
        /// <summary>
        /// Splash level of each gamer, raised by ScreenManager.SplashIncrement per hit; reaching
        /// 100 ends the round, and Draw uses the value directly as the fill width in pixels, so
        /// with an increment of 25 the fourth hit ends the round at a 100-pixel bar.
        /// </summary>
        int Gamer1HitLevel;
        int Gamer2HitLevel;
        /// <summary>
        /// Number of active frames a buzz lasts; only resetControllerVibration sets it back to 10.
        /// </summary>
        int vibrationCounter = 10;
        
        /// <summary>
        /// Cleared on every HandleInput call and set when a pause or a disconnect opens the pause
        /// menu; while the screen is inactive, Update uses it to keep the cached pad states in
        /// step.
        /// </summary>
        bool isGamePaused;
        bool isControllerVibrating;

        /// <summary>
        /// Facing angles in radians, measured in screen space where Y grows downward.
        /// </summary>
        float Gamer1Angle;
        float Gamer2Angle;        
        /// <summary>
        /// Motor strength for hit feedback; the end of a round sets it to zero, so later hits no
        /// longer buzz either pad.
        /// </summary>
        float currentVibration = 0.15f;

        /// <summary>
        /// Score text in the form "Gamer1Score : Gamer2Score", rebuilt on load and when a round is
        /// won.
        /// </summary>
        string gamerScores = "0 : 0";
      

        /// <summary>
        /// Each pool holds two balls, so a gamer can have at most two in flight, and a shot needs
        /// one of them to be invisible.
        /// </summary>
        List<Fireball> GamerOneBullets = new List<Fireball>();
        List<Fireball> GamerTwoBullets = new List<Fireball>();

        GameState currentGameState;

        /// <summary>
        /// The translate-rotate-translate transforms that place each gamer's texture on screen,
        /// kept so the per-pixel test can compare one gamer's candidate against the other gamer's
        /// current pose.
        /// </summary>
        Matrix GamerOneTransform;
        Matrix GamerTwoTransform;

        #endregion

        /// <summary>
        /// Sets how long the screen takes to fade in when it opens and to fade out when it closes.
        /// </summary>
        public Level7()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }


        #region Handle Input

        /// <summary>
        /// isGamePaused is reset on every call, so it stays set only through frames in which a
        /// pause or disconnect sets it again.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            isGamePaused = false;
            if (input.PauseGame)
            {
                isGamePaused = true;
                // The motors are stopped before the pause menu opens, otherwise a buzz would keep
                // running while this screen stops counting it down.
                resetControllerVibration();
                ScreenManager.AddScreen(new PauseMenu());
            }            
        }

        #endregion

        #region Load / Unload Content
        /// <summary>
        /// Order matters here: the counters background textures must load before the thumbnail and
        /// counter positions read their sizes, and the AlterEgo texture must load before its pixels
        /// are copied.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            
            controllingPlayer = (PlayerIndex)ScreenManager.ActiveControllers[0]; // Get current active Player
            subordinatePlayer = (PlayerIndex)ScreenManager.ActiveControllers[1]; // Get non-active Player            

            vp = ScreenManager.GraphicsDevice.Viewport;

            // The running score comes from ScreenManager, so it carries across levels and across
            // pauses.
            gamerScores = ScreenManager.Gamer1Score + " : " + ScreenManager.Gamer2Score;


            PaintBallCountGamer1 = ScreenManager.PaintBallCount;
            PaintBallCountGamer2 = ScreenManager.PaintBallCount;

            Gamer1 = new Sprite();
            Gamer2 = new Sprite();

            SplashBar = new Sprite();
            SplashBar.Scale = 1.0f;
            SplashBar.LoadContent(content, "SplashBar");

            SplashColor = new Sprite();
            SplashColor.Scale = 1.0f;
            SplashColor.LoadContent(content, "SplashColor1");
            currentGameState = GameState.LevelInProgress;
            ScreenManager.Game.ResetElapsedTime();

            spriteBatch = ScreenManager.SpriteBatch;

            Gamer1.LoadContent(content, "Gamer1WithinCrosshairSmall");
            Gamer1.Scale = 1.0f;
            // Gamer one starts 130 pixels in from the left edge of the title-safe area and gamer
            // two 130 pixels in from the right, both 100 pixels below its top.
            Gamer1.Position = new Vector2(vp.TitleSafeArea.Left + 130, vp.TitleSafeArea.Y + 100);
            Gamer1Origin = new Vector2(Gamer1.mSpriteTexture.Width / 2, Gamer1.mSpriteTexture.Height / 2);
            
            Gamer1Crosshair = new Sprite();
            Gamer1Crosshair.LoadContent(content, "CrosshairGamerOneSmall");
            Gamer2Crosshair = new Sprite();
            Gamer2Crosshair.LoadContent(content, "CrosshairGamerTwoSmall");
            
            AlterEgo = new Sprite();
            AlterEgo.LoadContent(content, "CrosshairGamerOneSmall");
            AlterEgo.Scale = 1.0f;
            AlterEgo.Position = Gamer1.Position;
            alterEgoOrigin = new Vector2(AlterEgo.mSpriteTexture.Width / 2, AlterEgo.mSpriteTexture.Height / 2);

            // GetData needs an array of exactly width × height entries to receive one Color per
            // texel.
            GamerOneTextureData = new Color[AlterEgo.mSpriteTexture.Width * AlterEgo.mSpriteTexture.Height];
            AlterEgo.mSpriteTexture.GetData<Color>(GamerOneTextureData);

            Gamer2.LoadContent(content, "Gamer2WithinCrosshairSmall");
            Gamer2.Scale = 1.0f;
            Gamer2.Position = new Vector2(vp.TitleSafeArea.Right - 130, vp.TitleSafeArea.Y + 100);
            // Gamer two starts at 180 degrees, so its direction (cos, sin) is (-1, 0) and it faces
            // left, toward gamer one.
            Gamer2Angle = MathHelper.ToRadians(180.0f);
            Gamer2Origin = new Vector2(Gamer2.mSpriteTexture.Width / 2, Gamer2.mSpriteTexture.Height / 2);
            
            SceneBackground = new Sprite();
            SceneBackground.Scale = 1.0f;
            SceneBackground.LoadContent(content, "Background7");
            SceneBackground.Position = new Vector2(0, 0);


            ShadeOverlay = new Sprite();
            ShadeOverlay.Scale = 1.0f;
            ShadeOverlay.LoadContent(content, "ShadeOverlay");
            ShadeOverlay.Position = new Vector2(0, 0);


            spriteFont = content.Load<SpriteFont>("Arial");

            CountersBackgroundGamer1 = new Sprite();
            CountersBackgroundGamer1.Scale = 1.0f;
            CountersBackgroundGamer1.LoadContent(content, "CountersBackground");
           
            // Get Gamer Picture of Gamer One
            if (Gamer.SignedInGamers[controllingPlayer] != null)
            {
                // A thumbnail is made only for a signed-in player; otherwise Gamer1Thumbnail stays
                // null and Draw skips it.
                GamerProfile gamerProfile = Gamer.SignedInGamers[controllingPlayer].GetProfile();


                Gamer1Thumbnail = new Sprite();
                Gamer1Thumbnail.Scale = 0.5f;
                using (System.IO.Stream picture = gamerProfile.GetGamerPicture())
                    Gamer1Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);
                gamer1ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Left, vp.TitleSafeArea.Top, CountersBackgroundGamer1.mSpriteTexture.Height, CountersBackgroundGamer1.mSpriteTexture.Height);
                
                
            }
      
            // The counters background is placed one thumbnail width (the background's height) to
            // the right of the safe-area edge, so that space is left even when no picture is
            // shown.
            CountersBackgroundGamer1.Position = new Vector2((vp.TitleSafeArea.Left + CountersBackgroundGamer1.mSpriteTexture.Height), vp.TitleSafeArea.Top);
            Gamer1PaintBallCounterPosition = new Vector2(CountersBackgroundGamer1.Position.X + 80, CountersBackgroundGamer1.Position.Y + 10);

            CountersBackgroundGamer2 = new Sprite();
            CountersBackgroundGamer2.Scale = 1.0f;
            CountersBackgroundGamer2.LoadContent(content, "CountersBackground");

            // Get Gamer Picture of Gamer Two
            if (Gamer.SignedInGamers[subordinatePlayer] != null)
            {
                GamerProfile gamerProfile = Gamer.SignedInGamers[subordinatePlayer].GetProfile();
                Gamer2Thumbnail = new Sprite();
                Gamer2Thumbnail.Scale = 0.5f;
                using (System.IO.Stream picture = gamerProfile.GetGamerPicture())
                    Gamer2Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);
                gamer2ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height, vp.TitleSafeArea.Top, CountersBackgroundGamer2.mSpriteTexture.Height, CountersBackgroundGamer2.mSpriteTexture.Height);

            }

            // Mirror of gamer one's layout: the background's right edge sits one thumbnail width
            // in from the right side of the title-safe area.
            CountersBackgroundGamer2.Position = new Vector2((vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height - CountersBackgroundGamer2.mSpriteTexture.Width), vp.TitleSafeArea.Top);
            Gamer2PaintBallCounterPosition = new Vector2(CountersBackgroundGamer2.Position.X + 80, CountersBackgroundGamer2.Position.Y + 10);

            // Four balls are made, two per pool, each given ScreenManager.BulletLife; the first
            // one's texels are also copied into ballTextureData.
            Fireball oneBullet = new Fireball();
            oneBullet.LoadContent(content ,"Ball");
            oneBullet._fireBall_Life = ScreenManager.BulletLife;
            GamerOneBullets.Add(oneBullet);
            ballTextureData = new Color[oneBullet.mSpriteTexture.Width * oneBullet.mSpriteTexture.Height]; // Used to capture the ball's texture to calibrate size for splash bounds
            oneBullet.mSpriteTexture.GetData<Color>(ballTextureData);


            Fireball anotherBullet = new Fireball();
            anotherBullet.LoadContent(content, "Ball");
            anotherBullet._fireBall_Life = ScreenManager.BulletLife;
            GamerOneBullets.Add(anotherBullet);

            Fireball thirdBullet = new Fireball();
            thirdBullet.LoadContent(content, "Ball");
            thirdBullet._fireBall_Life = ScreenManager.BulletLife;
            GamerTwoBullets.Add(thirdBullet);

            Fireball fourthBullet = new Fireball();
            fourthBullet.LoadContent(content, "Ball");
            fourthBullet._fireBall_Life = ScreenManager.BulletLife;
            GamerTwoBullets.Add(fourthBullet);

            // Sets the rich presence of every signed-in gamer while this level is being played.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.ExclaimingWoohoo;
                gamer.Presence.PresenceValue = 4;              
            }

            Gamer1.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            Gamer2.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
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
        
        #endregion

        #region Update and Draw

        /// <summary>
        /// base.Update runs first so that IsActive and the transition values reflect this frame
        /// before any game logic depends on them.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (IsActive)
            {
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player2GamePadState = GamePad.GetState(subordinatePlayer);

                #region Game's final state handler
                if (currentGameState == GameState.OverAndOut)
                {
                    // While the round is over, A or B on either pad ends the screen; this check
                    // runs every frame the button is held.
                    if (player1GamePadState.IsButtonDown(Buttons.B) || player2GamePadState.IsButtonDown(Buttons.B) ||
                        player1GamePadState.IsButtonDown(Buttons.A) || player2GamePadState.IsButtonDown(Buttons.A))
                    {
                        moveOnToNextScreen();
                    }

                    // The motors are stopped on every frame of the over state, so no buzz outlives
                    // the round.
                    resetControllerVibration();

                    // The pad states are cached on this path as well, so the caches stay current
                    // after the round ends.
                    player1PreviousGamePadState = player1GamePadState;
                    player2PreviousGamePadState = player2GamePadState;

                    return;

                }

                #endregion

                // Whenever controllers become disconnected, we pause the game. 
                if ((!player1GamePadState.IsConnected) || (!player2GamePadState.IsConnected))
                {
                    // Losing either pad opens the pause menu and flags ScreenManager that the
                    // pause came from a disconnect; the rest of the frame is skipped.
                    isGamePaused = true;
                    resetControllerVibration();
                    ScreenManager.ThrownoutBecauseOfControllerDisconnect = true;
                    ScreenManager.AddScreen(new PauseMenu());
                    return;
                }

                // Count down the vibration settings of controllers 
                if (isControllerVibrating)
                {
                    // The counter is not reset by a new hit, so a second hit during a buzz
                    // restarts the motors but the buzz still ends when the existing count reaches
                    // 0.
                    vibrationCounter--;
                    if (vibrationCounter.Equals(0))
                    {
                        resetControllerVibration();
                    }
                }

                //Reload delay on the weapon of both gamers
                if (reloadTime > 0)
                {
                    reloadTime--;
                }

                if (gun2reloadTime > 0)
                {
                    gun2reloadTime--;
                }

                positionVector = new Vector2(0, 0);        

                // Movement Section for GamerOne
                
                #region Movement GamerOne

                if ((player1GamePadState.ThumbSticks.Left.Y != 0) || (player1GamePadState.ThumbSticks.Left.X != 0))  
                {
                    // Find moving direction
                    float moveAngle = (float)Math.Atan2(player1GamePadState.ThumbSticks.Left.Y, -player1GamePadState.ThumbSticks.Left.X);
                    // The direction is the unit vector of (-X, Y), and the position later
                    // subtracts it: stick right gives angle π, direction (-1, 0) and a move to the
                    // right; stick up gives π/2, direction (0, 1) and a move up, because Y
                    // decreases. Any stick deflection moves at the full GamerMoveSpeed.
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(moveAngle), (float)Math.Sin(moveAngle));

                     // Reassign the angle so that we face the direction which we shoot 
                    float resetAngle = Gamer1Angle;
                    // atan2(-Y, X) turns stick input into a screen angle: right is 0 and up is
                    // -π/2.
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Left.Y, player1GamePadState.ThumbSticks.Left.X);

                     // Move Gamer
                    positionVector = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;

                    // The candidate position is tested before it is committed; if it would overlap
                    // gamer two, both the move and the turn are undone.
                    if (goNoGoDecision(Gamer1.Position - positionVector, Gamer1Angle, true))
                    {
                        Gamer1.Position -= positionVector;
                        // After an accepted move, the centre is clamped inside the title-safe
                        // area.
                        Gamer1.Position.X = MathHelper.Clamp(Gamer1.Position.X, vp.TitleSafeArea.Left, vp.TitleSafeArea.Right);
                        Gamer1.Position.Y = MathHelper.Clamp(Gamer1.Position.Y, vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);
                        Gamer1.Update(gameTime, Vector2.Zero, Vector2.Zero);
                    }
                    else
                    {
                        Gamer1Angle = resetAngle;
                        positionVector = new Vector2(0, 0);
                    }
                }

                #endregion

                // Rotation Section for GamerOne 
                if ((player1GamePadState.ThumbSticks.Right.Y != 0) || (player1GamePadState.ThumbSticks.Right.X != 0))
                {

                    float resetAngle = Gamer1Angle;
                    // The right stick is handled after the left stick, so when both are used it
                    // sets the final facing for the frame.
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Right.Y, player1GamePadState.ThumbSticks.Right.X);


                    // The turn is kept only if the turned pose at the tested position does not
                    // overlap the other gamer.
                    if (!goNoGoDecision(new Vector2(Gamer1.Position.X + positionVector.X, Gamer1.Position.Y + positionVector.Y), Gamer1Angle, true))
                    {
                        Gamer1Angle = resetAngle;
                    }
                }

                // Movement Section for GamerTwo

                #region Movement GamerTwo
                if ((player2GamePadState.ThumbSticks.Left.Y != 0) || (player2GamePadState.ThumbSticks.Left.X != 0))
                {

                    // Same steps as gamer one. Gamer one's rectangle is not rebuilt until after
                    // both gamers move, so this check sees gamer one where the previous frame left
                    // it.
                    float moveAngle = (float)Math.Atan2(player2GamePadState.ThumbSticks.Left.Y, -player2GamePadState.ThumbSticks.Left.X);
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(moveAngle), (float)Math.Sin(moveAngle));
                    
                    float resetAngle = Gamer2Angle; 
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Left.Y, player2GamePadState.ThumbSticks.Left.X);

                    positionVector = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;

                    if (goNoGoDecision(Gamer2.Position - positionVector, Gamer2Angle, false))
                    {
                        Gamer2.Position -= positionVector;
                        Gamer2.Position.X = MathHelper.Clamp(Gamer2.Position.X, vp.TitleSafeArea.Left, vp.TitleSafeArea.Right);
                        Gamer2.Position.Y = MathHelper.Clamp(Gamer2.Position.Y, vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);
                        Gamer2.Update(gameTime, Vector2.Zero, Vector2.Zero);
                    }
                    else
                    {
                        Gamer2Angle = resetAngle;
                        positionVector = new Vector2(0, 0);
                    }
                }
                #endregion

                // Aiming for gamer two: a turn that would overlap gamer one is undone.
                if ((player2GamePadState.ThumbSticks.Right.Y != 0) || (player2GamePadState.ThumbSticks.Right.X != 0))
                {

                    float resetAngle = Gamer2Angle;
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Right.Y, player2GamePadState.ThumbSticks.Right.X);                  

                    if (!goNoGoDecision(new Vector2(Gamer2.Position.X + positionVector.X, Gamer2.Position.Y + positionVector.Y), Gamer2Angle, false))
                    {
                        Gamer2Angle = resetAngle;
                    }


                }


                

                // Using Matrix math to solve rotation issue -- store this 
                GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0)) * // REGISTRATION
                                   Matrix.CreateRotationZ(Gamer1Angle) *  // ROTATE
                                   Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0)); // reverse REGISTRATION
                // Rebuilt after both gamers move, so the firing pass below tests hits against this
                // frame's poses, and the next frame's collision checks start from them.
                GamerOneRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerOneTransform);

                // Same transform for GamerTwo
                GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0)) * // REGISTRATION
                                   Matrix.CreateRotationZ(Gamer2Angle) *  // ROTATE
                                   Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0)); // reverse REGISTRATION
                GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), GamerTwoTransform);

             
                // Gamer one's balls are processed first, so if both gamers reach 100 in the same
                // frame, gamer one is scored as the winner.
                updateGamer1Firing(gameTime);
                updateGamer2Firing(gameTime);

                // Cache GamePadState for next iteration
                player1PreviousGamePadState = player1GamePadState;
                player2PreviousGamePadState = player2GamePadState;

                
                // The audio engine is advanced only during active frames.
                AudioManager.audioEngine.Update();
                return;
                }

            // While paused behind another screen, current and previous pad states are made equal,
            // so input from the pause does not carry over as a new press.
            if (isGamePaused)
            {
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player1PreviousGamePadState = player1GamePadState;
                player2GamePadState = GamePad.GetState(subordinatePlayer);
                player2PreviousGamePadState = player2GamePadState;
            }

        }

        /// <summary>
        /// Moves each ball in flight, resolves hits on gamer two, then handles gamer one's trigger
        /// for a new shot or a reload.
        /// </summary>
        private void updateGamer1Firing(GameTime theGameTime)
        {
            foreach (Fireball bullet in GamerOneBullets)
            {
                if (bullet.Visible)
                {
                    bullet.Update(theGameTime);
                    
                    Matrix transform = Matrix.CreateTranslation(new Vector3(bullet.Position, 0));
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, bullet.mSpriteTexture.Width, bullet.mSpriteTexture.Height), transform);

                    // A ball hit is tested with bullet.Size against gamer two's bounding rectangle
                    // only, with no per-pixel step.
                    if (bullet.Size.Intersects(GamerTwoRectangle))
                    { 
                        // Hit Gamer 2
                        isControllerVibrating = true;
                        GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);
                        Gamer2HitLevel += ScreenManager.SplashIncrement;
                        if (Gamer2HitLevel >= 100)
                        {
                            // The hit handling still runs after the round ends, so the bullet
                            // hides and the effect plays. A later bullet in the same loop still
                            // calls this within the frame, but the round is scored once.
                            manageOverAndOutProcedure(Gamer1.Position, 0);
                        }
                        // The ball is hidden on a hit, so it returns to the pool and cannot hit
                        // again.
                        bullet.Visible = false;
                        AudioManager.PlaySound("GamerHit");
                        ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                        ScreenManager.MercuryParticleFired = true;
                    }
                }
            }

            if (player1GamePadState.IsButtonDown(Buttons.RightTrigger) && (PaintBallCountGamer1 > 0) && reloadTime.Equals(0) && GamerOneBullets.Exists(ball => !ball.Visible)) // Shoot only if RightTrigger is pulled, have a gun, and waited out the fixed time to reload
            {
                // The Exists test in the condition ensures ShootBullet finds a free ball, so a
                // ball is never taken from the clip without being fired.
                PaintBallCountGamer1--;
                // A ball is used from the clip only while one in the pool is free to fly.
                ShootBullet(Gamer1, ref GamerOneBullets, Gamer1Angle);
                reloadTime = 15;

            }
            else if ((player1GamePadState.IsButtonDown(Buttons.RightTrigger) && (PaintBallCountGamer1 == 0)))
            { //Reloading new Paintball Bombs
                // A reload refills the clip at once, but the 150-frame delay must run out before
                // the next shot; while the clip holds balls, this branch is not entered again.
                reloadTime = 150;
                AudioManager.PlaySound("GunReload");
                PaintBallCountGamer1 = ScreenManager.PaintBallCount;
            }

        }

        /// <summary>
        /// Mirror of updateGamer1Firing for gamer two: its balls hit gamer one, and it uses
        /// gun2reloadTime and PaintBallCountGamer2.
        /// </summary>
        private void updateGamer2Firing(GameTime theGameTime)
        {
            foreach (Fireball bullet in GamerTwoBullets)
            {
                if (bullet.Visible)
                {
                    bullet.Update(theGameTime);

                    
                    Matrix transform = Matrix.CreateTranslation(new Vector3(bullet.Position, 0));
                    HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, bullet.mSpriteTexture.Width, bullet.mSpriteTexture.Height),transform);

                    if (bullet.Size.Intersects(GamerOneRectangle))
                    {
                        // Hit Gamer 1
                        isControllerVibrating = true;
                        GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);
                        Gamer1HitLevel += ScreenManager.SplashIncrement;
                        if (Gamer1HitLevel >= 100)
                        {
                            // Gamer two wins when gamer one's splash level reaches 100; the effect
                            // is triggered at the winner's position.
                            manageOverAndOutProcedure(Gamer2.Position, 1);
                        }
                        bullet.Visible = false;
                        AudioManager.PlaySound("GamerHit");
                        ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                        ScreenManager.MercuryParticleFired = true;
                    }
                }
            }

            if (player2GamePadState.IsButtonDown(Buttons.RightTrigger) && (PaintBallCountGamer2 > 0) && gun2reloadTime.Equals(0) && GamerTwoBullets.Exists(ball => !ball.Visible)) // Shoot only if RightTrigger is pulled, have a gun, and waited out the fixed time to reload
            {
                PaintBallCountGamer2--;
                ShootBullet(Gamer2, ref GamerTwoBullets, Gamer2Angle);
                gun2reloadTime = 15;
            } else if ((player2GamePadState.IsButtonDown(Buttons.RightTrigger) && (PaintBallCountGamer2 == 0)))  //Reloading new Paintball Bombs
                            {
                                gun2reloadTime = 150;
                                AudioManager.PlaySound("GunReload");
                                PaintBallCountGamer2 = ScreenManager.PaintBallCount;
                            }
        }

        /// <summary>
        /// winningGamer selects which score rises and which active controller's gamertag is shown;
        /// the gamertag stays empty when that player is not signed in.
        /// </summary>
        private void manageOverAndOutProcedure(Vector2 triggerPosition, int winningGamer)
        {
            // A chapter ends once: a later hit in the same update does not score it again.
            if (currentGameState == GameState.OverAndOut)
                return;
            SignedInGamer gamer = null;
            String winningGamerGamerTag = String.Empty;

            // winningGamer: 0 is gamer one and 1 is gamer two
            // Reset Manual Gamer Scores (need to reset values due to pause functionality)
            if (winningGamer == 0)
            {
                    ScreenManager.Gamer1Score++;
                    ScreenManager.LevelWinner = 0;
                        gamer = Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[0]];
            }
            else
            {
                    ScreenManager.Gamer2Score++;
                    ScreenManager.LevelWinner = 1;
                        gamer = Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[1]];
            }
            gamerScores = ScreenManager.Gamer1Score + " : " + ScreenManager.Gamer2Score;
            
            // The star-trail effect starts at the winner's position, as passed in by the caller.
            ScreenManager.mercuryEffectStarTrail.Trigger(triggerPosition);
            ScreenManager.MercuryParticleFired = true;

            AudioManager.PlaySound("Applause");

            // From here on, Update takes only the over-state path.
            currentGameState = GameState.OverAndOut;

            if (gamer != null)
                winningGamerGamerTag = gamer.Gamertag;

            // Zeroing the strength keeps hits later in this frame from restarting the motors after
            // they are stopped here.
            currentVibration = 0.0f;
            resetControllerVibration();
            ScreenManager.PopUpInformation("Level winner: " + winningGamerGamerTag);
            
        }

        /// <summary>
        /// Fires the first invisible ball in the pool along the facing angle, starting at the
        /// nozzle offset rotated about the gamer's centre; if no ball is free, nothing happens.
        /// </summary>
        private void ShootBullet(Sprite Gamer, ref List<Fireball> GamerBullets, float GamerAngle)
        {
            // Create shootDirection from Gamer Angle
            Vector2 shootDirection = new Vector2((float)Math.Cos(GamerAngle), (float)Math.Sin(GamerAngle));

            foreach (Fireball bullet in GamerBullets)
            {
                if (!bullet.Visible)
                {
                    
                    // break stops the search after one ball, so a trigger pull fires exactly one
                    // ball.
                    bullet.Fire(HelperClass.RotatePosDiffAroundCenter(Gamer.Position, ScreenManager.diffBetweenNozzleAgentSmall, GamerAngle), ScreenManager.GamerShootingSpeed, shootDirection); 
                    break;
                }
            }
        }
        
        /// <summary>
        /// Returns true when the pose at newPosition and GamerAngle would not overlap the other
        /// gamer. A cheap bounding-rectangle test runs first, and the per-pixel test runs only if
        /// the rectangles meet. AlterEgo is left at the last position tested.
        /// </summary>
        private bool goNoGoDecision(Vector2 newPosition, float GamerAngle, bool IsGamer1)
        {
            bool status = true;
            AlterEgo.Position = newPosition;

            // Same registration as the real gamers: move the texture centre to the origin, rotate,
            // then move to the candidate position, so the pose compared matches what Draw shows.
            Matrix AlterGamerTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0)) * // REGISTRATION
                                   Matrix.CreateRotationZ(GamerAngle) * // ROTATE
                                   Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0)); // reverse REGISTRATION

            Rectangle AlterGamerRectangle = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height), AlterGamerTransform);

            if (IsGamer1)
            {
                // The other gamer's rectangle and transform are the ones stored by the last
                // rebuild in Update.
                if (AlterGamerRectangle.Intersects(GamerTwoRectangle))
                {
                    // Run a sub-pixel collision check to determine if status should be changed
                    if (HelperClass.IntersectPixels(AlterGamerTransform, Gamer1.mSpriteTexture.Width, Gamer1.mSpriteTexture.Height, GamerOneTextureData,
                                       GamerTwoTransform, Gamer2.mSpriteTexture.Width, Gamer2.mSpriteTexture.Height, GamerOneTextureData))
                        status = false;
                }
            }
            else
            {
                if (AlterGamerRectangle.Intersects(GamerOneRectangle))
                {
                    // Run a sub-pixel collision check to determine if status should be changed
                    if (HelperClass.IntersectPixels(AlterGamerTransform, Gamer2.mSpriteTexture.Width, Gamer2.mSpriteTexture.Height, GamerOneTextureData,
                                       GamerOneTransform, Gamer1.mSpriteTexture.Width, Gamer1.mSpriteTexture.Height, GamerOneTextureData))
                        status = false;
                }
            }
            return status;
        }


        /// <summary>
        /// Draw order sets layering: background, each gamer's balls, crosshair and rotated shooter,
        /// then the splash bars and the shade overlay, with the score, counters and thumbnails
        /// drawn on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {            
            spriteBatch.Begin();

            SceneBackground.Draw(spriteBatch);

            foreach (Fireball gamer1Bullet in GamerOneBullets)
            {
                gamer1Bullet.Draw(spriteBatch);
            }

            // The crosshair is drawn unrotated, and the shooter is drawn over it, rotated by the
            // facing angle.
            spriteBatch.Draw(Gamer1Crosshair.mSpriteTexture, Gamer1.Position, null, Color.White, 0f, Gamer1Origin, 1.0f, SpriteEffects.None, 0);
        
            spriteBatch.Draw(Gamer1.mSpriteTexture, Gamer1.Position, null, Color.White, Gamer1Angle, Gamer1Origin, 1.0f, SpriteEffects.None, 0);

            foreach (Fireball gamer2Bullet in GamerTwoBullets)
            {
                gamer2Bullet.Draw(spriteBatch);
            }

            spriteBatch.Draw(Gamer2Crosshair.mSpriteTexture, Gamer2.Position, null, Color.White, 0f, Gamer2Origin, 1.0f, SpriteEffects.None, 0);
            spriteBatch.Draw(Gamer2.mSpriteTexture, Gamer2.Position, null, Color.White, Gamer2Angle, Gamer2Origin, 1.0f, SpriteEffects.None, 0);
            
            
            // Draw Color Splash Bar for Gamers and fill it with a width based on Gamer's object hitcount
            Vector2 splashbarPosition1 = new Vector2(Gamer1.Position.X - 30, Gamer1.Position.Y - 60);
            spriteBatch.Draw(SplashBar.mSpriteTexture, splashbarPosition1, Color.White);             
            spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)splashbarPosition1.X, (int)splashbarPosition1.Y, Gamer1HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

            Vector2 splashbarPosition2 = new Vector2(Gamer2.Position.X - 30, Gamer2.Position.Y - 60);
            spriteBatch.Draw(SplashBar.mSpriteTexture, splashbarPosition2, Color.White);
            spriteBatch.Draw(SplashColor.mSpriteTexture,new Rectangle((int)splashbarPosition2.X, (int)splashbarPosition2.Y, Gamer2HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

            ShadeOverlay.Draw(spriteBatch);

            // The score text is drawn at a fixed x of 600, on the top edge of the title-safe area.
            spriteBatch.DrawString(ScreenManager.Font, gamerScores, new Vector2(600, vp.TitleSafeArea.Top), Color.White);

           // Draw Background and PaintBallCountersof both gamers
            CountersBackgroundGamer1.Draw(spriteBatch);
            // The ammo counters are drawn at 0.4 scale.
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer1.ToString(), Gamer1PaintBallCounterPosition, Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            CountersBackgroundGamer2.Draw(spriteBatch);
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer2.ToString(), Gamer2PaintBallCounterPosition, Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);

            // Thumbnails are drawn only for players who were signed in when the content loaded.
            if (Gamer1Thumbnail != null)
            {
                spriteBatch.Draw(Gamer1Thumbnail.mSpriteTexture, gamer1ThumbnailRectangle, Color.White);

            }

            if (Gamer2Thumbnail != null)
            {
                spriteBatch.Draw(Gamer2Thumbnail.mSpriteTexture, gamer2ThumbnailRectangle, Color.White);

            }

            spriteBatch.End();

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }
        #endregion

        #region Control Buzz and Move to Next Breach

        /// <summary>
        /// Stops both pads' motors and rearms the 10-frame countdown for the next buzz.
        /// </summary>
        private void resetControllerVibration()
        {
            GamePad.SetVibration(controllingPlayer, 0.0f, 0.0f);
            GamePad.SetVibration(subordinatePlayer, 0.0f, 0.0f);
            isControllerVibrating = false;
            vibrationCounter = 10;
        }

        /// <summary>
        /// Sets ScreenManager.LevelEnded before ExitScreen, with vibration stopped first so no buzz
        /// carries over to the next screen.
        /// </summary>
        private void moveOnToNextScreen()
        {
            resetControllerVibration();

            ScreenManager.LevelEnded = true;
            this.ExitScreen();
        }

        
        #endregion
    }
}
