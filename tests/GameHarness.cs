using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PaintBoll2.Tests
{
    /// <summary>
    /// The real game, stepped with RunOneFrame and played through the controller stand-in.
    /// </summary>
    sealed class GameHarness : IDisposable
    {
        public readonly ValetParkingIncGame Game;
        public readonly ScreenManager Screens;
        public readonly UpdateClock Clock;

        public GameHarness()
        {
            Guide.SimulateTrialMode = true;
            Guide.SignOut(PlayerIndex.One);
            Guide.SignOut(PlayerIndex.Two);
            Game = new ValetParkingIncGame();
            Game.RunOneFrame();
            Screens = Game.Components.OfType<ScreenManager>().Single();
            KeepSoundAlive();
            Clock = new UpdateClock(Game);
            Game.Components.Add(Clock);
        }

        public GameScreen Top
        {
            get { return Screens.GetScreens().Last(); }
        }

        public T Find<T>() where T : GameScreen
        {
            return Screens.GetScreens().OfType<T>().LastOrDefault();
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        /// <summary>Steps until the condition holds; fails after maxFrames.</summary>
        public void Until(Func<bool> condition, int maxFrames = 1200)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return;
                Game.RunOneFrame();
            }
            Assert.True(condition(), "condition not reached in " + maxFrames + " frames");
        }

        /// <summary>Holds a button for a few frames, then lets it go for a few.</summary>
        public void Tap(PlayerIndex player, Buttons button, int frames = 3)
        {
            VirtualGamePads.Press(player, button);
            Frames(frames);
            VirtualGamePads.Release(player, button);
            Frames(frames);
        }

        /// <summary>Runs action after every game update until the result is disposed.</summary>
        public IDisposable OnEveryUpdate(Action action)
        {
            return Clock.Every(action);
        }

        /// <summary>The main menu after the splash, up and taking input.</summary>
        public MainMenu MenuReady()
        {
            Until(() => Top is MainMenu && Top.ScreenState == ScreenState.Active);
            return (MainMenu)Top;
        }

        /// <summary>The main menu, with Ann Local (or another) signed in on pad One and Ben Live on pad Two.</summary>
        public MainMenu SignInTwo(string gamertagOne = "Ann Local")
        {
            MainMenu menu = MenuReady();
            Guide.SignIn(PlayerIndex.One, gamertagOne);
            Guide.SignIn(PlayerIndex.Two, "Ben Live");
            return menu;
        }

        /// <summary>The main menu with Ann Local enrolled by pad One's A, Ben Live by pad Two's X.</summary>
        public void EnrolTwo()
        {
            SignInTwo();
            Tap(PlayerIndex.One, Buttons.A);
            Tap(PlayerIndex.Two, Buttons.X);
        }

        /// <summary>Two enrolled, Start, and the hub up and taking input.</summary>
        public Winner StartAndAwaitTheHub()
        {
            EnrolTwo();
            Tap(PlayerIndex.One, Buttons.Start);
            Until(() => Top is Winner && Top.ScreenState == ScreenState.Active, 300);
            return (Winner)Top;
        }

        /// <summary>The "Enrolled: a, b" line the menu draws; it has no other reader.</summary>
        public static string Enrolled(MainMenu menu)
        {
            return ChapterPlay.Field<string>(menu, "enrolledTraineeNames");
        }

        /// <summary>The shared pop-up is on top, saying message.</summary>
        public bool PopUpShows(string message)
        {
            return Top == Screens.informationMessageBox && Screens.informationMessageBox.message == message;
        }

        /// <summary>The screens (or only the one given) drawn once on black.</summary>
        public Color[] Render(GameScreen alone = null)
        {
            GraphicsDevice device = Game.GraphicsDevice;
            using (RenderTarget2D target = new RenderTarget2D(device, 1280, 720))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                if (alone != null)
                    alone.Draw(new GameTime());
                else
                    Screens.Draw(new GameTime());
                device.SetRenderTarget(null);
                Color[] pixels = new Color[1280 * 720];
                target.GetData(pixels);
                return pixels;
            }
        }

        public static Color At(Color[] pixels, Vector2 point)
        {
            return pixels[(int)point.X + (int)point.Y * 1280];
        }

        public void Dispose()
        {
            Game.Dispose();
        }

        /// <summary>
        /// Game.Dispose shuts OpenAL down but leaves it marked initialised, so AudioManager's static
        /// banks would throw in the next game: this keeps the sound alive through Dispose, and
        /// re-arms it if an earlier game shut it down.
        /// </summary>
        void KeepSoundAlive()
        {
            if (soundController.GetValue(null) == null)
            {
                soundState.SetValue(null, Enum.ToObject(soundState.FieldType, 0));
                SoundEffect.Initialize();
            }
            Game.Components.Add(new SoundKeeper(Game));
        }

        static readonly FieldInfo soundState = typeof(SoundEffect)
            .GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);
        static readonly FieldInfo soundController = typeof(SoundEffect).Assembly
            .GetType("Microsoft.Xna.Framework.Audio.OpenALSoundController")
            .GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic);

        // Marks the sound not initialised while Game.Dispose would shut it down, and back after.
        sealed class SoundKeeper : GameComponent
        {
            public SoundKeeper(Game game)
                : base(game)
            {
                game.Disposed += (sender, e) => soundState.SetValue(null, Enum.ToObject(soundState.FieldType, 1));
            }

            protected override void Dispose(bool disposing)
            {
                soundState.SetValue(null, Enum.ToObject(soundState.FieldType, 0));
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// After the screens' every update: counts it (one RunOneFrame can hold several), keeps the
    /// game time, runs the OnEveryUpdate actions and notes marks and the cues started.
    /// </summary>
    sealed class UpdateClock : GameComponent
    {
        public long Updates;
        public TimeSpan Time;
        readonly List<Mark> marks = new List<Mark>();
        readonly List<Action> actions = new List<Action>();
        readonly Dictionary<Cue, long> cuesSeen = new Dictionary<Cue, long>();

        static readonly FieldInfo activeCues = typeof(AudioEngine).GetField("ActiveCues", BindingFlags.Instance | BindingFlags.NonPublic);

        public UpdateClock(Game game)
            : base(game)
        {
            UpdateOrder = int.MaxValue;
        }

        public IDisposable Every(Action action)
        {
            actions.Add(action);
            return new Removal(() => actions.Remove(action));
        }

        sealed class Removal : IDisposable
        {
            readonly Action remove;

            public Removal(Action remove)
            {
                this.remove = remove;
            }

            public void Dispose()
            {
                remove();
            }
        }

        /// <summary>Notes the first update after which the condition holds.</summary>
        public Mark When(Func<bool> condition)
        {
            Mark mark = new Mark { Condition = condition };
            marks.Add(mark);
            return mark;
        }

        /// <summary>The updates in which a cue of that name was started (heard or not).</summary>
        public long[] Played(string cue)
        {
            return cuesSeen.Where(seen => seen.Key.Name == cue).Select(seen => seen.Value).OrderBy(at => at).ToArray();
        }

        public override void Update(GameTime gameTime)
        {
            Updates++;
            Time = gameTime.TotalGameTime;
            foreach (Action action in actions.ToArray())
                action();
            foreach (Mark mark in marks)
            {
                if (mark.At < 0 && mark.Condition())
                    mark.At = Updates;
            }
            if (AudioManager.audioEngine != null)
            {
                foreach (Cue cue in (List<Cue>)activeCues.GetValue(AudioManager.audioEngine))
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

namespace PaintBoll2.Tests
{
    /// <summary>
    /// Playing a chapter (Level1..Level8): pad One drives the level's Gamer1, pad Two its Gamer2.
    /// Positions are in screen pixels (Y down); private fields are read by reflection.
    /// </summary>
    static class ChapterPlay
    {
        // MonoGame's default (IndependentAxes) dead zones: a stick axis inside them reads 0, the
        // rest is rescaled to 0..1, so a stick direction is set through StickFor.
        const float LeftDeadZone = 7849 / 32767f;
        const float RightDeadZone = 8689 / 32767f;

        /// <summary>A private (or public) field of a screen, by name.</summary>
        public static T Field<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        /// <summary>Gamer1 (pad One) or Gamer2 (pad Two) of a level.</summary>
        public static Vector2 TankPosition(GameScreen level, PlayerIndex pad)
        {
            return Field<Sprite>(level, pad == PlayerIndex.One ? "Gamer1" : "Gamer2").Position;
        }

        /// <summary>How far pad One's or Two's splash bar is filled.</summary>
        public static int HitLevel(GameScreen level, PlayerIndex pad)
        {
            return Field<int>(level, pad == PlayerIndex.One ? "Gamer1HitLevel" : "Gamer2HitLevel");
        }

        /// <summary>True once the chapter has a winner.</summary>
        public static bool IsOver(GameScreen level)
        {
            return Field<object>(level, "currentGameState").ToString() == "OverAndOut";
        }

        public static float Angle(Vector2 v)
        {
            return (float)Math.Atan2(v.Y, v.X);
        }

        /// <summary>
        /// Enrols two and opens chapter n as the hub does (the level, its ChapterInformation over
        /// it, closed by B after the hold). Chapters 4 to 8 lie behind the trial: this turns it off.
        /// </summary>
        public static GameScreen OpenChapter(this GameHarness game, int chapter)
        {
            if (chapter > 3)
                Guide.SimulateTrialMode = false;
            game.EnrolTwo();
            GameScreen level = (GameScreen)Activator.CreateInstance(typeof(Level1).Assembly.GetType("PaintBoll2.Level" + chapter));
            game.Screens.AddScreen(level);
            game.Screens.AddScreen(new ChapterInformation(chapter));
            game.CloseChapterInformation();
            game.Until(() => game.Top == level && level.IsActive, 120);
            return level;
        }

        /// <summary>Holds B on the chapter's rules until they close (after their hold).</summary>
        public static void CloseChapterInformation(this GameHarness game)
        {
            ChapterInformation info = game.Find<ChapterInformation>();
            VirtualGamePads.Press(PlayerIndex.One, Buttons.B);
            game.Until(() => info.IsExiting || game.Find<ChapterInformation>() == null, 400);
            VirtualGamePads.Release(PlayerIndex.One, Buttons.B);
            game.Until(() => game.Find<ChapterInformation>() == null, 100);
        }

        /// <summary>The stick position that reads, after the dead zone, as a screen direction.</summary>
        public static Vector2 StickFor(Vector2 screenDirection, float deadZone)
        {
            if (screenDirection == Vector2.Zero)
                return Vector2.Zero;
            Vector2 wanted = Vector2.Normalize(new Vector2(screenDirection.X, -screenDirection.Y)) * 0.5f;
            return new Vector2(Raw(wanted.X, deadZone), Raw(wanted.Y, deadZone));
        }

        static float Raw(float value, float deadZone)
        {
            if (Math.Abs(value) < 0.0005f)
                return 0f;
            return Math.Sign(value) * (Math.Abs(value) * (1f - deadZone) + deadZone + 0.0005f);
        }

        /// <summary>Holds the left stick (move) towards a screen direction.</summary>
        public static void Steer(PlayerIndex pad, Vector2 screenDirection)
        {
            VirtualGamePads.SetLeftStick(pad, StickFor(screenDirection, LeftDeadZone));
        }

        /// <summary>Holds the right stick (aim) towards a screen direction.</summary>
        public static void Aim(PlayerIndex pad, Vector2 screenDirection)
        {
            VirtualGamePads.SetRightStick(pad, StickFor(screenDirection, RightDeadZone));
        }

        /// <summary>
        /// Drives pad One's tank to targetOne and pad Two's to targetTwo (null: leave it), steering
        /// after every update, until both are within 5 pixels; fails after maxFrames.
        /// </summary>
        public static void DriveTo(this GameHarness game, GameScreen level, Vector2? targetOne, Vector2? targetTwo,
                                   int maxFrames = 400)
        {
            bool there = false;
            Action steer = () =>
            {
                bool oneThere = SteerTowards(level, PlayerIndex.One, targetOne);
                bool twoThere = SteerTowards(level, PlayerIndex.Two, targetTwo);
                there = oneThere && twoThere;
            };
            steer();
            try
            {
                using (game.OnEveryUpdate(steer))
                {
                    for (int frame = 0; !there; frame++)
                    {
                        Assert.True(frame < maxFrames, "tanks stuck at " + TankPosition(level, PlayerIndex.One) +
                            " / " + TankPosition(level, PlayerIndex.Two));
                        game.Frames(1);
                    }
                }
            }
            finally
            {
                VirtualGamePads.SetLeftStick(PlayerIndex.One, Vector2.Zero);
                VirtualGamePads.SetLeftStick(PlayerIndex.Two, Vector2.Zero);
            }
            game.Frames(1);
        }

        static bool SteerTowards(GameScreen level, PlayerIndex pad, Vector2? target)
        {
            Vector2 offset = target.HasValue ? target.Value - TankPosition(level, pad) : Vector2.Zero;
            bool there = offset.Length() <= 5f;
            Steer(pad, there ? Vector2.Zero : offset);
            return there;
        }

        /// <summary>Drives pad One's tank one way until it stands still (blocked); returns where.</summary>
        public static Vector2 DriveUntilStopped(this GameHarness game, GameScreen level, Vector2 direction)
        {
            Vector2 start = TankPosition(level, PlayerIndex.One), at;
            Steer(PlayerIndex.One, direction);
            game.Until(() => TankPosition(level, PlayerIndex.One) != start, 60);
            for (int tries = 0; ; tries++)
            {
                at = TankPosition(level, PlayerIndex.One);
                game.Frames(20);
                if (TankPosition(level, PlayerIndex.One) == at)
                    break;
                Assert.True(tries < 20, "the tank never stopped: " + at);
            }
            Steer(PlayerIndex.One, Vector2.Zero);
            game.Frames(1);
            return at;
        }

        /// <summary>
        /// Pad One fires that many balls at pad Two's tank; returns the largest X any of them reached.
        /// </summary>
        public static float FireAndTrackFarthestBall(this GameHarness game, GameScreen level, int shots)
        {
            List<Fireball> balls = Field<List<Fireball>>(level, "GamerOneBullets");
            int countBefore = Field<int>(level, "PaintBallCountGamer1");
            float farthest = float.MinValue;
            using (game.OnEveryUpdate(() =>
            {
                foreach (Fireball ball in balls.Where(b => b.Visible))
                    farthest = Math.Max(farthest, ball.Position.X);
            }))
            {
                VirtualGamePads.Press(PlayerIndex.One, Buttons.RightTrigger);
                game.Until(() =>
                {
                    Aim(PlayerIndex.One, TankPosition(level, PlayerIndex.Two) - TankPosition(level, PlayerIndex.One));
                    return Field<int>(level, "PaintBallCountGamer1") <= countBefore - shots;
                }, 200);
                VirtualGamePads.Release(PlayerIndex.One, Buttons.RightTrigger);
                game.Until(() => balls.All(b => !b.Visible), 120);
            }
            VirtualGamePads.SetRightStick(PlayerIndex.One, Vector2.Zero);
            Assert.True(farthest > float.MinValue, "no ball was fired");
            return farthest;
        }

        /// <summary>
        /// Pad One fires at turret 1 (at aimAt) until it is active: it turns from pad One on pad Two
        /// and its first ball leaves it towards him.
        /// </summary>
        public static void ShootTurretOne(this GameHarness game, GameScreen level, Vector2 aimAt)
        {
            Assert.False(Field<bool>(level, "turret1IsActive"));
            Assert.Equal(1, Field<int>(level, "turret1Enemy"));
            int twosBar = HitLevel(level, PlayerIndex.Two);
            Action aim = () => Aim(PlayerIndex.One, aimAt - TankPosition(level, PlayerIndex.One));
            aim();
            game.Frames(1);
            game.PressUntil(PlayerIndex.One, Buttons.RightTrigger, () =>
            {
                aim();
                return Field<bool>(level, "turret1IsActive");
            }, 120);
            VirtualGamePads.SetRightStick(PlayerIndex.One, Vector2.Zero);
            Assert.Equal(2, Field<int>(level, "turret1Enemy"));
            Assert.Equal(twosBar, HitLevel(level, PlayerIndex.Two));

            Vector2 turret = Field<Sprite>(level, "Turret1").Position;
            Fireball turretBall = Field<List<Fireball>>(level, "Turret1Balls")[0];
            Vector2 launched = Vector2.Zero;
            float flightAngle = float.NaN;
            using (game.OnEveryUpdate(() =>
            {
                if (turretBall.Visible && launched == Vector2.Zero)
                    launched = turretBall.Position;
                else if (turretBall.Visible && float.IsNaN(flightAngle))
                    flightAngle = Angle(turretBall.Position - launched);
            }))
            {
                game.Until(() => !float.IsNaN(flightAngle), 300);
            }
            Assert.Equal(turret, launched);
            Assert.Equal(Angle(TankPosition(level, PlayerIndex.Two) - turret), flightAngle, 2);
        }

        /// <summary>The shooter fires at the other tank, re-aimed every update, until the level is over.</summary>
        public static void FireAtOpponentUntilChapterEnds(this GameHarness game, GameScreen level, PlayerIndex shooter,
                                                          int maxFrames = 2000)
        {
            PlayerIndex target = shooter == PlayerIndex.One ? PlayerIndex.Two : PlayerIndex.One;
            Action aim = () => Aim(shooter, TankPosition(level, target) - TankPosition(level, shooter));
            aim();
            VirtualGamePads.Press(shooter, Buttons.RightTrigger);
            try
            {
                using (game.OnEveryUpdate(aim))
                {
                    game.Until(() => IsOver(level), maxFrames);
                }
            }
            finally
            {
                VirtualGamePads.Release(shooter, Buttons.RightTrigger);
                VirtualGamePads.SetRightStick(shooter, Vector2.Zero);
            }
        }

        /// <summary>
        /// Plays the chapter to its end with play, checking the winner's first paintball hit (the
        /// bar fills by SplashIncrement, rumble, hit particles) and every rise of the other's bar (a
        /// ball's increment or a blob's four); then the win, and A (pad One) or B (pad Two) moving on.
        /// </summary>
        public static void PlayToTheWin(this GameHarness game, GameScreen level, PlayerIndex winner, string popUp,
                                        Action play)
        {
            PlayerIndex loser = winner == PlayerIndex.One ? PlayerIndex.Two : PlayerIndex.One;
            int increment = game.Screens.SplashIncrement;
            int gamer1Score = game.Screens.Gamer1Score, gamer2Score = game.Screens.Gamer2Score;
            int winnersBar = HitLevel(level, winner);
            game.Screens.LevelWinner = winner == PlayerIndex.One ? 1 : 0;
            ParticleEffect hitEffect = game.Screens.mercuryEffect;
            int lastHit = HitLevel(level, loser);
            List<int> rises = new List<int>();
            bool hitSeen = false, rumbled = false, rumbleStopped = false;
            Particle[] hitParticles = null;
            using (game.OnEveryUpdate(() =>
            {
                int hit = HitLevel(level, loser);
                if (hit != lastHit)
                {
                    rises.Add(hit - lastHit);
                    if (!hitSeen && hit - lastHit == increment && hit < 100)
                    {
                        hitSeen = true;
                        rumbled = Field<bool>(level, "isControllerVibrating");
                        Vector2 hitAt = TankPosition(level, loser);
                        hitParticles = hitEffect.ActiveParticles
                            .Where(p => Vector2.Distance(p.Position, hitAt) <= hitEffect.Speed / 60f + 0.01f).ToArray();
                    }
                    lastHit = hit;
                }
                else if (hitSeen && rumbled && !Field<bool>(level, "isControllerVibrating"))
                {
                    rumbleStopped = true;
                }
            }))
            {
                play();
            }

            // The hits.
            Assert.True(hitSeen, "never hit by a paintball; the bar rose by " + string.Join(", ", rises));
            Assert.All(rises, rise => Assert.Contains(rise, new[] { increment, 2 * increment, 4 * increment }));
            Assert.True(rumbled, "no rumble at the hit");
            Assert.True(rumbleStopped, "the rumble never stopped");
            Assert.True(hitParticles.Length >= hitEffect.ParticlesPerTrigger, "no hit particles on the hit tank");

            // The win (chapter 8's turrets fire at both, and may hit in the winning update).
            Assert.True(IsOver(level));
            Assert.True(HitLevel(level, loser) >= 100);
            if (level is Level8)
                Assert.True(HitLevel(level, winner) < 100);
            else
            {
                Assert.Equal(winnersBar, HitLevel(level, winner));
                Assert.False(Field<bool>(level, "isControllerVibrating"));
            }
            Assert.Equal(gamer1Score + (winner == PlayerIndex.One ? 1 : 0), game.Screens.Gamer1Score);
            Assert.Equal(gamer2Score + (winner == PlayerIndex.Two ? 1 : 0), game.Screens.Gamer2Score);
            Assert.Equal(winner == PlayerIndex.One ? 0 : 1, game.Screens.LevelWinner);
            Assert.Equal(popUp, game.Screens.informationMessageBox.message);
            ParticleEffect stars = game.Screens.mercuryEffectStarTrail;
            Vector2 winnerAt = TankPosition(level, winner);
            Assert.NotEmpty(stars.ActiveParticles);
            Assert.All(stars.ActiveParticles,
                p => Assert.True(Vector2.Distance(p.Position, winnerAt) <= stars.Speed * p.Age + 0.5f));

            // Over and out: no more play.
            Vector2 loserAt = TankPosition(level, loser);
            Steer(loser, new Vector2(-1, 0));
            game.Frames(10);
            Steer(loser, Vector2.Zero);
            Assert.Equal(loserAt, TankPosition(level, loser));

            // A or B closes the pop-up and the level leaves, setting LevelEnded.
            game.Until(() => game.Top == game.Screens.informationMessageBox &&
                             game.Top.ScreenState == ScreenState.Active, 60);
            Assert.False(game.Screens.LevelEnded);
            game.Tap(winner, winner == PlayerIndex.One ? Buttons.A : Buttons.B);
            game.Until(() => !game.Screens.GetScreens().Contains(level), 120);
            Assert.True(game.Screens.LevelEnded);
            Assert.DoesNotContain(game.Screens.informationMessageBox, game.Screens.GetScreens());
        }

        /// <summary>Holds a button until done() holds after an update, and lets it go right there.</summary>
        public static void PressUntil(this GameHarness game, PlayerIndex pad, Buttons button, Func<bool> done,
                                      int maxFrames = 120)
        {
            bool finished = false;
            VirtualGamePads.Press(pad, button);
            try
            {
                using (game.OnEveryUpdate(() =>
                {
                    if (!finished && done())
                    {
                        finished = true;
                        VirtualGamePads.Release(pad, button);
                    }
                }))
                {
                    game.Until(() => finished, maxFrames);
                }
            }
            finally
            {
                VirtualGamePads.Release(pad, button);
            }
        }
    }
}
