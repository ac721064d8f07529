using System.Reflection;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PaintBoll2.Tests
{
    /// <summary>
    /// The screen framework in the running game: pop-ups and full screens over the menu, the pause
    /// menu in a chapter and in the hub, an unplugged controller and a signed-out profile.
    /// </summary>
    public class ScreenFrameworkTests
    {
        const string SignedOut = "Oops! Gamer signed out. Progress reset.";

        static MainMenu MenuReady(GameHarness game)
        {
            game.Until(() => game.Top is MainMenu && game.Top.ScreenState == ScreenState.Active);
            return (MainMenu)game.Top;
        }

        static string Enrolled(MainMenu menu)
        {
            return (string)typeof(MainMenu)
                .GetField("enrolledTraineeNames", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(menu);
        }

        /// <summary>
        /// Two enrolled, then chapter 1 opened as the hub opens it (the level, its rules over it);
        /// B closes the rules after their hold.
        /// </summary>
        static Level1 ChapterOne(GameHarness game)
        {
            game.EnrolTwo();
            Level1 level = new Level1();
            game.Screens.AddScreen(level);
            game.Screens.AddScreen(new ChapterInformation(1));
            VirtualGamePads.Press(PlayerIndex.One, Buttons.B);
            game.Until(() => game.Find<ChapterInformation>() == null, 600);
            VirtualGamePads.Release(PlayerIndex.One, Buttons.B);
            game.Until(() => game.Top == level && level.IsActive, 120);
            return level;
        }

        /// <summary>
        /// Two enrolled, Start, and the hub up and taking input.
        /// </summary>
        static Winner Hub(GameHarness game)
        {
            game.EnrolTwo();
            game.Tap(PlayerIndex.One, Buttons.Start);
            game.Until(() => game.Top is Winner && game.Top.ScreenState == ScreenState.Active, 300);
            return (Winner)game.Top;
        }

        static void BackOnTheMenu(GameHarness game)
        {
            game.Until(() => game.Top is MainMenu, 400);
            Assert.Null(game.Find<PauseMenu>());
            Assert.Null(game.Find<Level1>());
            Assert.Null(game.Find<Winner>());
        }

        // issue 3: pop-ups and full screens

        [Fact]
        public void PopUpTakesTheMenusInputAndGivesItBackWhenItCloses()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = MenuReady(game);
                Guide.SignIn(PlayerIndex.One, "Ann Local");
                Guide.SignIn(PlayerIndex.Two, "Ben Live");
                game.Tap(PlayerIndex.One, Buttons.A);
                game.Tap(PlayerIndex.One, Buttons.Start);
                Assert.Same(game.Screens.informationMessageBox, game.Top);

                // Beneath a pop-up the menu stays drawn but gets no input: X does not enrol.
                game.Tap(PlayerIndex.Two, Buttons.X);
                Assert.Equal(ScreenState.Active, menu.ScreenState);
                Assert.False(menu.IsActive);
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));

                game.Tap(PlayerIndex.Two, Buttons.A);
                Assert.Same(menu, game.Top);
                Assert.True(menu.IsActive);
                game.Tap(PlayerIndex.Two, Buttons.X);
                Assert.Equal("Enrolled: Ann Local, Ben Live", Enrolled(menu));
            }
        }

        [Fact]
        public void ScreenCoveredByAFullScreenGoesHiddenAndComesBack()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = MenuReady(game);

                game.Tap(PlayerIndex.One, Buttons.Back);
                OtherTitles titles = Assert.IsType<OtherTitles>(game.Top);
                game.Until(() => menu.ScreenState == ScreenState.Hidden, 150);
                Assert.Equal(ScreenState.Active, titles.ScreenState);

                // Closing transitions it off before it leaves the stack; the menu comes back on.
                VirtualGamePads.Press(PlayerIndex.One, Buttons.A);
                game.Frames(1);
                VirtualGamePads.Release(PlayerIndex.One, Buttons.A);
                Assert.True(titles.IsExiting);
                Assert.Same(titles, game.Top);
                game.Until(() => game.Find<OtherTitles>() == null, 60);
                game.Until(() => menu.ScreenState == ScreenState.Active, 150);
                Assert.True(menu.IsActive);
            }
        }

        // job 17: pause

        [Fact]
        public void StartInAChapterPausesItAndAResumes()
        {
            using (GameHarness game = new GameHarness())
            {
                Level1 level = ChapterOne(game);

                game.Tap(PlayerIndex.Two, Buttons.Start);
                Assert.IsType<PauseMenu>(game.Top);
                Assert.False(level.IsActive);

                game.Tap(PlayerIndex.One, Buttons.A);
                Assert.Same(level, game.Top);
                Assert.True(level.IsActive);
            }
        }

        [Fact]
        public void StartAlsoResumesAChapterAndBQuitsToTheMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                Level1 level = ChapterOne(game);

                // The press that resumes is not taken again by the level as a new pause.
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

        [Fact]
        public void StartInTheHubPausesItAndBQuitsToTheMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                Winner hub = Hub(game);

                game.Tap(PlayerIndex.Two, Buttons.Start);
                Assert.IsType<PauseMenu>(game.Top);
                Assert.False(hub.IsActive);

                game.Tap(PlayerIndex.Two, Buttons.B);
                BackOnTheMenu(game);
            }
        }

        // job 18: controller unplugged

        [Fact]
        public void UnpluggedControllerInAChapterPausesItSayingSo()
        {
            using (GameHarness game = new GameHarness())
            {
                Level1 level = ChapterOne(game);

                VirtualGamePads.Disconnect(PlayerIndex.Two);
                game.Frames(2);
                Assert.IsType<PauseMenu>(game.Top);
                Assert.True(game.Screens.ThrownoutBecauseOfControllerDisconnect);

                VirtualGamePads.Connect(PlayerIndex.Two);
                game.Tap(PlayerIndex.One, Buttons.A);
                Assert.Same(level, game.Top);
                Assert.False(game.Screens.ThrownoutBecauseOfControllerDisconnect);
            }
        }

        [Fact]
        public void ChapterStaysPausedWhileUnpluggedAndBQuitsClearingTheNotice()
        {
            using (GameHarness game = new GameHarness())
            {
                ChapterOne(game);

                VirtualGamePads.Disconnect(PlayerIndex.One);
                game.Frames(2);
                PauseMenu first = Assert.IsType<PauseMenu>(game.Top);

                // Resuming with the pad still out pauses again at once, saying so again.
                game.Tap(PlayerIndex.Two, Buttons.A);
                Assert.IsType<PauseMenu>(game.Top);
                Assert.NotSame(first, game.Top);
                Assert.True(game.Screens.ThrownoutBecauseOfControllerDisconnect);

                game.Tap(PlayerIndex.Two, Buttons.B);
                Assert.False(game.Screens.ThrownoutBecauseOfControllerDisconnect);
                VirtualGamePads.Connect(PlayerIndex.One);
                BackOnTheMenu(game);
            }
        }

        [Fact]
        public void UnpluggedControllerInTheHubPausesItSayingSo()
        {
            using (GameHarness game = new GameHarness())
            {
                Winner hub = Hub(game);

                VirtualGamePads.Disconnect(PlayerIndex.One);
                game.Frames(2);
                Assert.IsType<PauseMenu>(game.Top);
                Assert.True(game.Screens.ThrownoutBecauseOfControllerDisconnect);

                VirtualGamePads.Connect(PlayerIndex.One);
                game.Tap(PlayerIndex.One, Buttons.Start);
                Assert.Same(hub, game.Top);
                Assert.False(game.Screens.ThrownoutBecauseOfControllerDisconnect);
            }
        }

        // job 19: profile signed out

        [Fact]
        public void SignOutInTheHubReturnsToTheMenuWithThePopUp()
        {
            using (GameHarness game = new GameHarness())
            {
                Hub(game);

                Guide.SignOut(PlayerIndex.Two);
                game.Until(() => game.Top == game.Screens.informationMessageBox, 400);
                Assert.Equal(SignedOut, game.Screens.informationMessageBox.message);
                Assert.NotNull(game.Find<MainMenu>());
                Assert.Null(game.Find<Winner>());
            }
        }

        [Fact]
        public void ControllingPlayersSignOutResetsTheMenuAndThePopUpCloses()
        {
            using (GameHarness game = new GameHarness())
            {
                Hub(game);

                Guide.SignOut(PlayerIndex.One);
                game.Until(() => game.Top == game.Screens.informationMessageBox, 400);
                Assert.Equal(SignedOut, game.Screens.informationMessageBox.message);
                Assert.False(game.Screens.ThrownoutBecauseOfSignOut);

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
    }
}
