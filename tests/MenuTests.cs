using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static PaintBoll2.Tests.ChapterPlay;
using static PaintBoll2.Tests.GameHarness;

namespace PaintBoll2.Tests
{
    /// <summary>Jobs 2 to 5 on the main menu: enrol and leave, start, buy, other titles.</summary>
    public class MenuTests
    {
        const string NeedTwo = "Enroll two players to start the game.";
        const string NeedPurchase = "Account with purchase privileges required!";

        // job 2: enrol and leave

        /// <summary>A and X enrol the pads' profiles (gamertags cut to 20); B leaves the pad's own slot.</summary>
        [Fact]
        public void AAndXEnrolTheTwoProfilesAndBLeavesOwnSlot()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = game.SignInTwo("Dominic The Unstoppable Paintballer");

                game.Tap(PlayerIndex.One, Buttons.A);
                game.Tap(PlayerIndex.Two, Buttons.X);
                Assert.Equal("Enrolled: Dominic The Unstoppa, Ben Live", Enrolled(menu));
                Assert.Equal(0, game.Screens.ActiveControllers[0]);
                Assert.Equal(1, game.Screens.ActiveControllers[1]);

                // The leaving name goes after a comma, before one, or alone.
                game.Tap(PlayerIndex.Two, Buttons.B);
                Assert.Equal("Enrolled: Dominic The Unstoppa", Enrolled(menu));
                Assert.Equal(-1, game.Screens.ActiveControllers[1]);
                Assert.Equal(0, game.Screens.ActiveControllers[0]);
                game.Tap(PlayerIndex.Two, Buttons.X);
                game.Tap(PlayerIndex.One, Buttons.B);
                Assert.Equal("Enrolled: Ben Live", Enrolled(menu));
                game.Tap(PlayerIndex.Two, Buttons.B);
                Assert.Equal("Enrolled: ", Enrolled(menu));
            }
        }

        [Fact]
        public void WithoutAProfileTheSignInGuideSignsOneInAndEnrolmentCompletes()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = game.MenuReady();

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

        /// <summary>
        /// Pad Two's A asks for slot 1, but the guide signs Ann in on pad One, which then takes the
        /// slot: Ben signing in on pad Two later enrols nobody until pad Two asks again.
        /// </summary>
        [Fact]
        public void ASignInStillPendingGivesUpItsSlotOnceAnotherPadTakesIt()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = game.MenuReady();

                // (A is let go at once: held, it would ask the guide again.)
                game.PressUntil(PlayerIndex.Two, Buttons.A, () => Gamer.SignedInGamers[PlayerIndex.One] != null, 30);
                game.Frames(3);
                Assert.Equal("Ann Local", Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                Assert.Null(Gamer.SignedInGamers[PlayerIndex.Two]);
                game.Tap(PlayerIndex.One, Buttons.A);
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));

                Guide.SignIn(PlayerIndex.Two, "Ben Live");
                game.Frames(3);
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));
                Assert.Equal(0, game.Screens.ActiveControllers[0]);
                Assert.Equal(-1, game.Screens.ActiveControllers[1]);

                game.Tap(PlayerIndex.Two, Buttons.X);
                Assert.Equal("Enrolled: Ann Local, Ben Live", Enrolled(menu));
            }
        }

        [Fact]
        public void OneControllerCannotTakeBothSlotsNorLeaveAnotherOne()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = game.SignInTwo();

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
                Assert.True(Field<bool>(loading, "loadingIsSlow"));

                game.Until(() => game.Top is Winner, 300);
                Assert.Null(game.Find<MainMenu>());
                Assert.Null(game.Find<LoadingScreen>());
            }
        }

        /// <summary>
        /// With one enrolled, Start shows the pop-up, under which the menu takes no input; A or B
        /// closes it, and that B leaves nobody's slot.
        /// </summary>
        [Fact]
        public void StartWithOneEnrolledShowsThePopUpThatAOrBCloses()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = game.SignInTwo();
                game.Tap(PlayerIndex.One, Buttons.A);

                game.Tap(PlayerIndex.One, Buttons.Start);
                Assert.True(game.PopUpShows(NeedTwo));
                game.Tap(PlayerIndex.Two, Buttons.X);
                Assert.Equal(ScreenState.Active, menu.ScreenState);
                Assert.False(menu.IsActive);
                game.Tap(PlayerIndex.Two, Buttons.A);
                Assert.Same(menu, game.Top);
                Assert.True(menu.IsActive);

                // The shared pop-up comes back for a second Start, and B closes it too.
                game.Tap(PlayerIndex.One, Buttons.Start);
                Assert.True(game.PopUpShows(NeedTwo));
                game.Tap(PlayerIndex.One, Buttons.B);
                Assert.Same(menu, game.Top);
                Assert.Null(game.Find<LoadingScreen>());
                Assert.Equal("Enrolled: Ann Local", Enrolled(menu));

                game.Tap(PlayerIndex.Two, Buttons.X);
                Assert.Equal("Enrolled: Ann Local, Ben Live", Enrolled(menu));
            }
        }

        // job 4: buy the full game

        /// <summary>
        /// Y with a local profile, or a Live one without the privilege, shows the pop-up; the B
        /// that closes it leaves nobody's slot, the next B does.
        /// </summary>
        [Fact]
        public void YWithoutPurchasePrivilegeShowsThePopUp()
        {
            using (GameHarness game = new GameHarness())
            {
                game.EnrolTwo();
                MainMenu menu = (MainMenu)game.Top;

                game.Tap(PlayerIndex.One, Buttons.Y);
                Assert.True(game.PopUpShows(NeedPurchase));
                game.Tap(PlayerIndex.One, Buttons.B);
                Assert.Same(menu, game.Top);
                Assert.Equal("Enrolled: Ann Local, Ben Live", Enrolled(menu));

                game.Tap(PlayerIndex.Two, Buttons.Y);
                Assert.True(game.PopUpShows(NeedPurchase));
                game.Tap(PlayerIndex.Two, Buttons.A);
                Assert.Same(menu, game.Top);
                Assert.True(Guide.IsTrialMode);

                game.Tap(PlayerIndex.One, Buttons.B);
                Assert.Equal("Enrolled: Ben Live", Enrolled(menu));
            }
        }

        [Fact]
        public void YWithPurchasePrivilegeOpensTheMarketplaceAndStaysATrial()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = game.MenuReady();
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
                MainMenu menu = game.MenuReady();

                // Nobody signed in: the guide signs the first Live profile in, no pop-up (Y is let
                // go at once, or it would ask for that profile's privilege next).
                game.PressUntil(PlayerIndex.One, Buttons.Y, () => Gamer.SignedInGamers[PlayerIndex.One] != null, 30);
                game.Frames(3);
                Assert.Equal("Ben Live", Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                Assert.Same(menu, game.Top);

                // Someone is signed in, but not on the pad that asks: the pop-up.
                game.Tap(PlayerIndex.Two, Buttons.Y);
                Assert.True(game.PopUpShows(NeedPurchase));
                Assert.Null(Gamer.SignedInGamers[PlayerIndex.Two]);
            }
        }

        // job 5: other titles

        /// <summary>
        /// Back shows OtherTitles, a full screen that hides the menu; A or B closes it (transitioning
        /// off, then the menu comes back on), or it closes itself after 500 updates.
        /// </summary>
        [Fact]
        public void BackShowsOtherTitlesThatAOrBClosesOrItselfAfter500Updates()
        {
            using (GameHarness game = new GameHarness())
            {
                MainMenu menu = game.MenuReady();

                game.Tap(PlayerIndex.Two, Buttons.Back);
                OtherTitles titles = Assert.IsType<OtherTitles>(game.Top);
                game.Until(() => menu.ScreenState == ScreenState.Hidden, 150);
                Assert.Equal(ScreenState.Active, titles.ScreenState);
                VirtualGamePads.Press(PlayerIndex.Two, Buttons.B);
                game.Frames(1);
                VirtualGamePads.Release(PlayerIndex.Two, Buttons.B);
                Assert.True(titles.IsExiting);
                Assert.Same(titles, game.Top);
                game.Until(() => game.Find<OtherTitles>() == null, 60);
                game.Until(() => menu.ScreenState == ScreenState.Active, 150);
                Assert.True(menu.IsActive);

                VirtualGamePads.Press(PlayerIndex.Two, Buttons.Back);
                game.Frames(1);
                long shown = game.Clock.Updates;
                Assert.IsType<OtherTitles>(game.Top);
                VirtualGamePads.Release(PlayerIndex.Two, Buttons.Back);
                game.Until(() => game.Find<OtherTitles>() == null, 900);
                Assert.InRange(game.Clock.Updates - shown, 495, 520);
                Assert.IsType<MainMenu>(game.Top);
            }
        }
    }
}
