/*
 * Starts the game through the harness and checks that it runs at 1280 x 720 on the main menu, that
 * the menu is still on top once the lighting system's splash has finished and the menu has become
 * active, and that the audio manager is initialized with its music cue playing.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace PaintBoll2.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsOnTheMainMenuAfterTheSplash()
        {
            using (GameHarness game = new GameHarness())
            {
                Assert.Equal(1280, game.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(720, game.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                Assert.IsType<MainMenu>(game.Top);

                // The menu is already on top while the splash shows, so the checks below confirm
                // it stays there after the splash ends.
                game.Until(() => SynapseGaming.LightingSystem.Rendering.SplashScreenGameComponent.DisplayComplete);
                game.Until(() => game.Top.ScreenState == ScreenState.Active);

                Assert.IsType<MainMenu>(game.Top);
                Assert.True(AudioManager.IsAudioManagerInitialized);
                Assert.True(AudioManager.FasterDoesIt.IsPlaying);
            }
        }
    }
}
