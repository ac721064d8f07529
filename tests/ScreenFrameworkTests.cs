using System.Reflection;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static PaintBoll2.Tests.GameHarness;

namespace PaintBoll2.Tests
{
    /// <summary>
    /// The screen framework in the running game: the pause menu in a chapter and in the hub, an
    /// unplugged controller and a signed-out profile.
    /// </summary>
    public class ScreenFrameworkTests
    {
        static void BackOnTheMenu(GameHarness game)
        {
            game.Until(() => game.Top is MainMenu, 400);
            Assert.Null(game.Find<PauseMenu>());
            Assert.Null(game.Find<Level1>());
            Assert.Null(game.Find<Winner>());
        }

        // job 17: pause

        /// <summary>Start pauses a chapter; A or Start (not taken again as a pause) resumes; B quits.</summary>
        [Fact]
        public void StartInAChapterPausesItAndAOrStartResumesAndBQuits()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(1);

                game.Tap(PlayerIndex.Two, Buttons.Start);
                Assert.IsType<PauseMenu>(game.Top);
                Assert.False(level.IsActive);
                game.Tap(PlayerIndex.One, Buttons.A);
                Assert.Same(level, game.Top);
                Assert.True(level.IsActive);

                game.Tap(PlayerIndex.One, Buttons.Start);
                Assert.IsType<PauseMenu>(game.Top);
                game.Tap(PlayerIndex.One, Buttons.Start);
                game.Frames(3);
                Assert.Same(level, game.Top);

                game.Tap(PlayerIndex.One, Buttons.Start);
                game.Tap(PlayerIndex.Two, Buttons.B);
                BackOnTheMenu(game);
            }
        }

        // jobs 17 and 18 in the hub

        [Fact]
        public void UnpluggedControllerOrStartInTheHubPausesItAndBQuitsToTheMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                Winner hub = game.StartAndAwaitTheHub();

                VirtualGamePads.Disconnect(PlayerIndex.One);
                game.Frames(2);
                Assert.IsType<PauseMenu>(game.Top);
                Assert.True(game.Screens.ThrownoutBecauseOfControllerDisconnect);
                VirtualGamePads.Connect(PlayerIndex.One);
                game.Tap(PlayerIndex.One, Buttons.Start);
                Assert.Same(hub, game.Top);
                Assert.False(game.Screens.ThrownoutBecauseOfControllerDisconnect);

                game.Tap(PlayerIndex.Two, Buttons.Start);
                Assert.IsType<PauseMenu>(game.Top);
                Assert.False(hub.IsActive);
                game.Tap(PlayerIndex.Two, Buttons.B);
                BackOnTheMenu(game);
            }
        }

        // job 18: controller unplugged

        /// <summary>
        /// An unplugged pad pauses the chapter saying so, again at once if resumed while out; the
        /// notice goes when A resumes or B quits.
        /// </summary>
        [Fact]
        public void UnpluggedControllerInAChapterPausesItSayingSo()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(1);

                VirtualGamePads.Disconnect(PlayerIndex.Two);
                game.Frames(2);
                PauseMenu first = Assert.IsType<PauseMenu>(game.Top);
                Assert.True(game.Screens.ThrownoutBecauseOfControllerDisconnect);
                game.Tap(PlayerIndex.One, Buttons.A);
                Assert.IsType<PauseMenu>(game.Top);
                Assert.NotSame(first, game.Top);
                Assert.True(game.Screens.ThrownoutBecauseOfControllerDisconnect);

                VirtualGamePads.Connect(PlayerIndex.Two);
                game.Tap(PlayerIndex.One, Buttons.A);
                Assert.Same(level, game.Top);
                Assert.False(game.Screens.ThrownoutBecauseOfControllerDisconnect);

                VirtualGamePads.Disconnect(PlayerIndex.Two);
                game.Frames(2);
                Assert.True(game.Screens.ThrownoutBecauseOfControllerDisconnect);
                game.Tap(PlayerIndex.One, Buttons.B);
                Assert.False(game.Screens.ThrownoutBecauseOfControllerDisconnect);
                VirtualGamePads.Connect(PlayerIndex.Two);
                BackOnTheMenu(game);
            }
        }

        // job 19: profile signed out

        /// <summary>Either player signing out in the hub brings the menu back, reset, with the pop-up once.</summary>
        [Theory]
        [InlineData(PlayerIndex.One)]
        [InlineData(PlayerIndex.Two)]
        public void SignOutInTheHubReturnsToTheMenuWithThePopUp(PlayerIndex pad)
        {
            using (GameHarness game = new GameHarness())
            {
                game.StartAndAwaitTheHub();

                Guide.SignOut(pad);
                game.Until(() => game.Top == game.Screens.informationMessageBox, 400);
                Assert.True(game.PopUpShows("Oops! Gamer signed out. Progress reset."));
                Assert.False(game.Screens.ThrownoutBecauseOfSignOut);
                Assert.Null(game.Find<Winner>());

                MainMenu menu = game.Find<MainMenu>();
                game.Tap(PlayerIndex.Two, Buttons.A);
                Assert.Same(menu, game.Top);
                Assert.Equal("Enrolled: ", Enrolled(menu));
                Assert.Equal(-1, game.Screens.ActiveControllers[0]);
                Assert.Equal(-1, game.Screens.ActiveControllers[1]);

                // Only once: the menu's next frames show no second pop-up.
                game.Frames(5);
                Assert.Same(menu, game.Top);
            }
        }

        // the Screen stack (Screen.cs), which no job opens

        sealed class CountedScreen : Screen
        {
            public int Updates;

            protected override void OnUpdate()
            {
                Updates++;
            }
        }

        /// <summary>
        /// Activating a screen already in the stack brings it back on top, with any above it gone
        /// and no loop in the links; disposing the bottom screen pops it and those above it.
        /// </summary>
        [Fact]
        public void ScreenStackActivatesAStackedScreenOnTopAndDisposesTheBottomOne()
        {
            CountedScreen bottom = new CountedScreen(), middle = new CountedScreen(), top = new CountedScreen();
            bottom.Activate();
            middle.Activate();
            top.Activate();

            top.Activate();
            Assert.Equal(3, StackDepth());
            middle.Activate();
            Assert.True(middle.Active);
            Assert.Equal(2, StackDepth());
            Screen.UpdateAll();
            Assert.Equal(new[] { 1, 1, 0 }, new[] { bottom.Updates, middle.Updates, top.Updates });

            bottom.Dispose();
            Assert.Equal(0, StackDepth());
            Screen.UpdateAll();
            Assert.Equal(1, bottom.Updates);
        }

        /// <summary>How many screens the links lead through from the top; fails on a loop.</summary>
        static int StackDepth()
        {
            FieldInfo topmost = typeof(Screen).GetField("Topmost", BindingFlags.Static | BindingFlags.NonPublic);
            FieldInfo previous = typeof(Screen).GetField("Previous", BindingFlags.Instance | BindingFlags.NonPublic);
            int depth = 0;
            for (object screen = topmost.GetValue(null); screen != null; screen = previous.GetValue(screen))
                Assert.True(++depth <= 10, "the stack's links loop");
            return depth;
        }
    }
}
