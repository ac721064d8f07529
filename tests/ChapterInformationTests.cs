/*
 * Two tests play the real game through GameHarness up to the chapter-one rules pop-up that the hub
 * opens over Level1, and check how it closes. The first holds B from the moment it opens, asserts
 * it stays open for the first 0.9 seconds and starts exiting between 1.0 and 2.1 seconds, and
 * checks that the level's pixels were dimmed beneath it. The second gives no input and expects it
 * to close itself about 300 updates after opening.
 */
using System;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static PaintBoll2.Tests.ChapterPlay;

namespace PaintBoll2.Tests
{
    /// <summary>
    /// Job 7: the chapter's rules, as the hub opens them over chapter 1.
    /// </summary>
    public class ChapterInformationTests
    {
        [Fact]
        public void ChapterOneRulesShowOverTheDimmedLevelAndBClosesThemOnlyAfterTheHold()
        {
            using (GameHarness game = new GameHarness())
            {
                UpdateClock clock = game.Clock;
                ChapterInformation info = HubPlay.StartAndAwaitChapterInformation(game);
                TimeSpan opened = clock.Time;

                Assert.True(info.IsPopup);
                Assert.Equal("Chapter 1: Make a Splash", Field<string>(info, "ChapterText"));
                Assert.Contains("Press RT to shoot", Field<string>(info, "InfoText"));
                Assert.Equal(4, game.Screens.SplashIncrement);

                // B held from the start does nothing during the hold (one to two seconds).
                VirtualGamePads.Press(PlayerIndex.One, Buttons.B);
                // Game time is read from the clock and checked after every frame, so a close at
                // any point during the hold is caught.
                while (clock.Time - opened < TimeSpan.FromSeconds(0.9))
                {
                    game.Frames(1);
                    Assert.False(info.IsExiting, "closed by B during the hold");
                }
                Assert.Equal(ScreenState.Active, info.ScreenState);
                // Render fills a 1280 x 720 row-major buffer, so this index is pixel (5, 715),
                // near the bottom-left corner.
                Color dimmed = game.Render()[715 * 1280 + 5];

                game.Until(() => info.IsExiting, 120);
                TimeSpan held = clock.Time - opened;
                Assert.InRange(held.TotalSeconds, 1.0, 2.1);
                VirtualGamePads.Release(PlayerIndex.One, Buttons.B);
                game.Until(() => game.Find<ChapterInformation>() == null, 60);

                // The level beneath was drawn dimmed, and now plays.
                Level1 level = game.Find<Level1>();
                Assert.True(level.IsActive);
                Color plain = game.Render()[715 * 1280 + 5];
                // A green channel under half of the plain one counts as dimmed.
                Assert.True(dimmed.G < plain.G / 2, "the level under the rules is not dimmed: " + dimmed + " vs " + plain);
            }
        }

        [Fact]
        public void ChapterRulesCloseThemselvesAfter300Updates()
        {
            using (GameHarness game = new GameHarness())
            {
                UpdateClock clock = game.Clock;
                ChapterInformation info = HubPlay.StartAndAwaitChapterInformation(game);
                long opened = clock.Updates;

                game.Until(() => info.IsExiting, 400);
                // The slack of two updates allows for one RunOneFrame running more than one
                // update.
                Assert.InRange(clock.Updates - opened, 300, 302);
                game.Until(() => game.Find<ChapterInformation>() == null, 60);
                Assert.True(game.Find<Level1>().IsActive);
            }
        }
    }
}
