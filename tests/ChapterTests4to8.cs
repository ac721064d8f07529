/*
 * Plays chapters 4 to 8 of the real game through GameHarness and checks the level's private state
 * by reflection. Each test opens a chapter with OpenChapter, which enrols Ann and Ben and turns
 * the trial off for chapters above 3. It then moves tanks with DriveTo or the virtual sticks,
 * steps frames, and reads splash bars, tank sprites, turrets and counters. Every test builds and
 * disposes its own harness, and the assembly runs tests one at a time, so the virtual pads and the
 * static sound state are never shared by two games at once.
 */
using System;
using System.Collections.Generic;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static PaintBoll2.Tests.ChapterPlay;
using static PaintBoll2.Tests.GameHarness;

namespace PaintBoll2.Tests
{
    /// <summary>
    /// Jobs 11-15: chapters 4 to 8, behind the trial (OpenChapter turns it off). Ann is pad One
    /// (Gamer1), Ben pad Two (Gamer2).
    /// </summary>
    public class ChapterTests4to8
    {
        /// <summary>
        /// Pad One drives the level's Gamer1 (Ann) and pad Two its Gamer2 (Ben).
        /// </summary>
        static readonly PlayerIndex One = PlayerIndex.One, Two = PlayerIndex.Two;

        /// <summary>
        /// The winner keeps firing at the other tank (throwing blobs too, with RB held, where the
        /// chapter has them) until the chapter ends; chapter 6's tanks only teleport.
        /// </summary>
        [Theory]
        [InlineData(4, 3, 450, 850, 100, 1, "Level winner: Ann Local")]
        [InlineData(5, 3, 300, 650, 150, 2, "Level winner: Ben Live")]
        [InlineData(6, 3, 0, 0, 0, 1, "Level winner: Ann Local")]
        [InlineData(7, 2, 330, 950, 100, 2, "Level winner: Ben Live")]
        // The pop-up names the leader of the whole game (1 : 0), or says it is a tie.
        [InlineData(8, 2, 400, 900, 80, 1, "Ann Local wins the duel!!!")]
        public void Chapters4to8_APlayerWhoKeepsHittingTheOtherWins(int chapter, int splashIncrement, int annX, int benX,
                                                                    int y, int winnerPad, string popUp)
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(chapter);
                // The rows expect 3 for chapters 4 to 6 and 2 for chapters 7 and 8, so the later
                // chapters take more hits to fill a bar.
                Assert.Equal(splashIncrement, game.Screens.SplashIncrement);
                // Chapter 6 is left where the level places its tanks, which is why its row has
                // zero positions.
                if (chapter != 6)
                    game.DriveTo(level, new Vector2(annX, y), new Vector2(benX, y));
                PlayerIndex winner = winnerPad == 1 ? One : Two;
                // RB is held only in chapters 4 and 5, so blobs are thrown along with the balls.
                // It stays held through the whole play and is released afterwards.
                if (chapter <= 5)
                    VirtualGamePads.Press(winner, Buttons.RightShoulder);
                // PlayToTheWin watches the loser's bar while this lambda holds the trigger and
                // re-aims every update until IsOver reports OverAndOut.
                game.PlayToTheWin(level, winner, popUp, () => game.FireAtOpponentUntilChapterEnds(level, winner));
                VirtualGamePads.Release(winner, Buttons.RightShoulder);
                // Chapter 4's winner has used up every blob by the time the chapter ends.
                if (chapter == 4)
                    Assert.Equal(0, Field<int>(level, "BlobsInHandGamer1"));
            }
        }

        /// <summary>
        /// Ann, from (x, y), drives into the obstacle, which stops her between stopFrom and stopTo;
        /// where Ben stands behind it (benX), her balls at him are seen last between ballFrom and ballTo.
        /// </summary>
        [Theory]
        // Level4_Obstacle: 432x296 at (424, 212).
        [InlineData(4, 200, 360, 980, 1, 0, 385f, 394.5f, 385f, 414f)]
        // Obstacle2Rectangle (668, 507, 69, 165).
        [InlineData(5, 300, 580, 900, 1, 0, 630f, 639f, 630f, 658f)]
        // The railings (304, 314, 171, 180), from below.
        [InlineData(5, 390, 580, 0, 0, -1, 520f, 530f, 0f, 0f)]
        // The pool Obstacle1Rectangle (192, 174, 364, 356), from above; the small tank's hit box is 40x40.
        [InlineData(8, 300, 100, 0, 0, 1, 145f, 155f, 0f, 0f)]
        public void Chapters4to8_TheObstaclesBlockTanksAndBalls(int chapter, int x, int y, int benX, int directionX,
                                                                int directionY, float stopFrom, float stopTo,
                                                                float ballFrom, float ballTo)
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(chapter);
                // A benX of 0 passes null, so Ben is left in place and DriveTo counts him as
                // already there.
                game.DriveTo(level, new Vector2(x, y), benX > 0 ? new Vector2(benX, y) : (Vector2?)null);
                // Rows with ballTo 0 only check the tank stopping.
                if (ballTo > 0)
                {
                    // The last place seen before the obstacle took it; unblocked it flies on to Ben.
                    Assert.InRange(game.FireAndTrackFarthestBall(level, 3), ballFrom, ballTo);
                    // Ben's bar stays empty because the obstacle took every ball.
                    Assert.Equal(0, HitLevel(level, Two));
                }
                Vector2 from = TankPosition(level, One);
                // For example, in chapter 4 Ann drives +X from (200, 360): X must stop between 385
                // and 394.5 while Y stays exactly 360, so the tank slid along nothing.
                Vector2 stopped = game.DriveUntilStopped(level, new Vector2(directionX, directionY));
                Assert.InRange(directionX != 0 ? stopped.X : stopped.Y, stopFrom, stopTo);
                Assert.Equal(directionX != 0 ? from.Y : from.X, directionX != 0 ? stopped.Y : stopped.X);
            }
        }

        [Theory]
        [InlineData(4, 640, 30)]
        [InlineData(5, 148, 250)]
        [InlineData(6, 200, 200)]
        public void Chapters4to6_AShotTurretTurnsOnTheShootersOpponentAndFires(int chapter, int turretX, int turretY)
        {
            using (GameHarness game = new GameHarness())
            {
                // ShootTurretOne requires turret 1 to be inactive and aimed at pad One. It fires
                // until the turret activates, then checks that the turret's target is now 2 and
                // that its first ball leaves the turret towards Ben.
                GameScreen level = game.OpenChapter(chapter);
                // Ben at (1080, 300) is out of the turret ball's reach.
                if (chapter == 5)
                    game.DriveTo(level, null, new Vector2(700, 300));
                game.ShootTurretOne(level, new Vector2(turretX, turretY));
                // Stops at the first rise, so the bar holds exactly one ball's increment.
                game.Until(() => HitLevel(level, Two) > 0, 300);
                Assert.Equal(game.Screens.SplashIncrement, HitLevel(level, Two));
                Assert.Equal(0, HitLevel(level, One));
            }
        }

        [Fact]
        public void Chapter4_StealthOnYHidesTheTanksForItsCount()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(4);
                // Off the barrel, on each tank's body (Ben's turned 180 degrees), and the field.
                Vector2[] points = { TankPosition(level, One) - new Vector2(10, 10),
                                     TankPosition(level, Two) - new Vector2(10, 10), new Vector2(640, 360) };
                // Renders only the level on black and samples the three points in the same order
                // each time.
                Func<Color[]> seen = () => { Color[] pixels = game.Render(level); return Array.ConvertAll(points, p => At(pixels, p)); };
                Color[] shown = seen();
                // The first two samples are the red and blue tank bodies.
                Assert.Equal(new[] { new Color(200, 0, 0), new Color(0, 0, 200) }, shown[..2]);

                // The tap lasts 6 frames, so the counter has already dropped a little from its
                // start, hence the range 100 to 120.
                game.Tap(Two, Buttons.Y);
                Assert.InRange(Field<int>(level, "StealthCounter"), 100, 120);
                Assert.Equal(new[] { Color.Black, Color.Black, Color.Black }, seen());

                // After the count runs out, the same three points must show exactly what they
                // showed before stealth.
                game.Until(() => Field<int>(level, "StealthCounter") == 0, 130);
                Assert.Equal(shown, seen());
            }
        }

        [Fact]
        public void Chapter5_ABlobThrownWithRBSplashesTheOpponentForFourIncrements()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(5);
                game.DriveTo(level, new Vector2(70, 300), new Vector2(520, 300));
                // Aims right for two frames, then centres the stick, so the tap below only throws.
                Aim(One, new Vector2(1, 0));
                game.Frames(2);
                VirtualGamePads.SetRightStick(One, Vector2.Zero);

                game.Tap(One, Buttons.RightShoulder);
                // Right after the throw, the blob is marked dropped and the hand reads 2.
                Assert.True(Field<bool>(level, "BlobDroppedGamer1"));
                Assert.Equal(2, Field<int>(level, "BlobsInHandGamer1"));
                game.Until(() => !Field<bool>(level, "BlobDroppedGamer1"), 60);
                // With chapter 5's increment of 3, the landed blob fills Ben's bar to 12.
                Assert.Equal(4 * game.Screens.SplashIncrement, HitLevel(level, Two));
                Assert.Equal(0, HitLevel(level, One));
            }
        }

        [Fact]
        public void Chapter6_AAndXTeleportToTheirMarkers()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(6);
                Vector2 a = Field<Vector2>(level, "AButtonPos"), x = Field<Vector2>(level, "XButtonPos");
                // The A and X sprites are drawn exactly at the positions the teleports use.
                Assert.Equal(a, Field<Sprite>(level, "ButtonA").Position);
                Assert.Equal(x, Field<Sprite>(level, "ButtonX").Position);

                Steer(One, new Vector2(1, 0));
                game.Frames(10);
                // Ten frames of steering right leave Ann at (300, 180).
                Assert.Equal(new Vector2(300, 180), TankPosition(level, One));
                Steer(One, Vector2.Zero);

                game.Tap(One, Buttons.A);
                // A teleports Ann onto A's marker, and X teleports Ben onto X's marker.
                Assert.Equal(a, TankPosition(level, One));
                game.Tap(Two, Buttons.X);
                Assert.Equal(x, TankPosition(level, Two));
                // A's marker is taken: Ben's A leaves him where he is.
                game.Tap(Two, Buttons.A);
                Assert.Equal(x, TankPosition(level, Two));
            }
        }

        [Fact]
        public void Chapter7_TheShadeCoversTheField()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(7);
                Color[] seen = game.Render(level);
                // Unshaded the tank is (200, 0, 0) and Background7 (60, 120, 120).
                Assert.InRange(At(seen, TankPosition(level, One)).R, 30, 120);
                // Samples an open field point away from both tanks.
                Color field = At(seen, new Vector2(640, 400));
                Assert.InRange(field.G, 10, 80);
                Assert.True(field.B < 120);
            }
        }

        [Fact]
        public void Chapter8_TurretsFireFromTheStartAndAShotMedallionLowersTheShootersSplashAndMoves()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(8);
                // Nobody shoots a turret: turret 1 starts on Ann, turret 2 on Ben.
                Assert.False(Field<List<Fireball>>(level, "Turret1Balls")[0].Visible);
                // Both bars rise within 200 frames, with no turret shot by anyone.
                game.Until(() => HitLevel(level, One) > 0 && HitLevel(level, Two) > 0, 200);

                Sprite medallion = Field<Sprite>(level, "MedallionToPick");
                Vector2 at = medallion.Position;
                // before stays -1 until the update in which the medallion moves. That update
                // records Ann's bar from the previous update (last) and after it (after).
                int before = -1, after = -1, last = HitLevel(level, One);
                using (game.OnEveryUpdate(() =>
                {
                    if (before < 0 && medallion.Position != at)
                    {
                        before = last;
                        after = HitLevel(level, One);
                    }
                    last = HitLevel(level, One);
                }))
                {
                    // Aims at a point 50 pixels right of and below the medallion's position.
                    Aim(One, at + new Vector2(50, 50) - TankPosition(level, One));
                    VirtualGamePads.Press(One, Buttons.RightTrigger);
                    game.Until(() => before >= 0, 120);
                    VirtualGamePads.Release(One, Buttons.RightTrigger);
                }
                Assert.NotEqual(at, medallion.Position);
                // The shot takes one increment off Ann's bar, floored at 0. With an increment of
                // 2, before 4 gives 2 and before 1 gives 0.
                Assert.Equal(Math.Max(0, before - game.Screens.SplashIncrement), after);
            }
        }
    }
}
