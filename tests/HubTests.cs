using System;
using System.Linq;
using System.Reflection;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Rendering;

namespace PaintBoll2.Tests
{
    /// <summary>
    /// Job 6, the hub between chapters, and job 16, the end of the trial, played from the main
    /// menu's Start through the chapters as two players would.
    /// </summary>
    public class HubTests
    {
        [Fact]
        public void HubHoldsThenOpensChapterOneAndAfterItShowsItsWinnerInSlotOneThenOpensChapterTwo()
        {
            using (GameHarness game = new GameHarness())
            {
                UpdateClock clock = UpdateClock.Attach(game);
                game.EnrolTwo();
                UpdateClock.Mark started = clock.When(() => game.Find<Winner>() != null && !game.Screens.LevelInitiated);
                UpdateClock.Mark opened = clock.When(() => game.Find<ChapterInformation>() != null);
                game.Tap(PlayerIndex.One, Buttons.Start);
                game.Until(() => started.At > 0, 600);
                Winner hub = game.Find<Winner>();

                // Both avatars are in the lit scene, with the two code-controlled light groups
                // switched on for the default High quality.
                Assert.NotNull(ChapterPlay.Field<Avatar>(hub, "avatarControllingPlayer_Sunburn"));
                Assert.NotNull(ChapterPlay.Field<Avatar>(hub, "avatarSubordinatePlayer_Sunburn"));
                SceneInterface scene = ChapterPlay.Field<SceneInterface>(hub, "sceneInterface");
                foreach (string name in new[] { "High fill light", "Medium fill light" })
                {
                    PointLight light = scene.LightManager.Lights.OfType<PointLight>().Single(l => l.Name == name);
                    Assert.True(light.Enabled && light.AffectedInCode, name);
                }

                // The start-of-chapter hold, then chapter 1 with its rules on top.
                game.Until(() => opened.At > 0, 400);
                Assert.Equal(350, opened.At - started.At);
                Assert.Equal(new[] { typeof(Winner), typeof(Level1), typeof(ChapterInformation) },
                             game.Screens.GetScreens().Select(s => s.GetType()));

                GameScreen level = game.Find<Level1>();
                UpdateClock.Mark ended = clock.When(() => level.IsExiting && !game.Screens.LevelEnded);
                UpdateClock.Mark next = clock.When(() => game.Find<Level2>() != null);
                HubPlay.PlayChapter(game, 1);
                Assert.Equal(0, game.Screens.LevelWinner);
                Assert.Contains(ended.At, clock.Played("Applause"));
                HubPlay.AssertSlots(game, hub, PlayerIndex.One);

                // The end-of-chapter hold, then chapter 2 with its rules on top.
                game.Until(() => game.Find<ChapterInformation>() != null, 400);
                Assert.Equal(200, next.At - ended.At);
                Assert.Equal(new[] { typeof(Winner), typeof(Level2), typeof(ChapterInformation) },
                             game.Screens.GetScreens().Select(s => s.GetType()));
                Assert.StartsWith("Chapter 2:", ChapterPlay.Field<string>(game.Find<ChapterInformation>(), "ChapterText"));
            }
        }

        [Fact]
        public void LeavingChapterThreeInTheTrialShowsThePurchaseScreenOverTheHubWhoseBLeavesForTheMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                game.EnrolTwo();
                game.Tap(PlayerIndex.One, Buttons.Start);
                for (int chapter = 1; chapter <= 3; chapter++)
                    HubPlay.PlayChapter(game, chapter);
                Winner hub = game.Find<Winner>();
                PurchaseScreen purchase = HubPlay.AwaitPurchaseScreenOverWaitingHub(game);

                // X with a Live profile that may not buy: the pop-up, and still a trial.
                game.Tap(PlayerIndex.Two, Buttons.X);
                Assert.Contains(game.Screens.informationMessageBox, game.Screens.GetScreens());
                Assert.Equal("Account with purchase privileges required!", game.Screens.informationMessageBox.message);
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

