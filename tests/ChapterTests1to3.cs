using System;
using System.Collections.Generic;
using System.Linq;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using Xunit;
using static PaintBoll2.Tests.ChapterPlay;

namespace PaintBoll2.Tests
{
    /// <summary>
    /// Jobs 8, 9 and 10: chapters 1 to 3 played through the controller stand-in, each opened as the
    /// hub opens it (the level with its ChapterInformation over it). Ann (pad One, Gamer1) keeps
    /// hitting Ben (pad Two, Gamer2) until she wins the chapter.
    /// </summary>
    public class ChapterTests1to3
    {
        const PlayerIndex Ann = PlayerIndex.One;
        const PlayerIndex Ben = PlayerIndex.Two;

        /// <summary>
        /// Chapter 1: a rock stops Ann's tank and Ann's balls; in the open, Ann keeps hitting Ben:
        /// each hit fills Ben's splash bar by the chapter's increment, rumbles and releases the hit
        /// particles on Ben; at 100 Ann wins (score, LevelWinner, star burst on her, "Level winner:
        /// Ann Local") and A moves on.
        /// </summary>
        [Fact]
        public void Chapter1_RocksBlockTanksAndBalls_AndAPlayerWhoKeepsHittingTheOtherWins()
        {
            using (GameHarness game = new GameHarness())
            {
                game.EnrolTwo();
                Level1 level = new Level1();
                game.OpenChapter(level, 1);
                Assert.Equal(4, game.Screens.SplashIncrement);

                // Ben parks behind the left rock (487, 218, 75 x 75).
                game.DriveTo(level, null, new Vector2(620, 255));

                // The rock blocks Ann's tank: driving right along y = 200 she stops where her hit
                // box meets the rock.
                float stoppedAt = DriveUntilStopped(game, level, Ann, new Vector2(1, 0), 440f);
                Assert.InRange(stoppedAt, 453f, 457.5f);

                // The rock blocks Ann's balls: aimed at Ben behind it, none gets past the rock.
                float farthest = FireAndTrackFarthestBall(game, level, "GamerOneBullets", 3,
                    () => Aim(Ann, TankPosition(level, Ben) - TankPosition(level, Ann)));
                Assert.True(farthest < 487f + 75f, "a ball got to x = " + farthest);
                Assert.Equal(0, HitLevel(level, Ben));

                // In the open, Ann keeps hitting Ben until she wins.
                game.DriveTo(level, new Vector2(450, 130), new Vector2(700, 130));
                PlayToTheWin(game, level, "Level winner: Ann Local", () => game.FireAtOpponentUntilChapterEnds(level, Ann, 2000));

                MoveOnWithA(game, level);
            }
        }

