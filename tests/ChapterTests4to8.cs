using System;
using System.Collections.Generic;
using System.Linq;
using ControllerStandIn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PaintBoll2.Tests
{
    /// <summary>
    /// Chapters 4 to 8 (jobs 11-15), behind the trial: each test turns the trial off by its own
    /// call, enrols Ann (pad One, Gamer1) and Ben (pad Two, Gamer2) and opens the chapter as the hub
    /// does.
    /// </summary>
    public class ChapterTests4to8
    {
        static readonly PlayerIndex One = PlayerIndex.One, Two = PlayerIndex.Two;

        static T Open<T>(GameHarness game, int chapter) where T : GameScreen, new()
        {
            Guide.SimulateTrialMode = false;
            game.EnrolTwo();
            T level = new T();
            game.OpenChapter(level, chapter);
            return level;
        }

        static T Field<T>(GameScreen level, string name)
        {
            return ChapterPlay.Field<T>(level, name);
        }

        static Vector2 Tank(GameScreen level, PlayerIndex pad)
        {
            return ChapterPlay.TankPosition(level, pad);
        }

        static int Splash(GameScreen level, PlayerIndex pad)
        {
            return ChapterPlay.HitLevel(level, pad);
        }

        /// <summary>
        /// The winner keeps firing (and throwing blobs with RB held, where there are blobs) at the
        /// other tank until the chapter ends; then the score, the winner, the pop-up, and A (Ann) or
        /// B (Ben) closing it and moving on.
        /// </summary>
        static void PlayToTheWin(GameHarness game, GameScreen level, PlayerIndex winner, bool blobs, string popup)
        {
            game.Screens.LevelWinner = winner == One ? 1 : 0;
            int score1 = game.Screens.Gamer1Score, score2 = game.Screens.Gamer2Score;
            if (blobs)
                VirtualGamePads.Press(winner, Buttons.RightShoulder);
            game.FireAtOpponentUntilChapterEnds(level, winner);
            VirtualGamePads.Release(winner, Buttons.RightShoulder);

            PlayerIndex loser = winner == One ? Two : One;
            Assert.True(Splash(level, loser) >= 100);
            Assert.True(Splash(level, winner) < 100);
            Assert.Equal(score1 + (winner == One ? 1 : 0), game.Screens.Gamer1Score);
            Assert.Equal(score2 + (winner == Two ? 1 : 0), game.Screens.Gamer2Score);
            Assert.Equal(winner == One ? 0 : 1, game.Screens.LevelWinner);
            game.Until(() => game.Top == game.Screens.informationMessageBox, 10);
            Assert.Equal(popup, game.Screens.informationMessageBox.message);

            Assert.False(game.Screens.LevelEnded);
            game.Tap(winner, winner == One ? Buttons.A : Buttons.B);
            game.Until(() => !game.Screens.GetScreens().Contains(level), 60);
            Assert.True(game.Screens.LevelEnded);
            Assert.DoesNotContain(game.Screens.informationMessageBox, game.Screens.GetScreens());
        }

        /// <summary>
        /// Holds the trigger with the stick on a point until the level's turret1IsActive, then
        /// waits for that turret's ball to splash the shooter's opponent.
        /// </summary>
        static void ShootTurretOne(GameHarness game, GameScreen level, Vector2 turret)
        {
            Assert.False(Field<bool>(level, "turret1IsActive"));
            ChapterPlay.Aim(One, turret - Tank(level, One));
            VirtualGamePads.Press(One, Buttons.RightTrigger);
            game.Until(() => Field<bool>(level, "turret1IsActive"), 120);
            VirtualGamePads.Release(One, Buttons.RightTrigger);
            VirtualGamePads.SetRightStick(One, Vector2.Zero);

            Assert.Equal(2, Field<int>(level, "turret1Enemy"));
            Assert.Equal(0, Splash(level, Two));
            game.Until(() => Splash(level, Two) > 0, 300);
            Assert.Equal(game.Screens.SplashIncrement, Splash(level, Two));
            Assert.Equal(0, Splash(level, One));
        }

        /// <summary>The level drawn on its own into a 1280x720 target cleared to black.</summary>
        static Color[] Render(GameHarness game, GameScreen level)
        {
            GraphicsDevice device = game.Game.GraphicsDevice;
            using (RenderTarget2D target = new RenderTarget2D(device, 1280, 720))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                level.Draw(new GameTime());
                device.SetRenderTarget(null);
                Color[] pixels = new Color[1280 * 720];
                target.GetData(pixels);
                return pixels;
            }
        }

        static Color At(Color[] pixels, Vector2 point)
        {
            return pixels[(int)point.X + (int)point.Y * 1280];
        }

        /// <summary>Every X at which one of the pool's balls was seen in flight, after each update.</summary>
        static IDisposable TrackBalls(GameHarness game, GameScreen level, string pool, List<float> xs)
        {
            return game.OnEveryUpdate(() =>
            {
                foreach (Fireball ball in Field<List<Fireball>>(level, pool))
                    if (ball.Visible)
                        xs.Add(ball.Position.X);
            });
        }

        // ---------------------------------------------------------------- chapter 4: stealth

        [Fact]
        public void Chapter4_AnnKeepsHittingBenAndWins()
        {
            using (GameHarness game = new GameHarness())
            {
                Level4 level = Open<Level4>(game, 4);
                Assert.Equal(3, game.Screens.SplashIncrement);
                game.DriveTo(level, new Vector2(450, 100), new Vector2(850, 100));
                PlayToTheWin(game, level, One, true, "Level winner: Ann Local");
                Assert.Equal(0, Field<int>(level, "BlobsInHandGamer1"));
            }
        }

        [Fact]
        public void Chapter4_TheObstacleBlocksTanksAndBalls()
        {
            using (GameHarness game = new GameHarness())
            {
                Level4 level = Open<Level4>(game, 4);
                // Level4_Obstacle: 432x296 at (424, 212). Ben stands behind it, in range.
                game.DriveTo(level, new Vector2(200, 360), new Vector2(980, 360));

                List<float> xs = new List<float>();
                using (TrackBalls(game, level, "GamerOneBullets", xs))
                {
                    ChapterPlay.Aim(One, new Vector2(1, 0));
                    VirtualGamePads.Press(One, Buttons.RightTrigger);
                    game.Frames(50);
                    VirtualGamePads.Release(One, Buttons.RightTrigger);
                    game.Frames(30);
                }
                Assert.True(Field<int>(level, "PaintBallCountGamer1") <= 17);
                Assert.NotEmpty(xs);
                // The last place seen before the obstacle took it; unblocked it flies on to Ben.
                Assert.InRange(xs.Max(), 385f, 414f);
                Assert.Equal(0, Splash(level, Two));

                float y = Tank(level, One).Y;
                ChapterPlay.Steer(One, new Vector2(1, 0));
                game.Frames(80);
                ChapterPlay.Steer(One, Vector2.Zero);
                Assert.InRange(Tank(level, One).X, 385f, 394.5f);
                Assert.Equal(y, Tank(level, One).Y);
            }
        }

        [Fact]
        public void Chapter4_StealthOnYHidesTheTanksForItsCount()
        {
            using (GameHarness game = new GameHarness())
            {
                Level4 level = Open<Level4>(game, 4);
                // Off the barrel, on each tank's body (Ben's turned 180 degrees).
                Vector2 ann = Tank(level, One) - new Vector2(10, 10), ben = Tank(level, Two) - new Vector2(10, 10);
                Color[] seen = Render(game, level);
                Assert.Equal(new Color(200, 0, 0), At(seen, ann));
                Assert.Equal(new Color(0, 0, 200), At(seen, ben));

                game.Tap(Two, Buttons.Y);
                Assert.InRange(Field<int>(level, "StealthCounter"), 100, 120);
                seen = Render(game, level);
                Assert.Equal(Color.Black, At(seen, ann));
                Assert.Equal(Color.Black, At(seen, ben));
                Assert.Equal(Color.Black, At(seen, new Vector2(640, 360)));

                game.Until(() => Field<int>(level, "StealthCounter") == 0, 130);
                seen = Render(game, level);
                Assert.Equal(new Color(200, 0, 0), At(seen, ann));
                Assert.Equal(new Color(0, 0, 200), At(seen, ben));
            }
        }

        // ---------------------------------------------------------------- chapter 5: parking lot

        [Fact]
        public void Chapter5_BenKeepsHittingAnnAndWins()
        {
            using (GameHarness game = new GameHarness())
            {
                Level5 level = Open<Level5>(game, 5);
                game.DriveTo(level, new Vector2(300, 150), new Vector2(650, 150));
                PlayToTheWin(game, level, Two, true, "Level winner: Ben Live");
            }
        }

        [Fact]
        public void Chapter5_ABlobThrownWithRBSplashesTheOpponentForFourIncrements()
        {
            using (GameHarness game = new GameHarness())
            {
                Level5 level = Open<Level5>(game, 5);
                game.DriveTo(level, new Vector2(70, 300), new Vector2(520, 300));
                ChapterPlay.Aim(One, new Vector2(1, 0));
                game.Frames(2);
                VirtualGamePads.SetRightStick(One, Vector2.Zero);

                game.Tap(One, Buttons.RightShoulder);
                Assert.True(Field<bool>(level, "BlobDroppedGamer1"));
                Assert.Equal(2, Field<int>(level, "BlobsInHandGamer1"));
                game.Until(() => !Field<bool>(level, "BlobDroppedGamer1"), 60);
                Assert.Equal(4 * game.Screens.SplashIncrement, Splash(level, Two));
                Assert.Equal(0, Splash(level, One));
            }
        }

        [Fact]
        public void Chapter5_TheObstaclesBlockTanksAndBalls()
        {
            using (GameHarness game = new GameHarness())
            {
                Level5 level = Open<Level5>(game, 5);
                // Obstacle2Rectangle (668, 507, 69, 165) between them; Ben in range behind it.
                game.DriveTo(level, new Vector2(300, 580), new Vector2(900, 580));
                List<float> xs = new List<float>();
                using (TrackBalls(game, level, "GamerOneBullets", xs))
                {
                    ChapterPlay.Aim(One, new Vector2(1, 0));
                    VirtualGamePads.Press(One, Buttons.RightTrigger);
                    game.Frames(50);
                    VirtualGamePads.Release(One, Buttons.RightTrigger);
                    game.Frames(30);
                }
                Assert.NotEmpty(xs);
                Assert.InRange(xs.Max(), 630f, 658f);
                Assert.Equal(0, Splash(level, Two));

                ChapterPlay.Steer(One, new Vector2(1, 0));
                game.Frames(90);
                Assert.InRange(Tank(level, One).X, 630f, 639f);

                // The railings (304, 314, 171, 180) stop a tank driving up into them from below.
                game.DriveTo(level, new Vector2(390, 580), null);
                ChapterPlay.Steer(One, new Vector2(0, -1));
                game.Frames(40);
                ChapterPlay.Steer(One, Vector2.Zero);
                Assert.InRange(Tank(level, One).Y, 520f, 530f);
            }
        }

        // ---------------------------------------------------------------- chapters 4-6: turrets

        [Theory]
        [InlineData(4, 640, 30)]
        [InlineData(5, 148, 250)]
        [InlineData(6, 200, 200)]
        public void Chapters4to6_AShotTurretTurnsOnTheShootersOpponentAndFires(int chapter, int turretX, int turretY)
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level;
                if (chapter == 4)
                    level = Open<Level4>(game, 4);
                else if (chapter == 5)
                {
                    level = Open<Level5>(game, 5);
                    // Ben at (1080, 300) is out of the turret ball's reach.
                    game.DriveTo(level, null, new Vector2(700, 300));
                }
                else
                    level = Open<Level6>(game, 6);
                ShootTurretOne(game, level, new Vector2(turretX, turretY));
            }
        }

        // ---------------------------------------------------------------- chapter 6: teleport

        [Fact]
        public void Chapter6_AnnKeepsHittingBenAndWins()
        {
            using (GameHarness game = new GameHarness())
            {
                Level6 level = Open<Level6>(game, 6);
                PlayToTheWin(game, level, One, false, "Level winner: Ann Local");
            }
        }

        [Fact]
        public void Chapter6_AAndXTeleportToTheirMarkers()
        {
            using (GameHarness game = new GameHarness())
            {
                Level6 level = Open<Level6>(game, 6);
                Vector2 a = Field<Vector2>(level, "AButtonPos"), x = Field<Vector2>(level, "XButtonPos");
                Assert.Equal(a, Field<Sprite>(level, "ButtonA").Position);
                Assert.Equal(x, Field<Sprite>(level, "ButtonX").Position);

                ChapterPlay.Steer(One, new Vector2(1, 0));
                game.Frames(10);
                Assert.Equal(new Vector2(300, 180), Tank(level, One));
                ChapterPlay.Steer(One, Vector2.Zero);

                game.Tap(One, Buttons.A);
                Assert.Equal(a, Tank(level, One));
                game.Tap(Two, Buttons.X);
                Assert.Equal(x, Tank(level, Two));
                // A's marker is taken: Ben's A leaves him where he is.
                game.Tap(Two, Buttons.A);
                Assert.Equal(x, Tank(level, Two));
            }
        }

        // ---------------------------------------------------------------- chapter 7: shade

        [Fact]
        public void Chapter7_BenKeepsHittingAnnAndWins()
        {
            using (GameHarness game = new GameHarness())
            {
                Level7 level = Open<Level7>(game, 7);
                Assert.Equal(2, game.Screens.SplashIncrement);
                game.DriveTo(level, new Vector2(330, 100), new Vector2(950, 100));
                PlayToTheWin(game, level, Two, false, "Level winner: Ben Live");
            }
        }

        [Fact]
        public void Chapter7_TheShadeCoversTheField()
        {
            using (GameHarness game = new GameHarness())
            {
                Level7 level = Open<Level7>(game, 7);
                Color[] seen = Render(game, level);
                // Unshaded the tank is (200, 0, 0) and Background7 (60, 120, 120).
                Color ann = At(seen, Tank(level, One));
                Assert.InRange(ann.R, 30, 120);
                Color field = At(seen, new Vector2(640, 400));
                Assert.InRange(field.G, 10, 80);
                Assert.True(field.B < 120);
            }
        }

        // ---------------------------------------------------------------- chapter 8: medallions

        [Fact]
        public void Chapter8_AnnKeepsHittingBenAndWinsTheDuel()
        {
            using (GameHarness game = new GameHarness())
            {
                Level8 level = Open<Level8>(game, 8);
                Assert.Equal(2, game.Screens.SplashIncrement);
                game.DriveTo(level, new Vector2(400, 80), new Vector2(900, 80));
                // The pop-up names the leader of the whole game (1 : 0), or says it is a tie.
                PlayToTheWin(game, level, One, false, "Ann Local wins the duel!!!");
            }
        }

        [Fact]
        public void Chapter8_TurretsFireFromTheStartAndAShotMedallionLowersTheShootersSplashAndMoves()
        {
            using (GameHarness game = new GameHarness())
            {
                Level8 level = Open<Level8>(game, 8);
                // Nobody shoots a turret: turret 1 starts on Ann, turret 2 on Ben.
                Assert.False(Field<List<Fireball>>(level, "Turret1Balls")[0].Visible);
                game.Until(() => Splash(level, One) > 0 && Splash(level, Two) > 0, 200);

                Sprite medallion = Field<Sprite>(level, "MedallionToPick");
                Vector2 at = medallion.Position;
                int before = -1, after = -1, last = Splash(level, One);
                using (game.OnEveryUpdate(() =>
                {
                    if (before < 0 && medallion.Position != at)
                    {
                        before = last;
                        after = Splash(level, One);
                    }
                    last = Splash(level, One);
                }))
                {
                    ChapterPlay.Aim(One, at + new Vector2(50, 50) - Tank(level, One));
                    VirtualGamePads.Press(One, Buttons.RightTrigger);
                    game.Until(() => before >= 0, 120);
                    VirtualGamePads.Release(One, Buttons.RightTrigger);
                }
                Assert.NotEqual(at, medallion.Position);
                Assert.Equal(Math.Max(0, before - game.Screens.SplashIncrement), after);
            }
        }

        [Fact]
        public void Chapter8_ThePoolsBlockTheTanks()
        {
            using (GameHarness game = new GameHarness())
            {
                Level8 level = Open<Level8>(game, 8);
                // Obstacle1Rectangle (192, 174, 364, 356); the small tank's hit box is 40x40.
                game.DriveTo(level, new Vector2(300, 100), null);
                ChapterPlay.Steer(One, new Vector2(0, 1));
                game.Frames(40);
                ChapterPlay.Steer(One, Vector2.Zero);
                Assert.InRange(Tank(level, One).Y, 145f, 155f);
            }
        }
    }
}