        [Fact]
        public void AfterChapterEightTheHubCelebratesWithFireworksAndParticlesAndReturnsToTheMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                UpdateClock clock = UpdateClock.Attach(game);
                game.EnrolTwo();
                game.Tap(PlayerIndex.One, Buttons.Start);
                int[] splashIncrement = { 0, 4, 4, 4, 3, 3, 3, 2, 2 };
                PlayerIndex[] winners = new PlayerIndex[8];
                UpdateClock.Mark ended = null;
                for (int chapter = 1; chapter <= 8; chapter++)
                {
                    game.Until(() => game.Find<ChapterInformation>() != null, 1200);
                    Assert.Equal(splashIncrement[chapter], game.Screens.SplashIncrement);
                    GameScreen level = HubPlay.Level(game);
                    ended = clock.When(() => level.IsExiting && !game.Screens.LevelEnded);
                    HubPlay.PlayChapter(game, chapter);
                    winners[chapter - 1] = game.Screens.LevelWinner == 0 ? PlayerIndex.One : PlayerIndex.Two;
                    if (chapter == 3)
                    {
                        // The trial ends here: the purchase screen holds the hub until the game is
                        // bought, which this test's own call does; it then closes by itself.
                        HubPlay.AwaitPurchaseScreenOverWaitingHub(game);
                        Guide.SimulateTrialMode = false;
                        game.Until(() => game.Find<PurchaseScreen>() == null && ended.At > 0, 120);
                    }
                    HubPlay.AssertSlots(game, game.Find<Winner>(), winners.Take(chapter).ToArray());
                }
                Assert.Equal("Ann Local wins the duel!!!", game.Screens.informationMessageBox.message);