        /// <summary>
        /// Chapter 2: the railing stops Ann's tank and Ann's balls; a turret Ann shoots turns on
        /// Ben, by at most its turn speed an update and the short way round, and fires at him; Ann
        /// keeps hitting Ben and wins; A moves on.
        /// </summary>
        [Fact]
        public void Chapter2_RailingsBlock_AShotTurretTurnsOnTheOpponentAndFires_AndTheHitterWins()
        {
            using (GameHarness game = new GameHarness())
            {
                game.EnrolTwo();
                Level2 level = new Level2();
                game.OpenChapter(level, 2);
                Assert.Equal(4, game.Screens.SplashIncrement);

                game.DriveTo(level, new Vector2(200, 300), new Vector2(1000, 300));

                // The railing (x 301..362, y 186..401; its middle bar from x 312) blocks the tank.
                float stoppedAt = DriveUntilStopped(game, level, Ann, new Vector2(1, 0), 270f);
                Assert.InRange(stoppedAt, 278f, 282.5f);

                // ... and the balls: fired at Ben, each stops at the railing.
                float farthest = FireAndTrackFarthestBall(game, level, "GamerOneBullets", 3,
                    () => Aim(Ann, TankPosition(level, Ben) - TankPosition(level, Ann)));
                Assert.True(farthest < 362f, "a ball got to x = " + farthest);
                Assert.Equal(0, HitLevel(level, Ben));

                // Ann goes round the railing, above it, level with turret 1 (500, 100).
                game.DriveTo(level, new Vector2(250, 300), null);
                game.DriveTo(level, new Vector2(250, 100), null);
                Assert.Equal(1, Field<int>(level, "turret1Enemy"));
                Assert.False(Field<bool>(level, "turret1IsActive"));
                Vector2 turret = Field<Sprite>(level, "Turret1").Position;
                Vector2 benAt = TankPosition(level, Ben);
                float towardsAnn = Angle(TankPosition(level, Ann) - turret);
                float towardsBen = Angle(benAt - turret);
                Assert.Equal(0f, MathHelper.WrapAngle(towardsAnn - Field<float>(level, "turret1Angle")), 3);

                List<float> angles = new List<float>();
                using (game.OnEveryUpdate(() => angles.Add(Field<float>(level, "turret1Angle"))))
                {
                    Aim(Ann, new Vector2(1, 0));
                    game.Frames(1);
                    game.PressUntil(Ann, Buttons.RightTrigger, () => Field<bool>(level, "turret1IsActive"), 60);
                    VirtualGamePads.SetRightStick(Ann, Vector2.Zero);
                    game.Until(() => Math.Abs(MathHelper.WrapAngle(Field<float>(level, "turret1Angle") - towardsBen)) < 1e-3f, 60);
                }
                // Shot by Ann, it turns on Ben.
                Assert.Equal(2, Field<int>(level, "turret1Enemy"));
                Assert.Equal(0, HitLevel(level, Ben));
                AssertTurnsAtMostItsSpeedTheShortWay(angles, towardsAnn, towardsBen, 0.25f);

                // ... and fires at him: its ball flies his way and splashes him.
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
                    game.Until(() => HitLevel(level, Ben) > 0, 400);
                }
                Assert.Equal(turret, launched);
                Assert.Equal(towardsBen, flightAngle, 2);
                Assert.Equal(game.Screens.SplashIncrement, HitLevel(level, Ben));
                Assert.Equal(benAt, TankPosition(level, Ben));

                PlayToTheWin(game, level, "Level winner: Ann Local", () => game.FireAtOpponentUntilChapterEnds(level, Ann, 2000));
                Assert.False(Field<bool>(level, "turret1IsActive"));

                MoveOnWithA(game, level);
            }
        }

        /// <summary>
        /// Chapter 3: a blob Ann throws with RB bursts by Ben and splashes him for four increments;
        /// a turret Ann shoots turns on Ben and fires his way; Ann keeps hitting Ben (blobs, and
        /// paintballs through the gaps of the trains between them) and wins; A moves on (in the
        /// trial, to the PurchaseScreen).
        /// </summary>
        [Fact]
        public void Chapter3_ABlobSplashesFourIncrements_AShotTurretTurnsOnTheOpponent_AndTheHitterWins()
        {
            using (GameHarness game = new GameHarness())
            {
                game.EnrolTwo();
                Level3 level = new Level3();
                game.OpenChapter(level, 3);
                Assert.Equal(4, game.Screens.SplashIncrement);

                // The tanks may come to 100 px of the trains (x 587..687): Ann to 490, Ben to 790.
                game.DriveTo(level, new Vector2(490, 100), new Vector2(790, 100));

                // A blob: 300 px, over the trains, bursts at Ben: four increments.
                ParticleEffect bloom = game.Screens.mercuryEffectBlobExplosion;
                ThrowBlob(game, level);
                Assert.Equal(4 * game.Screens.SplashIncrement, HitLevel(level, Ben));
                Assert.Equal(2, Field<int>(level, "BlobsInHandGamer1"));
                Assert.Contains(bloom.ActiveParticles,
                    p => Vector2.Distance(p.Position, TankPosition(level, Ben) + new Vector2(15, 0)) < 30f);

                // Turret 1 (400, 360), on Ann's side: shot by Ann it turns on Ben and fires his way.
                Vector2 turret = Field<Sprite>(level, "Turret1").Position;
                Assert.Equal(1, Field<int>(level, "turret1Enemy"));
                VirtualGamePads.Press(Ann, Buttons.RightTrigger);
                game.Until(() =>
                {
                    Aim(Ann, new Vector2(393, 355) - TankPosition(level, Ann));
                    return Field<bool>(level, "turret1IsActive");
                }, 120);
                VirtualGamePads.Release(Ann, Buttons.RightTrigger);
                VirtualGamePads.SetRightStick(Ann, Vector2.Zero);
                Assert.Equal(2, Field<int>(level, "turret1Enemy"));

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
                Assert.Equal(Angle(TankPosition(level, Ben) - turret), flightAngle, 2);

                // Ann keeps hitting Ben: her last two blobs, and paintballs through the trains.
                PlayToTheWin(game, level, "Level winner: Ann Local", () => KeepHittingAcrossTheTrains(game, level, 3000));

                MoveOnWithA(game, level);
                // Leaving chapter 3 in the trial brings the PurchaseScreen (tested with the trial end).
                Assert.NotNull(game.Find<PurchaseScreen>());
            }
        }

