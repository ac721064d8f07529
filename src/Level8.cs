/*
 * Runs one two-player paintball duel round on a single screen. Each player moves with the left
 * stick, aims with the right stick and fires pooled paint balls with the right trigger. Two fixed
 * turrets turn toward a randomly picked player and fire their own balls. LoadContent builds the
 * sprites, collision shapes and medallion spawn list. Each active Update reads both pads, tests
 * every proposed move with an undrawn crosshair sprite, runs the four firing routines and turns
 * the turrets. A hit level of 100 ends the round through manageOverAndOutProcedure, which updates
 * the scores kept on ScreenManager; A or B then leaves the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PaintBoll2
{
    /// <summary>
    /// Level screen driven by the screen manager. Scores, paint ball counts, speeds, splash
    /// increment and particle effects live on ScreenManager and are shared with other levels, so
    /// this class only reads them or adds to them.
    /// </summary>
    public class Level8 : GameScreen
    {
        #region Fields
        /// <summary>
        /// Created on first LoadContent and unloaded in UnloadContent, so every texture and font
        /// loaded through it is released together when the screen goes away.
        /// </summary>
        private ContentManager content;
        private SpriteBatch spriteBatch;
        private SpriteFont spriteFont;
        /// <summary>
        /// Captured once in LoadContent. Movement clamps and HUD positions all use this copy.
        /// </summary>
        Viewport vp;

        /// <summary>
        /// Current and previous pad states for each player. The previous states are saved at the
        /// end of each active frame and while paused. Firing reads only the current state, so
        /// holding the trigger keeps firing at the reload rate.
        /// </summary>
        GamePadState player1GamePadState;
        GamePadState player1PreviousGamePadState;
        GamePadState player2GamePadState;
        GamePadState player2PreviousGamePadState;

        /// <summary>
        /// SplashBar is the frame of a player's hit bar; SplashColor is the fill, stretched to a
        /// width equal to the player's hit level.
        /// </summary>
        private Sprite SplashBar;
        private Sprite SplashColor;
        Sprite SceneBackground;

        Sprite Gamer1;
        Sprite Gamer2;
        Sprite Gamer1Thumbnail;
        Sprite Gamer2Thumbnail;
        Sprite Gamer1Crosshair;
        Sprite Gamer2Crosshair;
        private Sprite CountersBackgroundGamer1;
        private Sprite CountersBackgroundGamer2;

        Color Gamer1SplashColor = Color.LightGreen;
        Color Gamer2SplashColor = Color.LightGreen;
        /// <summary>
        /// Frames of vibration left. While isControllerVibrating is set, Update takes one off per
        /// active frame; at zero the motors stop and resetControllerVibration sets it back to 10.
        /// </summary>
        int vibrationCounter = 10;
        Vector2 Gamer1Origin;
        Vector2 Gamer2Origin;
        /// <summary>
        /// Centre of the AlterEgo texture. It is the origin of both players' collision transforms.
        /// </summary>
        Vector2 alterEgoOrigin;
        /// <summary>
        /// Crosshair sprite that is never drawn. The go/no-go checks move it to a proposed position
        /// to test collisions, and its texture and origin give both players their collision shape.
        /// </summary>
        Sprite AlterEgo;
        /// <summary>
        /// Facing angles in radians, used both as the draw rotation and as the shooting direction.
        /// </summary>
        float Gamer1Angle;
        float Gamer2Angle;
        /// <summary>
        /// Translate by -alterEgoOrigin, then to the player's position. There is no rotation, so
        /// the collision shape does not turn with the aim.
        /// </summary>
        Matrix GamerOneTransform;
        Matrix GamerTwoTransform;
        /// <summary>
        /// Pixel colours of the crosshair texture, read once in LoadContent. Every player pixel
        /// test passes this array for both sides.
        /// </summary>
        Color[] GamerOneTextureData;
        /// <summary>
        /// Axis-aligned boxes of the two players. They are set in LoadContent and refreshed only
        /// when a move is accepted. Bullets, turret balls and medallion placement test against
        /// them.
        /// </summary>
        Rectangle GamerOneRectangle = Rectangle.Empty;
        Rectangle GamerTwoRectangle = Rectangle.Empty;
        /// <summary>
        /// Two balls per player. A shot reuses a hidden ball, so at most two of a player's balls
        /// are in flight.
        /// </summary>
        List<Fireball> GamerOneBullets = new List<Fireball>();
        List<Fireball> GamerTwoBullets = new List<Fireball>();
        Random random = new Random();

        /// <summary>
        /// Pads taken from ScreenManager.ActiveControllers entries 0 and 1. Player one's input,
        /// vibration and name come from controllingPlayer, player two's from subordinatePlayer.
        /// </summary>
        PlayerIndex controllingPlayer;
        PlayerIndex subordinatePlayer;
        /// <summary>
        /// Shots left before a reload. Both start at ScreenManager.PaintBallCount and refill to it.
        /// </summary>
        int PaintBallCountGamer1;
        int PaintBallCountGamer2;

        /// <summary>
        /// LevelInProgress runs the duel. OverAndOut freezes play, and Update then only waits for A
        /// or B.
        /// </summary>
        private enum GameState {LevelInProgress, OverAndOut};
        private GameState currentGameState = GameState.LevelInProgress;
        /// <summary>
        /// Strength passed to both motors on a hit. The round's end sets it to 0, so hits handled
        /// later in the same frame no longer shake the pads.
        /// </summary>
        float currentVibration = .15f;
        /// <summary>
        /// Running "player1 : player2" score text drawn at the top of the screen.
        /// </summary>
        string gamerScores = "0 : 0";

        
        private Sprite Turret1;
        private Sprite Turret2;

        /// <summary>
        /// Turret angles in radians. They start at 0, which faces +X, and HelperClass.TurnToFace
        /// changes them every active frame.
        /// </summary>
        float turret1Angle;
        float turret2Angle;

        /// <summary>
        /// Turn step passed to HelperClass.TurnToFace on each frame.
        /// </summary>
        const float TURRETTURNSPEED = .25f;

        /// <summary>
        /// Pivot 37 pixels in from the texture's left edge and centred vertically. The turret is
        /// drawn rotating around this point.
        /// </summary>
        Vector2 Turret1Origin;
        Vector2 Turret2Origin;

        Matrix Turret1Transform;
        Matrix Turret2Transform;

        Rectangle Turret1Rectangle;
        Rectangle Turret2Rectangle;

        /// <summary>
        /// Frames left before a turret fires again. The countdown runs only while that turret's
        /// ball is hidden, and a shot sets it back to ScreenManager.TurretBallRespawnInterval.
        /// </summary>
        int Turret1MissileRespawnInterval;
        int Turret2MissileRespawnInterval;
        /// <summary>
        /// Frames before each player may fire again: 15 after a shot, 150 after a reload.
        /// </summary>
        int reloadTime;
        int gun2reloadTime;
        /// <summary>
        /// Each turret has a single ball, so it has at most one in flight.
        /// </summary>
        List<Fireball> Turret1Balls = new List<Fireball>();
        List<Fireball> Turret2Balls = new List<Fireball>();

        /// <summary>
        /// Target for each turret: 1 means player one, any other value player two. It is rerolled
        /// to 1 or 2 on every turret shot.
        /// </summary>
        int turret1Enemy = 1;
        int turret2Enemy = 2;
        /// <summary>
        /// Pixel colours of the ball texture, taken from player one's first ball. The turret ball
        /// pixel tests use it, and every ball loads the same "Ball" texture.
        /// </summary>
        Color[] ballTextureData;
        /// <summary>
        /// Medallion: the target that lowers the shooter's own hit level. MedallionRect is a
        /// 100x100 hit box with its top-left corner at the position. medallionFrame picks one of
        /// nine 64-pixel frames.
        /// </summary>
        Sprite MedallionToPick;
        Rectangle MedallionRect;
        int medallionFrame;
        /// <summary>
        /// Spots where the medallion can reappear after it is shot. LoadContent adds them in screen
        /// pixels.
        /// </summary>
        List<Vector2> ListOfMedallionPositions = new List<Vector2>();
         Vector2 Gamer1PaintBallCounterPosition;
         Vector2 Gamer2PaintBallCounterPosition;
        /// <summary>
        /// Cleared on each HandleInput call and set again when pause is pressed or a pad
        /// disconnects. While it is set, Update copies fresh pad states into the previous states.
        /// </summary>
        bool isGamePaused = false;
        /// <summary>
        /// Splash received by each player. A hit adds SplashIncrement and 100 or more ends the
        /// round. Shooting the medallion subtracts SplashIncrement and clamps the level to 0..125.
        /// It is also the hit bar fill width in pixels.
        /// </summary>
        int Gamer1HitLevel;
        int Gamer2HitLevel;
        /// <summary>
        /// These stay Empty when no gamer is signed in on that pad. The thumbnail sprite is then
        /// null and is not drawn.
        /// </summary>
        Rectangle gamer1ThumbnailRectangle = Rectangle.Empty;
        Rectangle gamer2ThumbnailRectangle = Rectangle.Empty;
        bool isControllerVibrating = false;
        
        /// <summary>
        /// Fixed screen-pixel blocks that player boxes may not touch. Turret positions (310,370)
        /// and (1005,370) fall inside them, which keeps players off the turrets.
        /// </summary>
        Rectangle Obstacle1Rectangle = new Rectangle(192, 174, 364, 356);
        Rectangle Obstacle2Rectangle = new Rectangle(753, 179, 364, 356);
        #endregion
        #region Initialization
        /// <summary>
        /// Half a second to fade in and 0.2 seconds to fade out, used by the base screen's
        /// transition logic.
        /// </summary>
        public Level8()
        {
            TransitionOnTime = TimeSpan.FromSeconds(.5);
            TransitionOffTime = TimeSpan.FromSeconds(.2);
        }
        #endregion

        #region Handle Input
        /// <summary>
        /// Runs before Update. Pausing stops both motors first, so vibration does not keep running
        /// under the pause menu that is pushed on top.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            
            isGamePaused = false;
            if (input.PauseGame)
            {
                isGamePaused = true;
                resetControllerVibration();
                this.ScreenManager.AddScreen(new PauseMenu());
            }            
        }
        #endregion
        #region Load Content

        /// <summary>
        /// Order matters here. The controllers and viewport must be known before positions are set.
        /// Each texture must be loaded before its width and height are used for origins, transforms
        /// and HUD layout.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

           
            // ActiveControllers must hold at least two entries, or this indexing fails.
            controllingPlayer = (PlayerIndex)this.ScreenManager.ActiveControllers[0];
            subordinatePlayer = (PlayerIndex)this.ScreenManager.ActiveControllers[1];
            vp = ScreenManager.GraphicsDevice.Viewport;            
            // Shows the totals carried over from earlier rounds.
            gamerScores = this.ScreenManager.Gamer1Score + " : " + this.ScreenManager.Gamer2Score;
            PaintBallCountGamer1  = this.ScreenManager.PaintBallCount;
            PaintBallCountGamer2  = this.ScreenManager.PaintBallCount;
            Gamer1 = new Sprite();
            Gamer2 = new Sprite();
            Turret1 = new Sprite();
            Turret2 = new Sprite();
            SplashBar = new Sprite();
            SplashBar.Scale = 1;
            SplashBar.LoadContent(content,"SplashBar");

            SplashColor = new Sprite();
            SplashColor.Scale = 1;
            SplashColor.LoadContent(content, "SplashColor1");

            // Starts in play even if the screen object is reused after a finished round.
            currentGameState = GameState.LevelInProgress;

            Fireball turret1Ball = new Fireball();
            turret1Ball.LoadContent(content, "Ball");
            Turret1Balls.Add(turret1Ball);

            Fireball turret2Ball = new Fireball();
            turret2Ball.LoadContent(content, "Ball");
            Turret2Balls.Add(turret2Ball);

            // Stops the time spent loading from being counted as elapsed game time on the first
            // update.
            ScreenManager.Game.ResetElapsedTime();                   
            spriteBatch = ScreenManager.SpriteBatch;
            
            Gamer1.LoadContent(content,"Gamer1WithinCrosshairSmall");
            Gamer1.Scale = 1;
            // Player one starts 20 pixels in from the left of the title-safe area and 150 pixels
            // below its top.
            Gamer1.Position = new Vector2(vp.TitleSafeArea.Left + 20,vp.TitleSafeArea.Y + 150);
            // In radians, as Draw and ShootBullet take it. The first move or aim replaces it with
            // an Atan2 value.
            Gamer1Angle = MathHelper.ToRadians(90);
            // Centre of the player texture. Player one is drawn rotating around it, and so is the
            // crosshair under it.
            Gamer1Origin = new Vector2(Gamer1.mSpriteTexture.Width / 2, Gamer1.mSpriteTexture.Height / 2);

            Gamer1Crosshair = new Sprite();            
            Gamer1Crosshair.LoadContent(content, "CrosshairGamerOneSmall");

            Gamer2Crosshair = new Sprite();
            Gamer2Crosshair.LoadContent(content, "CrosshairGamerTwoSmall");
            AlterEgo = new Sprite();
            // Same texture as player one's crosshair. Its pixels become the collision shape for
            // both players.
            AlterEgo.LoadContent(content, "CrosshairGamerOneSmall");
            AlterEgo.Scale = 1f;
            AlterEgo.Position = Gamer1.Position;
            alterEgoOrigin = new Vector2(AlterEgo.mSpriteTexture.Width / 2, AlterEgo.mSpriteTexture.Height / 2);
            // The array needs exactly width*height entries for GetData to copy the whole texture.
            GamerOneTextureData = new Color[AlterEgo.mSpriteTexture.Width * AlterEgo.mSpriteTexture.Height];
            AlterEgo.mSpriteTexture.GetData(GamerOneTextureData);

            Gamer2.LoadContent(content, "Gamer2WithinCrosshairSmall");
            Gamer2.Scale = 1;
            // Player two starts 200 pixels in from the right edge of the title-safe area, level
            // with its top.
            Gamer2.Position = new Vector2(vp.TitleSafeArea.Right - 150 - 50, vp.TitleSafeArea.Y);
            Gamer2Angle = MathHelper.ToRadians(180);
            Gamer2Origin = new Vector2(Gamer2.mSpriteTexture.Width / 2, Gamer2.mSpriteTexture.Height / 2);
            // This overrides the value just above, in radians too.
            Gamer2Angle = MathHelper.ToRadians(-90);

            MedallionToPick = new Sprite();
            MedallionToPick.Scale = 1;
            MedallionToPick.LoadContent(content, "Medallions");            
            // The first medallion sits at the screen centre. Later spots come from
            // getNewMedallionPosition.
            MedallionToPick.Position = new Vector2(vp.Width / 2, vp.Height / 2);
            MedallionRect = new Rectangle((int)MedallionToPick.Position.X, (int)MedallionToPick.Position.Y, 100, 100);
            // Next(9) returns 0 to 8, one per frame in the medallion strip.
            medallionFrame = random.Next(9);

            Turret1.LoadContent(content, "Turret1");
            Turret1.Scale = 1;
            Turret1.Position = new Vector2(310, 370);
            Turret1Origin = new Vector2(37, Turret1.mSpriteTexture.Height / 2);

            Turret2.LoadContent(content, "Turret1");
            Turret2.Scale = 1;
            Turret2.Position = new Vector2(1005, 370);
            Turret2Origin = new Vector2(37, Turret2.mSpriteTexture.Height / 2);
            // XNA matrices apply left to right here: move the pivot to the origin, rotate by the
            // turret angle, then place at the turret position.
            Turret1Transform = Matrix.CreateTranslation(new Vector3(-Turret1Origin, 0)) *
                              Matrix.CreateRotationZ(turret1Angle) *
                              Matrix.CreateTranslation(new Vector3(Turret1.Position, 0));

            Turret1Rectangle = HelperClass.CalculateBoundingRectangle(
                                   new Rectangle(0, 0,
                                                 Turret1.mSpriteTexture.Width,
                                                 Turret1.mSpriteTexture.Height),
                                   Turret1Transform);

            Turret2Transform = Matrix.CreateTranslation(new Vector3(-Turret2Origin, 0)) *
                               Matrix.CreateRotationZ(turret2Angle) *
                               Matrix.CreateTranslation(new Vector3(Turret2.Position, 0));

            Turret2Rectangle = HelperClass.CalculateBoundingRectangle(
                                   new Rectangle(0, 0,
                                                 Turret2.mSpriteTexture.Width,
                                                 Turret2.mSpriteTexture.Height),
                                   Turret2Transform);

            SceneBackground = new Sprite();
            SceneBackground.Scale = 1;
            SceneBackground.LoadContent(content, "SwimmingPool");
            SceneBackground.Position = new Vector2(0, 0);


            // Used only for the paint ball counters. The score line uses ScreenManager.Font.
            spriteFont = content.Load<SpriteFont>("Arial");
            CountersBackgroundGamer1 = new Sprite();
            CountersBackgroundGamer1.Scale = 1;
            CountersBackgroundGamer1.LoadContent(content, "CountersBackground");

            CountersBackgroundGamer2 = new Sprite();
            CountersBackgroundGamer2.Scale = 1;
            CountersBackgroundGamer2.LoadContent(content, "CountersBackground");

            // SignedInGamers gives null when nobody is signed in on that pad. In that case player
            // one gets no thumbnail and the counter layout still works.
            if (Gamer.SignedInGamers[controllingPlayer] != null)
            {

                GamerProfile profile = Gamer.SignedInGamers[controllingPlayer].GetProfile();
                Gamer1Thumbnail = new Sprite();
                Gamer1Thumbnail.Scale = .5f;
                // The stream is disposed after the texture is built from it. The texture itself
                // stays alive until UnloadContent disposes it.
                using (System.IO.Stream picture = profile.GetGamerPicture())
                    Gamer1Thumbnail.mSpriteTexture = Texture2D.FromStream(this.ScreenManager.graphics.GraphicsDevice, picture);
                // Thumbnail is a square as wide as the counter background is tall. The counter
                // panel, set just below, is pushed right by the same amount so the two sit side by
                // side.
                gamer1ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Left, vp.TitleSafeArea.Top, CountersBackgroundGamer1.mSpriteTexture.Height, CountersBackgroundGamer1.mSpriteTexture.Height);
            }
            // The counter panel sits right of the thumbnail square. For example, a safe-area left
            // of 64 and a panel height of 80 put it at x=144.
            CountersBackgroundGamer1.Position = new Vector2(vp.TitleSafeArea.Left + CountersBackgroundGamer1.mSpriteTexture.Height, vp.TitleSafeArea.Top);
            // Count text sits 80 pixels right and 10 pixels down inside its panel.
            Gamer1PaintBallCounterPosition = new Vector2(CountersBackgroundGamer1.Position.X + 80, CountersBackgroundGamer1.Position.Y + 10);

            if (Gamer.SignedInGamers[subordinatePlayer] != null)
            {

                GamerProfile profile = Gamer.SignedInGamers[subordinatePlayer].GetProfile();
                Gamer2Thumbnail = new Sprite();
                Gamer2Thumbnail.Scale = .5f;
                using (System.IO.Stream picture = profile.GetGamerPicture())
                    Gamer2Thumbnail.mSpriteTexture = Texture2D.FromStream(this.ScreenManager.graphics.GraphicsDevice, picture);
                // Player two's thumbnail square is flush with the right edge of the title-safe
                // area.
                gamer2ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height, vp.TitleSafeArea.Top, CountersBackgroundGamer2.mSpriteTexture.Height, CountersBackgroundGamer2.mSpriteTexture.Height);
            }
            // Player two's panel ends where the thumbnail begins. For example, a right edge of
            // 1216, height 80 and width 200 give x=936.
            CountersBackgroundGamer2.Position = new Vector2(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height - CountersBackgroundGamer2.mSpriteTexture.Width, vp.TitleSafeArea.Top);
            Gamer2PaintBallCounterPosition = new Vector2(CountersBackgroundGamer2.Position.X + 80, CountersBackgroundGamer2.Position.Y + 10);

            Fireball gamer1BallOne = new Fireball();
            gamer1BallOne.LoadContent(content, "Ball");
            // Players' balls take their life from ScreenManager.BulletLife; turret balls get a
            // fixed 700 when fired.
            gamer1BallOne._fireBall_Life = this.ScreenManager.BulletLife;
            GamerOneBullets.Add(gamer1BallOne);



            // Read once here because every ball shares this texture. The turret pixel tests reuse
            // the array.
            ballTextureData = new Color[gamer1BallOne.mSpriteTexture.Width * gamer1BallOne.mSpriteTexture.Height];
            gamer1BallOne.mSpriteTexture.GetData(ballTextureData);

            Fireball gamer1BallTwo = new Fireball();
            gamer1BallTwo.LoadContent(content, "Ball");
            gamer1BallTwo._fireBall_Life = this.ScreenManager.BulletLife;
            GamerOneBullets.Add(gamer1BallTwo);

            Fireball gamer2BallOne = new Fireball();
            gamer2BallOne.LoadContent(content, "Ball");
            gamer2BallOne._fireBall_Life = this.ScreenManager.BulletLife;
            GamerTwoBullets.Add(gamer2BallOne);

            Fireball gamer2BallTwo = new Fireball();
            gamer2BallTwo.LoadContent(content, "Ball");
            gamer2BallTwo._fireBall_Life = this.ScreenManager.BulletLife;
            GamerTwoBullets.Add(gamer2BallTwo);         
            

            // Sets rich presence for everyone signed in, not just the two active pads.
            foreach (var gamer in SignedInGamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.PlayingMinigame;
                gamer.Presence.PresenceValue = 4;
            }

            Turret1.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            Turret2.Update(new GameTime(), Vector2.Zero, Vector2.Zero);
            // Both intervals start full, so each turret's first shot waits a whole interval.
            Turret1MissileRespawnInterval = this.ScreenManager.TurretBallRespawnInterval;
            Turret2MissileRespawnInterval = this.ScreenManager.TurretBallRespawnInterval;


            // Two of the medallion spots are centred horizontally on the viewport.
            int centerOfScreen = vp.Width / 2;

            // Fourteen candidate spots in screen pixels. getNewMedallionPosition draws from them
            // at random.
            ListOfMedallionPositions.Add(new Vector2(85, 200));
            ListOfMedallionPositions.Add(new Vector2(85, 600));
            ListOfMedallionPositions.Add(new Vector2(1050, 100));
 
            ListOfMedallionPositions.Add(new Vector2(1150, 300));
            ListOfMedallionPositions.Add(new Vector2(1165, 450));

            ListOfMedallionPositions.Add(new Vector2(centerOfScreen, 300));

            ListOfMedallionPositions.Add(new Vector2(400, 45));
            ListOfMedallionPositions.Add(new Vector2(200, 45));
            ListOfMedallionPositions.Add(new Vector2(900, 45));
            ListOfMedallionPositions.Add(new Vector2(800, 600));
            ListOfMedallionPositions.Add(new Vector2(100, 550));
            ListOfMedallionPositions.Add(new Vector2(600, 570));
            ListOfMedallionPositions.Add(new Vector2(800, 520));
            ListOfMedallionPositions.Add(new Vector2(centerOfScreen, 550));
            // Player boxes are built before play starts so that bullet, turret and medallion tests
            // work even if neither player ever moves.
            GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0)) *                              
                              Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0));

            GamerOneRectangle = HelperClass.CalculateBoundingRectangle(
                                   new Rectangle(0, 0,
                                                 AlterEgo.mSpriteTexture.Width,
                                                 AlterEgo.mSpriteTexture.Height),
                                   GamerOneTransform);
            GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0)) *                               
                               Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0));

            GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(
                                   new Rectangle(0, 0,
                                                 AlterEgo.mSpriteTexture.Width,
                                                 AlterEgo.mSpriteTexture.Height),
                                   GamerTwoTransform);
            
            
        }
        /// <summary>
        /// Unloading the content manager releases the level's loaded assets. The profile textures
        /// need their own Dispose.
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
        #region Update

        /// <summary>
        /// base.Update runs first so that IsActive reflects focus and transition state for this
        /// frame.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Nothing moves while another screen, such as the pause menu, has focus.
            if (IsActive)
            {
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player2GamePadState = GamePad.GetState(subordinatePlayer);
                // After the round ends, only A or B on either pad matters. The motors are stopped
                // every frame, and the pad states are saved so the next screen starts clean.
                if (currentGameState == GameState.OverAndOut)
                {
                    if (player1GamePadState.IsButtonDown(Buttons.B) ||
                        player2GamePadState.IsButtonDown(Buttons.B) ||
                        player1GamePadState.IsButtonDown(Buttons.A) ||
                        player2GamePadState.IsButtonDown(Buttons.A))
                        moveOnToNextScreen();
                    resetControllerVibration();
                    player1PreviousGamePadState = player1GamePadState;
                    player2PreviousGamePadState = player2GamePadState;
                    return;
                }
                // Losing either pad pauses the level and flags the disconnect on ScreenManager
                // before the pause menu is pushed.
                if (!player1GamePadState.IsConnected || !player2GamePadState.IsConnected)
                {
                    isGamePaused = true;
                    resetControllerVibration();
                    this.ScreenManager.ThrownoutBecauseOfControllerDisconnect = true;
                    this.ScreenManager.AddScreen(new PauseMenu());
                    return;
                }

                // With the counter at 10, the motors stop on the tenth active frame after the flag
                // is set.
                if (isControllerVibrating)
                {
                    vibrationCounter--;
                    if(vibrationCounter.Equals(0))
                    {
                        resetControllerVibration();
                    }
                    
                } 

                // Both reload timers fall by one per active frame and stop at zero. For example,
                // 15 frames pass between shots.
                if (reloadTime > 0)
                    reloadTime--;
                if (gun2reloadTime > 0)
                    gun2reloadTime--;
                Vector2 Move = new Vector2(0, 0);
                #region GamePad Movement
                // Any tilt moves the player at full speed, because the direction is normalised
                // through the angle and the stick's magnitude is dropped.
                if (player1GamePadState.ThumbSticks.Left.Y != 0 ||
                    player1GamePadState.ThumbSticks.Left.X != 0 )
                {
                    // Subtracting speed*(cos, sin) of Atan2(Y, -X) moves along (X, -Y) on screen.
                    // For example, stick right (1,0) gives angle pi, direction (-1,0), so Position
                    // -= Move moves right; stick up (0,1) gives angle pi/2, direction (0,1), so y
                    // drops and the player moves up.
                    float angle = (float)Math.Atan2(player1GamePadState.ThumbSticks.Left.Y, -player1GamePadState.ThumbSticks.Left.X);
                    // GamerMoveDirection is stored on ScreenManager and is shared. Player two's
                    // block overwrites it later in the same frame.
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));


                    float oldGamer1Angle = Gamer1Angle;
                    // Screen-space angle of the stick. Stick up gives -pi/2, which faces up, since
                    // screen y grows downward.
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Left.Y,
                                                          player1GamePadState.ThumbSticks.Left.X);
                    
                    Move = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;

                    // Checks the proposed spot against the obstacles and player two. If it is
                    // rejected, neither the position nor the facing changes, and Move is zeroed
                    // for the aim test below.
                    if (goNoGoDecisionGamer1(Gamer1.Position - Move))
                    {
                        Gamer1.Position -= Move;

                        // Clamps x to 35 pixels inside the viewport and y to the title-safe band.
                        // The clamped spot is not collision-tested again.
                        Gamer1.Position.X = MathHelper.Clamp(Gamer1.Position.X, vp.X + 35, vp.Width - 35);
                        Gamer1.Position.Y = MathHelper.Clamp(Gamer1.Position.Y, vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);
                        
                        // The collision box follows only an accepted move, so bullets and
                        // medallion placement see where the player really stands.
                        GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0)) *                            
                              Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0));

                        GamerOneRectangle = HelperClass.CalculateBoundingRectangle(
                                               new Rectangle(0, 0,
                                                             AlterEgo.mSpriteTexture.Width,
                                                             AlterEgo.mSpriteTexture.Height),
                                               GamerOneTransform);
                    }
                    else
                    {
                        Gamer1Angle = oldGamer1Angle;
                        Move = new Vector2(0f, 0f);
                    }
                }

                // The right stick overrides the facing from the left stick. The new angle is kept
                // only if goNoGoDecisionGamer1 accepts Position + Move.
                if (player1GamePadState.ThumbSticks.Right.Y != 0 ||
                    player1GamePadState.ThumbSticks.Right.X != 0)
                {

                    var oldAngle = Gamer1Angle;
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Right.Y,
                                                    player1GamePadState.ThumbSticks.Right.X);
                    if (!goNoGoDecisionGamer1(new Vector2(Gamer1.Position.X + Move.X, Gamer1.Position.Y + Move.Y)))
                    {
                        Gamer1Angle = oldAngle;
                    }
                }

                // Player two's aim test starts from no offset, not from player one's Move.
                Move = new Vector2(0f, 0f);
                // Mirrors player one's movement, with player two's pad, box and go/no-go check.
                if (player2GamePadState.ThumbSticks.Left.Y != 0 ||
                    player2GamePadState.ThumbSticks.Left.X != 0)
                {

                    float angle = (float)Math.Atan2(player2GamePadState.ThumbSticks.Left.Y, -player2GamePadState.ThumbSticks.Left.X);
                    ScreenManager.GamerMoveDirection = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

                    float oldGamer2Angle = Gamer2Angle;
                    
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Left.Y,
                                                          player2GamePadState.ThumbSticks.Left.X);
                    // Move was zeroed before player two's block; this is player two's own step.
                    Move = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;

                    if (goNoGoDecisionGamer2(Gamer2.Position - Move))
                    {
                        Gamer2.Position -= Move;
                        Gamer2.Position.X = MathHelper.Clamp(Gamer2.Position.X, vp.X + 35, vp.Width - 35);
                        Gamer2.Position.Y = MathHelper.Clamp(Gamer2.Position.Y, vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);


                        GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0)) *
                              Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0));

                        GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(
                                               new Rectangle(0, 0,
                                                             AlterEgo.mSpriteTexture.Width,
                                                             AlterEgo.mSpriteTexture.Height),
                                               GamerTwoTransform);
                    }
                    else
                    {
                        Gamer2Angle = oldGamer2Angle;
                        Move = new Vector2(0f, 0f);
                    }
                }

                // Player two's aim works as player one's does. The test spot adds player two's own
                // Move, which is zero when the stick is idle or the move was rejected.
                if (player2GamePadState.ThumbSticks.Right.Y != 0 ||
                    player2GamePadState.ThumbSticks.Right.X != 0)
                {

                    var oldAngle = Gamer2Angle;
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Right.Y,
                                                    player2GamePadState.ThumbSticks.Right.X);
                    if (!goNoGoDecisionGamer2(new Vector2(Gamer2.Position.X + Move.X, Gamer2.Position.Y + Move.Y)))
                    {
                        Gamer2Angle = oldAngle;
                    }
                }
                #endregion
                #region Playing Turret 1
                // Player bullets resolve first and turrets after; only then do the turrets turn.
                // Turret shots this frame therefore use last frame's angle.
                updateGamer1Firing(gameTime);
                updateGamer2Firing(gameTime);
                updateTurret1Firing(gameTime);
                updateTurret2Firing(gameTime);
                // Each turret turns toward its current target, picked by turret1Enemy or
                // turret2Enemy.
                turret1Angle = HelperClass.TurnToFace(Turret1.Position,
                    turret1Enemy.Equals(1) ? Gamer1.Position : Gamer2.Position, turret1Angle, TURRETTURNSPEED);
                turret2Angle = HelperClass.TurnToFace(Turret2.Position,
                    turret2Enemy.Equals(1) ? Gamer1.Position : Gamer2.Position, turret2Angle, TURRETTURNSPEED);
                #endregion
                player1PreviousGamePadState = player1GamePadState;
                player2PreviousGamePadState = player2GamePadState;
                // The XACT audio engine is updated once per active frame, so the sounds played
                // this frame get processed.
                AudioManager.audioEngine.Update();
            }
            // This runs even when the screen is inactive, so the pad states are kept fresh while
            // paused.
            if (isGamePaused)
            {
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player1PreviousGamePadState = player1GamePadState;
                player2GamePadState = GamePad.GetState(subordinatePlayer);
                player2PreviousGamePadState = player2GamePadState;
            }
        }

        /// <summary>
        /// Moves each of player one's visible balls and resolves a hit on player two or on the
        /// medallion. These tests use bounding boxes only. A ball touching both counts only as a
        /// player hit. The trigger handling comes after, so a ball freed this frame can be fired
        /// again at once.
        /// </summary>
        private void updateGamer1Firing(GameTime theGameTime)
        {
            foreach (var bullet in GamerOneBullets)
            {
                if (bullet.Visible)
                {
                    bullet.Update(theGameTime);

                    if (bullet.Size.Intersects(GamerTwoRectangle))
                    {
                        isControllerVibrating = true;
                        GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);
                        // For example, with SplashIncrement 25, four hits take player two from 0
                        // to 100 and end the round.
                        Gamer2HitLevel += this.ScreenManager.SplashIncrement;
                        // The round can end here while the loop keeps going. Later hits in the
                        // same frame still land, because the over state is only checked at the
                        // top of Update, but the round is scored once.
                        if(Gamer2HitLevel >= 100)
                        {
                            // Winner code 0 is player one. The star trail starts at player one's
                            // position.
                            manageOverAndOutProcedure(Gamer1.Position, 0);   
                        }

                        bullet.Visible = false;
                        AudioManager.PlaySound("GamerHit");
                        ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                        ScreenManager.MercuryParticleFired = true;
                    }
                    else if (bullet.Size.Intersects(MedallionRect))
                    {
                        bullet.Visible = false;

                        ScreenManager.mercuryEffectMagicTrail.Trigger(MedallionToPick.Position);
                        ScreenManager.MercuryParticleFired = true;

                        AudioManager.PlaySound("CorrectAnswer");
                        medallionFrame = random.Next(9);

                        // getNewMedallionPosition also sets MedallionRect; the next line rebuilds
                        // the same box from the chosen spot.
                        MedallionToPick.Position = getNewMedallionPosition();
                        MedallionRect = new Rectangle((int)MedallionToPick.Position.X, (int)MedallionToPick.Position.Y,
                                                      100, 100);

                        // The reward lowers the shooter's own splash. For example, 10 - 25 clamps
                        // to 0.
                        Gamer1HitLevel -= this.ScreenManager.SplashIncrement;
                        Gamer1HitLevel = (int)MathHelper.Clamp(Gamer1HitLevel, 0, 125);
                    }
                }
            }

             #region Total up bullets to reload gun, Player 1
            // Holding the trigger fires whenever the reload timer is at zero, shots remain and a
            // pool ball is hidden.
            if (player1GamePadState.IsButtonDown(Buttons.RightTrigger))
            {
                if (PaintBallCountGamer1 > 0)
                {
                    
                    // Both pool balls in flight block a third shot until one hides.
                    if (reloadTime.Equals(0) && GamerOneBullets.Exists(ball => !ball.Visible))
                    {   
                        PaintBallCountGamer1--;
                        ShootBullet(Gamer1, ref GamerOneBullets, Gamer1Angle);
                        reloadTime = 15;
                       
                    }

                }
                else if(PaintBallCountGamer1 == 0)
                {
                    reloadTime = 150;
                    AudioManager.PlaySound("GunReload");
                    PaintBallCountGamer1 = this.ScreenManager.PaintBallCount;
                }
            }
            #endregion
        }
        /// <summary>
        /// Draws random spots from ListOfMedallionPositions until one differs from the medallion's
        /// current spot and its 100x100 box misses both players. The loop only ends if some spot
        /// qualifies. An empty list makes random.Next(0) return 0, and indexing the list then
        /// throws.
        /// </summary>
        private Vector2 getNewMedallionPosition()
        {
            Vector2 theNewPosition = Vector2.Zero;
            var isBadPosition = true;
            while(isBadPosition)
            {
                theNewPosition = ListOfMedallionPositions[random.Next(ListOfMedallionPositions.Count)];

                // Sets the shared MedallionRect for each candidate, so after the loop it matches
                // the spot returned.
                MedallionRect = new Rectangle((int)theNewPosition.X, (int)theNewPosition.Y, 100, 100);
                isBadPosition = false;
                // An exact match is enough, because every position comes straight from the list or
                // the initial centre.
                if (theNewPosition.Equals(MedallionToPick.Position) ||
                    MedallionRect.Intersects(GamerOneRectangle) ||
                     MedallionRect.Intersects(GamerTwoRectangle))
                    isBadPosition = true;
            }
            return theNewPosition;
        }
        /// <summary>
        /// Mirror of updateGamer1Firing for player two. Its balls hit player one's box, a medallion
        /// hit lowers Gamer2HitLevel, and the trigger uses gun2reloadTime and PaintBallCountGamer2.
        /// </summary>
        private void updateGamer2Firing(GameTime theGameTime)
        {
            foreach (var bullet in GamerTwoBullets)
            {
                if (bullet.Visible)
                {
                    bullet.Update(theGameTime);

                    if (bullet.Size.Intersects(GamerOneRectangle))
                    {
                        isControllerVibrating = true;
                        GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);
                        Gamer1HitLevel += this.ScreenManager.SplashIncrement;
                        if(Gamer1HitLevel >= 100)
                        {
                            // Winner code 1 is player two, and the trail starts at player two's
                            // position.
                            manageOverAndOutProcedure(Gamer2.Position,1);   
                        }
                       
                        bullet.Visible = false;

                        AudioManager.PlaySound("GamerHit");
                        ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                        ScreenManager.MercuryParticleFired = true;

                    }
                    else if (bullet.Size.Intersects(MedallionRect))
                    {
                        bullet.Visible = false;

                        ScreenManager.mercuryEffectMagicTrail.Trigger(MedallionToPick.Position);
                        ScreenManager.MercuryParticleFired = true;

                        AudioManager.PlaySound("CorrectAnswer");
                        medallionFrame = random.Next(9);

                        MedallionToPick.Position = getNewMedallionPosition();
                        MedallionRect = new Rectangle((int)MedallionToPick.Position.X, (int)MedallionToPick.Position.Y,
                                                      100, 100);
                        Gamer2HitLevel -= this.ScreenManager.SplashIncrement;
                        Gamer2HitLevel = (int)MathHelper.Clamp(Gamer2HitLevel, 0, 125);
                    }
                }
            }

            #region Total up bullets to reload gun, Player 2

            if (player2GamePadState.IsButtonDown(Buttons.RightTrigger))
            {
                if (PaintBallCountGamer2 > 0)
                {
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
                    PaintBallCountGamer2 = this.ScreenManager.PaintBallCount;
                }
            }
            #endregion
        }
        /// <summary>
        /// Moves turret one's visible ball and checks it against player one and then player two.
        /// Each check is a box test followed by a pixel test, so a ball over both boxes is only
        /// tested against player one. While the ball is hidden, this counts down to the next shot.
        /// </summary>
        private void updateTurret1Firing(GameTime theGameTime)
        {
            foreach (var ball in Turret1Balls)
            {
                if (ball.Visible)
                {
                    bool hit = false;

                    ball.Update(theGameTime);

                    // The ball is placed by its position alone, with no origin offset. The pixel
                    // test takes that position as the texture's top-left corner.
                    Matrix ballTransform = Matrix.CreateTranslation(new Vector3(ball.Position, 0.0f));
                    #region Gamer1
                    if (ball.Size.Intersects(GamerOneRectangle))
                    {
                        // The boxes only overlap roughly. HelperClass.IntersectPixels decides the
                        // hit, and a miss leaves the ball flying.
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height,
                                                  ballTextureData,
                                                       GamerOneTransform, AlterEgo.mSpriteTexture.Width,
                                                       AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hit = true;
                            
                            ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                            ScreenManager.MercuryParticleFired = true;
                            
                            isControllerVibrating = true;
                            GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);

                            // A turret hit on player one counts toward player two's win.
                            Gamer1HitLevel += this.ScreenManager.SplashIncrement;
                            if(Gamer1HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer2.Position,1);   
                            }
                        }
                    }
                    #endregion
                    #region Gamer2
                    else if (ball.Size.Intersects(GamerTwoRectangle))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height,
                                                      ballTextureData,
                                                      GamerTwoTransform, AlterEgo.mSpriteTexture.Width,
                                                      AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hit = true;
                            
                            ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                            ScreenManager.MercuryParticleFired = true;
                            
                           isControllerVibrating = true;
                            GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);
                            Gamer2HitLevel += this.ScreenManager.SplashIncrement;
                            if(Gamer2HitLevel >= 100)
                            {

                                manageOverAndOutProcedure(Gamer1.Position , 0);   
                            }
                        }
                    }
                    #endregion

                    // Only a confirmed pixel hit hides the ball. Hiding it starts the countdown to
                    // the next shot.
                    if (hit)
                    {
                        AudioManager.PlaySound("GamerHit");
                        isControllerVibrating = true;
                        ball.Visible = false;
                    }
                }
                else
                {
                    // After the ball hides, an interval of N fires on the (N+1)th frame. For
                    // example, with N=3 the counter goes 3,2,1,0 and the shot comes on the frame
                    // after.
                    if (Turret1MissileRespawnInterval.Equals(0))
                    {
                        ball.Visible = true;
                        ball._fireBall_Life = 700;
                        // The new target only steers later aiming. This shot flies along the
                        // current angle, which was turned toward the previous target.
                        turret1Enemy = random.Next(1, 3);

                        // Unit vector for the angle in radians. For example, 0 fires toward +X.
                        var shootingDirection = new Vector2((float)Math.Cos(turret1Angle), (float)Math.Sin(turret1Angle));
                        
                        ball.Fire(Turret1.Position, this.ScreenManager.TurretBallShootingSpeed, shootingDirection);
                        Turret1MissileRespawnInterval = this.ScreenManager.TurretBallRespawnInterval;
                    }
                    else
                        Turret1MissileRespawnInterval = Turret1MissileRespawnInterval.Equals(0) ? 0 : Turret1MissileRespawnInterval - 1;
                }
            }
            
        }
        /// <summary>
        /// Same as updateTurret1Firing, using turret two's ball, interval, angle and target.
        /// </summary>
        private void updateTurret2Firing(GameTime theGameTime)
        {
            foreach (var ball in Turret2Balls)
            {
                if (ball.Visible)
                {
                    bool hit = false;

                    ball.Update(theGameTime);

                    Matrix ballTransform = Matrix.CreateTranslation(new Vector3(ball.Position, 0.0f));
                    #region Gamer1
                    if (ball.Size.Intersects(GamerOneRectangle))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height,
                                                  ballTextureData,
                                                       GamerOneTransform, AlterEgo.mSpriteTexture.Width,
                                                       AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hit = true;
                            
                            ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                            ScreenManager.MercuryParticleFired = true;

                            isControllerVibrating = true;
                            GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);

                            Gamer1HitLevel += this.ScreenManager.SplashIncrement;
                            if(Gamer1HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer2.Position,1);   
                            }
                        }
                    }
                    #endregion
                    #region Gamer2
                    else if (ball.Size.Intersects(GamerTwoRectangle))
                    {
                        if (HelperClass.IntersectPixels(ballTransform, ball.mSpriteTexture.Width, ball.mSpriteTexture.Height,
                                                      ballTextureData,
                                                      GamerTwoTransform, AlterEgo.mSpriteTexture.Width,
                                                      AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                        {
                            hit = true;
                            ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                            ScreenManager.MercuryParticleFired = true;

                            isControllerVibrating = true;
                            GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);

                            Gamer2HitLevel += this.ScreenManager.SplashIncrement;
                            if(Gamer2HitLevel >= 100)
                            {
                                manageOverAndOutProcedure(Gamer1.Position , 0);   
                            }
                        }
                    }
                    #endregion

                    if (hit)
                    {
                        AudioManager.PlaySound("GamerHit");
                        isControllerVibrating = true;
                        ball.Visible = false;
                    }
                }
                else
                {
                    if (Turret2MissileRespawnInterval.Equals(0))
                    {
                        ball.Visible = true;
                        ball._fireBall_Life = 700;
                        turret2Enemy = random.Next(1, 3);

                        var shootingDirection = new Vector2((float)Math.Cos(turret2Angle), (float)Math.Sin(turret2Angle));

                        ball.Fire(Turret2.Position, this.ScreenManager.TurretBallShootingSpeed, shootingDirection);
                        Turret2MissileRespawnInterval = this.ScreenManager.TurretBallRespawnInterval;
                    }
                    else
                        Turret2MissileRespawnInterval = Turret2MissileRespawnInterval.Equals(0) ? 0 : Turret2MissileRespawnInterval - 1;
                }
            }
        }

        /// <summary>
        /// triggerPosition is where the star trail plays, and winningGamer is 0 for player one or
        /// any other value for player two. The message uses the running totals, not this round
        /// alone.
        /// </summary>
        private void manageOverAndOutProcedure(Vector2 triggerPosition, int winningGamer)
        {
            // A chapter ends once: a later hit in the same update does not score it again.
            if (currentGameState == GameState.OverAndOut)
                return;
            SignedInGamer theGamer;
            string realGamerName = "";
            string completePromptWording = "";
            // Both the score and LevelWinner go to ScreenManager, where they outlast this screen.
            if (winningGamer.Equals(0))
            {
                this.ScreenManager.Gamer1Score++;
                this.ScreenManager.LevelWinner = 0;
            }
            else
            {
                this.ScreenManager.Gamer2Score++;
                this.ScreenManager.LevelWinner = 1;
            }
            gamerScores = this.ScreenManager.Gamer1Score + " : " + this.ScreenManager.Gamer2Score;
           
            ScreenManager.mercuryEffectStarTrail.Trigger(triggerPosition);
            ScreenManager.MercuryParticleFired = true;
            AudioManager.PlaySound("Applause");
            currentGameState = GameState.OverAndOut;
            // Hits handled later in the same frame call SetVibration with this 0, so the pads stay
            // still.
            currentVibration = 0;
            resetControllerVibration();

            // Totals are compared after the increment. For example, 2:1 followed by a win for
            // player two gives 2:2 and the tie message.
            if(this.ScreenManager.Gamer1Score == this.ScreenManager.Gamer2Score)
            {
                completePromptWording = "Game ends is a tie!!!";
            }
            else if(this.ScreenManager.Gamer1Score > this.ScreenManager.Gamer2Score )
            {
                // Uses the gamertag of the pad in ActiveControllers slot 0, or "Gamer1" when
                // nobody is signed in there.
                theGamer = Gamer.SignedInGamers[(PlayerIndex)this.ScreenManager.ActiveControllers[0]];
                realGamerName = theGamer != null ? theGamer.Gamertag : "Gamer1";
                completePromptWording = realGamerName + " wins the duel!!!";
            }
            else if(this.ScreenManager.Gamer2Score > this.ScreenManager.Gamer1Score)
            {
                theGamer = Gamer.SignedInGamers[(PlayerIndex)this.ScreenManager.ActiveControllers[1]];
                realGamerName = theGamer != null ? theGamer.Gamertag : "Gamer2";
                completePromptWording = realGamerName + " wins the duel!!!";
            }
            // The message is handed to ScreenManager, which shows it.
            this.ScreenManager.PopUpInformation(completePromptWording);

        }
        /// <summary>
        /// Fires the first hidden ball in the list, then stops, so one call launches at most one
        /// ball. If all are visible nothing happens; the callers check Exists first.
        /// </summary>
        private void ShootBullet(Sprite Gamer, ref List<Fireball> GamerBullets, float GamerAngle)
        {

            // The ball travels along the facing angle. For example, -pi/2 gives (0,-1), straight
            // up the screen.
            var shootingDirection = new Vector2((float)Math.Cos(GamerAngle), (float)Math.Sin(GamerAngle));
            foreach (var item in GamerBullets)
            {
                if (!item.Visible)
                {
                    // The start point comes from HelperClass.RotatePosDiffAroundCenter, given the
                    // player position, ScreenManager.diffBetweenNozzleAgentSmall and the aim
                    // angle.
                    item.Fire(HelperClass.RotatePosDiffAroundCenter(Gamer.Position, ScreenManager.diffBetweenNozzleAgentSmall, GamerAngle), ScreenManager.GamerShootingSpeed, shootingDirection);
                    break;
                }
            }
        }
        /// <summary>
        /// Returns false if player one's crosshair at newPosition would touch either obstacle box,
        /// or would overlap player two pixel for pixel. AlterEgo is left at the last tested spot,
        /// which is harmless because it is never drawn.
        /// </summary>
        private bool goNoGoDecisionGamer1(Vector2 newPosition)
        {
            bool isValid = true;

            AlterEgo.Position = newPosition;

            Matrix alterEgoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0)) *
                              Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0));

            Rectangle alterEgoRectangle = HelperClass.CalculateBoundingRectangle(
                                   new Rectangle(0, 0,
                                                 AlterEgo.mSpriteTexture.Width,
                                                 AlterEgo.mSpriteTexture.Height),
                                   alterEgoTransform);

            // Obstacles use a box test, so the transparent corners of the crosshair still block.
            if (alterEgoRectangle.Intersects(Obstacle1Rectangle))
            {
                isValid = false;
            }
            else if (alterEgoRectangle.Intersects(Obstacle2Rectangle))
            {
                isValid = false;
            }
            // Player-on-player contact gets the finer pixel test, so the crosshairs can get close
            // at the corners.
            if (alterEgoRectangle.Intersects(GamerTwoRectangle))
            {
                if (HelperClass.IntersectPixels(alterEgoTransform, Gamer1.mSpriteTexture.Width, Gamer1.mSpriteTexture.Height,
                                                  GamerOneTextureData,
                                                  GamerTwoTransform, Gamer2.mSpriteTexture.Width,
                                                  Gamer2.mSpriteTexture.Height, GamerOneTextureData))
                {
                    isValid = false;
                }
            }
            return isValid;
        }
        /// <summary>
        /// Mirror of goNoGoDecisionGamer1 for player two, tested against the obstacles and player
        /// one's box and pixels.
        /// </summary>
        private bool goNoGoDecisionGamer2(Vector2 newPosition)
        {
            bool isValid = true;
            AlterEgo.Position = newPosition;
            Matrix alterEgoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0)) *
                              Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0));

            Rectangle alterEgoRectangle = HelperClass.CalculateBoundingRectangle(
                                   new Rectangle(0, 0,
                                                 AlterEgo.mSpriteTexture.Width,
                                                 AlterEgo.mSpriteTexture.Height),
                                   alterEgoTransform);
            
            if (alterEgoRectangle.Intersects(Obstacle1Rectangle))
            {
                isValid = false;
            }
            else if (alterEgoRectangle.Intersects(Obstacle2Rectangle))
            {
                isValid = false;
            }

            if (alterEgoRectangle.Intersects(GamerOneRectangle))
            {
                if (HelperClass.IntersectPixels(alterEgoTransform, Gamer2.mSpriteTexture.Width, Gamer2.mSpriteTexture.Height,
                                                  GamerOneTextureData,
                                                  GamerOneTransform, Gamer1.mSpriteTexture.Width,
                                                  Gamer1.mSpriteTexture.Height, GamerOneTextureData))
                {
                    isValid = false;
                }
            }
            return isValid;
        }

        #endregion
        #region Draw
        /// <summary>
        /// All drawing happens in one SpriteBatch pass with default Begin settings, so call order
        /// sets layering. Background, medallion, turret balls and turrets come first, then each
        /// player's balls, crosshair and body, with the HUD on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();

            SceneBackground.Draw(spriteBatch);
            #region -|Draw The Medallions|-

            // Picks frame medallionFrame from a horizontal strip of 64-pixel cells. The +1
            // skips a one-pixel left border, for example frame 3 starts at x=193.
            spriteBatch.Draw(MedallionToPick.mSpriteTexture,
                             MedallionToPick.Position,
                            new Rectangle(medallionFrame * 64 + 1, 0, 64, 64),
                             Color.White,
                             0.0f,
                             MedallionToPick.Origin,
                             1.0f,
                             SpriteEffects.None,
                             0.0f);
            #endregion

            foreach (Fireball bullet in Turret1Balls)
            {
                bullet.Draw(spriteBatch);
            }
            foreach (Fireball bullet in Turret2Balls)
            {
                bullet.Draw(spriteBatch);
            }
            // Turrets rotate around their pivot at x=37, so the barrel swings around the base.
            spriteBatch.Draw(Turret1.mSpriteTexture,
                             Turret1.Position,
                             null,
                             Color.White,
                             turret1Angle,
                             Turret1Origin,
                             1.0f,
                             SpriteEffects.None,
                             0.0f);
            spriteBatch.Draw(Turret2.mSpriteTexture,
                             Turret2.Position,
                             null,
                             Color.White,
                             turret2Angle,
                             Turret2Origin,
                             1.0f,
                             SpriteEffects.None,
                             0.0f);


           
            foreach (Fireball bullet in GamerOneBullets)
            {
                bullet.Draw(spriteBatch);
            }

            #region -|Game 1 Gun Maneuverings|-

            // The crosshair stays unrotated and is centred with player one's origin. It is drawn
            // under the rotating player sprite.
            spriteBatch.Draw(Gamer1Crosshair.mSpriteTexture,
                             Gamer1.Position,
                             null,
                             Color.White,
                             0.0f,
                             Gamer1Origin,
                             1.0f,
                             SpriteEffects.None,
                             0.0f);

            spriteBatch.Draw(Gamer1.mSpriteTexture,
                             Gamer1.Position,
                             null,
                             Color.White,
                             Gamer1Angle,
                             Gamer1Origin,
                             1.0f,
                             SpriteEffects.None,
                             0.0f);
            #endregion

            foreach (Fireball bullet in GamerTwoBullets)
            {
                bullet.Draw(spriteBatch);
            }

            #region -|Game 2 Gun Maneuverings|-
            spriteBatch.Draw(Gamer2Crosshair.mSpriteTexture,
                             Gamer2.Position,
                             null,
                             Color.White,
                             0.0f,
                             Gamer2Origin,
                             1.0f,
                             SpriteEffects.None,
                             0.0f);
            spriteBatch.Draw(Gamer2.mSpriteTexture,
                             Gamer2.Position,
                             null,
                             Color.White,
                             Gamer2Angle,
                             Gamer2Origin,
                             1.0f,
                             SpriteEffects.None,
                             0.0f);

            #endregion
            #region -|Draw the ScoreKeeper Portion of the Presentation|-
            // The hit bar sits 30 pixels left of and 60 pixels above the player and moves with
            // them.
            Vector2 Gamer1HitBarPosition = new Vector2(Gamer1.Position.X - 30, Gamer1.Position.Y - 60);
            spriteBatch.Draw(SplashBar.mSpriteTexture, Gamer1HitBarPosition, Color.White);
            // The fill is as wide in pixels as the hit level. For example, level 50 draws 50
            // pixels, and zero draws nothing.
            spriteBatch.Draw(SplashColor.mSpriteTexture,
                             new Rectangle((int)Gamer1HitBarPosition.X,
                                           (int)Gamer1HitBarPosition.Y,
                                           Gamer1HitLevel,
                                           SplashColor.mSpriteTexture.Height),
                             Color.White);

            Vector2 Gamer2HitBarPosition = new Vector2(Gamer2.Position.X - 30, Gamer2.Position.Y - 60);
            spriteBatch.Draw(SplashBar.mSpriteTexture, Gamer2HitBarPosition, Color.White);
            spriteBatch.Draw(SplashColor.mSpriteTexture,
                             new Rectangle((int)Gamer2HitBarPosition.X,
                                           (int)Gamer2HitBarPosition.Y,
                                           Gamer2HitLevel,
                                           SplashColor.mSpriteTexture.Height),
                             Color.White);

            // Scores are drawn at a fixed x of 600, on the top line of the title-safe area.
            spriteBatch.DrawString(ScreenManager.Font, gamerScores,
                              new Vector2(600, vp.TitleSafeArea.Top),
                              Color.White);

            CountersBackgroundGamer1.Draw(spriteBatch);
            // Counters are drawn at 0.4 scale of the Arial font, at the offsets set in
            // LoadContent.
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer1.ToString(), Gamer1PaintBallCounterPosition, Color.White,
                                    0, Vector2.Zero, .4f, SpriteEffects.None, 0);

            CountersBackgroundGamer2.Draw(spriteBatch);
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer2.ToString(), Gamer2PaintBallCounterPosition, Color.White,
                                   0 , Vector2.Zero, .4f, SpriteEffects.None, 0);

            // Thumbnails exist only for pads with a signed-in gamer.
            if (Gamer1Thumbnail != null)
            {
                spriteBatch.Draw(Gamer1Thumbnail.mSpriteTexture, gamer1ThumbnailRectangle,
                                   null, Color.White);
            }
            if (Gamer2Thumbnail != null)
            {
                spriteBatch.Draw(Gamer2Thumbnail.mSpriteTexture, gamer2ThumbnailRectangle,
                                   null, Color.White);
            }                   
            #endregion

            spriteBatch.End();

            // During a transition the screen is covered with black of strength 255 minus
            // TransitionAlpha, which fades as TransitionAlpha rises.
            if (TransitionPosition > 0)
            {
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
           
        }
        #endregion
        #region Private Void Methods

        /// <summary>
        /// Stops both pads and rearms the 10-frame counter. This runs on pause, on disconnect, when
        /// the countdown ends, when the round ends and on every frame after that.
        /// </summary>
        private void resetControllerVibration()
        {
            GamePad.SetVibration(controllingPlayer, 0, 0);
            GamePad.SetVibration(subordinatePlayer, 0, 0);
            isControllerVibrating = false;
            vibrationCounter = 10;
        }
        /// <summary>
        /// The pads are stilled before leaving. LevelEnded tells ScreenManager that the round
        /// finished rather than being abandoned, and ExitScreen starts the 0.2-second fade-out.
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
