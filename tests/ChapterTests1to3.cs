using System;
using System.Collections.Generic;
using System.Linq;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static PaintBoll2.Tests.ChapterPlay;

namespace PaintBoll2.Tests
{
    /// <summary>
    /// Jobs 8, 9 and 10: chapters 1 to 3, each opened as the hub opens it. Ann (pad One, Gamer1)
    /// keeps hitting Ben (pad Two, Gamer2) until she wins the chapter.
    /// </summary>
    public class ChapterTests1to3
    {
        const PlayerIndex Ann = PlayerIndex.One;
        const PlayerIndex Ben = PlayerIndex.Two;

        /// <summary>Chapter 1: a rock stops Ann's tank and balls; in the open, Ann wins.</summary>
        [Fact]
        public void Chapter1_RocksBlockTanksAndBalls_AndAPlayerWhoKeepsHittingTheOtherWins()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(1);
                Assert.Equal(4, game.Screens.SplashIncrement);

                // Ben parks behind the left rock (487, 218, 75 x 75). Driving right along y = 200,
                // Ann stops where her 60 x 60 hit box meets the rock; none of her balls gets past it.
                game.DriveTo(level, null, new Vector2(620, 255));
                Assert.InRange(game.DriveUntilStopped(level, new Vector2(1, 0)).X, 453f, 457.5f);
                float farthest = game.FireAndTrackFarthestBall(level, 3);
                Assert.True(farthest < 487f + 75f, "a ball got to x = " + farthest);
                Assert.Equal(0, HitLevel(level, Ben));

