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
