using System;
using System.Linq;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using PaintBoll2;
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

        public GameHarness()
        {
            Guide.SimulateTrialMode = true;
            Guide.SignOut(PlayerIndex.One);
            Guide.SignOut(PlayerIndex.Two);
            Game = new ValetParkingIncGame();
            Game.RunOneFrame();
            Screens = Game.Components.OfType<ScreenManager>().Single();
            this.KeepSoundAlive();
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

        /// <summary>
        /// Steps until the condition holds; fails after maxFrames.
        /// </summary>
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

        /// <summary>
        /// Holds a button for a few frames, then lets it go for a few.
        /// </summary>
        public void Tap(PlayerIndex player, Buttons button, int frames = 3)
        {
            VirtualGamePads.Press(player, button);
            Frames(frames);
            VirtualGamePads.Release(player, button);
            Frames(frames);
        }

        /// <summary>
        /// Main menu after the splash, with two profiles enrolled: pad One on A, pad Two on X.
        /// </summary>
        public void EnrolTwo()
        {
            Until(() => Top is MainMenu && Top.ScreenState == ScreenState.Active);
            Guide.SignIn(PlayerIndex.One, "Ann Local");
            Guide.SignIn(PlayerIndex.Two, "Ben Live");
            Tap(PlayerIndex.One, Buttons.A);
            Tap(PlayerIndex.Two, Buttons.X);
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }
}

namespace PaintBoll2.Tests
{
    /// <summary>
    /// Helpers for playing a chapter (Level1..Level8) through the controller stand-in, after
    /// GameHarness.EnrolTwo(): pad One drives the level's Gamer1, pad Two its Gamer2. Positions are
    /// in screen pixels (Y down); the levels' private fields are read by reflection.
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
            System.Reflection.FieldInfo field = FindField(target, name);
            return (T)field.GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            FindField(target, name).SetValue(target, value);
        }

        static System.Reflection.FieldInfo FindField(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                System.Reflection.FieldInfo field = type.GetField(name,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        /// <summary>Gamer1 (pad One) or Gamer2 (pad Two) of a level.</summary>
        public static Vector2 TankPosition(GameScreen level, PlayerIndex pad)
        {
            return Field<Sprite>(level, pad == PlayerIndex.One ? "Gamer1" : "Gamer2").Position;
        }

        /// <summary>"Gamer1HitLevel" or "Gamer2HitLevel": how far pad One's or Two's splash bar is filled.</summary>
        public static int HitLevel(GameScreen level, PlayerIndex pad)
        {
            return Field<int>(level, pad == PlayerIndex.One ? "Gamer1HitLevel" : "Gamer2HitLevel");
        }

        /// <summary>True once the level's currentGameState is OverAndOut (a chapter winner).</summary>
        public static bool IsOver(GameScreen level)
        {
            return FindField(level, "currentGameState").GetValue(level).ToString() == "OverAndOut";
        }

        /// <summary>
        /// Opens a chapter as Winner.proceedToTheNextLevel does (the level, then its
        /// ChapterInformation over it), dismisses the rules with B after their hold and steps until
        /// the level is active.
        /// </summary>
        public static void OpenChapter(this GameHarness game, GameScreen level, int chapter)
        {
            game.Screens.AddScreen(level);
            game.Screens.AddScreen(new ChapterInformation(chapter));
            VirtualGamePads.Press(PlayerIndex.One, Buttons.B);
            game.Until(() => game.Find<ChapterInformation>() == null, 600);
            VirtualGamePads.Release(PlayerIndex.One, Buttons.B);
            game.Until(() => level.ScreenState == ScreenState.Active && level.IsActive, 120);
        }

        /// <summary>
        /// The stick position that reads, after MonoGame's dead zone, as the given screen direction
        /// (Y down); Vector2.Zero lets the stick go.
        /// </summary>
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

        /// <summary>Holds the left stick (move, and face the way of travel) towards a screen direction.</summary>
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
        /// afresh after every update, until both are within 5 pixels; fails if that takes over
        /// maxFrames (blocked by an obstacle, say). The sticks are let go at the end.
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
                        Assert.True(frame < maxFrames, "tanks not at " + targetOne + " / " + targetTwo + " after " +
                            maxFrames + " frames: " + TankPosition(level, PlayerIndex.One) + " / " +
                            TankPosition(level, PlayerIndex.Two));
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

        /// <summary>
        /// Holds the shooter's trigger down and its right stick on the other tank (re-aimed after
        /// every update) until the level is over, or fails after maxFrames; then lets both go.
        /// </summary>
        public static void FireAtOpponentUntilChapterEnds(this GameHarness game, GameScreen level, PlayerIndex shooter,
                                                          int maxFrames = 1500)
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
        /// Runs action after every game update (the screens' Update) until the result is disposed:
        /// one RunOneFrame can hold several updates when the machine is slow, so per-update facts
        /// (a ball's flight, a turret's turn) are sampled here.
        /// </summary>
        public static IDisposable OnEveryUpdate(this GameHarness game, Action action)
        {
            UpdateHook hook = new UpdateHook(game.Game, action);
            game.Game.Components.Add(hook);
            return new Unhook(hook);
        }

        sealed class UpdateHook : GameComponent
        {
            readonly Action action;

            public UpdateHook(Game game, Action action)
                : base(game)
            {
                this.action = action;
                UpdateOrder = int.MaxValue;
            }

            public override void Update(GameTime gameTime)
            {
                action();
            }
        }

        sealed class Unhook : IDisposable
        {
            readonly GameComponent hook;

            public Unhook(GameComponent hook)
            {
                this.hook = hook;
            }

            public void Dispose()
            {
                hook.Game.Components.Remove(hook);
            }
        }

        /// <summary>
        /// Holds a button of a pad until done() holds after an update, and lets it go right there
        /// (before the next update, however many one RunOneFrame runs); fails after maxFrames.
        /// </summary>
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

        /// <summary>
        /// MonoGame's Game.Dispose shuts the OpenAL sound system down but leaves it marked as
        /// initialised, so in a later game of the same test run every cue throws
        /// NoAudioHardwareException (AudioManager's banks are static and outlive the game). This
        /// keeps the sound system alive through this game's Dispose, and re-arms it if an earlier
        /// game already shut it down (cues of AudioManager's old banks then play silently).
        /// </summary>
        public static void KeepSoundAlive(this GameHarness game)
        {
            if (soundController.GetValue(null) == null)
            {
                soundState.SetValue(null, Enum.ToObject(soundState.FieldType, 0));
                Microsoft.Xna.Framework.Audio.SoundEffect.Initialize();
            }
            if (!game.Game.Components.OfType<SoundKeeper>().Any())
                game.Game.Components.Add(new SoundKeeper(game.Game));
        }

        static readonly System.Reflection.FieldInfo soundState = typeof(Microsoft.Xna.Framework.Audio.SoundEffect)
            .GetField("_systemState", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        static readonly System.Reflection.FieldInfo soundController = typeof(Microsoft.Xna.Framework.Audio.SoundEffect).Assembly
            .GetType("Microsoft.Xna.Framework.Audio.OpenALSoundController")
            .GetField("_instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);

        // Game.Dispose disposes its components before it shuts the sound down if it is marked
        // initialised: this marks it not initialised there, and back once the game is disposed.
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
}