                // In the open, Ann keeps hitting Ben until she wins.
                game.DriveTo(level, new Vector2(450, 130), new Vector2(700, 130));
                game.PlayToTheWin(level, Ann, "Level winner: Ann Local", () => game.FireAtOpponentUntilChapterEnds(level, Ann));
            }
        }

        /// <summary>
        /// Chapter 2: the railing stops Ann's tank and balls; a turret Ann shoots turns on Ben (at
        /// most its turn speed an update, the short way round) and fires at him; Ann wins.
        /// </summary>
        [Fact]
        public void Chapter2_RailingsBlock_AShotTurretTurnsOnTheOpponentAndFires_AndTheHitterWins()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(2);
                Assert.Equal(4, game.Screens.SplashIncrement);

                // The railing (x 301..362, y 186..401; its middle bar from x 312) blocks both.
                game.DriveTo(level, new Vector2(200, 300), new Vector2(1000, 300));
                Assert.InRange(game.DriveUntilStopped(level, new Vector2(1, 0)).X, 278f, 282.5f);
                float farthest = game.FireAndTrackFarthestBall(level, 3);
                Assert.True(farthest < 362f, "a ball got to x = " + farthest);
                Assert.Equal(0, HitLevel(level, Ben));

                // Ann goes round the railing to turret 1 (500, 100), which faces her.
                game.DriveTo(level, new Vector2(250, 300), null);
                game.DriveTo(level, new Vector2(250, 100), null);
                Vector2 turret = Field<Sprite>(level, "Turret1").Position;
                Vector2 benAt = TankPosition(level, Ben);
                float towardsAnn = Angle(TankPosition(level, Ann) - turret);
                float towardsBen = Angle(benAt - turret);
                Assert.Equal(0f, MathHelper.WrapAngle(towardsAnn - Field<float>(level, "turret1Angle")), 3);

                // Shot by Ann, it turns on Ben and fires his way; its ball splashes him.
                List<float> angles = new List<float>();
                using (game.OnEveryUpdate(() => angles.Add(Field<float>(level, "turret1Angle"))))
                {
                    game.ShootTurretOne(level, turret);
                }
                AssertTurnsAtMostItsSpeedTheShortWay(angles, towardsAnn, towardsBen, 0.25f);
                game.Until(() => HitLevel(level, Ben) > 0, 400);
                Assert.Equal(game.Screens.SplashIncrement, HitLevel(level, Ben));
                Assert.Equal(benAt, TankPosition(level, Ben));

                game.PlayToTheWin(level, Ann, "Level winner: Ann Local", () => game.FireAtOpponentUntilChapterEnds(level, Ann));
                Assert.False(Field<bool>(level, "turret1IsActive"));
            }
        }

        /// <summary>
        /// Chapter 3: Ann's blob (RB) splashes Ben for four increments; a turret Ann shoots turns
        /// on Ben; Ann wins with blobs and paintballs through the gaps of the trains.
        /// </summary>
        [Fact]
        public void Chapter3_ABlobSplashesFourIncrements_AShotTurretTurnsOnTheOpponent_AndTheHitterWins()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(3);
                Assert.Equal(4, game.Screens.SplashIncrement);

                // The tanks may come to 100 px of the trains (x 587..687): Ann to 490, Ben to 790.
                game.DriveTo(level, new Vector2(490, 100), new Vector2(790, 100));

                // A blob: 300 px, over the trains, bursts at Ben: four increments.
                game.PressUntil(Ann, Buttons.RightShoulder, () => Field<bool>(level, "BlobDroppedGamer1"), 30);
                game.Until(() => !Field<bool>(level, "BlobDroppedGamer1"), 120);
                Assert.Equal(4 * game.Screens.SplashIncrement, HitLevel(level, Ben));

                // Turret 1 (400, 360), on Ann's side: shot by Ann it turns on Ben and fires his way.
                game.ShootTurretOne(level, new Vector2(393, 355));

                // Ann keeps hitting Ben: her last two blobs, and paintballs through the trains.
                game.PlayToTheWin(level, Ann, "Level winner: Ann Local", () => KeepHittingAcrossTheTrains(game, level));
            }
        }

        /// <summary>
        /// Chapter 3's paintballs fly 60 updates and Ann has two: a held trigger spends a ball only
        /// when one flies. Two of her balls landing on Ben in one update win the chapter once.
        /// </summary>
        [Fact]
        public void Chapter3_AHeldTriggerSpendsOnlyTheBallsThatFly_AndTwoHitsInOneUpdateScoreOnce()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(3);
                game.DriveTo(level, new Vector2(490, 100), new Vector2(790, 100));
                List<Fireball> balls = Field<List<Fireball>>(level, "GamerOneBullets");

                // Up into the open sky for 50 updates: shots at 0 and 15, then both are in flight.
                Aim(Ann, new Vector2(0, -1));
                game.Frames(2);
                int count = Field<int>(level, "PaintBallCountGamer1");
                long start = game.Clock.Updates;
                game.PressUntil(Ann, Buttons.RightTrigger, () => game.Clock.Updates >= start + 50);
                VirtualGamePads.SetRightStick(Ann, Vector2.Zero);
                Assert.True(balls.All(b => b.Visible));
                Assert.Equal(count - 2, Field<int>(level, "PaintBallCountGamer1"));

                // Ben one increment from full; both balls on him in the same update.
                game.Until(() => balls.All(b => !b.Visible), 120);
                typeof(Level3).GetField("Gamer2HitLevel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(level, 100 - game.Screens.SplashIncrement);
                int gamer1Score = game.Screens.Gamer1Score, gamer2Score = game.Screens.Gamer2Score;
                foreach (Fireball ball in balls)
                    ball.Fire(TankPosition(level, Ben), Vector2.Zero, Vector2.Zero);
                game.Until(() => IsOver(level), 2);
                game.Frames(2);
                Assert.True(balls.All(b => !b.Visible));
                Assert.Equal(gamer1Score + 1, game.Screens.Gamer1Score);
                Assert.Equal(gamer2Score, game.Screens.Gamer2Score);
                Assert.Equal("Level winner: Ann Local", game.Screens.informationMessageBox.message);
            }
        }

        /// <summary>
        /// The turret's angles, one an update, from "from" to "to": no step exceeds turnSpeed, each
        /// turns the short way round.
        /// </summary>
        static void AssertTurnsAtMostItsSpeedTheShortWay(List<float> angles, float from, float to, float turnSpeed)
        {
            int start = angles.FindIndex(a => Math.Abs(MathHelper.WrapAngle(a - from)) > 1e-3f);
            Assert.True(start > 0, "the turret never turned");
            Assert.Equal(0f, MathHelper.WrapAngle(from - angles[start - 1]), 3);
            float shortWay = MathHelper.WrapAngle(to - from);
            Assert.True(Math.Abs(shortWay) > turnSpeed * 4, "pick targets farther apart");
            int steps = 0;
            for (int i = start; i < angles.Count; i++)
            {
                float step = MathHelper.WrapAngle(angles[i] - angles[i - 1]);
                Assert.True(Math.Abs(step) <= turnSpeed + 1e-4f, "turned " + step + " in one update");
                if (Math.Abs(step) > 1e-5f)
                {
                    Assert.Equal(Math.Sign(shortWay), Math.Sign(step));
                    steps++;
                }
            }
            Assert.Equal((int)Math.Ceiling(Math.Abs(shortWay) / turnSpeed - 1e-4), steps);
            Assert.Equal(0f, MathHelper.WrapAngle(angles[angles.Count - 1] - to), 3);
        }

        /// <summary>
        /// Chapter 3's trains (x 587..687) scroll up between the players and stop every ball where
        /// they are opaque. Ann (at 490) and Ben (at 790) follow a transparent gap up and down, and
        /// Ann fires level across it, throwing her blobs too, until the chapter ends.
        /// </summary>
        static void KeepHittingAcrossTheTrains(GameHarness game, GameScreen level)
        {
            Sprite[] trains = { Field<Sprite>(level, "Obstacle1"), Field<Sprite>(level, "Obstacle2") };
            Color[] trainPixels = Field<Color[]>(level, "ObstacleTextureData");
            int width = trains[0].mSpriteTexture.Width, height = trains[0].mSpriteTexture.Height;
            bool[] clearRow = new bool[height];
            for (int row = 0; row < height; row++)
            {
                clearRow[row] = true;
                for (int x = 0; x < width; x++)
                    clearRow[row] &= trainPixels[row * width + x].A == 0;
            }
            Assert.True(clearRow.Any(c => c) || height * 2 < 720, "no ball can ever cross the trains (Content: Train)");

            // A screen row y is open when neither train covers it with an opaque row.
            Func<int, bool> open = y => trains.All(t =>
            {
                int row = (int)Math.Floor(y - t.Position.Y);
                return row < 0 || row >= height || clearRow[row];
            });

            // Steered and fired after every update.
            Action play = () =>
            {
                Vector2 ann = TankPosition(level, Ann), ben = TankPosition(level, Ben);
                // The open gap (24 px or more, for a 10 px ball) nearest to Ann, within reach.
                int bestTop = -1, bestHeight = 0;
                float bestDistance = float.MaxValue;
                for (int y = 0; y < 720;)
                {
                    if (!open(y)) { y++; continue; }
                    int top = y;
                    while (y < 720 && open(y)) y++;
                    int gap = y - top;
                    float centre = top + gap / 2f - 5f;
                    if (gap >= 24 && centre > 30 && centre < 690 && Math.Abs(centre - ann.Y) < bestDistance)
                    {
                        bestTop = top;
                        bestHeight = gap;
                        bestDistance = Math.Abs(centre - ann.Y);
                    }
                }
                bool aligned = false;
                Steer(Ann, Vector2.Zero);
                Steer(Ben, Vector2.Zero);
                if (bestTop >= 0)
                {
                    // The ball (10 px below the tank's Y) centred in the gap, rising 0.5 px an update.
                    float targetY = bestTop + (bestHeight - 10) / 2f - 2f;
                    float tolerance = (bestHeight - 10) / 2f - 4f;
                    bool annThere = Math.Abs(ann.Y - targetY) <= tolerance;
                    bool benThere = Math.Abs(ben.Y - ann.Y) <= 20f;
                    Steer(Ann, annThere ? Vector2.Zero : new Vector2(0, targetY - ann.Y));
                    Steer(Ben, Math.Abs(ben.Y - ann.Y) <= 8f ? Vector2.Zero : new Vector2(0, ann.Y - ben.Y));
                    aligned = annThere && benThere;
                }

                // Aim level at Ben; blobs need no gap.
                Aim(Ann, new Vector2(1, 0));
                if (aligned)
                    VirtualGamePads.Press(Ann, Buttons.RightTrigger);
                else
                    VirtualGamePads.Release(Ann, Buttons.RightTrigger);
                if (Field<int>(level, "BlobsInHandGamer1") > 0 && !Field<bool>(level, "BlobDroppedGamer1") &&
                    Math.Abs(ben.Y - ann.Y) <= 20f)
                    VirtualGamePads.Press(Ann, Buttons.RightShoulder);
                else
                    VirtualGamePads.Release(Ann, Buttons.RightShoulder);
            };
            play();
            try
            {
                using (game.OnEveryUpdate(play))
                {
                    game.Until(() => IsOver(level), 3000);
                }
            }
            finally
            {
                VirtualGamePads.Release(Ann, Buttons.RightTrigger | Buttons.RightShoulder);
                Steer(Ann, Vector2.Zero);
                Steer(Ben, Vector2.Zero);
                VirtualGamePads.SetRightStick(Ann, Vector2.Zero);
            }
        }
    }
}
