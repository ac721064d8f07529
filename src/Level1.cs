#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace PaintBoll2
{
    public class Level1 : GameScreen 
    {

       

        #region Data Members
        #region Graphics
        /// <summary>
        /// Object to print text on the screen
        /// </summary>
        SpriteBatch             spriteBatch;
        /// <summary>
        /// Defines the port to get the width and height for the area to display pictures
        /// </summary>
        Viewport                vp;
        /// <summary>
        /// Font to print text to the string.
        /// </summary>
        SpriteFont              spriteFont;
        /// <summary>
        /// Content manager for the assets of this level.
        /// </summary>
        ContentManager          content;
        #endregion
        #region Sprites and Textures
        /// <summary>
        /// Pixel data of the test sprite, used for the per-pixel collision test.
        /// </summary>
        Color[]                 GamerOneTextureData;
        /// <summary>
        /// An ordinary 2D sprite.
        /// </summary>
        Sprite                  AlterEgo;
        /// <summary>
        /// Background of the counters.
        /// </summary>
        Sprite                  CountersBackgroundGamer1;
        /// <summary>
        /// Background of the second gamers counters.
        /// </summary>
        Sprite                  CountersBackgroundGamer2;
        /// <summary>
        /// Gamer one's crosshair sprite.
        /// </summary>
        Sprite                  Gamer1Crosshair;
        /// <summary>
        /// Gamer two's crosshair sprite.
        /// </summary>
        Sprite                  Gamer2Crosshair; 
        /// <summary>
        /// Gamer one's tank sprite.
        /// </summary>
        Sprite                  Gamer1;
        /// <summary>
        /// Gamer two's tank sprite.
        /// </summary>
        Sprite                  Gamer2;
        /// <summary>
        /// Level overlay sprite, which contains the rocks that are not an obstacle.
        /// </summary>
        Sprite                  LevelOverlay;
        /// <summary>
        /// Frame of the splash bar shown above each tank.
        /// </summary>
        Sprite                  SplashBar;
        /// <summary>
        /// Fill of the splash bar, grows as the gamer is hit.
        /// </summary>
        Sprite                  SplashColor;
        /// <summary>
        /// Background picture of the level.
        /// </summary>
        Sprite                  SceneBackground;
        /// <summary>
        /// Thumb nail picture of gamer one
        /// </summary>
        Sprite                  Gamer1Thumbnail;
        /// <summary>
        /// Thumb nail picture of gamer two
        /// </summary>
        Sprite                  Gamer2Thumbnail;
        /// <summary>
        /// Rect shaped obstacle on level 1
        /// </summary>
        Sprite                  Rect; 
        /// <summary>
        /// Rect shaped obstacle with two sharp cone on the RHS
        /// </summary>
        Sprite                  RectTwoCones; 
        #endregion
        /// <summary>
        /// Pixel data of the paint ball.
        /// </summary>
        Color[]                 ballTextureData;
        /// <summary>
        /// Pixel data of the rectangular obstacle.
        /// </summary>
        Color[]                 rectTextureData;
        /// <summary>
        /// Pixel data of the obstacle with the two cones.
        /// </summary>
        Color[]                 rect2ConesTextureData; 
        #region Vector2
        /// <summary>
        /// Gamer one is located at this position and is the origin of the sprite
        /// </summary>
        Vector2                 Gamer1Origin;
        /// <summary>
        /// Gamer two is located at this position and is the origin of the sprite
        /// </summary>
        Vector2                 Gamer2Origin;
        /// <summary>
        /// Used to test the position of the sprite before placing it on the screen
        /// </summary>
        Vector2                 alterEgoOrigin;
        /// <summary>
        /// Position vector for the painball counter
        /// </summary>
        Vector2                 Gamer1PaintBallCounterPosition;
        /// <summary>
        /// Position vector for the second gamers painball counter
        /// </summary>
        Vector2                 Gamer2PaintBallCounterPosition;
        /// <summary>
        /// Position of a splash on the screen.
        /// </summary>
        Vector2                 splashPosition; 
        /// <summary>
        /// Position vector for moving sprites on the screen
        /// </summary>
        Vector2                 positionVector; 
        #endregion
        
        #region Game State Indicators
        /// <summary>
        /// One gamer controlling the game
        /// </summary>
        GamePadState            player1GamePadState;
        /// <summary>
        /// One gamer controlling the game
        /// </summary>
        GamePadState            player1PreviousGamePadState;
        /// <summary>
        /// Subordinate gamer to be controlled by a second joystick
        /// </summary>
        GamePadState            player2GamePadState;
        /// <summary>
        /// Subordinate gamer to be controlled by a second joystick
        /// </summary>
        GamePadState            player2PreviousGamePadState;
        /// <summary>
        /// If pausing the game, this is the controller that ensures the pause is retracted
        /// </summary>
        PlayerIndex             controllingPlayer; 
        /// <summary>
        /// Second joystick index 
        /// </summary>
        PlayerIndex             subordinatePlayer;
        #endregion
        #region Bitmap Transform Matrix
        /// <summary>
        /// Matrix to transform the rectangular object into a bitmap when it is static on the screen
        /// </summary>
        Matrix                  GamerOneTransform; 
        /// <summary>
        /// Matrix to transform the rectangular object into a bitmap when it is static on the screen
        /// </summary>
        Matrix                  GamerTwoTransform;
        /// <summary>
        /// Rectangular object is transformed into a bitmap
        /// </summary>
        Matrix                  Rect1Transform;
        /// <summary>
        /// Rectangular object is transformed into a bitmap
        /// </summary>
        Matrix                  Rect2Transform; 
        /// <summary>
        /// Rectangular object is transformed into a bitmap
        /// </summary>
        Matrix                  Rect3Transform;
        #endregion
        #region Rectangles
        /// <summary>
        /// Gamer one's sprite as a rectangle, strictly this is the bounding rectangle
        /// </summary>
        Rectangle               GamerOneRectangle = Rectangle.Empty;
        /// <summary>
        /// Gamer two's sprite as a rectangle, strictly this is the bounding rectangle
        /// </summary>
        Rectangle               GamerTwoRectangle = Rectangle.Empty;
        /// <summary>
        /// Thumbnail of gamer1 as a rectangle
        /// </summary>
        Rectangle               gamer1ThumbnailRectangle = Rectangle.Empty;
        /// <summary>
        /// Thumbnail of gamer2 as a rectangle
        /// </summary>
        Rectangle               gamer2ThumbnailRectangle = Rectangle.Empty;
        /// <summary>
        /// Position and size of obstacle 1
        /// </summary>
        Rectangle               Obstacle1Rectangle = new Rectangle(487, 218, 75, 75);
        /// <summary>
        /// Position and size of obstacle 2
        /// </summary>
        Rectangle               Obstacle2Rectangle = new Rectangle(455, 531, 75, 75);
        /// <summary>
        /// Position and size of obstacle 3
        /// </summary>
        Rectangle               Obstacle3Rectangle = new Rectangle(894, 303, 168, 75);
        #endregion
        #region Numeral variables
        /// <summary>
        /// Update the gamer 1 paintball counter
        /// </summary>
        int                     PaintBallCountGamer1;
        /// <summary>
        /// Update the gamer 2 paintball counter
        /// </summary>
        int                     PaintBallCountGamer2;
        /// <summary>
        /// Gun reloading timing.
        /// </summary>
        int                     reloadTime;
        /// <summary>
        /// Gun reloading timing.
        /// </summary>
        int                     gun2reloadTime;
        /// <summary>
        /// Gamer 1 hit, increases gradually until reaches 100, when it is game over.
        /// </summary>
        int                     Gamer1HitLevel; 
        /// <summary>
        /// Gamer 2 hit, increases gradually until reaches 100, when it is game over.
        /// </summary>
        int                     Gamer2HitLevel; 
        /// <summary>
        /// Number of updates a controller keeps vibrating after a hit.
        /// </summary>
        int                     vibrationCounter = 10;
        /// <summary>
        /// Strength of the controller vibration when a gamer is hit.
        /// </summary>
        float                   currentVibration = 0.15f;
        #endregion
        #region Angle holders
        /// <summary>
        /// Orientation and direction of the firing tank attached to controller one.
        /// </summary>
        float                   Gamer1Angle;
        /// <summary>
        /// Orientation and direction of the firing tank attached to controller two.
        /// </summary>
        float                   Gamer2Angle;
        #endregion
        #region Game Indicators
        /// <summary>
        /// Game paused indicator
        /// </summary>
        bool                    isGamePaused;
        /// <summary>
        /// Indicator to show if either of the controllers is vibrating.
        /// </summary>
        bool                    isControllerVibrating = false;
        /// <summary>
        /// Arbitrary choice for the level 1 backgorund colour of gamer 1.
        /// </summary>
        Color                   Gamer1SplashColor = Color.LightGreen; 
        /// <summary>
        /// Arbitrary choice for the level 1 backgorund colour of gamer 2.
        /// </summary>
        Color                   Gamer2SplashColor = Color.LightGreen;
        /// <summary>
        /// Indicate the current state of the level. It is either in progress or over and out.
        /// </summary>
        GameState               currentGameState;
        /// <summary>
        /// Score of both gamers as text.
        /// </summary>
        String                  gamerScores = "0 : 0"; 
        #endregion
        #region Game Components Lists
        /// <summary>
        /// List of bullets fired by gamer one. See Fireball class.
        /// </summary>
        List<Fireball>          GamerOneBullets = new List<Fireball>();
        /// <summary>
        /// List of bullets fired by gamer two. See Fireball class.
        /// </summary>
        List<Fireball>          GamerTwoBullets = new List<Fireball>(); 
        #endregion
        #region Randomization of Hit Area
        /// <summary>
        /// Object to generate random numbers for the position where the paint ball splashes.
        /// </summary>
        Random                  random = new Random();
        #endregion
        #endregion

      
        #region Constructors & Destructors
        public Level1()
        {
            TransitionOnTime = TimeSpan.FromSeconds(.5);
            TransitionOffTime = TimeSpan.FromSeconds(.2);
        }
        #endregion
        #region Public Methods

        #region HandleInput


        /// <summary>
        /// Handles user input. This method processes user input for this game level. This method is usually 
        /// called in Update. Pause can be achieved by pressing start on the controller or enter on the keyboard
        /// during the game.
        /// </summary>
        /// <param name="input">The input state, which can be a keyboard, mouse and or xbox controller.</param>
        public override void HandleInput(InputState input)
        {
            // Null input is rejected so the pause check below never dereferences it.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            // isGamePaused is true only for the update where pause was requested or a pad was
            // unplugged; the inactive branch of Update relies on it.
            isGamePaused = false;
            //if user has pressed enter on the keyboard or start on the controller ...
            if (input.PauseGame)
            {
                isGamePaused = true;
                resetControllerVibration();
                ScreenManager.AddScreen(new PauseMenu()); //display the pause screen
            }           
        }
        #endregion

        #region LoadContent
        /// <summary>
        /// Loads the background and scene for the level
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
            {
                content = new ContentManager(this.ScreenManager.Game.Services, "Content");
            }

            // Index 0 is gamer one and index 1 gamer two throughout, including scoring in
            // manageOverAndOutProcedure; fewer than two active controllers throws here.
            controllingPlayer = (PlayerIndex)ScreenManager.ActiveControllers[0];
            subordinatePlayer = (PlayerIndex)ScreenManager.ActiveControllers[1];

            // Create the viewport so that pictures are centralized, proportionate and
            // fill the screen.

            vp = ScreenManager.GraphicsDevice.Viewport;
            // Scores live on ScreenManager so they carry across replays of the level.
            gamerScores = ScreenManager.Gamer1Score + " : " + ScreenManager.Gamer2Score;
            PaintBallCountGamer1 = ScreenManager.PaintBallCount;  //Indicate how many paintballs left for gamer one
            PaintBallCountGamer2 = ScreenManager.PaintBallCount;  //Indicate how many paintballs left for gamer two
            // Create sprites for gamer one
            Gamer1 = new Sprite();
            Gamer2 = new Sprite();
            SplashBar = new Sprite();
            SplashBar.Scale = 1.0f;
            SplashBar.LoadContent(content, @"SplashBar");
            SplashColor = new Sprite();
            SplashColor.Scale = 1.0f;
            SplashColor.LoadContent(content, @"SplashColor1");

            currentGameState = GameState.LevelInProgress;
       

            // Resetting elapsed time keeps the loading delay from counting as one long frame.
            ScreenManager.Game.ResetElapsedTime();

            // Create sprites for Gamer 1
            spriteBatch = ScreenManager.SpriteBatch;
            Gamer1.LoadContent(content, @"Gamer1WithinCrosshair");

            Gamer1.Scale = 1.0f;
            Gamer1.Position = new Vector2(vp.TitleSafeArea.Left + 30, vp.TitleSafeArea.Y + 200);
            // The origin is the texture centre, so Position is the tank's centre for drawing and
            // collision.
            Gamer1Origin = new Vector2(Gamer1.mSpriteTexture.Width / 2, Gamer1.mSpriteTexture.Height / 2);
            Gamer1Crosshair = new Sprite();
            Gamer1Crosshair.LoadContent(content, @"CrosshairGamerOne");

            Gamer2Crosshair = new Sprite();
            Gamer2Crosshair.LoadContent(content, @"CrosshairGamerTwo");

            //Test for collision of the next itteration of sprite position. Will not move
            //the tank to the next positoin until it is OK, that is, no coliision.
            //The sprite used in TestForCollision is of the transparent bitmap format.
            AlterEgo = new Sprite();
            AlterEgo.LoadContent(content, "CrosshairGamerOne");
            AlterEgo.Scale = 1.0f;
            AlterEgo.Position = Gamer1.Position;
            // The probe's centre is used as origin for both tanks' collision transforms, so the
            // probe and tank textures must share centring.
            alterEgoOrigin = new Vector2(AlterEgo.mSpriteTexture.Width / 2, AlterEgo.mSpriteTexture.Height / 2);
            GamerOneTextureData = new Color[AlterEgo.mSpriteTexture.Width * AlterEgo.mSpriteTexture.Height];
            AlterEgo.mSpriteTexture.GetData(GamerOneTextureData);

            //Obstacle sprite (type rectangle in this case and given a transparent bmp.
            Rect = new Sprite();
            Rect.LoadContent(content, "RectangleTexture");
            Rect.Scale = 1.0f;
            Rect.Position = new Vector2(487, 218);
            rectTextureData = new Color[Rect.mSpriteTexture.Width * Rect.mSpriteTexture.Height];
            Rect.mSpriteTexture.GetData(rectTextureData);

            //second obstacle with the sharp cone attached to end of extrude.
            RectTwoCones = new Sprite();
            RectTwoCones.LoadContent(content, "Texture2Cones");
            RectTwoCones.Scale = 1.0f;
            RectTwoCones.Position = new Vector2(894, 303);
            rect2ConesTextureData = new Color[RectTwoCones.mSpriteTexture.Width * RectTwoCones.mSpriteTexture.Height];
            RectTwoCones.mSpriteTexture.GetData(rect2ConesTextureData);

            //Obstacle 1
            Rect1Transform = Matrix.CreateTranslation(new Vector3(-Rect.Origin, 0.0f)) *
                Matrix.CreateTranslation(new Vector3(Rect.Position, 0.0f));
            //Obstacle 2
            Rect2Transform = Matrix.CreateTranslation(new Vector3(-Rect.Origin, 0.0f)) *
                Matrix.CreateTranslation(new Vector3(455, 531, 0.0f));
            //Obstacle 3
            Rect3Transform = Matrix.CreateTranslation(new Vector3(-RectTwoCones.Origin, 0.0f)) *
                Matrix.CreateTranslation(new Vector3(RectTwoCones.Position, 0.0f));

            // Create sprites for Gamer 2
            Gamer2.LoadContent(content, @"Gamer2WithinCrosshair");
            Gamer2.Scale = 1.0f;
            Gamer2.Position = new Vector2(vp.TitleSafeArea.Right - 30, vp.TitleSafeArea.Y + 130);
            // 180 degrees makes gamer two face left, toward gamer one, at the start.
            Gamer2Angle = MathHelper.ToRadians(180);
            Gamer2Origin = new Vector2(Gamer2.mSpriteTexture.Width / 2, Gamer2.mSpriteTexture.Height / 2);
            

            // Visualize the background screen
            SceneBackground = new Sprite();
            SceneBackground.Scale = 1.0f;
            SceneBackground.LoadContent(content, "Background1");
            SceneBackground.Position = new Vector2(0, 0);

            // Visualize the rocks which the tanks can hide from hits.
            LevelOverlay = new Sprite();
            LevelOverlay.Scale = 1.0f;
            LevelOverlay.LoadContent(content, "Level1_Overlay");
            LevelOverlay.Position = new Vector2(0, 10);

            // Control the font
            spriteFont = content.Load<SpriteFont>(@"Arial");
            // Display the background of the counter.
            CountersBackgroundGamer1 = new Sprite();
            CountersBackgroundGamer1.Scale = 1.0f;
            CountersBackgroundGamer1.LoadContent(content, "CountersBackground");


            //Fetch the profile of gamer 1.
            if (Gamer.SignedInGamers[controllingPlayer] != null)
            {
                //A reference to the (signed-in) gamer's profile.
                GamerProfile MyProfile = Gamer.SignedInGamers[controllingPlayer].GetProfile();
                Gamer1Thumbnail = new Sprite();
                Gamer1Thumbnail.Scale = 0.5f;
                // The profile picture becomes the sprite texture; with no signed-in gamer the
                // thumbnail stays null and Draw skips it.
                using (System.IO.Stream picture = MyProfile.GetGamerPicture())
                    Gamer1Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);
                // The thumbnail is a square as tall as the counter background, which is then
                // shifted right by that height to sit beside it.
                gamer1ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Left, vp.TitleSafeArea.Top,
                     CountersBackgroundGamer1.mSpriteTexture.Height, CountersBackgroundGamer1.mSpriteTexture.Height);
                     
            }

            //Position the counter background picture and its respective paintball counter.
            CountersBackgroundGamer1.Position = new Vector2(vp.TitleSafeArea.Left + CountersBackgroundGamer1.mSpriteTexture.Height,
                vp.TitleSafeArea.Top);
            Gamer1PaintBallCounterPosition = new Vector2(CountersBackgroundGamer1.Position.X + 80.0f,
                CountersBackgroundGamer1.Position.Y + 10);

            // Display the background of the counter for the second gamer.
            CountersBackgroundGamer2 = new Sprite();
            CountersBackgroundGamer2.Scale = 1.0f;
            CountersBackgroundGamer2.LoadContent(content, "CountersBackground");
            
            //Fetch the profile of gamer 2
            if (Gamer.SignedInGamers[subordinatePlayer] != null)
            {
                GamerProfile MyProfile = Gamer.SignedInGamers[subordinatePlayer].GetProfile();
                Gamer2Thumbnail = new Sprite();
                Gamer2Thumbnail.Scale = 0.5f;
                using (System.IO.Stream picture = MyProfile.GetGamerPicture())
                    Gamer2Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);
                gamer2ThumbnailRectangle = new Rectangle(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height,
                    vp.TitleSafeArea.Top, CountersBackgroundGamer2.mSpriteTexture.Height, CountersBackgroundGamer2.mSpriteTexture.Height);
            }
            //Position the counter background picture and its respective paintball counter for gamer 2
            CountersBackgroundGamer2.Position = new Vector2(vp.TitleSafeArea.Right - CountersBackgroundGamer2.mSpriteTexture.Height
                - CountersBackgroundGamer2.mSpriteTexture.Width, vp.TitleSafeArea.Top);
            Gamer2PaintBallCounterPosition = new Vector2(CountersBackgroundGamer2.Position.X + 80.0f,
                CountersBackgroundGamer2.Position.Y + 10);
            
            // Create firing bullet for gamer one, first of two bullets.
            Fireball fireball1 = new Fireball();
            fireball1.LoadContent(content, "Ball");
            // Each ball gets the same lifetime from ScreenManager; two balls per gamer cap shots
            // in flight.
            fireball1._fireBall_Life = ScreenManager.BulletLife;
            GamerOneBullets.Add(fireball1);
            // Create textured bullet so as to pass it down to the hit detection algorithm
            ballTextureData = new Color[fireball1.mSpriteTexture.Width * fireball1.mSpriteTexture.Height];
            // Only the first ball's pixels are read; all balls share the "Ball" texture.
            fireball1.mSpriteTexture.GetData(ballTextureData);
            // second firing ball
            Fireball fireball2 = new Fireball();
            fireball2.LoadContent(content, "Ball");
            fireball2._fireBall_Life = ScreenManager.BulletLife;
            
            GamerOneBullets.Add(fireball2);

            //Only two paintballs for gamer 2.
            Fireball fireball3 = new Fireball();
            fireball3.LoadContent(content, "Ball");
            fireball3._fireBall_Life = ScreenManager.BulletLife;
            GamerTwoBullets.Add(fireball3);
            Fireball fireball4 = new Fireball();
            fireball4.LoadContent(content, "Ball");
            fireball4._fireBall_Life = ScreenManager.BulletLife;
            GamerTwoBullets.Add(fireball4);

            // loop through each and every user signed in and reset presence information
            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                // Every signed-in gamer gets the same presence, not only the two players.
                signedInGamer.Presence.PresenceMode = GamerPresenceMode.PlayingMinigame;
                signedInGamer.Presence.PresenceValue = 4;
            }
            //These will be used for the hit detection algorithm.
            GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                   Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0.0f));
            GamerOneRectangle = HelperClass.CalculateBoundingRectangle(
                new Rectangle(0, 0,
                AlterEgo.mSpriteTexture.Width,
                AlterEgo.mSpriteTexture.Height),
                GamerOneTransform);
            GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                   Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0.0f));
            GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(
                new Rectangle(0, 0,
                AlterEgo.mSpriteTexture.Width,
                AlterEgo.mSpriteTexture.Height),
                GamerTwoTransform);
        }
        #endregion

        #region UnloadContent
        /// <summary>
        /// Unloads the content for level1.
        /// </summary>
        public override void UnloadContent()
        {
            // Unloading this screen's own ContentManager frees only this level's assets, including
            // the loaded textures.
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
        /// This method is called from Screen Manager. The method deals with
        /// updating the state of the gamer, game indicators, sounds and controller
        /// actions.
        /// </summary>
        /// <param name="gameTime">Clock time and frame update duration</param>
        /// <param name="otherScreenHasFocus">Pause detection later</param>
        /// <param name="coveredByOtherScreen">Pause detection, this time when another screen initiated.</param>
        public override void Update(GameTime  gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base call updates transition and IsActive state, so it must come before the
            // IsActive check.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);   //Pause the game with overloaded itteration of 'Update'
            if (IsActive)
            {
                
                player1GamePadState = GamePad.GetState(controllingPlayer);
                player2GamePadState = GamePad.GetState(subordinatePlayer);
                //Check if gamer is over and out. Display result.
                if (currentGameState == GameState.OverAndOut)
                {
                    // In OverAndOut the held button state is read, not a press edge, so a button
                    // still held when the level ends moves on at once.
                    if (player1GamePadState.IsButtonDown(Buttons.A)    //A or B controller button pressed.
                        || player2GamePadState.IsButtonDown(Buttons.A)
                        || player1GamePadState.IsButtonDown(Buttons.B)
                        || player2GamePadState.IsButtonDown(Buttons.B))
                    {
                        moveOnToNextScreen();
                    }
                    resetControllerVibration();  //Finish vibration when the level is over.
                    // Previous states are stored before returning so no stale state survives into
                    // a later frame.
                    player1PreviousGamePadState = player1GamePadState;
                    player2PreviousGamePadState = player2GamePadState;
                    return;
                }
                else if (!player1GamePadState.IsConnected || !player2GamePadState.IsConnected)
                {
                    isGamePaused = true; //Pause the game when a controller is unplugged.
                    resetControllerVibration(); //Terminate vibration.
                    ScreenManager.ThrownoutBecauseOfControllerDisconnect = true; //Display text to say that controller was unplugged.
                    ScreenManager.AddScreen(new PauseMenu());  //brings up the pause screen when controller disconnection occurs.
                    return;
                }

                // vibrationCounter counts updates, not seconds: it starts at 10, so vibration
                // lasts about ten active updates after the last hit.
                if (isControllerVibrating)
                {
                    vibrationCounter--;    //Vibration length
                    // A new hit while vibrating does not restart the count, because only
                    // resetControllerVibration sets it back to 10.
                    if (vibrationCounter.Equals(0))
                    {
                        resetControllerVibration(); //Stop vibration when counter times out.
                    }
                }
                #region UPDATE THE SPRITE SETTING
                // Reload timers count frames; 15 frames between shots, 150 after a reload, which
                // at 60 updates per second is a quarter second and 2.5 seconds.
                if (reloadTime > 0)
                {
                    reloadTime--;
                }

                if (gun2reloadTime > 0)
                {
                    gun2reloadTime--;
                }

                // Reset each frame so a right-stick aim test without left-stick movement tests the
                // tank's present position.
                positionVector = new Vector2(0.0f, 0.0f);

                #region JOYSTICK ONE CONTROL
                if (player1GamePadState.ThumbSticks.Left.Y != 0.0f ||
                    player1GamePadState.ThumbSticks.Left.X != 0.0f)
                {
                    //Calcualte the angle of the gamer

                    float myAngle = (float)Math.Atan2(player1GamePadState.ThumbSticks.Left.Y, 
                        -player1GamePadState.ThumbSticks.Left.X);
                    //Move this direction
                    ScreenManager.GamerMoveDirection = new Vector2(
                        (float)Math.Cos(myAngle), (float)Math.Sin(myAngle));
               
                    //Set up the sprite
                    float oldAngle = Gamer1Angle;
                   
                    // Negating Y turns the stick's up-positive axis into screen space, so the
                    // sprite faces the way it travels; a stick at (1, 0) gives angle 0 and (0, 1)
                    // gives -pi/2 (pointing up).
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Left.Y, 
                        player1GamePadState.ThumbSticks.Left.X);

                    positionVector = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;

                    // The candidate is Position minus positionVector, so the tank moves opposite
                    // to GamerMoveDirection; with the X term negated in myAngle, a stick pushed
                    // right and up gives an angle of pi minus the stick angle, so subtracting
                    // cos/sin of it moves right and down on screen (Y grows downward).
                    if (goNoGoDecisionGamer1((Gamer1.Position - positionVector)))
                    {
                        // Clamping happens after the collision check, so a clamped position is
                        // never itself tested against obstacles.
                        Gamer1.Position -= positionVector;

                        //Make sure that the player does not go out of bounds
                        Gamer1.Position.X = MathHelper.Clamp(Gamer1.Position.X,
                            vp.TitleSafeArea.Left, vp.TitleSafeArea.Right);
                        Gamer1.Position.Y = MathHelper.Clamp(Gamer1.Position.Y,
                            vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);
                        // The transform and bounding rectangle are rebuilt only on an accepted
                        // move; bullets test against GamerOneRectangle, so skipping this would
                        // leave hits landing at the old spot.
                        GamerOneTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                           Matrix.CreateTranslation(new Vector3(Gamer1.Position, 0.0f));
                        GamerOneRectangle = HelperClass.CalculateBoundingRectangle(
                            new Rectangle(0, 0,
                            AlterEgo.mSpriteTexture.Width,
                            AlterEgo.mSpriteTexture.Height),
                            GamerOneTransform);
                    }
                    else
                    {
                        // On a blocked move both the facing and positionVector are undone, so the
                        // right-stick test below sees a zero offset.
                        Gamer1Angle = oldAngle;
                        positionVector = new Vector2(0.0f, 0.0f);
                    }
                }

                if(player1GamePadState.ThumbSticks.Right.Y != 0.0f ||
                    player1GamePadState.ThumbSticks.Right.X != 0.0f)
                {
                    float oldAngle = Gamer1Angle;
                    Gamer1Angle = (float)Math.Atan2(-player1GamePadState.ThumbSticks.Right.Y, player1GamePadState.ThumbSticks.Right.X);

                    // positionVector still holds this frame's accepted move (or zero), so the aim
                    // check tests the current position plus that offset rather than the tank's
                    // true spot.
                    if (!goNoGoDecisionGamer1(new Vector2(Gamer1.Position.X + positionVector.X, Gamer1.Position.Y + positionVector.Y)))
                    {
                        Gamer1Angle = oldAngle;
                    }
                }
                #endregion
                #region JOYSTICK TWO CONTROL
                // Gamer two's right-stick test starts from no offset, not from gamer one's move.
                positionVector = new Vector2(0.0f, 0.0f);
                if (player2GamePadState.ThumbSticks.Left.Y != 0.0f ||
                    player2GamePadState.ThumbSticks.Left.X != 0.0f)
                {
                    //Calcualte the angle of the gamer

                    float myAngle = (float)Math.Atan2(player2GamePadState.ThumbSticks.Left.Y,
                        -player2GamePadState.ThumbSticks.Left.X);
                    //Move this direction
                    ScreenManager.GamerMoveDirection = new Vector2(
                        (float)Math.Cos(myAngle), (float)Math.Sin(myAngle));
                    float oldAngle = Gamer2Angle;
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Left.Y, 
                        player2GamePadState.ThumbSticks.Left.X);

                    // positionVector is shared with gamer one and was zeroed above.
                    positionVector = ScreenManager.GamerMoveSpeed * ScreenManager.GamerMoveDirection;

                    if (goNoGoDecisionGamer2((Gamer2.Position - positionVector)))
                    {
                        Gamer2.Position -= positionVector;

                        //Make sure that the player does not go out of bounds
                        Gamer2.Position.X = MathHelper.Clamp(Gamer2.Position.X,
                            vp.TitleSafeArea.Left, vp.TitleSafeArea.Right);
                        Gamer2.Position.Y = MathHelper.Clamp(Gamer2.Position.Y,
                            vp.TitleSafeArea.Top, vp.TitleSafeArea.Bottom);
                        GamerTwoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
                           Matrix.CreateTranslation(new Vector3(Gamer2.Position, 0.0f));
                        GamerTwoRectangle = HelperClass.CalculateBoundingRectangle(
                            new Rectangle(0, 0,
                            AlterEgo.mSpriteTexture.Width,
                            AlterEgo.mSpriteTexture.Height),
                            GamerTwoTransform); 
                    }

                    else
                    {
                        Gamer2Angle = oldAngle;
                        positionVector = new Vector2(0.0f, 0.0f);
                    }
                }

                if (player2GamePadState.ThumbSticks.Right.Y != 0.0f ||
                    player2GamePadState.ThumbSticks.Right.X != 0.0f)
                {
                    float oldAngle = Gamer2Angle;
                    Gamer2Angle = (float)Math.Atan2(-player2GamePadState.ThumbSticks.Right.Y, 
                        player2GamePadState.ThumbSticks.Right.X);

                    if (!goNoGoDecisionGamer2(new Vector2(Gamer2.Position.X + positionVector.X, Gamer2.Position.Y + positionVector.Y)))
                    {
                        Gamer2Angle = oldAngle;
                    }
                }

                
                #endregion
                // Firing runs after movement so bullets test against the rectangles updated this
                // frame.
                updateGamer1Firing(gameTime);
                updateGamer2Firing(gameTime);

                player1PreviousGamePadState = player1GamePadState;
                player2PreviousGamePadState = player2GamePadState;
                #endregion

                //Manage the sounds.
                AudioManager.audioEngine.Update();

            }
            else  //IsActive is false. 
            {
                // While paused, the current pad state is copied into both fields each update so
                // resuming does not see the pause-time presses as new input.
                if (isGamePaused)
                {
                    player1GamePadState = GamePad.GetState(controllingPlayer);
                    player1PreviousGamePadState = player1GamePadState;
                    player2GamePadState = GamePad.GetState(subordinatePlayer);
                    player2PreviousGamePadState = player2GamePadState;
                }
            }
        }

        #endregion

        #region UPDATE GAMER 1 FIRING
        /// <summary>
        /// Method to deal with actions of Gamer 1's firing bullet.
        /// </summary>
        /// <param name="theGameTime">Game time to give updates on framerate</param>
        private void updateGamer1Firing(GameTime theGameTime)   //respond to firing events.
        {
            foreach (Fireball ball in GamerOneBullets)
            {
                if (ball.Visible)
                {
                    ball.Update(theGameTime);
                    // A hit is a bounding-box test against GamerTwoRectangle only, unlike the
                    // per-pixel test used for tank movement.
                    if (ball.Size.Intersects(GamerTwoRectangle))
                    {
                        isControllerVibrating = true;
                        ///2nd parameter = mLargeMotorSpeed 
                        ///3rd parameter = mSmallMotorSpeed
                        GamePad.SetVibration(subordinatePlayer, currentVibration, currentVibration);
                        // With a SplashIncrement of 20, the fifth hit reaches 100 and ends the
                        // level; the level is over for any value at or above 100.
                        Gamer2HitLevel += ScreenManager.SplashIncrement;
                        if (Gamer2HitLevel >= 100) //Gamer already covered by paint. Game over.
                        {
                            // The bullet loop keeps running after the level ends this frame, so
                            // further hits in the same update can still raise the hit level; the
                            // chapter is scored once.
                            manageOverAndOutProcedure(Gamer1.Position, 0);
                        }
                        ball.Visible = false;   //Paintball disappears on contact
                        AudioManager.PlaySound("GamerHit");
                        ScreenManager.mercuryEffect.Trigger(Gamer2.Position);
                        ScreenManager.MercuryParticleFired = true;
                        // A ball that hits the tank skips the obstacle tests; the tank is tested
                        // first, so a tank touching a rock is still hit.
                        continue;
                    }
                    //Stop the pain ball from passing through the rocks
                    //Obstacle one on the LHS
                    if (ball.Size.Intersects(Obstacle1Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }

                    //Obstacle two is the middle bottom obstacle.
                    if (ball.Size.Intersects(Obstacle2Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }

                    //Obstacle three is the RHS obsctacle with the sharp cone.
                    if (ball.Size.Intersects(Obstacle3Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }
                }
            }

            // Holding the trigger fires one ball every 15 frames while count, timer and a free ball
            // allow; with count at zero, pressing starts the reload.
            if (player1GamePadState.IsButtonDown(Buttons.RightTrigger) == true) //Shoot
            {
                if (PaintBallCountGamer1 > 0)  //Still bullets left in the gun.
                {
                    // Equals(0) means a shot only when the timer has fully run down; the timer
                    // never goes below zero since it is decremented only while positive.
                    if (reloadTime.Equals(0) && GamerOneBullets.Exists(ball => !ball.Visible))
                    {
                        PaintBallCountGamer1--;
                        // A ball is spent only while one in the list is free to fly.
                        ShootBullet(Gamer1, ref GamerOneBullets, Gamer1Angle); //Call routine.
                        reloadTime = 15;  //rapid fire speed.
                    }
                }
                else if (PaintBallCountGamer1 == 0)  //No more paintballs. Reload.
                {
                    // Ammo is refilled at once and the 150-frame delay blocks firing; the count
                    // shows full during the wait.
                    reloadTime = 150;
                    AudioManager.PlaySound("GunReload");
                    // ScreenManager.PaintBallCount is the magazine size used here and at load
                    // time.
                    PaintBallCountGamer1 = ScreenManager.PaintBallCount;
                }
            }
        }
        #endregion

        #region UPDATE GAMER 2 FIRING
        /// <summary>
        /// Same procedure as updateGamer1Firing, gamer 2 compatible in this case.
        /// </summary>
        /// <param name="theGameTime"></param>
        private void updateGamer2Firing(GameTime theGameTime)
        {

            foreach (Fireball ball in GamerTwoBullets)
            {
                if (ball.Visible)
                {
                    ball.Update(theGameTime);
                    //The ball reaches gamer 1, do the tank explodes vibration on the controller, remove paintball on touch.
                    //Carry out over and out procedure for the two gamers.
                    if (ball.Size.Intersects(GamerOneRectangle))
                    {
                        isControllerVibrating = true;
                        ///2nd parameter = mLargeMotorSpeed 
                        ///3rd parameter = mSmallMotorSpeed
                        GamePad.SetVibration(controllingPlayer, currentVibration, currentVibration);
                        Gamer1HitLevel += ScreenManager.SplashIncrement;
                        if (Gamer1HitLevel >= 100)  //Too many hits, gamer is out resulting in game over.
                        {
                            manageOverAndOutProcedure(Gamer2.Position, 1);
                        }
                        ball.Visible = false;
                        AudioManager.PlaySound("GamerHit");
                        ScreenManager.mercuryEffect.Trigger(Gamer1.Position);
                        ScreenManager.MercuryParticleFired = true;
                        continue;
                    }

                    //Stop the pain ball from passing through the rocks
                    //Obstacle one on the LHS
                    if (ball.Size.Intersects(Obstacle1Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }

                    //Obstacle two is the middle bottom obstacle.
                    if (ball.Size.Intersects(Obstacle2Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }

                    //Obstacle three is the RHS obsctacle with the sharp cone.
                    if (ball.Size.Intersects(Obstacle3Rectangle))
                    {
                        ball.Visible = false;
                        continue;
                    }
                }
            }
            #region FIRING BULLET OF GAMER 2
            if (player2GamePadState.IsButtonDown(Buttons.RightTrigger) == true) //Shoot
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
                else
                {
                    if (PaintBallCountGamer2 == 0)
                    {
                        gun2reloadTime = 150;
                        AudioManager.PlaySound("GunReload");
                        PaintBallCountGamer2 = ScreenManager.PaintBallCount;
                    }
                }
            }
            #endregion
        }
        #endregion

        #region OVER AND OUT DECISION
        /// <summary>
        /// Make the Over and Out decision
        /// </summary>
        /// <param name="triggerPosition">Position of the tank that has caused the terminated level</param>
        /// <param name="winningGamer">Index of of the gamer that has won the level.</param>
        private void manageOverAndOutProcedure(Vector2 triggerPosition, int winningGamer)
        {
            // A chapter ends once: a later hit in the same update does not score it again.
            if (currentGameState == GameState.OverAndOut)
                return;
            // Stays null if the winner's pad has no signed-in profile, leaving the gamertag empty
            // in the popup.
            SignedInGamer gamer = null;
            String levelWinnerGamertag = string.Empty;
            if (winningGamer == 0)
            {
                ScreenManager.Gamer1Score++;
                ScreenManager.LevelWinner = 0;
                // ActiveControllers[0] is the controlling player, matching index 0 used by
                // LoadContent.
                gamer = Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[0]];
            }
            else
            {
                ScreenManager.Gamer2Score++;  //Increment the score of gamer 2.
                ScreenManager.LevelWinner = 1;
                gamer = Gamer.SignedInGamers[(PlayerIndex)ScreenManager.ActiveControllers[1]];
            }
            gamerScores = ScreenManager.Gamer1Score + " : " + ScreenManager.Gamer2Score;  
            ScreenManager.mercuryEffectStarTrail.Trigger(triggerPosition);
            ScreenManager.MercuryParticleFired = true;
            AudioManager.PlaySound("Applause");
            // Setting OverAndOut stops movement and firing from the next update on; Update returns
            // early in this state.
            currentGameState = GameState.OverAndOut; 
            if (gamer != null)
            {
               levelWinnerGamertag = gamer.Gamertag;  //Get the gamer who won.
            }
            // currentVibration is set to zero, so later hits in this screen no longer vibrate,
            // since SetVibration uses this value.
            currentVibration = 0.0f;  //Terminate controller vibration
            resetControllerVibration(); //Reset 
            ScreenManager.PopUpInformation("Level winner: " + levelWinnerGamertag); //Display the gamer winner
        }
        #endregion

        #region SHOOT BULLET ROUTINE
        /// <summary>
        /// Fire bullet when trigger is pressed for either controller over each frame update
        /// </summary>
        /// <param name="Gamer">The tank for the gamer one or two</param>
        /// <param name="GamerBullets">List of fireballs for gamer one or two.</param>
        /// <param name="GamerAngle">Direction of the firing tank</param>
        private void ShootBullet(Sprite Gamer, ref List<Fireball> GamerBullets, float GamerAngle)
        {
            // Direction uses the tank's angle directly, the same convention Draw uses for
            // rotation, so the ball leaves the way the tank faces.
            Vector2 bulletMoveDirection = new Vector2((float)Math.Cos(GamerAngle), (float)Math.Sin(GamerAngle));
            // Only an invisible ball is reused, so at most as many balls fly at once as the list
            // holds (two per gamer).
            foreach (Fireball ball in GamerBullets)
            {
                //List of Fireballs which contain a little bit more information than the Sprite class.
                if (!ball.Visible)
                {
                    // The start point is the nozzle offset rotated by the tank angle around the
                    // tank centre, so the ball leaves from the barrel tip.
                    ball.Fire(
                        HelperClass.RotatePosDiffAroundCenter(
                        Gamer.Position,
                        ScreenManager.diffBetweenNozzleAgent,
                        GamerAngle),
                        ScreenManager.GamerShootingSpeed,
                        bulletMoveDirection);
                    // break ensures one trigger pull launches only one ball.
                    break;
                }
            }
        }
        #endregion

        #region COLLISION DETECTION GAMER ONE
        
        /// <summary>
        /// This method uses the transparent bitmap (bmp/png) and 
        /// compares the location of sprites and obstacles on the screen compared with their
        /// bounding rectangles. If the rectangles intersect, a per-pixel test
        /// is done to ascertain whether or not this bitmap sprite collides with a bitmap
        /// obstacle or the other.
        /// </summary>
        /// <param name="newPosition">The new position of the gamer, used to calculate</param>
        /// <returns>A boolean to see if potential new position of gamer is okay to go ahead.</returns>
        private bool goNoGoDecisionGamer1(Vector2 newPosition)
        {
            bool goNoGoDecision = true;  //it is safe to calculate the new position.
            // AlterEgo is a probe sprite shared by both tanks: its position is overwritten on
            // every call, so its Position only means the last candidate tested, never a tank's
            // real place.
            AlterEgo.Position = newPosition;
            Matrix alterEgoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
               Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0.0f));
            // The probe's texture size (the gamer one crosshair) sets the collision box for both
            // tanks, not the tank textures themselves.
            Rectangle alterEgoRectangle = HelperClass.CalculateBoundingRectangle(
                new Rectangle(0, 0,
                AlterEgo.mSpriteTexture.Width,
                AlterEgo.mSpriteTexture.Height),
                alterEgoTransform);
            //Test one, search for the rocks on the screen, the LHS coloum rocks;

            if (alterEgoRectangle.Intersects(Obstacle1Rectangle))
            {
                if (HelperClass.IntersectPixels(Rect1Transform, Rect.mSpriteTexture.Width,
                    Rect.mSpriteTexture.Height, rectTextureData, alterEgoTransform,
                    AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                {
                    goNoGoDecision = false;
                }
            }
            //Test second obstacle on the RHS
            else if (alterEgoRectangle.Intersects(Obstacle3Rectangle))
            {
                if (HelperClass.IntersectPixels(Rect3Transform, RectTwoCones.mSpriteTexture.Width, RectTwoCones.mSpriteTexture.Height,
                    rect2ConesTextureData, alterEgoTransform,
                    AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                {
                    goNoGoDecision = false;
                }
            }
            //Test lower middle obstacle
            else if (alterEgoRectangle.Intersects(Obstacle2Rectangle))
            {
                if (HelperClass.IntersectPixels(Rect2Transform, Rect.mSpriteTexture.Width, Rect.mSpriteTexture.Height,
                        rectTextureData, alterEgoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height,
                        GamerOneTextureData))
                {
                    goNoGoDecision = false;
                }
            }
            

            // This test runs whatever the obstacle tests decided, so a move blocked by an obstacle
            // stays blocked; it can only turn a go into a no-go.
            if (alterEgoRectangle.Intersects(GamerTwoRectangle))
            {
                // The second texture data passed is the probe's too, so the pixel test treats both
                // tanks as having the probe's shape.
                if (HelperClass.IntersectPixels(alterEgoTransform, Gamer1.mSpriteTexture.Width, 
                            Gamer1.mSpriteTexture.Height,
                            GamerOneTextureData, GamerTwoTransform, Gamer2.mSpriteTexture.Width,
                            Gamer2.mSpriteTexture.Height,
                            GamerOneTextureData))
                {
                    goNoGoDecision = false;
                }
            }
            return goNoGoDecision;
        } 

        #endregion
        #region GAMER 2 COLLISION DETECTION
        /// <summary>
        /// As above, for the second gamer.
        /// </summary>
        /// <param name="newPosition">the potential new position of the gamer</param>
        /// <returns>A boolean to see if potential new position of gamer is okay to go ahead.</returns>
        private bool goNoGoDecisionGamer2(Vector2 newPosition)
        {
            // Starts as "go"; any pixel overlap with an obstacle or the other tank flips it to
            // false.
            bool goNoGoDecision = true;
            AlterEgo.Position = newPosition;
            Matrix alterEgoTransform = Matrix.CreateTranslation(new Vector3(-alterEgoOrigin, 0.0f)) *
               Matrix.CreateTranslation(new Vector3(AlterEgo.Position, 0.0f));
            Rectangle alterEgoRectangle = HelperClass.CalculateBoundingRectangle(
                new Rectangle(0, 0, 
                AlterEgo.mSpriteTexture.Width,
                AlterEgo.mSpriteTexture.Height),
                alterEgoTransform);
            //Test one, search for the rocks on the screen, the LHS coloum rocks;

            if (alterEgoRectangle.Intersects(Obstacle1Rectangle))
            {
                if (HelperClass.IntersectPixels(Rect1Transform, Rect.mSpriteTexture.Width,
                    Rect.mSpriteTexture.Height, rectTextureData, alterEgoTransform,
                    AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                {
                    goNoGoDecision = false;
                }
            }
            //Test second obstacle on the RHS
            else if (alterEgoRectangle.Intersects(Obstacle3Rectangle))
            {
                if (HelperClass.IntersectPixels(Rect3Transform, RectTwoCones.mSpriteTexture.Width, RectTwoCones.mSpriteTexture.Height,
                    rect2ConesTextureData, alterEgoTransform,
                    AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height, GamerOneTextureData))
                {
                    goNoGoDecision = false;
                }
            }
            //Test lower middle obstacle
            else if (alterEgoRectangle.Intersects(Obstacle2Rectangle))
            {
                if (HelperClass.IntersectPixels(Rect2Transform, Rect.mSpriteTexture.Width, Rect.mSpriteTexture.Height,
                        rectTextureData, alterEgoTransform, AlterEgo.mSpriteTexture.Width, AlterEgo.mSpriteTexture.Height,
                        GamerOneTextureData))
                {
                    goNoGoDecision = false;
                }
            }

            // This compares against GamerOneRectangle as it stood at the last accepted move of
            // gamer one, because that rectangle is refreshed only when gamer one moves.
            if (alterEgoRectangle.Intersects(GamerOneRectangle))
            {
                if (HelperClass.IntersectPixels(alterEgoTransform, Gamer2.mSpriteTexture.Width,
                    Gamer2.mSpriteTexture.Height,
                    GamerOneTextureData, GamerOneTransform, Gamer1.mSpriteTexture.Width,
                    Gamer1.mSpriteTexture.Height,
                    GamerOneTextureData))
                {
                    goNoGoDecision = false;
                }
            }

            return goNoGoDecision;
        }
        #endregion
        #region Drawing content for both gamers
        /// <summary>
        /// Draws the content of gamer stats, current score, controller and background.
        /// </summary>
        /// <param name="gameTime">Framrate and clock to do all the required updates.</param>
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            SceneBackground.Draw(spriteBatch);
            foreach (Fireball ball in GamerOneBullets)
            {
                ball.Draw(spriteBatch);
            }
            // The crosshair is drawn unrotated with the tank's origin so it stays centred on the
            // tank whatever the facing.
            spriteBatch.Draw(Gamer1Crosshair.mSpriteTexture, Gamer1.Position, null,
                            Color.White, 0.0f, Gamer1Origin, 1.0f, SpriteEffects.None, 0.0f);
            spriteBatch.Draw(Gamer1.mSpriteTexture, Gamer1.Position, null, Color.White, 
                Gamer1Angle, Gamer1Origin, 1.0f, SpriteEffects.None, 0.0f);
            foreach (Fireball ball in GamerTwoBullets)
            {
                ball.Draw(spriteBatch);
            }
            spriteBatch.Draw(Gamer2Crosshair.mSpriteTexture, Gamer2.Position, null,
                            Color.White, 0.0f, Gamer2Origin, 1.0f, SpriteEffects.None, 0.0f);
            spriteBatch.Draw(Gamer2.mSpriteTexture, Gamer2.Position, null, Color.White, Gamer2Angle, Gamer2Origin, 1.0f, SpriteEffects.None, 0.0f);
            // The overlay is drawn after tanks and balls so its rocks cover them.
            LevelOverlay.Draw(spriteBatch);
            Vector2 splashbarPosition1 = new Vector2(Gamer1.Position.X - 30, Gamer1.Position.Y - 60);
            //Splash bar above each tank. (Goes up as a gamer is hit).
            spriteBatch.Draw(SplashBar.mSpriteTexture, splashbarPosition1, Color.White);
            // The fill width in pixels equals the hit level, so the bar grows one pixel per point,
            // reaching 100 pixels at game over.
            spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)splashbarPosition1.X, (int)splashbarPosition1.Y,
                Gamer1HitLevel, SplashColor.mSpriteTexture.Height), Color.White);
            Vector2 splashbarPosition2 = new Vector2(Gamer2.Position.X - 30, Gamer2.Position.Y - 60);
            spriteBatch.Draw(SplashBar.mSpriteTexture, splashbarPosition2, Color.White);
            spriteBatch.Draw(SplashColor.mSpriteTexture, new Rectangle((int)splashbarPosition2.X,
                (int)splashbarPosition2.Y, Gamer2HitLevel, SplashColor.mSpriteTexture.Height), Color.White);

            spriteBatch.DrawString(ScreenManager.Font, gamerScores, new Vector2(600, vp.TitleSafeArea.Top), Color.White); //Total score
            //Gamer 1 section
            //DisPlay the paintball counter - Gaemr 1
            CountersBackgroundGamer1.Draw(spriteBatch);
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer1.ToString(),
              Gamer1PaintBallCounterPosition, Color.White, 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f);
            //Display the paintball counter - Gamer 2
            CountersBackgroundGamer2.Draw(spriteBatch);
            spriteBatch.DrawString(spriteFont, PaintBallCountGamer2.ToString(),
              Gamer2PaintBallCounterPosition, Color.White, 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f);
            //Display the gamer players photo.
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
                this.ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }
        #endregion

        #region RESET CONTROLLER VIBRATION
        /// <summary>
        /// Reset gamepad vibration counters and indicators.
        /// </summary>
        private void resetControllerVibration()
        {
            ///2nd parameter = mLargeMotorSpeed 
            ///3rd parameter = mSmallMotorSpeed
            GamePad.SetVibration(controllingPlayer, 0.0f, 0.0f);
            // Both pads are stopped whichever one was hit, since a single flag tracks vibration
            // for both.
            GamePad.SetVibration(subordinatePlayer, 0.0f, 0.0f);
            isControllerVibrating = false;
            // 10 must match the field's initial value so every vibration lasts the same number of
            // updates.
            vibrationCounter = 10;
        }
        #endregion

        #region MOVE TO NEXT SCREEN
        /// <summary>
        /// Move on to next screen.
        /// </summary>
        private void moveOnToNextScreen()
        {
            // Stopping vibration before exit keeps pads from buzzing on the next screen.
            resetControllerVibration();
            ScreenManager.LevelEnded = true;
            ExitScreen();
        } 
        #endregion
        #endregion

        #region GAME STATE
        /// <summary>
        /// Maintain two levels of the games state, level in progress or over and out.
        /// </summary>
        enum GameState
        {
            LevelInProgress,
            OverAndOut
        } 
        #endregion
    }
}
