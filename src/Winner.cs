/*
 * Runs the screen shown between levels and at the end of the game. It draws a lit 3D scene with
 * both players' avatars, a particle effect and a row of winner pictures, one slot per finished
 * level. LoadContent must run first, because it builds the lighting scene, the particle effect,
 * the shared avatar animations and the wave pose that the avatar callbacks read. Each active
 * Update checks sign-in and controllers, then loads the avatars one per frame until both exist.
 * After that it reads the LevelInitiated and LevelEnded flags on the screen manager to choose a
 * state, and counts frames down until it adds the next level's screens. The screen manager carries
 * the state shared with the level screens: the animation arrays, LevelWinner, both scores and
 * those flags.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Shadows;
using ProjectMercury.Renderers;
using ProjectMercury;

namespace PaintBoll2
{
    /// <summary>
    /// This is the screen that is shown when the game has been won
    /// </summary>
    class Winner : GameScreen
    {
        private MessageBoxScreen messageToPopUp = new MessageBoxScreen(" ");

        private const int ENDOFLEVEL = 85; //Time taken to play the End of Level Animation
        private const int TRAINER1_BEGINSTEPS = 4;  //Time taken to play the Trainer 1 Buttons in warm up stage
        private const int TRAINER1_ENDSTEPS = 7;  //Time taken to play the Trainer 1 Buttons in warm up stage
        private const int TRAINER2_BEGINSTEPS = 7;  //Time taken to play the Trainer 2 Buttons in warm up stage
        private const int TRAINER2_ENDSTEPS = 11;  //Time taken to play the Trainer 2 Buttons in warm up stage
        private const int TRAINER3_BEGINSTEPS = 11;  //Time taken to play the Trainer 3 Buttons in warm up stage
        private const int TRAINER3_ENDSTEPS = 17;  //Time taken to play the Trainer 3 Buttons in warm up stage
        private const int TRAINER4_BEGINSTEPS = 4;  //Time taken to play the Trainer 4 Buttons in warm up stage
        private const int TRAINER4_ENDSTEPS = 14;  //Time taken to play the Trainer 4 Buttons in warm up stage

        /// <summary>
        /// Frames left to show the advice bubble. updateAdvice sets it to 240, and each active
        /// Update lowers it by one while it is above zero, so it rests at zero.
        /// </summary>
        private int _showBubbleCounter;
        private int _currentWarmUpStepBeingShown;
        /// <summary>
        /// Frame countdown to the next particle burst. Starting at 10 puts the first burst on the
        /// tenth end-of-game frame; after that triggerVictoryCelebrations resets it to 65.
        /// </summary>
        private int _triggerNow = 10;
        /// <summary>
        /// Active frames spent in a start, end-of-level or end-of-game state before the next
        /// level's screens are added. It starts at 350, and Update resets it to 350 or 200 each
        /// time it reaches zero.
        /// </summary>
        private int _holdVictoryCelebrations = 350;

        /// <summary>
        /// Set in LoadContent from the title-safe area: 92 pixels in from the left edge and 115 in
        /// from the right edge, both 5 pixels below the top.
        /// </summary>
        private Vector2 trainee1ScorePosition;
        private Vector2 trainee2ScorePosition;
        /// <summary>
        /// Uniform scale for both avatar world matrices. It is applied before the translation, so
        /// the translation offsets are in world units and are not scaled.
        /// </summary>
        private const float avatarScale = 150.0f;
        private const string userPreferencesFile = "UserPreferences.xml";

        //Lighting System Instances
        LightingSystemManager lightingSystemManager;
        /// <summary>
        /// Created in LoadContent with the default managers. The frame buffers and both avatar
        /// renderers are handed to its resource manager.
        /// </summary>
        SceneInterface sceneInterface;
        SceneState sceneState;
        SceneEnvironment environment;
        LightingSystemPreferences preferences;
        LightingSystemEditor editor;
        FrameBuffers frameBuffers;

        //Specific Resources for the Lighting System
        Model scene;
        /// <summary>
        /// Set to a one-tenth scale in LoadContent before the scene model is submitted.
        /// </summary>
        Matrix sceneWorld = Matrix.Identity;
        Matrix view = Matrix.Identity;
        Matrix projection = Matrix.Identity;
        /// <summary>
        /// LoadContent sets this to High, so the Medium and Low preference branches there are
        /// skipped, and both code-enabled light groups end up switched on.
        /// </summary>
        DetailPreference renderingQuality;
        SpriteBatch spriteBatch;

        int winner;
        /// <summary>
        /// Count of finished levels. It is 0 from the default constructor and 2 from the bool
        /// constructor, and it goes up by one on each LevelEnded. It picks both the winner-picture
        /// slot and the next level to add.
        /// </summary>
        int previousLevel=0;
        int CurrentLevel = 1;

        //Special Effects
        private SpriteFont spriteFont;
        private SpriteFont infoFont;
        /// <summary>
        /// Eight winner-picture slots, one per level. assignWinnerPictures fills their textures as
        /// levels finish, and Draw skips any slot whose texture is still null.
        /// </summary>
        private Sprite Level1WinnerPix = new Sprite();
        private Sprite Level2WinnerPix = new Sprite();
        private Sprite Level3WinnerPix = new Sprite();
        private Sprite Level4WinnerPix = new Sprite();
        private Sprite Level5WinnerPix = new Sprite();
        private Sprite Level6WinnerPix = new Sprite();
        private Sprite Level7WinnerPix = new Sprite();
        private Sprite Level8WinnerPix = new Sprite();

        /// <summary>
        /// Screen destinations for the eight slots, each 58 by 40 pixels. They step left to right
        /// across the screen, with the y position creeping down slightly from 184 to 193.
        /// </summary>
        Rectangle Level1WinnerPixRect = new Rectangle(174,184,58,40);
        Rectangle Level2WinnerPixRect = new Rectangle(286, 186, 58, 40);
        Rectangle Level3WinnerPixRect = new Rectangle(400, 187, 58, 40);
        Rectangle Level4WinnerPixRect = new Rectangle(508, 187, 58, 40);
        Rectangle Level5WinnerPixRect = new Rectangle(612, 190, 58, 40);
        Rectangle Level6WinnerPixRect = new Rectangle(715, 190, 58, 40);
        Rectangle Level7WinnerPixRect = new Rectangle(812, 192, 58, 40);
        Rectangle Level8WinnerPixRect = new Rectangle(906, 193, 58, 40);

        /// <summary>
        /// Built once from each gamer's profile picture at half scale. assignWinnerPictures copies
        /// their textures into the level slots.
        /// </summary>
        private Sprite Gamer1Thumbnail;
        private Sprite Gamer2Thumbnail;

        /// <summary>
        /// Empty until player one's picture is loaded, which sets it to a 100 by 100 square at
        /// (100, 100).
        /// </summary>
        Rectangle gamer1ThumbnailRectangle = Rectangle.Empty;
        Rectangle gamer2ThumbnailRectangle = Rectangle.Empty;
        private List<int> _listOfWarmUpSteps = new List<int>();
        /// <summary>
        /// Filled in LoadContent with 22 screen positions. triggerVictoryCelebrations picks one at
        /// random for each burst, so the same spot can repeat.
        /// </summary>
        private List<Vector2> _listOfEffectTriggerPositions = new List<Vector2>();

        /// <summary>
        /// Viewport captured once in LoadContent and used for the score positions.
        /// </summary>
        Viewport vp;
        Avatar avatarControllingPlayer_Sunburn;
        Avatar avatarSubordinatePlayer_Sunburn;
        Avatar avatarTrainer_Sunburn;
        AvatarDescription avatarDescription_ControllingPlayer;
        AvatarRenderer avatarRenderer_ControllingPlayer;
        AvatarDescription avatarDescription_SubordinatePlayer;
        AvatarRenderer avatarRenderer_SubordinatePlayer;
        AvatarAnimation waveAnimation;
        /// <summary>
        /// Set only when the end-of-game state runs. It gates both the particle update in Update
        /// and the particle rendering in Draw, so no particles appear after a single level ends.
        /// </summary>
        bool MercuryParticleFired = false;
        /// <summary>
        /// Guards the avatar callbacks. A request is started on every frame until the renderer
        /// exists, so more than one callback can finish, and only the first one builds the avatar.
        /// </summary>
        bool Gamer1AvatarHasSpawned = false;
        bool Gamer2AvatarHasSpawned = false;
        ContentManager content;
        Sprite ControllerButtons;
        Renderer myRenderer;
        ParticleEffect myEffect;
        /// <summary>
        /// Index of the idle animation picked at random, always 0 to 2.
        /// </summary>
        AnimationType currentType_ControllingPlayer;
        IList<Matrix> currentBoneTransforms_ControllingPlayer;
        AnimationType currentType_SubordinatePlayer;
        IList<Matrix> currentBoneTransforms_SubordinatePlayer;
        /// <summary>
        /// World placement for each avatar, built in LoadContent and copied onto the avatar when it
        /// spawns.
        /// </summary>
        Matrix world_ControllingPlayer = Matrix.Identity;
        Matrix world_SubordinatePlayer = Matrix.Identity;
        private string TraineeAdvice = string.Empty;
        private float warmUpButtonScaling = 1.0f;

        /// <summary>
        /// Last and current pad states for each player. They shift along on every active Update
        /// before the connection checks read the current state.
        /// </summary>
        GamePadState currentGamePadState_Player1;
        GamePadState lastGamePadState_Player1;
        PlayerIndex controllingPlayer;

        GamePadState currentGamePadState_Player2;
        GamePadState lastGamePadState_Player2;
        /// <summary>
        /// Defaults to pad two, but LoadContent overwrites it with the second entry of the screen
        /// manager's active controllers.
        /// </summary>
        PlayerIndex subordinatePlayer = PlayerIndex.Two;
        Random random = new Random();
        List<int> listOfAssignedTasks = new List<int>();

        private GameState currentGameState;

        /// <summary>
        /// The first mouse sample is skipped because the cursor has not been centred yet, so its
        /// offset from the centre would be an arbitrary jump.
        /// </summary>
        private bool firstMouseSample = true;
        /// <summary>
        /// Camera state changed by ProcessCameraInput. In viewRotation, X is yaw and Y is pitch;
        /// both are fed as radians to CreateFromYawPitchRoll.
        /// </summary>
        Vector3 viewPosition = new Vector3(352f, 280f, 300f);
        Vector3 viewRotation = new Vector3(16.5f, .15f, 0f);

        bool isGamePaused;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Winner()
        {
            // Half-second transitions each way. previousLevel stays 0, so the first
            // proceedToTheNextLevel call adds Level1 with chapter 1 information.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Starts previousLevel at 2, so the first proceedToTheNextLevel call adds Level3 with
        /// chapter 3 information, and the next LevelEnded fills the slot for level 3.
        /// </summary>
        public Winner(bool comingOffPurchaseScreen)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            this.previousLevel = 2;
        }

        /// <summary>
        /// Responds to user input, checking for controller buttons pressed
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Every call needs an input state; a null one stops here with an exception.
            if (input == null)
                throw new ArgumentNullException("input");

            // The flag is cleared on every input pass and set again only on a frame where pause is
            // requested. Update reads it while the screen is inactive.
            isGamePaused = false;

            if (input.PauseGame)
            {
                isGamePaused = true;
                // The pause menu goes on top of this screen, which then reports itself as inactive
                // in Update.
                ScreenManager.AddScreen(new PauseMenu());
            }
        }


        /// <summary>
        /// Initialisaiton of the lighting system, supporting graphics
        /// and the elements in the scene.
        /// </summary>
        public override void LoadContent()
        {
            //Get information from the game visuals
            spriteBatch = ScreenManager.SpriteBatch;

            // The content manager is created only once, rooted at "Content". A repeated
            // LoadContent reuses it, and UnloadContent unloads it only while the screen is
            // exiting.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            //Initialise the special effects
            spriteFont = content.Load<SpriteFont>("Arial");
            infoFont = content.Load<SpriteFont>("Andy");

            // The particle renderer draws through the screen manager's graphics device service;
            // its content is loaded later, once the lighting system is set up.
            myRenderer = new SpriteBatchRenderer { GraphicsDeviceService = ScreenManager.graphics };

            // This empty effect is replaced by the loaded FlowerBloom effect further down, so the
            // field is never null after LoadContent.
            myEffect = new ParticleEffect();


            //Initialise the Lighting System
            sceneState = new SceneState();
            // Scene interface bound to the shared graphics device. Every object, light and avatar
            // manager used below comes from it.
            sceneInterface = new SceneInterface(ScreenManager.graphics);
            sceneInterface.CreateDefaultManagers(false); //<- This handles updating the managers in the Update(..) method!

            // Quality is fixed to High, so every preference below stays at High detail, full
            // shadow quality and anisotropic sampling.
            renderingQuality = DetailPreference.High;
            preferences = new LightingSystemPreferences();

            preferences.EffectDetail = DetailPreference.High; 
            preferences.ShadowDetail = DetailPreference.High;
            preferences.ShadowQuality = 1.0f;
            preferences.TextureSampling = SamplingPreference.Anisotropic;

            // Medium would only lower shadow detail. Low would turn effects off, lower shadows,
            // set shadow quality to 0.7 and switch to trilinear sampling.
            if (renderingQuality == DetailPreference.Medium)
            {
                preferences.ShadowDetail = DetailPreference.Medium;
            }

            else if (renderingQuality == DetailPreference.Low)
            {
                preferences.EffectDetail = DetailPreference.Off;
                preferences.ShadowDetail = DetailPreference.Low;
                preferences.ShadowQuality = 0.7f;
                preferences.TextureSampling = SamplingPreference.Trilinear;
            }

            //Load Camera Matrices
            view = GetViewMatrix();

            //information for special frame buffer settings
            frameBuffers = new FrameBuffers(ScreenManager.graphics,
                               DetailPreference.High,
                               DetailPreference.Medium);

            // The resource manager takes ownership of the frame buffers, so they are managed
            // together with the rest of the scene.
            sceneInterface.ResourceManager.AssignOwnership(frameBuffers);

            //Load in scene model and verify models present in scene.
            scene = content.Load<Model>("Models/scene");

            //Build and submit world matrix for scene
            sceneWorld = Matrix.CreateScale(0.1f);

            // Each mesh of the scene model is submitted as a static object at one-tenth scale that
            // is both drawn and casts shadows. This must come before Optimize so the optimisation
            // covers them.
            sceneInterface.ObjectManager.SubmitStaticSceneObjectPerMesh(scene,
                sceneWorld, ObjectVisibility.RenderedAndCastShadows);

            //Instruct the scene manager to optimize for efficient space occupation
            //and best future run-time performance.
            sceneInterface.ObjectManager.Optimize();

            // Lights come from the lighting editor's scene file. Groups whose names match the two
            // strings below are switched on or off here according to renderingQuality.
            Scene lightingData = content.Load<Scene>("Lights/Lights");
            foreach (var t in lightingData.LightGroups)
            {
                // The High group is enabled only at High quality; each of its lights is flagged as
                // controlled from code.
                if (t.Name == "High [enabled in code]")
                {
                    foreach (var l in t.Lights)
                    {
                        l.Enabled = renderingQuality == DetailPreference.High;

                        //IEditorObject to GameScreen
                        if (l != null) 
                        {
                            ((IEditorObject)l).AffectedInCode = true; 
                        }
                    }
                }

                // The Medium group is enabled at Medium or High quality.
                if (t.Name == "Medium [enabled in code]")
                {
                    foreach (var l in t.Lights)
                    {
                        l.Enabled = renderingQuality == DetailPreference.Medium ||
                                    renderingQuality == DetailPreference.High;

                        //IEditorObject to GameScreen
                        if (l != null) 
                        {
                            ((IEditorObject)l).AffectedInCode = true; 
                        } 
                    }
                }
            }

            // The lights are submitted only after their Enabled flags are set, so the manager
            // receives the final on or off state.
            sceneInterface.LightManager.Submit(lightingData);

            //Apply static lighting for lights that will remain untouched for this scene
            sceneInterface.LightManager.SubmitStaticAmbientLight(new Vector3(0.27f, 0.29f, 0.46f), 0.75f);

            // Warm key light with a 3000-unit radius that shadows all objects, submitted at every
            // quality level.
            sceneInterface.LightManager.SubmitStaticPointLight(new Vector3(0.95f, 0.69f, 0.39f),
                                                                    new Vector3(530.96f, 146.2f, 716.59f),
                                                                    0.8f,
                                                                    3000.0f, false, 1.0f, ShadowType.AllObjects,
                                                                    0.7f, 0.6f, 0.2f, null);
            //High or Medium
            if (renderingQuality == DetailPreference.Medium || renderingQuality == DetailPreference.High)
            {
                // Six fill lights with a 500-unit radius and no shadows. They sit at corners and
                // mid-edges of the scene and are added only at Medium or High quality.
                sceneInterface.LightManager.SubmitStaticPointLight(new Vector3(0.95f, 0.69f, 0.39f),
                                                                    new Vector3(1001.7f, 95.1f, 573.4f),
                                                                    0.4f,
                                                                    500.0f, false, 1.0f, ShadowType.None,
                                                                    0f, 0f, 0f, null);

                sceneInterface.LightManager.SubmitStaticPointLight(new Vector3(0.95f, 0.69f, 0.39f),
                                                                    new Vector3(1001.7f, 95.1f, 844.8f),
                                                                    0.4f,
                                                                    500.0f, false, 1.0f, ShadowType.None,
                                                                    0f, 0f, 0f, null);

                sceneInterface.LightManager.SubmitStaticPointLight(new Vector3(0.95f, 0.69f, 0.39f),
                                                                    new Vector3(81.0f, 95.1f, 847.6f),
                                                                    0.4f,
                                                                    500.0f, false, 1.0f, ShadowType.None,
                                                                    0f, 0f, 0f, null);

                sceneInterface.LightManager.SubmitStaticPointLight(new Vector3(0.95f, 0.69f, 0.39f),
                                                                    new Vector3(81.0f, 95.1f, 574.3f),
                                                                    0.4f,
                                                                    500.0f, false, 1.0f, ShadowType.None,
                                                                    0f, 0f, 0f, null);

                sceneInterface.LightManager.SubmitStaticPointLight(new Vector3(0.95f, 0.69f, 0.39f),
                                                                    new Vector3(530.9f, 95.1f, 378.6f),
                                                                    0.4f,
                                                                    500.0f, false, 1.0f, ShadowType.None,
                                                                    0f, 0f, 0f, null);
                sceneInterface.LightManager.SubmitStaticPointLight(new Vector3(0.95f, 0.69f, 0.39f),
                                                                    new Vector3(530.9f, 95.1f, 1043.6f),
                                                                    0.4f,
                                                                    500.0f, false, 1.0f, ShadowType.None,
                                                                    0f, 0f, 0f, null);
            }

            //Load in environment
            environment = content.Load<SceneEnvironment>("Environment/Environment");


            //Apply preferences to system
            sceneInterface.ApplyPreferences(preferences);


            // Load and appply special effect after lighting system has been initialised
            myEffect = content.Load<ParticleEffect>("FlowerBloom");
            // The effect loads its own content and is initialised before the renderer loads, and
            // this happens after the lighting setup so both share the same device state.
            myEffect.LoadContent(content);
            myEffect.Initialise();
            myRenderer.LoadContent(content);

            // One idle animation per index, casting the index to a preset, so slot s plays preset
            // s. The same loop fills the subordinate player's array, which must be at least as
            // long.
            for (int s = 0; s < ScreenManager.IdleAnimations_ControllingPlayer.Length; s++)
            {
                ScreenManager.IdleAnimations_ControllingPlayer[s] = new AvatarAnimation((AvatarAnimationPreset)s);
                    ScreenManager.IdleAnimations_SubordinatePlayer[s] = new AvatarAnimation((AvatarAnimationPreset)s);
            }

            // Preset slot 0 is Celebrate, 1 is Wave and 2 is Clap. The start-of-level state plays
            // slot 1, and the end states play slot 2 for the player who did not win.
            this.ScreenManager.PresetAnimations_ControllingPlayer[0] = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
            this.ScreenManager.PresetAnimations_ControllingPlayer[1] = new AvatarAnimation(AvatarAnimationPreset.Wave);
            this.ScreenManager.PresetAnimations_ControllingPlayer[2] = new AvatarAnimation(AvatarAnimationPreset.Clap);
            this.ScreenManager.PresetAnimations[0] = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
            this.ScreenManager.PresetAnimations[1] = new AvatarAnimation(AvatarAnimationPreset.Wave);
            this.ScreenManager.PresetAnimations[2] = new AvatarAnimation(AvatarAnimationPreset.Clap);
            // Picks one of the first three idle animations and rewinds it.
            this.PlayRandomIdle_ControllingPlayer();
            // Its bone transforms give each avatar its first pose when the avatar callbacks run,
            // so it must exist before any avatar is requested.
            this.waveAnimation = new AvatarAnimation(AvatarAnimationPreset.Wave);

            // XNA multiplies row vectors, so the rotation is applied after the translation and
            // swings it around the origin. A -90 degree turn about Y maps (x, y, z) to (-z, y, x):
            // (200, -15, 35) lands at (-35, -15, 200), and the subordinate's (-120, -15, 35) lands
            // at (-35, -15, -120).
            this.world_ControllingPlayer = Matrix.CreateScale(avatarScale) *
                                                          Matrix.CreateTranslation(new Vector3(200.0f * 1.0f, -15.0f, 35.0f)) * Matrix.CreateRotationY(MathHelper.ToRadians(-90.0f));
            this.world_SubordinatePlayer = Matrix.CreateScale(avatarScale) *
                                                          Matrix.CreateTranslation(new Vector3(-120.0f * 1.0f, -15.0f, 35.0f)) * Matrix.CreateRotationY(MathHelper.ToRadians(-90.0f));

            //Initialise the viewport and the controller buttons for the tutorial
            vp = ScreenManager.graphics.GraphicsDevice.Viewport;

            // Sprite of controller buttons, loaded at full scale.
            ControllerButtons = new Sprite();
            ControllerButtons.Scale = 1f;
            ControllerButtons.LoadContent(content, "ControllerButtons");


            // 70-degree vertical field of view using the viewport's aspect ratio. Geometry nearer
            // than 100 or farther than 1200 units is clipped.
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(70.0f), ScreenManager.graphics.GraphicsDevice.Viewport.AspectRatio, 100f, 1200f);

            // The first two active controllers become the two players. Their pads and signed-in
            // gamers are what Update checks each frame.
            controllingPlayer = (PlayerIndex)ScreenManager.ActiveControllers[0];
            subordinatePlayer = (PlayerIndex)ScreenManager.ActiveControllers[1];

            // Score positions stay inside the title-safe area so they are not cut off on screens
            // that trim the edges.
            trainee1ScorePosition = new Vector2(vp.TitleSafeArea.Left + 92, vp.TitleSafeArea.Top + 5);
            trainee2ScorePosition = new Vector2(vp.TitleSafeArea.Right - 115, vp.TitleSafeArea.Top + 5);

            //Formation of Special Effect Trigger Positions
            this._listOfEffectTriggerPositions.Add(new Vector2(100f, 100f));
            this._listOfEffectTriggerPositions.Add(new Vector2(150f, 150f));
            this._listOfEffectTriggerPositions.Add(new Vector2(200f, 200f));
            this._listOfEffectTriggerPositions.Add(new Vector2(1200f, 700f));
            this._listOfEffectTriggerPositions.Add(new Vector2(1100f, 600f));
            this._listOfEffectTriggerPositions.Add(new Vector2(700f, 200f));
            this._listOfEffectTriggerPositions.Add(new Vector2(1000f, 500f));
            this._listOfEffectTriggerPositions.Add(new Vector2(100f, 700f));
            this._listOfEffectTriggerPositions.Add(new Vector2(250f, 600f));
            this._listOfEffectTriggerPositions.Add(new Vector2(500f, 500f));
            this._listOfEffectTriggerPositions.Add(new Vector2(1200f, 50f));
            this._listOfEffectTriggerPositions.Add(new Vector2(1150f, 100f));
            this._listOfEffectTriggerPositions.Add(new Vector2(1000f, 330f));
            this._listOfEffectTriggerPositions.Add(new Vector2(400f, 550f));
            this._listOfEffectTriggerPositions.Add(new Vector2(200f, 450f));
            this._listOfEffectTriggerPositions.Add(new Vector2(250f, 250f));
            this._listOfEffectTriggerPositions.Add(new Vector2(1250f, 750f));
            this._listOfEffectTriggerPositions.Add(new Vector2(1150f, 650f));
            this._listOfEffectTriggerPositions.Add(new Vector2(750f, 250f));
            this._listOfEffectTriggerPositions.Add(new Vector2(1050f, 550f));
            this._listOfEffectTriggerPositions.Add(new Vector2(150f, 750f));
            this._listOfEffectTriggerPositions.Add(new Vector2(250f, 650f));

        }

        /// <summary>
        /// Loads player one's avatar
        /// </summary>
        /// <param name="result">Result that indicates whether control players avatar has been spawned</param>
        private void LoadAvatar1Description(IAsyncResult result)
        {
            // A later completion after the avatar already exists is ignored, so only one avatar is
            // ever submitted for this player.
            if (Gamer1AvatarHasSpawned)
            {
                return;
            }

            // If the gamer's avatar description is not valid, a random avatar is used instead, so
            // the player always gets a body.
            avatarDescription_ControllingPlayer = AvatarDescription.EndGetFromGamer(result);
            if (avatarDescription_ControllingPlayer.IsValid)
            {
                avatarRenderer_ControllingPlayer = new AvatarRenderer(avatarDescription_ControllingPlayer, false);
            }
            else
            {
                avatarDescription_ControllingPlayer = AvatarDescription.CreateRandom();
                avatarRenderer_ControllingPlayer = new AvatarRenderer(avatarDescription_ControllingPlayer, false);
            }

            // The resource manager takes ownership of the renderer.
            sceneInterface.ResourceManager.AssignOwnership(avatarRenderer_ControllingPlayer);

            avatarControllingPlayer_Sunburn = new Avatar(avatarRenderer_ControllingPlayer, avatarDescription_ControllingPlayer);
            avatarControllingPlayer_Sunburn.Visibility = ObjectVisibility.RenderedAndCastShadows;
            // Starts in the wave animation's current pose until Update assigns state-driven bones.
            avatarControllingPlayer_Sunburn.SkinBones = waveAnimation.BoneTransforms;
            avatarControllingPlayer_Sunburn.World = this.world_ControllingPlayer;
            avatarControllingPlayer_Sunburn.ObjectType = ObjectType.Dynamic;
            // Once submitted, the renderer field is no longer null, so Update stops calling
            // TryToLoadPlayer1Avatar and moves on to player two.
            sceneInterface.AvatarManager.Submit(avatarControllingPlayer_Sunburn);
            Gamer1AvatarHasSpawned = true;
        }

        /// <summary>
        /// Tries to load the first player's avatar using the Gamer Services namespace
        /// </summary>
        private void TryToLoadPlayer1Avatar()
        {
            // Null when nobody is signed in on this pad. Nothing happens then, and Update tries
            // again on the next frame.
            var gamer_Controlling = Gamer.SignedInGamers[this.controllingPlayer];
            if (gamer_Controlling != null)
            {
                // Starts an asynchronous avatar request; LoadAvatar1Description finishes it. This
                // runs on each call until the renderer exists.
                AvatarDescription.BeginGetFromGamer(gamer_Controlling, LoadAvatar1Description, null);
                // The picture is taken once; later frames only wait for the avatar.
                if (Gamer1Thumbnail != null)
                    return;
                // The profile picture is read into a texture, and the using block closes the
                // stream once the texture is built.
                GamerProfile profile_player1 = gamer_Controlling.GetProfile();
                Gamer1Thumbnail = new Sprite();
                Gamer1Thumbnail.Scale = 0.5f;
                using (System.IO.Stream picture = profile_player1.GetGamerPicture())
                    Gamer1Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);
                // Player one's picture area is set here.
                gamer1ThumbnailRectangle = new Rectangle(100, 100, 100, 100);
            }
        }

        /// <summary>
        /// Loads player two's avatar
        /// </summary>
        /// <param name="result">Result that indicates whether subordinate players avatar has been spawned</param>
        private void LoadAvatar2Description(IAsyncResult result)
        {
            // As with player one, only the first completion builds and submits the avatar.
            if (Gamer2AvatarHasSpawned)
            {
                return;
            }

            // An invalid description falls back to a random avatar.
            avatarDescription_SubordinatePlayer = AvatarDescription.EndGetFromGamer(result);
            if (avatarDescription_SubordinatePlayer.IsValid)
            {
                avatarRenderer_SubordinatePlayer = new AvatarRenderer(avatarDescription_SubordinatePlayer, false);
            }
            else
            {
                avatarDescription_SubordinatePlayer = AvatarDescription.CreateRandom();
                avatarRenderer_SubordinatePlayer = new AvatarRenderer(avatarDescription_SubordinatePlayer, false);
            }

            sceneInterface.ResourceManager.AssignOwnership(avatarRenderer_SubordinatePlayer);

            avatarSubordinatePlayer_Sunburn = new Avatar(avatarRenderer_SubordinatePlayer, avatarDescription_SubordinatePlayer);
            avatarSubordinatePlayer_Sunburn.Visibility = ObjectVisibility.RenderedAndCastShadows;
            // Starts in the wave pose at its own world placement, then is submitted so Update can
            // move on to the scene update.
            avatarSubordinatePlayer_Sunburn.SkinBones = waveAnimation.BoneTransforms;
            avatarSubordinatePlayer_Sunburn.World = this.world_SubordinatePlayer;
            sceneInterface.AvatarManager.Submit(avatarSubordinatePlayer_Sunburn);
            Gamer2AvatarHasSpawned = true;
        }

        /// <summary>
        /// Tries to load the second player's avatar using the Gamer Services namespace
        /// </summary>
        private void TryToLoadPlayer2Avatar()
        {
            // Null when nobody is signed in on the second pad, in which case Update retries next
            // frame.
            var gamer_Subordinate = Gamer.SignedInGamers[this.subordinatePlayer];
            if (gamer_Subordinate != null)
            {
                // Requests the avatar on each call until the renderer exists.
                AvatarDescription.BeginGetFromGamer(gamer_Subordinate, LoadAvatar2Description, null);
                // The picture is built only once, on the first call that finds a signed-in gamer.
                if (Gamer2Thumbnail != null)
                    return;
                GamerProfile profile_player2 = gamer_Subordinate.GetProfile();
                Gamer2Thumbnail = new Sprite();
                Gamer2Thumbnail.Scale = 0.5f;
                // The stream is closed once the texture has been created from it.
                using (System.IO.Stream picture = profile_player2.GetGamerPicture())
                    Gamer2Thumbnail.mSpriteTexture = Texture2D.FromStream(ScreenManager.graphics.GraphicsDevice, picture);

            }
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // The hub calls this itself at the end of a hold and stays to draw again after the
            // chapter, so its content goes only when it leaves the screen manager.
            if (IsExiting)
                content.Unload();
        }

        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // The base update runs the transition and sets IsActive before anything below reads
            // it.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // While another screen has focus, no polling, scene update or state logic runs.
            if (IsActive == false)
            {
                if (isGamePaused)
                {
                    return;
                }
            }

            else if (IsActive)
            {
                // Shifting current to last before reading keeps one frame of history per player.
                lastGamePadState_Player1 = currentGamePadState_Player1;
                currentGamePadState_Player1 = GamePad.GetState(controllingPlayer);

                lastGamePadState_Player2 = currentGamePadState_Player2;
                currentGamePadState_Player2 = GamePad.GetState(subordinatePlayer);

                //Check that the gamer has not been signed out - this is expected on 360's
                var gamer_Controlling = Gamer.SignedInGamers[this.controllingPlayer];
                // A signed-out first player ends the session. The flag on the screen manager is
                // set and the main menu is loaded, and return skips the rest of the frame.
                if (gamer_Controlling == null)
                {
                    //Ooops, the gamer is signed out. Let's quit to the main menu
                    currentGameState = GameState.EndOfLevel;
                    UnloadContent();
                    ScreenManager.ThrownoutBecauseOfSignOut = true;
                    LoadingScreen.Load(ScreenManager, false, new MainMenu());
                    return;
                }
                else
                {
                    //Check if the gamers Controller has been disconnected
                    if (!currentGamePadState_Player1.IsConnected)
                    {
                        //The gamers Controlling Player's controller has been disconnected
                        //Pause the game
                        this.isGamePaused = true;
                        // A disconnected pad pauses the game and raises the disconnect flag. The
                        // pause menu then takes focus, so later frames stop at the inactive check.
                        ScreenManager.ThrownoutBecauseOfControllerDisconnect = true;
                        ScreenManager.AddScreen(new PauseMenu());
                        return;
                    }
                }

                //Check if there is a signed in gamer for the subordinate player
                var gamer_Subordinate = Gamer.SignedInGamers[this.subordinatePlayer];

                // The same sign-out handling applies to the second player.
                if (gamer_Subordinate == null)
                {
                    //Ooops, the gamer is signed out. Let's quit to the main menu
                    this.currentGameState = GameState.EndOfLevel;
                    UnloadContent();
                    ScreenManager.ThrownoutBecauseOfSignOut = true;
                    LoadingScreen.Load(ScreenManager, false, new MainMenu());
                    return;
                }
                else
                {
                    //Check if the gamers Controller has been disconnected
                    if (!currentGamePadState_Player2.IsConnected)
                    {
                        //The gamers Subordinate Player's controller has been disconnected
                        //Pause the game
                        this.isGamePaused = true;
                        // The same disconnect handling applies to the second player's pad.
                        ScreenManager.ThrownoutBecauseOfControllerDisconnect = true;
                        ScreenManager.AddScreen(new PauseMenu());
                        return;
                    }
                }

                // Avatars load one per frame, player one first. Until both renderers exist, the
                // scene update and state logic do not run, so the animation methods below can rely
                // on both avatars.
                if (avatarRenderer_ControllingPlayer == null)
                {
                    TryToLoadPlayer1Avatar();
                    return;
                }

                if (avatarRenderer_SubordinatePlayer == null)
                {
                    TryToLoadPlayer2Avatar();
                    return;
                }

                //Update the lighting system
                sceneInterface.Update(gameTime);

                // A level screen raised this flag. It is consumed here, the wave animation is
                // rewound and the start-of-level state begins, and return skips the rest of this
                // frame.
                if (ScreenManager.LevelInitiated)
                {
                    this.ScreenManager.LevelInitiated = false;
                    this.ScreenManager.PresetAnimations[1].CurrentPosition = TimeSpan.Zero;
                    this.currentGameState = GameState.StartOfLevel;
                    return;
                }

                // Consumed once per finished level. previousLevel goes up first, so the winner
                // picture lands in the slot for the level just played: 0 becomes 1 after level
                // one.
                if (ScreenManager.LevelEnded)
                {
                    this.ScreenManager.LevelEnded = false;
                    AudioManager.PlaySound("Applause");

                    previousLevel++;
                    // Must run after the increment, because the slot is chosen from the new
                    // previousLevel.
                    assignWinnerPictures();

                    // Below eight the end-of-level state starts. At eight, after the last level,
                    // fireworks play and the end-of-game state starts. Both branches rewind the
                    // custom and clap animations so they play from the start.
                    if (previousLevel < 8)
                    {
                        //Reset the winning animations
                        this.ScreenManager.CustomAnimations[0].CurrentPosition = TimeSpan.Zero;
                        this.ScreenManager.PresetAnimations[2].CurrentPosition = TimeSpan.Zero;
                        this.currentGameState = GameState.EndOfLevel;
                        return;
                    }
                    else
                    {
                        AudioManager.PlaySound("Fireworks");

                        //Reset the winning animations
                        this.ScreenManager.CustomAnimations[0].CurrentPosition = TimeSpan.Zero;
                        this.ScreenManager.PresetAnimations[2].CurrentPosition = TimeSpan.Zero;
                        this.currentGameState = GameState.EndOfGame;
                        return;
                    }
                }

                //Update mercury
                if (MercuryParticleFired)
                {
                    // Particles advance by real elapsed seconds, so bursts keep the same speed at
                    // any frame rate.
                    float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    myEffect.Update(timeDelta);
                }


                // Stops at zero and never goes negative.
                if (this._showBubbleCounter > 0)
                {
                    this._showBubbleCounter--;
                }

                // The audio engine is updated on every active frame that gets this far.
                AudioManager.audioEngine.Update();

                // All three states share one countdown. At zero, content is unloaded and the next
                // level's screens are added. The hold is reset to 350 when previousLevel is 7 and
                // to 200 otherwise; for example, after level seven the hold that follows level
                // eight is 350 frames long.
                if (currentGameState.Equals(GameState.StartOfLevel) ||
                    currentGameState.Equals(GameState.EndOfLevel) || 
                    currentGameState.Equals(GameState.EndOfGame))
                {
                    _holdVictoryCelebrations -= 1;
                    // Decrementing by one from a positive value always hits zero exactly, so the
                    // equality test is enough.
                    if (_holdVictoryCelebrations.Equals(0))
                    {
                        UnloadContent();

                        if (previousLevel == 7)
                        {
                            _holdVictoryCelebrations = 350;
                        }
                        else { _holdVictoryCelebrations = 200; }
                        // Reads previousLevel, which LevelEnded has already raised to the level
                        // just finished.
                        proceedToTheNextLevel();
                        return;

                    }
                }

                // Runs the animation for the current state. Only the end-of-game state turns on
                // particles and schedules bursts.
                if (currentGameState.Equals(GameState.EndOfLevel))
                {
                    PlayEndOfLevelAnimation(gameTime);
                }
                else if (currentGameState.Equals(GameState.StartOfLevel))
                {
                    PlayStartOfLevelAnimation(gameTime);
                }
                else if (currentGameState.Equals(GameState.EndOfGame))
                {
                    this.MercuryParticleFired = true;
                    triggerVictoryCelebrations();
                    PlayEndOfGameAnimation(gameTime);
                }
            }
        }

        private void assignWinnerPictures()
        {
            Texture2D textureToAssign;
            // LevelWinner 0 selects player one's picture, and any other value selects player
            // two's.
            if (this.ScreenManager.LevelWinner == 0)
            {
                textureToAssign = this.Gamer1Thumbnail.mSpriteTexture;
            }
            else
            {
                textureToAssign = this.Gamer2Thumbnail.mSpriteTexture;
            }
            // previousLevel 1 to 8 maps to slots 1 to 8; any other value leaves every slot
            // unchanged.
            switch (this.previousLevel)
            {
                case 1:
                    this.Level1WinnerPix.mSpriteTexture = textureToAssign;
                    break;
                case 2:
                    this.Level2WinnerPix.mSpriteTexture = textureToAssign;
                    break;
                case 3:
                    this.Level3WinnerPix.mSpriteTexture = textureToAssign;
                    break;
                case 4:
                    this.Level4WinnerPix.mSpriteTexture = textureToAssign;
                    break;
                case 5:
                    this.Level5WinnerPix.mSpriteTexture = textureToAssign;
                    break;
                case 6:
                    this.Level6WinnerPix.mSpriteTexture = textureToAssign;
                    break;
                case 7:
                    this.Level7WinnerPix.mSpriteTexture = textureToAssign;
                    break;
                case 8:
                    this.Level8WinnerPix.mSpriteTexture = textureToAssign;
                    break;
            }
        }

        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            //Start Scene rendering
            sceneState.BeginFrameRendering(view, projection, gameTime, environment,
                                                frameBuffers, true);

            //Initialize lighting rendering for this frame.
            sceneInterface.BeginFrameRendering(sceneState);

            // The scene is rendered between the two pairs of begin and end calls, which must be
            // balanced and nested in this order on every frame.
            sceneInterface.RenderManager.Render();

            //allow override of final lighting values before composition in full resolution
            sceneInterface.EndFrameRendering();

            // The 3D frame is complete here, so the particles and sprites that follow are drawn
            // over it.
            sceneState.EndFrameRendering();


            //Render the special effects over the scene
            if (MercuryParticleFired)
                myRenderer.RenderEffect(myEffect);

            // The sprite batch is drawn last so the winner pictures sit above the scene and
            // particles.
            spriteBatch.Begin();

            //Draw Thumbnails
            if (Level1WinnerPix.mSpriteTexture != null)
            {
                spriteBatch.Draw(Level1WinnerPix.mSpriteTexture, Level1WinnerPixRect, Color.White);
            }
            if (Level2WinnerPix.mSpriteTexture != null)
            {
                spriteBatch.Draw(Level2WinnerPix.mSpriteTexture, Level2WinnerPixRect, Color.White);
            }
            if (Level3WinnerPix.mSpriteTexture != null)
            {
                spriteBatch.Draw(Level3WinnerPix.mSpriteTexture, Level3WinnerPixRect, Color.White);
            }
            if (Level4WinnerPix.mSpriteTexture != null)
            {
                spriteBatch.Draw(Level4WinnerPix.mSpriteTexture, Level4WinnerPixRect, Color.White);
            }
            if (Level5WinnerPix.mSpriteTexture != null)
            {
                spriteBatch.Draw(Level5WinnerPix.mSpriteTexture, Level5WinnerPixRect, Color.White);
            }
            if (Level6WinnerPix.mSpriteTexture != null)
            {
                spriteBatch.Draw(Level6WinnerPix.mSpriteTexture, Level6WinnerPixRect, Color.White);
            }
            if (Level7WinnerPix.mSpriteTexture != null)
            {
                spriteBatch.Draw(Level7WinnerPix.mSpriteTexture, Level7WinnerPixRect, Color.White);
            }
            if (Level8WinnerPix.mSpriteTexture != null)
            {
                spriteBatch.Draw(Level8WinnerPix.mSpriteTexture, Level8WinnerPixRect, Color.White);
            }

            spriteBatch.End();
        }


        private void PlayRandomIdle_ControllingPlayer()
        {
            // Next(3) yields 0, 1 or 2, so only the first three idle animations are ever chosen;
            // the chosen one is rewound to its start.
            this.currentType_ControllingPlayer = (AnimationType)this.random.Next(3);
            this.ScreenManager.IdleAnimations_ControllingPlayer[(int)this.currentType_ControllingPlayer].CurrentPosition = TimeSpan.Zero;
        }


        private void PlayRandomIdle_SubordinatePlayer()
        {
            // Same choice for the subordinate player's idle animation.
            this.currentType_SubordinatePlayer = (AnimationType)this.random.Next(3);
            this.ScreenManager.IdleAnimations_SubordinatePlayer[(int)this.currentType_SubordinatePlayer].CurrentPosition = TimeSpan.Zero;
        }


        /// <summary>
        /// Co-ordinate the view matrix
        /// </summary>
        public Matrix ProcessCameraInput()
        {
            // While inactive no input is read, and the fixed view from GetViewMatrix is returned.
            if (IsActive)
            {
                // Allow the camera to be moved via the gamepad.
                GamePadState gamePad = GamePad.GetState(PlayerIndex.One);
                // Keyboard and mouse are read every time but only used when no gamepad is
                // connected.
                KeyboardState ks = Keyboard.GetState();
                MouseState mouseState = Mouse.GetState();

                // Base rates in radians and world units per call; the trigger or the mouse button
                // scales them below.
                float turnSpeed = 0.3f;
                float moveSpeed = 2.0f;

                if (gamePad.IsConnected)
                {
                    // A full right trigger slows both turn and move speed by 10%: turnSpeed 0.3
                    // becomes 0.27 and moveSpeed becomes 1.8.
                    turnSpeed *= (1.0f - (gamePad.Triggers.Right* 0.1f));
                    moveSpeed *= (1.0f - (gamePad.Triggers.Right * 0.1f));
                }
                else if (mouseState.RightButton == ButtonState.Pressed)
                	{
                        // Holding the right mouse button slows movement to a quarter: 2.0 becomes
                        // 0.5.
                        moveSpeed *= 0.25f;
                    }

                if (gamePad.IsConnected)
                {
                    // Stick deflection turns the camera directly. A full right-stick push changes
                    // yaw by 0.3 radians per call.
                    viewRotation -= new Vector3(gamePad.ThumbSticks.Right.X * turnSpeed, gamePad.ThumbSticks.Right.Y * turnSpeed, 0);
                }

                else
                {
                    // Allow looking around via mouse, if a gamepad is not connected.
                    GraphicsDevice device = ScreenManager.graphics.GraphicsDevice;
                    Viewport viewport = device.Viewport;
                    // The cursor is put back at the viewport centre on every call, so its offset
                    // from the centre is the movement since the last call.
                    int mouseX = viewport.Width / 2;
                    int mouseY = device.Viewport.Height / 2;

                    if (!firstMouseSample)
                    {
                        // A 10-pixel offset gives 10 × 0.3 × 1.5 = 4.5 degrees of turn, about
                        // 0.0785 radians.
                        viewRotation.X += MathHelper.ToRadians((mouseX - mouseState.X) * turnSpeed * 1.5f);
                        viewRotation.Y -= MathHelper.ToRadians((mouseY - mouseState.Y) * turnSpeed * 1.5f);
                    }
                    else
                    {
                        // The first sample only centres the cursor without turning.
                        firstMouseSample = false;
                    }

                    Mouse.SetPosition(mouseX, mouseY);
                }

                // Pitch is kept just short of straight up or down, within about ±89.4 degrees.
                if (viewRotation.Y > MathHelper.PiOver2 - 0.01f)
                {
                    viewRotation.Y = MathHelper.PiOver2 - 0.01f;
                }
                else if (viewRotation.Y < -(MathHelper.PiOver2 - 0.01f))
                {
                    viewRotation.Y = -(MathHelper.PiOver2 - 0.01f);
                }

                // store game cursor rotation as quaternion so it can be
                // used to determine the correct change in camera position.
                Quaternion cursorRotation =
                    Quaternion.CreateFromYawPitchRoll
                    (viewRotation.X, viewRotation.Y, viewRotation.Z);

                // Movement is rotated by the camera orientation so forward follows where the
                // camera looks. The stick's X is negated, and the Y component is zero before
                // rotation.
                if (gamePad.IsConnected)
                {
                    // update viewPosition based on gamepad movement
                    this.viewPosition += Vector3.Transform(
                                             new Vector3(moveSpeed, 0, moveSpeed) *
                                             new Vector3(-gamePad.ThumbSticks.Left.X, 0.0f, gamePad.ThumbSticks.Left.Y),
                                             cursorRotation);
                }

                else
                {
                    // Update viewPosition based on keyboard movement
                    Vector3 responseDir = new Vector3();
                    // W or Up moves forward along +Z, S or Down moves back, and A or Left moves
                    // along +X. Opposite keys held together cancel out.
                    if (ks.IsKeyDown(Keys.W) || ks.IsKeyDown(Keys.Up))
                        responseDir.Z += 1;
                    if (ks.IsKeyDown(Keys.S) || ks.IsKeyDown(Keys.Down))
                        responseDir.Z -= 1;
                    if (ks.IsKeyDown(Keys.A) || ks.IsKeyDown(Keys.Left))
                        responseDir.X += 1;
                    if (ks.IsKeyDown(Keys.D) || ks.IsKeyDown(Keys.Right))
                        responseDir.X -= 1;

                    // Keyboard movement uses the same speed and rotation as the stick.
                    this.viewPosition +=  Vector3.Transform(new Vector3(moveSpeed, 0, moveSpeed) * responseDir, cursorRotation);

                }
            }
            // The returned matrix comes from GetViewMatrix, which uses its own fixed position and
            // target.
            return GetViewMatrix();
        }

        //Get the matrix for the camera view
        private Matrix GetViewMatrix()
        {

            Vector3 cameraPosition;
            Vector3 cameraTarget;

            // Fixed eye and target points. The target is (-1.4, -0.2, -0.1) from the eye, so the
            // camera looks mostly along -X and slightly down.
            cameraPosition = new Vector3(363f, 258f, 105f);
            cameraTarget = new Vector3(361.6f, 257.8f, 104.9f);

            return Matrix.CreateLookAt(cameraPosition, cameraTarget, Vector3.Up);
        }

        
        private Matrix GetVictorySequenceViewMatrix_ControllingPlayer()
        {
            Vector3 cameraPosition;
            Vector3 cameraTarget;

            // Fixed camera looking mostly along -X, offset (-0.98, -0.02, -0.19) from the eye.
            cameraPosition = new Vector3(201.2457f, 107.1382f, 118.5423f);
            cameraTarget = new Vector3(200.2635f, 107.1204f, 118.3554f);

            return Matrix.CreateLookAt(cameraPosition, cameraTarget, Vector3.Up);
        }


        private Matrix GetVictorySequenceViewMatrix_SubordinatePlayer()
        {
            Vector3 cameraPosition;
            Vector3 cameraTarget;

            // Fixed camera looking along (-0.82, -0.20, 0.54) from its eye, toward -X and +Z and
            // slightly down.
            cameraPosition = new Vector3(163.1053f, 137.0417f, -157.8305f);
            cameraTarget = new Vector3(162.2876f, 136.8373f, -157.2924f);

            return Matrix.CreateLookAt(cameraPosition, cameraTarget, Vector3.Up);
        }


        //Perform the particular special effect workings
        private void triggerVictoryCelebrations()
        {
            // Called once per active end-of-game frame. The first burst comes on the tenth call
            // and then one every 65 calls.
            _triggerNow -= 1;
            if (_triggerNow <= 0)
            {
                _triggerNow = 65;
                // The burst appears at a random one of the 22 positions.
                myEffect.Trigger(_listOfEffectTriggerPositions[random.Next(_listOfEffectTriggerPositions.Count)]);
            }
        }

        /// <summary>
        /// Method that plays the start of level animation.
        /// </summary>
        /// <param name="gameTime">Helps to position the player correctly, accounting for the timing</param>
        private void PlayStartOfLevelAnimation(GameTime gameTime)
        {
            // With looping off, the position stops at Length, so once the wave finishes the
            // comparison fails and the last pose holds.
            if (this.ScreenManager.PresetAnimations[1].CurrentPosition != this.ScreenManager.PresetAnimations[1].Length)
            {
                //Increment the position of the Custom Animation Player 
                this.ScreenManager.PresetAnimations[1].Update(gameTime.ElapsedGameTime, false);
            }
            // Both avatars share the wave pose at the start of a level.
            this.currentBoneTransforms_ControllingPlayer = this.ScreenManager.PresetAnimations[1].BoneTransforms;
            this.currentBoneTransforms_SubordinatePlayer = this.ScreenManager.PresetAnimations[1].BoneTransforms;

            this.avatarControllingPlayer_Sunburn.SkinBones = this.currentBoneTransforms_ControllingPlayer;
            this.avatarSubordinatePlayer_Sunburn.SkinBones = this.currentBoneTransforms_SubordinatePlayer;
        }

        /// <summary>
        /// Method that plays the end of level animation.
        /// </summary>
        /// <param name="gameTime">Helps to position the player correctly, accounting for the timing</param>
        private void PlayEndOfLevelAnimation(GameTime gameTime)
        {
            // The winning custom animation advances once per frame and holds its last pose when it
            // ends.
            if (this.ScreenManager.CustomAnimations[0].CurrentPosition != this.ScreenManager.CustomAnimations[0].Length)
            {
                //Increment the position of the Winning Custom Animation Player 
                this.ScreenManager.CustomAnimations[0].Update(gameTime.ElapsedGameTime, false);
            }

            // The clap animation advances and holds the same way.
            if (this.ScreenManager.PresetAnimations[2].CurrentPosition != this.ScreenManager.PresetAnimations[2].Length)
            {
                //Increment the position of the Winning Preset Animation Player 
                this.ScreenManager.PresetAnimations[2].Update(gameTime.ElapsedGameTime, false);
            }

            //Control the assigning of the Animations(actors) based on the winner
            if (this.ScreenManager.LevelWinner == 0)
            {
                this.currentBoneTransforms_ControllingPlayer = this.ScreenManager.CustomAnimations[0].BoneTransforms;
                this.currentBoneTransforms_SubordinatePlayer = this.ScreenManager.PresetAnimations[2].BoneTransforms;
            }
            else if (this.ScreenManager.LevelWinner == 1)
            {
                this.currentBoneTransforms_ControllingPlayer = this.ScreenManager.PresetAnimations[2].BoneTransforms;
                this.currentBoneTransforms_SubordinatePlayer = this.ScreenManager.CustomAnimations[0].BoneTransforms;
            }
            else
            {
                this.currentBoneTransforms_ControllingPlayer = this.ScreenManager.CustomAnimations[0].BoneTransforms;
                this.currentBoneTransforms_SubordinatePlayer = this.ScreenManager.PresetAnimations[2].BoneTransforms;
            }

            // Assigning the bones here poses the avatars for the next Draw.
            this.avatarControllingPlayer_Sunburn.SkinBones = this.currentBoneTransforms_ControllingPlayer;
            this.avatarSubordinatePlayer_Sunburn.SkinBones = this.currentBoneTransforms_SubordinatePlayer;
        }
        
        /// <summary>
        /// Method that plays the end of game animation.
        /// </summary>
        /// <param name="gameTime">Helps to position the player correctly, accounting for the timing</param>
        private void PlayEndOfGameAnimation(GameTime gameTime)
        {
            // At the end of the game the animations loop: reaching Length rewinds to zero, and the
            // next frame starts again.
            if (this.ScreenManager.CustomAnimations[0].CurrentPosition != this.ScreenManager.CustomAnimations[0].Length)
            {
                //Increment the position of the Winning Custom Animation Player 
                this.ScreenManager.CustomAnimations[0].Update(gameTime.ElapsedGameTime, false);
            }
            else
            {
                //Reset the position of the Winning Custom Animation Player 
                this.ScreenManager.CustomAnimations[0].CurrentPosition = TimeSpan.Zero;
            }

            // The clap animation loops the same way.
            if (this.ScreenManager.PresetAnimations[2].CurrentPosition != this.ScreenManager.PresetAnimations[2].Length)
            {
                //Increment the position of the Winning Preset Animation Player 
                this.ScreenManager.PresetAnimations[2].Update(gameTime.ElapsedGameTime, false);
            }
            else
            {
                //Reset the position of the Winning Preset Animation Player 
                this.ScreenManager.PresetAnimations[2].CurrentPosition = TimeSpan.Zero;
            }

            //Control the assigning of the Animations based on the winner
            if (this.ScreenManager.Gamer1Score > this.ScreenManager.Gamer2Score)
            {
                this.currentBoneTransforms_ControllingPlayer = this.ScreenManager.CustomAnimations[0].BoneTransforms;
                this.currentBoneTransforms_SubordinatePlayer = this.ScreenManager.PresetAnimations[2].BoneTransforms;
            }
            else if (this.ScreenManager.Gamer2Score > this.ScreenManager.Gamer1Score)
            {
                this.currentBoneTransforms_ControllingPlayer = this.ScreenManager.PresetAnimations[2].BoneTransforms;
                this.currentBoneTransforms_SubordinatePlayer = this.ScreenManager.CustomAnimations[0].BoneTransforms;
            }
            else
            {
                // On a tie both avatars play the winning custom animation.
                this.currentBoneTransforms_ControllingPlayer = this.ScreenManager.CustomAnimations[0].BoneTransforms;
                this.currentBoneTransforms_SubordinatePlayer = this.ScreenManager.CustomAnimations[0].BoneTransforms;
            }

            this.avatarControllingPlayer_Sunburn.SkinBones = this.currentBoneTransforms_ControllingPlayer;
            this.avatarSubordinatePlayer_Sunburn.SkinBones = this.currentBoneTransforms_SubordinatePlayer;
        }

        private void proceedToTheNextLevel()
        {

            // previousLevel 0 to 7 adds level n+1 and then its chapter screen, which goes on top.
            // For example, 3 adds Level4 and chapter 4. A value of 8 loads the main menu, and any
            // other value adds nothing.
            switch (this.previousLevel)
            {
                case 0:
                    this.ScreenManager.AddScreen(new Level1());
                    this.ScreenManager.AddScreen(new ChapterInformation(1));
                    break;
                case 1:
                    this.ScreenManager.AddScreen(new Level2());
                    this.ScreenManager.AddScreen(new ChapterInformation(2));
                    break;
                case 2:
                    this.ScreenManager.AddScreen(new Level3());
                    this.ScreenManager.AddScreen(new ChapterInformation(3));
                    break;
                case 3:
                    this.ScreenManager.AddScreen(new Level4());
                    this.ScreenManager.AddScreen(new ChapterInformation(4));
                    break;
                case 4:
                    this.ScreenManager.AddScreen(new Level5());
                    this.ScreenManager.AddScreen(new ChapterInformation(5));
                    break;
                case 5:
                    this.ScreenManager.AddScreen(new Level6());
                    this.ScreenManager.AddScreen(new ChapterInformation(6));
                    break;
                case 6:
                    this.ScreenManager.AddScreen(new Level7());
                    this.ScreenManager.AddScreen(new ChapterInformation(7));
                    break;
                case 7:
                    this.ScreenManager.AddScreen(new Level8());
                    this.ScreenManager.AddScreen(new ChapterInformation(8));
                    break;
                case 8:
                    LoadingScreen.Load(this.ScreenManager, false, new MainMenu());
                    break;
            }
        }

        /// <summary>
        /// Sets the instance of the advice given by the avatar so as to show this
        /// as a bubble above the head of the avatar.
        /// </summary>
        /// <param name="advice">Message of the avatars advice</param>
        private void updateAdvice(string advice)
        {
            // The text is stored and the bubble counter set to 240 frames, counted down by Update.
            this.TraineeAdvice = advice;
            this._showBubbleCounter = 240;
        }


        /// <summary>
        /// Clear's the instance of the string to the default of empty
        /// </summary>
        private void clearAdvice()
        {
            // Only the text is cleared; the bubble counter keeps counting down on its own.
            this.TraineeAdvice = string.Empty;
        }
    }
}
