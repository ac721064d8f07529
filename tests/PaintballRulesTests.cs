using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using Xunit;
using static PaintBoll2.Tests.ChapterPlay;

namespace PaintBoll2.Tests
{
    /// <summary>
    /// The rules of Fireball and HelperClass, through the chapter where each is reached. One
    /// game update is 1/60 s of game time (fixed time step).
    /// </summary>
    public class PaintballRulesTests
    {
        const float UpdateSeconds = 1f / 60f;

        /// <summary>
        /// Chapter 1: RT fires a paintball from the barrel tip the way the tank faces; it flies its
        /// life (500 ms, 800 px at 1600 px/s) and hides; fired again, it flies a full life again.
        /// </summary>
        [Fact]
        public void FiredBall_FliesItsLifeAndHides_AndFliesAFullLifeAgain()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(1);

                List<Fireball> balls = Field<List<Fireball>>(level, "GamerOneBullets");
                Fireball ball = balls[0];
                Assert.All(balls, b => Assert.False(b.Visible));

                // Ann (Gamer1) faces right (angle 0) at the start; nothing lies on her row.
                Vector2 tank = TankPosition(level, PlayerIndex.One);
                Assert.Equal(0f, Field<float>(level, "Gamer1Angle"));
                Vector2 barrelTip = tank + game.Screens.diffBetweenNozzleAgent;
                float range = game.Screens.GamerShootingSpeed.X * game.Screens.BulletLife / 1000f;