        // ---- shared steps of these tests ----

        static float Angle(Vector2 v)
        {
            return (float)Math.Atan2(v.Y, v.X);
        }

        /// <summary>Holds the left stick one way until the tank is past passX, then until it stands still.</summary>
        static float DriveUntilStopped(GameHarness game, GameScreen level, PlayerIndex pad, Vector2 direction, float passX)
        {
            Steer(pad, direction);
            game.Until(() => TankPosition(level, pad).X > passX, 300);
            game.Frames(30);
            float stoppedAt = TankPosition(level, pad).X;
            game.Frames(20);
            Assert.Equal(stoppedAt, TankPosition(level, pad).X);
            Steer(pad, Vector2.Zero);
            game.Frames(1);
            return stoppedAt;
        }

        /// <summary>
        /// Holds RT (aiming each frame) until the shooter has fired the given number of balls and
        /// they have all landed; returns the largest X any of the balls reached.
        /// </summary>
        static float FireAndTrackFarthestBall(GameHarness game, GameScreen level, string pool, int shots, Action aim)
        {
            List<Fireball> balls = Field<List<Fireball>>(level, pool);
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
                    aim();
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
        /// Plays the chapter to its end with play, checking Ann's first paintball-sized hit on Ben
        /// (the splash bar fills by SplashIncrement, the pad rumbles, the hit particles start on
        /// Ben) and the win. Every rise of Ben's bar is a paintball's increment or a blob's four.
        /// </summary>
        static void PlayToTheWin(GameHarness game, GameScreen level, string popUp, Action play)
        {
            int increment = game.Screens.SplashIncrement;
            int gamer1Score = game.Screens.Gamer1Score, gamer2Score = game.Screens.Gamer2Score;
            ParticleEffect hitEffect = game.Screens.mercuryEffect;
            int lastHit = HitLevel(level, Ben);
            List<int> rises = new List<int>();
            bool hitSeen = false, rumbled = false, rumbleStopped = false;
            Particle[] hitParticles = null;
            using (game.OnEveryUpdate(() =>
            {
                int hit = HitLevel(level, Ben);
                if (hit != lastHit)
                {
                    rises.Add(hit - lastHit);
                    if (!hitSeen && hit - lastHit == increment && hit < 100)
                    {
                        hitSeen = true;
                        rumbled = Field<bool>(level, "isControllerVibrating");
                        Vector2 benAt = TankPosition(level, Ben);
                        hitParticles = hitEffect.ActiveParticles
                            .Where(p => Vector2.Distance(p.Position, benAt) <= hitEffect.Speed / 60f + 0.01f).ToArray();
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
            Assert.True(hitSeen, "Ben was never hit by a paintball; his bar rose by " + string.Join(", ", rises));
            Assert.All(rises, rise => Assert.Contains(rise, new[] { increment, 2 * increment, 4 * increment }));
            Assert.True(rumbled, "no rumble at the hit");
            Assert.True(rumbleStopped, "the rumble never stopped");
            Assert.True(hitParticles.Length >= hitEffect.ParticlesPerTrigger, "no hit particles on Ben");
            Assert.NotNull(AudioManager.soundBank.GetCue("GamerHit"));

            // The win.
            Assert.True(IsOver(level));
            Assert.True(HitLevel(level, Ben) >= 100);
            Assert.Equal(0, HitLevel(level, Ann));
            Assert.Equal(gamer1Score + 1, game.Screens.Gamer1Score);
            Assert.Equal(gamer2Score, game.Screens.Gamer2Score);
            Assert.Equal(0, game.Screens.LevelWinner);
            Assert.Equal(popUp, game.Screens.informationMessageBox.message);
            Assert.Contains(game.Screens.informationMessageBox, game.Screens.GetScreens());
            Assert.False(Field<bool>(level, "isControllerVibrating"));
            // The star burst on the winner.
            ParticleEffect stars = game.Screens.mercuryEffectStarTrail;
            Vector2 annAt = TankPosition(level, Ann);
            Assert.NotEmpty(stars.ActiveParticles);
            Assert.All(stars.ActiveParticles,
                p => Assert.True(Vector2.Distance(p.Position, annAt) <= stars.Speed * p.Age + 0.5f));
            Assert.NotNull(AudioManager.soundBank.GetCue("Applause"));

            // Over and out: no more play.
            Vector2 benAt = TankPosition(level, Ben);
            Steer(Ben, new Vector2(-1, 0));
            game.Frames(10);
            Steer(Ben, Vector2.Zero);
            Assert.Equal(benAt, TankPosition(level, Ben));
        }

        /// <summary>A (tapped on pad One) closes the pop-up and the level leaves, setting LevelEnded.</summary>
        static void MoveOnWithA(GameHarness game, GameScreen level)
        {
            game.Until(() => game.Top == game.Screens.informationMessageBox &&
                             game.Top.ScreenState == ScreenState.Active, 60);
            Assert.False(game.Screens.LevelEnded);
            game.Tap(Ann, Buttons.A);
            game.Until(() => !game.Screens.GetScreens().Contains(level), 120);
            Assert.True(game.Screens.LevelEnded);
            Assert.DoesNotContain(game.Screens.informationMessageBox, game.Screens.GetScreens());
        }

        /// <summary>
        /// The turret's angles, one an update: from the first that leaves towardsFrom to reaching
        /// towardsTo, no step exceeds turnSpeed and every step turns the short way round.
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

        /// <summary>Taps RB on pad One and steps until Ann's blob has burst.</summary>
        static void ThrowBlob(GameHarness game, Level3 level)
        {
            game.PressUntil(Ann, Buttons.RightShoulder, () => Field<bool>(level, "BlobDroppedGamer1"), 30);
            game.Until(() => !Field<bool>(level, "BlobDroppedGamer1"), 120);
        }

        /// <summary>
        /// Chapter 3's trains (x 587..687) scroll up between the players and stop every ball where
        /// they are opaque. Ann and Ben (each kept by the level at 100 px from the trains, Ann at
        /// 490 and Ben at 790) follow a transparent gap of the trains up and down, and Ann fires
        /// level across it, throwing her blobs too, until the chapter ends.
        /// </summary>
        static void KeepHittingAcrossTheTrains(GameHarness game, Level3 level, int maxFrames)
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
            Assert.True(clearRow.Any(c => c) || height * 2 < 720,
                "Chapter 3's train texture has no transparent row, and the two trains stacked cover the whole " +
                "height: no paintball or turret ball can ever cross between the players (Content: Train)");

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
                // The open gap (at least 24 px, for a 10 px ball) nearest to Ann, within the
                // rows a tank can reach.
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
                if (bestTop >= 0)
                {
                    // The ball (10 px from the tank's Y down) centred in the gap; the gap rises
                    // half a pixel an update.
                    float targetY = bestTop + (bestHeight - 10) / 2f - 2f;
                    float tolerance = (bestHeight - 10) / 2f - 4f;
                    bool annThere = Math.Abs(ann.Y - targetY) <= tolerance;
                    bool benThere = Math.Abs(ben.Y - ann.Y) <= 20f;
                    Steer(Ann, annThere ? Vector2.Zero : new Vector2(0, targetY - ann.Y));
                    Steer(Ben, Math.Abs(ben.Y - ann.Y) <= 8f ? Vector2.Zero : new Vector2(0, ann.Y - ben.Y));
                    aligned = annThere && benThere;
                }
                else
                {
                    Steer(Ann, Vector2.Zero);
                    Steer(Ben, Vector2.Zero);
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
                    game.Until(() => IsOver(level), maxFrames);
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