                // The end of the game: applause, fireworks, the particles, then its longer hold.
                Winner hub = game.Find<Winner>();
                UpdateClock.Mark leaving = clock.When(() => hub.IsExiting);
                Assert.Contains(ended.At, clock.Played("Applause"));
                Assert.Contains(ended.At, clock.Played("Fireworks"));
                game.Until(() => ChapterPlay.Field<ProjectMercury.ParticleEffect>(hub, "myEffect").ActiveParticles.Count > 0, 60);
                Assert.True(ChapterPlay.Field<bool>(hub, "MercuryParticleFired"));
                game.Until(() => game.Top is MainMenu && game.Top.ScreenState == ScreenState.Active, 600);
                Assert.Equal(350, leaving.At - ended.At);
                Assert.Single(game.Screens.GetScreens());
            }
        }
    }

    /// <summary>
    /// Plays the hub's way through the chapters as players would.
    /// </summary>
    static class HubPlay
    {
        /// <summary>
        /// Main menu, two enrolled, Start: the loading screen, the hub and its start-of-chapter
        /// hold, until the hub opens the first ChapterInformation.
        /// </summary>
        public static ChapterInformation StartAndAwaitChapterInformation(GameHarness game)
        {
            game.EnrolTwo();
            game.Tap(PlayerIndex.One, Buttons.Start);
            game.Until(() => game.Find<ChapterInformation>() != null, 1200);
            return game.Find<ChapterInformation>();
        }

        /// <summary>
        /// Draws the screens once into a picture, as the game's Draw would.
        /// </summary>
        public static Color[] Render(GameHarness game)
        {
            GraphicsDevice device = game.Game.GraphicsDevice;
            using (RenderTarget2D target = new RenderTarget2D(device, 1280, 720))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                game.Screens.Draw(new GameTime());
                device.SetRenderTarget(null);
                Color[] pixels = new Color[1280 * 720];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>
        /// The hub's score board, drawn: slot n holds the picture of chapter n's winner (pad One
        /// or Two) for each winner given, and the later slots are empty.
        /// </summary>
        public static void AssertSlots(GameHarness game, Winner hub, params PlayerIndex[] winners)
        {
            // The level gone, and the bursts of its last hits (drawn over every screen) faded.
            ScreenManager screens = game.Screens;
            game.Until(() => Level(game) == null && new[] { screens.mercuryEffect, screens.mercuryEffectBlobExplosion,
                screens.mercuryEffectMagicTrail, screens.mercuryEffectStarTrail, screens.mercuryEffectBeamMeUp }
                .All(effect => effect.ActiveParticles.Count == 0), 120);
            Color[] board = Render(game);
            for (int slot = 1; slot <= 8; slot++)
            {
                Rectangle place = ChapterPlay.Field<Rectangle>(hub, "Level" + slot + "WinnerPixRect");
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
        /// From the hub's opening of chapter n until the hub takes up the chapter's end: the
        /// chapter's rules (closed with B after their hold), the play, and A on the winner's pop-up.
        /// </summary>
        public static GameScreen PlayChapter(GameHarness game, int chapter)
        {
            game.Until(() => game.Find<ChapterInformation>() != null, 1200);
            GameScreen level = Level(game);
            Assert.Equal("Level" + chapter, level.GetType().Name);
            Assert.StartsWith("Chapter " + chapter + ":", ChapterPlay.Field<string>(game.Find<ChapterInformation>(), "ChapterText"));
            CloseChapterInformation(game);
            WinChapter(game, level, chapter);
            Assert.Contains(game.Screens.informationMessageBox, game.Screens.GetScreens());
            game.Tap(PlayerIndex.One, Buttons.A);
            game.Until(() => level.IsExiting && (!game.Screens.LevelEnded || game.Find<PurchaseScreen>() != null), 60);
            return level;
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
            game.Until(() => ChapterPlay.Field<bool>(purchase, "timeToMoveOn"), 150);
            game.Frames(30);
            Assert.True(game.Screens.LevelEnded);
            Assert.Equal(new GameScreen[] { hub, purchase }, game.Screens.GetScreens());
            return purchase;
        }

        public static GameScreen Level(GameHarness game)
        {
            return game.Screens.GetScreens().LastOrDefault(s => s.GetType().Name.StartsWith("Level"));
        }

        public static void CloseChapterInformation(GameHarness game)
        {
            ChapterInformation info = game.Find<ChapterInformation>();
            VirtualGamePads.Press(PlayerIndex.One, Buttons.B);
            game.Until(() => info.IsExiting || game.Find<ChapterInformation>() == null, 400);
            VirtualGamePads.Release(PlayerIndex.One, Buttons.B);
            game.Until(() => game.Find<ChapterInformation>() == null, 100);
        }

        /// <summary>
        /// Where pad One's tank goes (in turn) before it opens fire on pad Two's: a way round each
        /// chapter's obstacles to within a paintball's reach.
        /// </summary>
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
        /// Plays the chapter to its winner's pop-up: pad One drives round the obstacles towards pad
        /// Two and fires at it (pad One wins). In chapter 3 the trains between them stop the
        /// paintballs, so there pad One turns its own turret on pad Two and stands in its line of
        /// fire, while pad Two throws its blobs at it (pad Two wins).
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
            ChapterPlay.Aim(PlayerIndex.One, new Vector2(-1, 0));
            VirtualGamePads.Press(PlayerIndex.One, Buttons.RightTrigger);
            game.Until(() => ChapterPlay.Field<bool>(level, "turret1IsActive"), 120);
            VirtualGamePads.Release(PlayerIndex.One, Buttons.RightTrigger);
            ChapterPlay.Aim(PlayerIndex.One, Vector2.Zero);
            // Pad Two throws its three blobs at pad One, then waits for the turret.
            ChapterPlay.Aim(PlayerIndex.Two, new Vector2(-1, 0));
            for (int blob = 0; blob < 3 && !ChapterPlay.IsOver(level); blob++)
            {
                game.Tap(PlayerIndex.Two, Buttons.RightShoulder);
                game.Until(() => !ChapterPlay.Field<bool>(level, "BlobDroppedGamer2"), 120);
            }
            ChapterPlay.Aim(PlayerIndex.Two, Vector2.Zero);
            game.Until(() => ChapterPlay.IsOver(level), 3000);
        }
    }

    /// <summary>
    /// Counts the game's updates and keeps its game time: RunOneFrame runs more than one update
    /// when a frame comes late, so timing checks go by these rather than by frames.
    /// </summary>
    sealed class UpdateClock : GameComponent
    {
        public long Updates;
        public TimeSpan Time;
        readonly System.Collections.Generic.List<Mark> marks = new System.Collections.Generic.List<Mark>();

        UpdateClock(Game game)
            : base(game)
        {
            // After the screens' update.
            UpdateOrder = int.MaxValue;
        }

        public static UpdateClock Attach(GameHarness harness)
        {
            UpdateClock clock = new UpdateClock(harness.Game);
            harness.Game.Components.Add(clock);
            return clock;
        }

        /// <summary>
        /// Notes the first update after which the condition holds.
        /// </summary>
        public Mark When(Func<bool> condition)
        {
            Mark mark = new Mark { Condition = condition };
            marks.Add(mark);
            return mark;
        }

        /// <summary>
        /// The updates in which a cue of that name was started: each play of a cue adds a new Cue
        /// to the audio engine's active ones (whether or not the sound system can be heard).
        /// </summary>
        public long[] Played(string cue)
        {
            return cuesSeen.Where(seen => seen.Key.Name == cue).Select(seen => seen.Value).OrderBy(at => at).ToArray();
        }

        readonly System.Collections.Generic.Dictionary<Cue, long> cuesSeen = new System.Collections.Generic.Dictionary<Cue, long>();

        static readonly FieldInfo activeCues = typeof(AudioEngine).GetField("ActiveCues", BindingFlags.Instance | BindingFlags.NonPublic);

        public override void Update(GameTime gameTime)
        {
            Updates++;
            Time = gameTime.TotalGameTime;
            foreach (Mark mark in marks)
            {
                if (mark.At < 0 && mark.Condition())
                    mark.At = Updates;
            }
            if (AudioManager.audioEngine != null)
            {
                foreach (Cue cue in (System.Collections.Generic.List<Cue>)activeCues.GetValue(AudioManager.audioEngine))
                {
                    if (!cuesSeen.ContainsKey(cue))
                        cuesSeen[cue] = Updates;
                }
            }
        }

        public sealed class Mark
        {
            public Func<bool> Condition;
            public long At = -1;
        }
    }
}