                for (int shot = 1; shot <= 2; shot++)
                {
                    int updatesInFlight = 0;
                    Vector2 lastPosition = Vector2.Zero;
                    bool fired = false, landed = false;
                    using (game.OnEveryUpdate(() =>
                    {
                        if (ball.Visible)
                        {
                            fired = true;
                            updatesInFlight++;
                            lastPosition = ball.Position;
                        }
                        else if (fired && !landed)
                        {
                            landed = true;
                            lastPosition = ball.Position;
                        }
                    }))
                    {
                        // One shot: RT is let go in the update the ball leaves.
                        game.PressUntil(PlayerIndex.One, Buttons.RightTrigger, () => ball.Visible, 30);
                        game.Until(() => landed, 120);
                    }

                    // Visible in the update it was fired and the 29 that moved it; the 30th hides it.
                    Assert.Equal(game.Screens.BulletLife / 1000f, updatesInFlight * UpdateSeconds, 2);
                    Assert.False(balls[1].Visible);
                    // It left the barrel tip going right, along the tank's row, and flew the range.
                    Assert.Equal(barrelTip.Y, lastPosition.Y, 2);
                    Assert.Equal(barrelTip.X + range, lastPosition.X, 0);
                    Assert.Equal(tank, TankPosition(level, PlayerIndex.One));
                }
            }
        }

        /// <summary>
        /// Chapter 3: a blob thrown with RB flies its 500 ms at 600 px/s and bursts where its life
        /// ends, 300 px from the thrower: the BlobSplash and the blob particles are placed there.
        /// </summary>
        [Fact]
        public void Blob_BurstsWhereItsLifeEnds()
        {
            using (GameHarness game = new GameHarness())
            {
                GameScreen level = game.OpenChapter(3);

                Fireball blob = Field<Fireball>(level, "BlobGamer1");
                Vector2 tank = TankPosition(level, PlayerIndex.One);
                Assert.Equal(0f, Field<float>(level, "Gamer1Angle"));
                Assert.Equal(3, Field<int>(level, "BlobsInHandGamer1"));
                ParticleEffect burst = game.Screens.mercuryEffectBlobExplosion;
                int particlesBefore = burst.ActiveParticles.Count;

                int updatesInFlight = 0;
                bool thrown = false, burstSeen = false;
                using (game.OnEveryUpdate(() =>
                {
                    if (Field<bool>(level, "BlobDroppedGamer1"))
                    {
                        thrown = true;
                        updatesInFlight++;
                    }
                    else if (thrown)
                    {
                        burstSeen = true;
                    }
                }))
                {
                    game.PressUntil(PlayerIndex.One, Buttons.RightShoulder, () => thrown, 30);
                    game.Until(() => burstSeen, 120);
                }

                Assert.False(blob.Visible);
                Assert.Equal(2, Field<int>(level, "BlobsInHandGamer1"));
                Assert.Equal(0.5f, updatesInFlight * UpdateSeconds, 2);
                Vector2 burstAt = tank + new Vector2(300f, 0f);
                Assert.Equal(burstAt.X, blob.Position.X, 0);
                Assert.Equal(burstAt.Y, blob.Position.Y, 2);
                Vector2 splash = Field<Sprite>(level, "BlobSplash").Position;
                Assert.True(Vector2.Distance(burstAt - new Vector2(200f, 200f), splash) < 0.01f, "BlobSplash at " + splash);
                Assert.True(burst.ActiveParticles.Count > particlesBefore);
                // The burst is released at the blob (splashPosition: 15 px right of its corner).
                Assert.Contains(burst.ActiveParticles,
                    p => Vector2.Distance(p.Position, burstAt + new Vector2(15f, 0f)) < 20f);
                // Ben, 1220 px away, is out of the 400 x 400 splash.
                Assert.Equal(0, HitLevel(level, PlayerIndex.Two));
            }
        }

        /// <summary>
        /// HelperClass.IntersectPixels: only a pixel opaque in both textures, each placed by its
        /// transform, collides. A 2 x 2 texture opaque at (0, 0) over a 4 x 4 one opaque at (3, 3).
        /// </summary>
        [Fact]
        public void PixelOverlapBlocks_TransparentOverlapDoesNot()
        {
            Color[] corner = new Color[4], farCorner = new Color[16];
            corner[0] = Color.White;
            farCorner[15] = Color.White;
            // Placed at (2, 2) the boxes overlap, but on (2, 2) of the big one, which is transparent.
            Assert.False(HelperClass.IntersectPixels(Matrix.CreateTranslation(2, 2, 0), 2, 2, corner,
                Matrix.Identity, 4, 4, farCorner));
            Assert.True(HelperClass.IntersectPixels(Matrix.CreateTranslation(3, 3, 0), 2, 2, corner,
                Matrix.Identity, 4, 4, farCorner));
        }

        /// <summary>
        /// HelperClass.CalculateBoundingRectangle holds all four corners: a 60 x 60 square turned 45
        /// degrees about its centre (300, 300) is 84.85 across, centred where it was.
        /// </summary>
        [Fact]
        public void BoundingRectangle_OfARotatedRectangle()
        {
            Rectangle turned = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, 60, 60),
                Matrix.CreateTranslation(-30, -30, 0) * Matrix.CreateRotationZ(MathHelper.PiOver4) *
                Matrix.CreateTranslation(300, 300, 0));
            Assert.InRange(turned.Width, 84, 85);
            Assert.InRange(turned.Height, 84, 85);
            Assert.InRange(turned.Center.X, 299, 301);
            Assert.InRange(turned.Center.Y, 299, 301);
        }

        /// <summary>
        /// HelperClass.TurnToFace (in play: chapter 2's test): at most turnSpeed a call, the short
        /// way round across the +-pi seam, and onto the target once nearer than turnSpeed.
        /// </summary>
        [Fact]
        public void TurnToFace_TurnsByAtMostItsSpeed_TheShortWayRound()
        {
            // From 3.0 to -3.0: 0.28 rad through pi, not 5.99 back through 0; wrapped to -pi..pi.
            Vector2 turret = new Vector2(500, 100);
            float target = -3.0f;
            Vector2 at = turret + 300 * new Vector2((float)Math.Cos(target), (float)Math.Sin(target));
            float first = HelperClass.TurnToFace(turret, at, 3.0f, 0.25f);
            Assert.Equal(MathHelper.WrapAngle(3.25f), first, 4);
            Assert.Equal(target, HelperClass.TurnToFace(turret, at, first, 0.25f), 4);
        }
    }
}
