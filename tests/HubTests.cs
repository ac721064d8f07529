using System.Linq;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Rendering;
using static PaintBoll2.Tests.ChapterPlay;

namespace PaintBoll2.Tests
{
    /// <summary>Job 6, the hub between chapters, and job 16, the end of the trial.</summary>
    public class HubTests
    {
        [Fact]
        public void LeavingChapterThreeInTheTrialShowsThePurchaseScreenOverTheHubWhoseBLeavesForTheMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                Winner hub = game.StartAndAwaitTheHub();
                for (int chapter = 1; chapter <= 3; chapter++)
                    HubPlay.PlayChapter(game, chapter);
                PurchaseScreen purchase = HubPlay.AwaitPurchaseScreenOverWaitingHub(game);

                // X with a Live profile that may not buy: the pop-up, and still a trial.
                game.Tap(PlayerIndex.Two, Buttons.X);
                Assert.True(game.PopUpShows("Account with purchase privileges required!"));
                Assert.True(Guide.IsTrialMode);

                // B closes the pop-up only; B again leaves for the main menu, music paused on
                // the way and playing again there. Chapter 4 is never opened.
                game.Tap(PlayerIndex.One, Buttons.B);
                Assert.Equal(new GameScreen[] { hub, purchase }, game.Screens.GetScreens());
                for (int press = 0; press < 2 && game.Find<LoadingScreen>() == null; press++)
                    game.Tap(PlayerIndex.One, Buttons.B);
                Assert.NotNull(game.Find<LoadingScreen>());
                Assert.True(AudioManager.FasterDoesIt.IsPaused);
                game.Until(() => game.Top is MainMenu && game.Top.ScreenState == ScreenState.Active, 300);
                Assert.Single(game.Screens.GetScreens());
                Assert.True(AudioManager.FasterDoesIt.IsPlaying && !AudioManager.FasterDoesIt.IsPaused);
                game.Frames(30);
                Assert.Null(game.Find<Level4>());
            }
        }

        /// <summary>
        /// The hub holds (350 updates at the start, 200 after a chapter), opens each chapter with
        /// its rules on top and shows each winner in its slot with applause; after chapter 8,
        /// fireworks and particles, and back to the main menu. Pad One wins all but chapter 3.
        /// </summary>
        [Fact]
        public void HubOpensEachChapterAfterItsHoldShowsItsWinnerAndAfterChapterEightCelebrates()
        {
            using (GameHarness game = new GameHarness())
            {
                UpdateClock clock = game.Clock;
                UpdateClock.Mark started = clock.When(() => game.Find<Winner>() != null && !game.Screens.LevelInitiated);
                Winner hub = game.StartAndAwaitTheHub();
                game.Until(() => started.At > 0, 600);

                // Both avatars are in the lit scene, with the two code-controlled light groups
                // switched on for the default High quality.
                Assert.NotNull(Field<Avatar>(hub, "avatarControllingPlayer_Sunburn"));
                Assert.NotNull(Field<Avatar>(hub, "avatarSubordinatePlayer_Sunburn"));
                SceneInterface scene = Field<SceneInterface>(hub, "sceneInterface");
                IEditorObject[] codeLights = scene.LightManager.Lights.OfType<IEditorObject>()
                                                   .Where(l => l.AffectedInCode).ToArray();
                Assert.Equal(2, codeLights.Length);
                Assert.All(codeLights, l => Assert.True(((ILight)l).Enabled));

                int[] splashIncrement = { 0, 4, 4, 4, 3, 3, 3, 2, 2 };
                PlayerIndex[] winners = new PlayerIndex[8];
                UpdateClock.Mark ended = started;
                for (int chapter = 1; chapter <= 8; chapter++)
                {
                    UpdateClock.Mark opened = clock.When(() => game.Find<ChapterInformation>() != null);
                    game.Until(() => opened.At > 0, 1200);
                    // After chapter 3 the purchase screen held the hub.
                    if (chapter != 4)
                        Assert.Equal(chapter == 1 ? 350 : 200, opened.At - ended.At);
                    GameScreen level = HubPlay.Level(game);
                    Assert.Equal(new[] { typeof(Winner), level.GetType(), typeof(ChapterInformation) },
                                 game.Screens.GetScreens().Select(s => s.GetType()));
                    Assert.Equal(splashIncrement[chapter], game.Screens.SplashIncrement);
                    ended = clock.When(() => level.IsExiting && !game.Screens.LevelEnded);
                    HubPlay.PlayChapter(game, chapter);
                    winners[chapter - 1] = chapter == 3 ? PlayerIndex.Two : PlayerIndex.One;
                    Assert.Equal(chapter == 3 ? 1 : 0, game.Screens.LevelWinner);
                    if (chapter == 3)
                    {
                        // The trial ends here: the purchase screen holds the hub until the game is
                        // bought, which this test's own call does; it then closes by itself.
                        HubPlay.AwaitPurchaseScreenOverWaitingHub(game);
                        Guide.SimulateTrialMode = false;
                    }
                    game.Until(() => game.Find<PurchaseScreen>() == null && ended.At > 0, 120);
                    Assert.Contains(ended.At, clock.Played("Applause"));
                    HubPlay.AssertSlots(game, hub, winners.Take(chapter).ToArray());
                }
                Assert.Equal("Ann Local wins the duel!!!", game.Screens.informationMessageBox.message);

                // The end of the game: fireworks, the particles, then its longer hold.
                UpdateClock.Mark leaving = clock.When(() => hub.IsExiting);
                Assert.Contains(ended.At, clock.Played("Fireworks"));
                game.Until(() => Field<ProjectMercury.ParticleEffect>(hub, "myEffect").ActiveParticles.Count > 0, 60);
                Assert.True(Field<bool>(hub, "MercuryParticleFired"));
                game.Until(() => game.Top is MainMenu && game.Top.ScreenState == ScreenState.Active, 600);
                Assert.Equal(350, leaving.At - ended.At);
                Assert.Single(game.Screens.GetScreens());
            }
        }
    }

    /// <summary>The hub's way through the chapters, played as players would.</summary>
    static class HubPlay
    {
        /// <summary>Two enrolled, Start, and the hub's hold until it opens the first chapter's rules.</summary>
        public static ChapterInformation StartAndAwaitChapterInformation(GameHarness game)
        {
            game.StartAndAwaitTheHub();
            game.Until(() => game.Find<ChapterInformation>() != null, 1200);
            return game.Find<ChapterInformation>();
        }

        /// <summary>
        /// The hub's score board, drawn: slot n holds the picture of chapter n's winner (pad One
        /// or Two), the later slots are empty.
        /// </summary>
        public static void AssertSlots(GameHarness game, Winner hub, params PlayerIndex[] winners)
        {
            // The level gone, and the bursts of its last hits (drawn over every screen) faded.
            ScreenManager screens = game.Screens;
            game.Until(() => Level(game) == null && new[] { screens.mercuryEffect, screens.mercuryEffectBlobExplosion,
                screens.mercuryEffectMagicTrail, screens.mercuryEffectStarTrail, screens.mercuryEffectBeamMeUp }
                .All(effect => effect.ActiveParticles.Count == 0), 120);
            Color[] board = game.Render();
            for (int slot = 1; slot <= 8; slot++)
            {
                Rectangle place = Field<Rectangle>(hub, "Level" + slot + "WinnerPixRect");
                Color shown = board[place.Center.Y * 1280 + place.Center.X];
                if (slot <= winners.Length)
                    Assert.True(PictureOf(game, winners[slot - 1]) == shown, "slot " + slot + " shows " + shown);
                else
                    Assert.True(Color.Black == shown, "slot " + slot + " is not empty: " + shown);
            }
        }

        static Color PictureOf(GameHarness game, PlayerIndex pad)
        {
            using (Texture2D picture = Texture2D.FromStream(game.Game.GraphicsDevice,
                       Gamer.SignedInGamers[pad].GetProfile().GetGamerPicture()))
            {
                Color[] pixel = new Color[1];
                picture.GetData(0, new Rectangle(32, 32, 1, 1), pixel, 0, 1);
                return pixel[0];
            }
        }

        /// <summary>
        /// From the hub's opening of chapter n until it takes the chapter's end up: the rules
        /// (closed with B after their hold), the play, and A on the winner's pop-up.
        /// </summary>
        public static void PlayChapter(GameHarness game, int chapter)
        {
            game.Until(() => game.Find<ChapterInformation>() != null, 1200);
            GameScreen level = Level(game);
            Assert.Equal("Level" + chapter, level.GetType().Name);
            Assert.StartsWith("Chapter " + chapter + ":", Field<string>(game.Find<ChapterInformation>(), "ChapterText"));
            game.CloseChapterInformation();
            WinChapter(game, level, chapter);
            Assert.Contains(game.Screens.informationMessageBox, game.Screens.GetScreens());
            game.Tap(PlayerIndex.One, Buttons.A);
            game.Until(() => level.IsExiting && (!game.Screens.LevelEnded || game.Find<PurchaseScreen>() != null), 60);
        }

        /// <summary>
        /// After chapter 3's winner pop-up in the trial: the purchase screen over the hub, which
        /// does not take the chapter's end up nor open chapter 4 while it is there.
        /// </summary>
        public static PurchaseScreen AwaitPurchaseScreenOverWaitingHub(GameHarness game)
        {
            PurchaseScreen purchase = game.Find<PurchaseScreen>();
            Assert.NotNull(purchase);
            game.Until(() => Level(game) == null, 60);
            Winner hub = game.Find<Winner>();
            Assert.Equal(new GameScreen[] { hub, purchase }, game.Screens.GetScreens());
            Assert.True(purchase.IsPopup);
            Assert.NotEqual(ScreenState.Hidden, hub.ScreenState);
            game.Until(() => Field<bool>(purchase, "timeToMoveOn"), 150);
            game.Frames(30);
            Assert.True(game.Screens.LevelEnded);
            Assert.Equal(new GameScreen[] { hub, purchase }, game.Screens.GetScreens());
            return purchase;
        }

        public static GameScreen Level(GameHarness game)
        {
            return game.Screens.GetScreens().LastOrDefault(s => s.GetType().Name.StartsWith("Level"));
        }

        /// <summary>Where pad One's tank goes, round each chapter's obstacles, before it fires.</summary>
        static readonly Vector2[][] RouteOne =
        {
            null,
            new[] { new Vector2(30, 130), new Vector2(950, 130) },
            new[] { new Vector2(950, 100) },
            null,
            new[] { new Vector2(950, 100) },
            new[] { new Vector2(70, 250), new Vector2(780, 250) },
            new Vector2[0],
            new[] { new Vector2(850, 100) },
            new[] { new Vector2(35, 100), new Vector2(800, 100) },
        };

        /// <summary>
        /// Plays to the winner's pop-up: pad One drives round the obstacles and fires at pad Two. In
        /// chapter 3, whose trains stop paintballs, pad One stands in the line of fire of its own
        /// turret turned on pad Two, who throws blobs at it (pad Two wins).
        /// </summary>
        public static void WinChapter(GameHarness game, GameScreen level, int chapter)
        {
            if (chapter == 3)
            {
                LoseToOwnTurret(game, level);
                return;
            }
            foreach (Vector2 stop in RouteOne[chapter])
                game.DriveTo(level, stop, null);
            game.FireAtOpponentUntilChapterEnds(level, PlayerIndex.One, 3000);
        }

        static void LoseToOwnTurret(GameHarness game, GameScreen level)
        {
            game.DriveTo(level, new Vector2(480, 360), new Vector2(800, 360), 600);
            // Pad One shoots its turret (at 400, 360), which then turns on pad Two, through pad One.
            Aim(PlayerIndex.One, new Vector2(-1, 0));
            VirtualGamePads.Press(PlayerIndex.One, Buttons.RightTrigger);
            game.Until(() => Field<bool>(level, "turret1IsActive"), 120);
            VirtualGamePads.Release(PlayerIndex.One, Buttons.RightTrigger);
            Aim(PlayerIndex.One, Vector2.Zero);
            // Pad Two throws its three blobs at pad One, then waits for the turret.
            Aim(PlayerIndex.Two, new Vector2(-1, 0));
            for (int blob = 0; blob < 3 && !IsOver(level); blob++)
            {
                game.Tap(PlayerIndex.Two, Buttons.RightShoulder);
                game.Until(() => !Field<bool>(level, "BlobDroppedGamer2"), 120);
            }
            Aim(PlayerIndex.Two, Vector2.Zero);
            game.Until(() => IsOver(level), 3000);
        }
    }
}
