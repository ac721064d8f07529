/*
 * Hosts a list of game screens as an XNA drawable component, and holds game-wide settings, scores,
 * speeds and avatar animation slots as public fields. Screens join through AddScreen, which loads
 * their content once Initialize has run; screens listed before then are loaded by LoadContent.
 * Update walks the list from the last-added screen down, so the top screen takes input first and
 * marks the rest covered, while Draw goes from the first screen up. An XACT engine and five
 * particle effects are also owned here; the effects advance and render only while
 * MercuryParticleFired is set.
 */
#region Using directives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using ProjectMercury;
using ProjectMercury.Renderers;
#endregion

namespace PaintBoll2
{
    public class ScreenManager : DrawableGameComponent  
    {
        /// <summary>
        /// Built in Initialize; both banks are constructed from this engine, so it is created
        /// first.
        /// </summary>
        private AudioEngine audioEngine;
        private WaveBank waveBank;
        private SoundBank soundBank;

        private SpriteBatch spriteBatch;
        private SpriteFont font;
        /// <summary>
        /// Stretched over the whole viewport and tinted black by FadeBackBufferToBlack.
        /// </summary>
        private Texture2D blankTexture;

        /// <summary>
        /// Ordered bottom to top: the last screen added is updated first and drawn last.
        /// </summary>
        private List<GameScreen> screens = new List<GameScreen>(); 
        /// <summary>
        /// Scratch copy rebuilt each Update and consumed from its end, so screens can be added or
        /// removed during the pass without breaking the loop.
        /// </summary>
        private List<GameScreen> screensToUpdate = new List<GameScreen>();


        /// <summary>
        /// One shared pop-up reused by PopUpInformation and ClosePopUp; a new message overwrites
        /// its text instead of creating another box.
        /// </summary>
        public MessageBoxScreen informationMessageBox = new MessageBoxScreen(" ");


        /// <summary>
        /// Polled once at the start of each Update and handed to at most one screen that frame.
        /// </summary>
        private InputState input = new InputState();


        /// <summary>
        /// Set in Initialize after base.Initialize; until then AddScreen and RemoveScreen leave
        /// content loading and unloading alone.
        /// </summary>
        private bool isInitialized; 

        private bool traceEnabled;

        public bool LevelInitiated;
        public bool LevelEnded;
        public int LevelWinner;
        public int TurretBallRespawnInterval = 100;
        public SessionCustomization SessionParameters = new SessionCustomization();
        public bool IsMusicPlaying = true;
        public int BlobCount = 3;

        //persona parameters
        public int PaintBallCount = 20;
        /// <summary>
        /// Starts at 5; SetSplashIncrements replaces it with 4, 3 or 2 by chapter.
        /// </summary>
        public int SplashIncrement = 5;


        public int MaxLevels = 5;
        public ValetParkingIncGame Game;

        public GraphicsDeviceManager graphics;

        /// <summary>
        /// Capacity of two; Initialize adds two -1 entries so indexes 0 and 1 exist.
        /// </summary>
        public List<int> ActiveControllers = new List<int>(2);

        public AvatarAnimation[] IdleAnimations_ControllingPlayer = new AvatarAnimation[4];
        public AvatarAnimation[] PresetAnimations_ControllingPlayer = new AvatarAnimation[3];
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer[] CustomAnimations = new CustomAvatarAnimation.CustomAvatarAnimationPlayer[13];
        public AvatarAnimation[] IdleAnimations_SubordinatePlayer = new AvatarAnimation[4];
        public AvatarAnimation[] PresetAnimations = new AvatarAnimation[3];
        public AvatarAnimation[] IdleAnimations_Trainee1 = new AvatarAnimation[4];
        public AvatarAnimation[] PresetAnimations_Trainee1 = new AvatarAnimation[3];
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer[] CustomAnimations_Trainee1 = new CustomAvatarAnimation.CustomAvatarAnimationPlayer[2];
        public Vector2 diffBetweenNozzleAgent = new Vector2(48f, 0);
        public Vector2 diffBetweenNozzleAgentSmall = new Vector2(39f, 0);

        public Vector2 TurretBallShootingSpeed = new Vector2(950f, 950f);
        public Vector2 GamerShootingSpeed = new Vector2(1600f, 1600f);
        public Vector2 GamerMoveSpeed = new Vector2(4.5f, 4.5f);
        public Vector2 GamerMoveDirection = new Vector2(0.0f, 0.0f);
        public int BulletLife = 500;

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public SpriteFont Font
        {
            get { return font; }
        }

        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }

