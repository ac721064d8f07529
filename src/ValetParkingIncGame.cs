#region Using Statements
using Microsoft.Xna.Framework;
using ControllerStandIn;
using CustomAvatarAnimation;
#endregion

namespace PaintBoll2
{
    /// <summary>
    /// The game: a 720p window whose screens the ScreenManager drives, starting at the main menu.
    /// </summary>
    public class ValetParkingIncGame : Game
    {
        GraphicsDeviceManager graphics;
        ScreenManager screenManager;

        public ValetParkingIncGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            Content.RootDirectory = "Content";

            // ScreenManager.Game hides GameComponent.Game, and its LoadContent reads graphics, so
            // both are set before the component is added.
            screenManager = new ScreenManager(this);
            screenManager.Game = this;
            screenManager.graphics = graphics;
            // Winner plays this at every chapter's end.
            screenManager.CustomAnimations[0] = new CustomAvatarAnimationPlayer();

            Components.Add(new VirtualGamePads(this));
            Components.Add(screenManager);
        }

        /// <summary>
        /// MainMenu writes the ActiveControllers entries that ScreenManager.Initialize adds, so it is
        /// added once the components are initialized.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            screenManager.AddScreen(new MainMenu());
        }

        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }
    }
}
