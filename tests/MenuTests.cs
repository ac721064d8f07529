using System.Reflection;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PaintBoll2.Tests
{
    /// <summary>
    /// The main menu played through the controllers: enrolling and leaving, starting a game,
    /// buying the full game and the other titles screen.
    /// </summary>
    public class MenuTests
    {
        const string NeedTwo = "Enroll two players to start the game.";
        const string NeedPurchase = "Account with purchase privileges required!";

        static MainMenu MenuReady(GameHarness game)
        {
            game.Until(() => game.Top is MainMenu && game.Top.ScreenState == ScreenState.Active);
            return (MainMenu)game.Top;
        }

        /// <summary>
        /// The "Enrolled: a, b" line the menu draws; it has no other reader.
        /// </summary>
        static string Enrolled(MainMenu menu)
        {
            return (string)typeof(MainMenu)
                .GetField("enrolledTraineeNames", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(menu);
        }

        static bool PopUpShows(GameHarness game, string message)
        {
            return game.Top == game.Screens.informationMessageBox
                && game.Screens.informationMessageBox.message == message;
        }

        // job 2: enrol and leave

        [Fact]
        public void AAndXEnrolTheTwoProfilesAndBLeavesOwnSlot()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = MenuReady(game);
                Guide.SignIn(PlayerIndex.One, "Ann Local");
                Guide.SignIn(PlayerIndex.Two, "Ben Live");

                game.Tap(PlayerIndex.One, Buttons.A);
                game.Tap(PlayerIndex.Two, Buttons.X);
                Assert.Equal("Enrolled: Ann Local, Ben Live", Enrolled(menu));
                Assert.Equal(0, game.Screens.ActiveControllers[0]);
                Assert.Equal(1, game.Screens.ActiveControllers[1]);

                game.Tap(PlayerIndex.Two, Buttons.B);
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));
                Assert.Equal(-1, game.Screens.ActiveControllers[1]);
                Assert.Equal(0, game.Screens.ActiveControllers[0]);
            }
        }

        [Fact]
        public void WithoutAProfileTheSignInGuideSignsOneInAndEnrolmentCompletes()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = MenuReady(game);

                // Nobody on either pad: each press shows the guide, which signs the next free
                // profile in on that pad, and the menu fills the slot with it.
                game.Tap(PlayerIndex.One, Buttons.A);
                Assert.Equal("Ann Local", Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));
                Assert.Equal(0, game.Screens.ActiveControllers[0]);

                game.Tap(PlayerIndex.Two, Buttons.X);
                Assert.Equal("Ben Live", Gamer.SignedInGamers[PlayerIndex.Two].Gamertag);
                Assert.Equal("Enrolled: Ann Local, Ben Live", Enrolled(menu));
                Assert.Equal(1, game.Screens.ActiveControllers[1]);
            }
        }

        [Fact]
        public void LongGamertagIsCutToTwentyAndLeavingRemovesIt()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = MenuReady(game);
                Guide.SignIn(PlayerIndex.One, "Dominic The Unstoppable Paintballer");
                Guide.SignIn(PlayerIndex.Two, "Ann Local");

                game.Tap(PlayerIndex.One, Buttons.X);
                game.Tap(PlayerIndex.Two, Buttons.A);
                Assert.Equal("Enrolled: Dominic The Unstoppa, Ann Local", Enrolled(menu));

                game.Tap(PlayerIndex.One, Buttons.B);
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));
                game.Tap(PlayerIndex.Two, Buttons.B);
                Assert.Equal("Enrolled: ", Enrolled(menu));
            }
        }

        [Fact]
        public void OneControllerCannotTakeBothSlotsNorLeaveAnotherOne()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = MenuReady(game);
                Guide.SignIn(PlayerIndex.One, "Ann Local");
                Guide.SignIn(PlayerIndex.Two, "Ben Live");

                game.Tap(PlayerIndex.One, Buttons.A);
                game.Tap(PlayerIndex.One, Buttons.X);
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));
                Assert.Equal(-1, game.Screens.ActiveControllers[1]);

                // B on a pad holding no slot leaves nobody's.
                game.Tap(PlayerIndex.Two, Buttons.B);
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));

                // The same the other way round: the pad on slot 2 cannot take slot 1.
                game.Tap(PlayerIndex.One, Buttons.B);
                game.Tap(PlayerIndex.One, Buttons.X);
                game.Tap(PlayerIndex.One, Buttons.A);
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));
                Assert.Equal(-1, game.Screens.ActiveControllers[0]);
                Assert.Equal(0, game.Screens.ActiveControllers[1]);
            }
        }

        // job 3: start a game

        [Fact]
        public void StartWithTwoEnrolledResetsScoresAndLoadsTheHub()
        {
            using (GameHarness game = new GameHarness())
            {
                game.EnrolTwo();
                game.Screens.Gamer1Score = 3;
                game.Screens.Gamer2Score = 5;

                game.Tap(PlayerIndex.One, Buttons.Start);
                Assert.Equal(0, game.Screens.Gamer1Score);
                Assert.Equal(0, game.Screens.Gamer2Score);
                LoadingScreen loading = game.Find<LoadingScreen>();
                Assert.NotNull(loading);
                // A slow load: the screen draws "Loading...".
                Assert.True((bool)typeof(LoadingScreen)
                    .GetField("loadingIsSlow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(loading));

                game.Until(() => game.Top is Winner, 300);
                Assert.Null(game.Find<MainMenu>());
                Assert.Null(game.Find<LoadingScreen>());
            }
        }

        [Fact]
        public void StartWithOneEnrolledShowsThePopUpThatAOrBCloses()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = MenuReady(game);
                Guide.SignIn(PlayerIndex.One, "Ann Local");
                game.Tap(PlayerIndex.One, Buttons.A);

                game.Tap(PlayerIndex.One, Buttons.Start);
                Assert.True(PopUpShows(game, NeedTwo));
                game.Tap(PlayerIndex.One, Buttons.A);
                Assert.Same(menu, game.Top);

                // The shared pop-up comes back for a second Start, and B closes it too.
                game.Tap(PlayerIndex.Two, Buttons.Start);
                Assert.True(PopUpShows(game, NeedTwo));
                game.Tap(PlayerIndex.Two, Buttons.B);
                Assert.Same(menu, game.Top);
                Assert.Null(game.Find<LoadingScreen>());
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));
            }
        }

        // job 4: buy the full game

        [Fact]
        public void YWithoutPurchasePrivilegeShowsThePopUp()
        {
            using (GameHarness game = new GameHarness())
            {
                MenuReady(game);
                Guide.SignIn(PlayerIndex.One, "Ann Local");
                Guide.SignIn(PlayerIndex.Two, "Ben Live");

                game.Tap(PlayerIndex.One, Buttons.Y);
                Assert.True(PopUpShows(game, NeedPurchase));
                game.Tap(PlayerIndex.One, Buttons.A);
                Assert.IsType<MainMenu>(game.Top);

                // A Live profile without the privilege is refused the same way.
                game.Tap(PlayerIndex.Two, Buttons.Y);
                Assert.True(PopUpShows(game, NeedPurchase));
                Assert.True(Guide.IsTrialMode);
            }
        }

        [Fact]
        public void YWithPurchasePrivilegeOpensTheMarketplaceAndStaysATrial()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = MenuReady(game);
                Guide.SignIn(PlayerIndex.One, "Cat Buyer");

                game.Tap(PlayerIndex.One, Buttons.Y);
                Assert.Same(menu, game.Top);
                Assert.True(Guide.IsTrialMode);
            }
        }

        [Fact]
        public void YWithoutAProfileShowsTheLiveSignInOrThePopUp()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = MenuReady(game);

                // Nobody signed in: the guide signs the first Live profile in, no pop-up. The
                // stand-in's guide signs in at once, so Y is let go on that update (held on, it
                // would ask for that profile's privilege next).
                game.Game.Components.Add(new EveryUpdate(game.Game, () =>
                {
                    if (Gamer.SignedInGamers[PlayerIndex.One] != null)
                        VirtualGamePads.Release(PlayerIndex.One, Buttons.Y);
                }));
                game.Tap(PlayerIndex.One, Buttons.Y);
                Assert.Equal("Ben Live", Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                Assert.Same(menu, game.Top);

                // Someone is signed in, but not on the pad that asks: the pop-up.
                game.Tap(PlayerIndex.Two, Buttons.Y);
                Assert.True(PopUpShows(game, NeedPurchase));
                Assert.Null(Gamer.SignedInGamers[PlayerIndex.Two]);
            }
        }

        [Fact]
        public void BThatClosesAScreenOverTheMenuLeavesNobodysSlot()
        {
            using (GameHarness game = new GameHarness())
            {
                game.EnrolTwo();
                MainMenu menu = (MainMenu)game.Top;

                game.Tap(PlayerIndex.One, Buttons.Y);
                Assert.True(PopUpShows(game, NeedPurchase));
                game.Tap(PlayerIndex.One, Buttons.B);
                Assert.Same(menu, game.Top);
                Assert.Equal("Enrolled: Ann Local, Ben Live", Enrolled(menu));

                game.Tap(PlayerIndex.Two, Buttons.B);
                game.Tap(PlayerIndex.One, Buttons.Start);
                Assert.True(PopUpShows(game, NeedTwo));
                game.Tap(PlayerIndex.One, Buttons.B);
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));

                game.Tap(PlayerIndex.One, Buttons.Back);
                game.Tap(PlayerIndex.One, Buttons.B);
                game.Until(() => game.Top == menu && menu.ScreenState == ScreenState.Active, 200);
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));

                // The next B, with nothing over the menu, leaves the slot.
                game.Tap(PlayerIndex.One, Buttons.B);
                Assert.Equal("Enrolled: ", Enrolled(menu));
            }
        }

        // job 5: other titles

        [Fact]
        public void BackShowsOtherTitlesThatAClosesEarly()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = MenuReady(game);

                game.Tap(PlayerIndex.One, Buttons.Back);
                Assert.IsType<OtherTitles>(game.Top);
                game.Tap(PlayerIndex.One, Buttons.A);
                game.Until(() => game.Find<OtherTitles>() == null, 60);
                Assert.Same(menu, game.Top);
            }
        }

        [Fact]
        public void OtherTitlesClosesOnBAndByItselfAfter500Updates()
        {
            using (GameHarness game = new GameHarness())
            {
                MenuReady(game);

                game.Tap(PlayerIndex.Two, Buttons.Back);
                game.Tap(PlayerIndex.Two, Buttons.B);
                game.Until(() => game.Find<OtherTitles>() == null, 60);

                // One RunOneFrame may hold several updates on a slow machine: count updates.
                int updates = 0;
                game.Game.Components.Add(new EveryUpdate(game.Game, () => updates++));
                VirtualGamePads.Press(PlayerIndex.Two, Buttons.Back);
                game.Frames(1);
                int shown = updates;
                Assert.IsType<OtherTitles>(game.Top);
                VirtualGamePads.Release(PlayerIndex.Two, Buttons.Back);
                game.Until(() => game.Find<OtherTitles>() == null, 900);
                Assert.InRange(updates - shown, 495, 520);
                Assert.IsType<MainMenu>(game.Top);
            }
        }

        sealed class EveryUpdate : GameComponent
        {
            readonly System.Action action;

            public EveryUpdate(Game game, System.Action action)
                : base(game)
            {
                this.action = action;
            }

            public override void Update(GameTime gameTime)
            {
                action();
            }
        }
    }
}