        /// <summary>
        /// Gates both updating and rendering of all five particle effects; while false they neither
        /// advance nor draw.
        /// </summary>
        public bool MercuryParticleFired;

        public ProjectMercury.Renderers.Renderer mercuryEffectsRenderer;
        public ProjectMercury.ParticleEffect mercuryEffect;
        public ProjectMercury.ParticleEffect mercuryEffectBlobExplosion;
        public ProjectMercury.ParticleEffect mercuryEffectMagicTrail;
        public ProjectMercury.ParticleEffect mercuryEffectStarTrail;
        public ProjectMercury.ParticleEffect mercuryEffectBeamMeUp;
        public int Gamer1Score;
        public int Gamer2Score;
        public bool UserStartedGameInTrialMode;
        public bool ThrownoutBecauseOfSignOut;
        public bool ThrownoutBecauseOfControllerDisconnect;
        public ScreenManager(Game game)
            : base(game)
        {
            
        }

        /// <summary>
        /// Calls base.Initialize first, then adds the two controller slots, marks the manager
        /// initialized and builds the XACT engine and banks. UserStartedGameInTrialMode is set when
        /// the Guide reports trial mode here and is never cleared in this class.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            ActiveControllers.Add(-1);
            ActiveControllers.Add(-1);

            isInitialized = true;

            audioEngine = new AudioEngine("Content\\Audio\\PaintBall.xgs");
            waveBank = new WaveBank(audioEngine, "Content\\Audio\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\Audio\\Sound Bank.xsb");

            if (Guide.IsTrialMode)
            {
                UserStartedGameInTrialMode = true;
            }


        }
        //set audio to true;
        void restoreSessionParameterDefaults()
        {
            SessionParameters.gameSoundsEnabled = true;
            SessionParameters.gameMusicEnabled = true;
            SessionParameters.gameVibrationEnabled = true;

        }

        /// <summary>
        /// Loads the shared font, blank texture, five particle effects and their renderer, then the
        /// content of every screen already listed; screens added later load in AddScreen.
        /// </summary>
        protected override void LoadContent()
        {
            ContentManager content = Game.Content;

            spriteBatch = new SpriteBatch(GraphicsDevice);
   
            font = content.Load<SpriteFont>("Arial");
            blankTexture = content.Load<Texture2D>("blank");

            mercuryEffectsRenderer = new SpriteBatchRenderer { GraphicsDeviceService = this.graphics };

            // The fresh instance is replaced at once by the loaded effect, which then has
            // LoadContent and Initialise run on it; the other four follow the same steps.
            mercuryEffect = new ParticleEffect();
            mercuryEffect = content.Load<ParticleEffect>("BasicExplosion");

            mercuryEffect.LoadContent(content);
            mercuryEffect.Initialise();

            mercuryEffectBlobExplosion = new ParticleEffect();
            mercuryEffectBlobExplosion = content.Load<ParticleEffect>("FlowerBloom");

            mercuryEffectBlobExplosion.LoadContent(content);
            mercuryEffectBlobExplosion.Initialise();

            mercuryEffectMagicTrail = new ParticleEffect();
            mercuryEffectMagicTrail = content.Load<ParticleEffect>("MagicTrail");
            mercuryEffectMagicTrail.LoadContent(content);
            mercuryEffectMagicTrail.Initialise();

            mercuryEffectStarTrail = new ParticleEffect();
            mercuryEffectStarTrail = content.Load<ParticleEffect>("StarTrail");
            mercuryEffectStarTrail.LoadContent(content);
            mercuryEffectStarTrail.Initialise();

            mercuryEffectBeamMeUp = new ParticleEffect();
            mercuryEffectBeamMeUp = content.Load<ParticleEffect>("BeamMeUp");

            mercuryEffectBeamMeUp.LoadContent(content);
            mercuryEffectBeamMeUp.Initialise();

            mercuryEffectsRenderer.LoadContent(content);


            foreach (GameScreen screen in screens)
            {
                screen.LoadContent();
            }
        }


        protected override void UnloadContent()
        {
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent(); 
            }
        }


        public override void Update(GameTime gameTime)
        {
            input.Update();

            screensToUpdate.Clear();

            foreach (GameScreen screen in screens)
                screensToUpdate.Add(screen);

            // True when the game window is inactive, so no screen gets input that frame, though
            // every screen still updates.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;



            // Walks from the top screen down. Example with [Background, Menu, Popup], all Active,
            // only Popup a popup: Popup updates with both flags false and takes input; Menu
            // updates with focus taken but not covered, then sets covered; Background updates with
            // both true.
            while (screensToUpdate.Count > 0)
            {
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Screens transitioning off or hidden neither take input nor cover those below
                // them.
                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);

                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }



            // All five effects advance by the frame's elapsed game time in seconds; while the flag
            // is false they are left at their last state.
            if (MercuryParticleFired)
            {
                // Calculate the number of elapsed seconds.
                float numberOfElapsedSeconds =
                    (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Update the particle manager.
                mercuryEffect.Update(numberOfElapsedSeconds);
                mercuryEffectBlobExplosion.Update(numberOfElapsedSeconds);
                mercuryEffectMagicTrail.Update(numberOfElapsedSeconds);
                mercuryEffectStarTrail.Update(numberOfElapsedSeconds);
                mercuryEffectBeamMeUp.Update(numberOfElapsedSeconds);
            }

            // This manager's own engine, whose bank plays the pop-up's "Error" cue, is updated
            // every frame as XACT asks, so finished cues are let go.
            audioEngine.Update();

            base.Update(gameTime);

            if (traceEnabled)
                TraceScreens();
        }

        void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in screens)
                screenNames.Add(screen.GetType().Name);
        }

        /// <summary>
        /// Draws in list order, so later screens draw over earlier ones; hidden screens are skipped
        /// but stay listed. Particle effects render after every screen while MercuryParticleFired
        /// is set.
        /// </summary>
        public override void Draw(GameTime gameTime) 
        {
            foreach (GameScreen screen in screens)
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;

                screen.Draw(gameTime);    
            }
            if (MercuryParticleFired)
            {
                mercuryEffectsRenderer.RenderEffect(mercuryEffect);
                mercuryEffectsRenderer.RenderEffect(mercuryEffectBlobExplosion);
                mercuryEffectsRenderer.RenderEffect(mercuryEffectStarTrail);
                mercuryEffectsRenderer.RenderEffect(mercuryEffectMagicTrail);
                mercuryEffectsRenderer.RenderEffect(mercuryEffectBeamMeUp);
            }       }

        /// <summary>
        /// Clearing IsExiting means a screen added again after exiting is not still marked as
        /// exiting; its content loads here only after Initialize. Added last, it is on top and
        /// updates first next frame.
        /// </summary>
        public void AddScreen(GameScreen screen)
        {
            screen.ScreenManager = this;
            screen.IsExiting = false;

            if (isInitialized)
            {
                screen.LoadContent();
            }

            screens.Add(screen);
            
        }
        /// <summary>
        /// Also drops the screen from screensToUpdate, so one removed during Update is not updated
        /// later in that pass; content is unloaded only after Initialize.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (isInitialized)
            {
                screen.UnloadContent();
            }

            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// The text is replaced even when the pop-up is already listed, changing the open box
        /// without a second sound; the Error cue plays only when the box is newly added and game
        /// sounds are enabled.
        /// </summary>
        public void PopUpInformation(string message)
        {

            informationMessageBox.message = message;
          
            if (!screens.Contains(informationMessageBox))
            {
                if (SessionParameters.gameSoundsEnabled == true)
                    soundBank.PlayCue("Error");
                AddScreen(informationMessageBox);
            }

        }

        public void ClosePopUp()
        {
            
            if (screens.Contains(informationMessageBox))
                RemoveScreen(informationMessageBox);
        }


        /// <summary>
        /// Draws a black rectangle over the whole viewport in its own sprite batch; higher alpha
        /// darkens more. The int is cast to byte, so 256 becomes 0 and 300 becomes 44.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();
            spriteBatch.Draw(blankTexture,
                             new Rectangle(0, 0, viewport.Width, viewport.Height),
                             new Color((byte)0, (byte)0, (byte)0, (byte)alpha));
            spriteBatch.End();
        }

        /// <summary>
        /// Chapters 1–3 give 4, 4–6 give 3, and 7, 8 and any other number, zero or negative
        /// included, give 2. Example: chapter 5 gives 3; chapter 12 gives 2.
        /// </summary>
        public void SetSplashIncrements(int chapterNumber)
        {
            switch (chapterNumber)
            {
                case 1:
                case 2:
                case 3:
                    SplashIncrement = 4;
                    break;
                case 4:
                case 5:
                case 6:
                    SplashIncrement = 3;
                    break;
                case 7:
                case 8:
                    SplashIncrement = 2;
                    break;
                default:
                    SplashIncrement = 2;
                    break;

            }
        }
    }
}
