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
    /// Issue 4's rules of Fireball and HelperClass, through the chapter where each is reached, and
    /// issue 7's hit particles. One game update is 1/60 s of game time (fixed time step).
    /// </summary>
    public class PaintballRulesTests
    {
        const float UpdateSeconds = 1f / 60f;

        /// <summary>
        /// Chapter 1: RT fires a paintball from the barrel tip the way the tank faces; it flies
        /// _fireBall_Life (500 ms, 30 updates, 800 px at 1600 px/s) and hides; fired again, the same
        /// ball flies a full life again.
        /// </summary>
        [Fact]
        public void FiredBall_FliesItsLifeAndHides_AndFliesAFullLifeAgain()
        {
            using (GameHarness game = new GameHarness())
            {
                game.EnrolTwo();
                Level1 level = new Level1();
                game.OpenChapter(level, 1);

                List<Fireball> balls = Field<List<Fireball>>(level, "GamerOneBullets");
                Fireball ball = balls[0];
                Assert.All(balls, b => Assert.False(b.Visible));
                Assert.Equal(game.Screens.BulletLife, ball._fireBall_Life);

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

                    // The ball counted as visible in the update it was fired and for the 29 updates
                    // that moved it; the 30th update uses up the 500 ms and hides it.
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
                game.EnrolTwo();
                Level3 level = new Level3();
                game.OpenChapter(level, 3);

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
        /// Chapter 1: the per-pixel test blocks a tank whose pixels would overlap the rock's; driven
        /// at the rock it stops where its hit box first touches the rock. Transparent pixels never
        /// count: the tank texture (transparent outside its hull) overlapping a ball only there does
        /// not collide, on its hull it does.
        /// </summary>
        [Fact]
        public void PixelOverlapBlocks_TransparentOverlapDoesNot()
        {
            using (GameHarness game = new GameHarness())
            {
                game.EnrolTwo();
                Level1 level = new Level1();
                game.OpenChapter(level, 1);

                // Ann drives right along y = 200 into the left rock (487, 218, 75 x 75); her 60 x 60
                // hit box reaches it at x = 457.5.
                Steer(PlayerIndex.One, new Vector2(1, 0));
                game.Until(() => TankPosition(level, PlayerIndex.One).X > 440f, 300);
                game.Frames(30);
                float stoppedAt = TankPosition(level, PlayerIndex.One).X;
                game.Frames(20);
                Steer(PlayerIndex.One, Vector2.Zero);
                Assert.Equal(stoppedAt, TankPosition(level, PlayerIndex.One).X);
                Assert.InRange(stoppedAt, 453f, 457.5f);

                // The game's own textures, through HelperClass.IntersectPixels.
                Microsoft.Xna.Framework.Graphics.Texture2D tankTexture =
                    game.Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Gamer1WithinCrosshair");
                Microsoft.Xna.Framework.Graphics.Texture2D ballTexture =
                    game.Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Ball");
                Color[] tankData = new Color[tankTexture.Width * tankTexture.Height];
                tankTexture.GetData(tankData);
                Color[] ballData = new Color[ballTexture.Width * ballTexture.Height];
                ballTexture.GetData(ballData);
                Assert.Equal(0, tankData[0].A);

                Matrix tankAt = Matrix.CreateTranslation(100, 100, 0);
                // The ball over the tank texture's transparent top-left corner only.
                Assert.False(HelperClass.IntersectPixels(Matrix.CreateTranslation(100, 100, 0), ballTexture.Width,
                    ballTexture.Height, ballData, tankAt, tankTexture.Width, tankTexture.Height, tankData));
                // The ball over the hull.
                Assert.True(HelperClass.IntersectPixels(Matrix.CreateTranslation(120, 120, 0), ballTexture.Width,
                    ballTexture.Height, ballData, tankAt, tankTexture.Width, tankTexture.Height, tankData));
                // Overlapping boxes but nowhere opaque on both: two 4 x 4 textures whose only opaque
                // pixels lie in opposite corners, the second placed 2 px right and down.
                Color[] topLeft = new Color[16], bottomRight = new Color[16];
                topLeft[0] = Color.White;
                bottomRight[15] = Color.White;
                Assert.False(HelperClass.IntersectPixels(Matrix.Identity, 4, 4, topLeft,
                    Matrix.CreateTranslation(2, 2, 0), 4, 4, bottomRight));
                Assert.True(HelperClass.IntersectPixels(Matrix.CreateTranslation(3, 3, 0), 4, 4, topLeft,
                    Matrix.Identity, 4, 4, bottomRight));
            }
        }

        /// <summary>
        /// HelperClass.CalculateBoundingRectangle: the axis-aligned box of the four transformed
        /// corners, as the levels build the tanks' hit boxes (translation) and for a rotation.
        /// </summary>
        [Fact]
        public void BoundingRectangle_OfATranslatedAndOfARotatedRectangle()
        {
            // As Level1 does for a tank at (100, 200): origin (30, 30) of the 60 x 60 probe.
            Matrix tank = Matrix.CreateTranslation(-30, -30, 0) * Matrix.CreateTranslation(100, 200, 0);
            Assert.Equal(new Rectangle(70, 170, 60, 60),
                HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, 60, 60), tank));

            // A 100 x 40 rectangle turned 90 degrees about its corner stands 40 wide and 100 tall
            // to the left of it.
            Assert.Equal(new Rectangle(-40, 0, 40, 100),
                HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, 100, 40),
                    Matrix.CreateRotationZ(MathHelper.PiOver2)));

            // A 60 x 60 square turned 45 degrees about its centre (300, 300): 60 * sqrt(2) = 84.85
            // across, centred where it was.
            Rectangle turned = HelperClass.CalculateBoundingRectangle(new Rectangle(0, 0, 60, 60),
                Matrix.CreateTranslation(-30, -30, 0) * Matrix.CreateRotationZ(MathHelper.PiOver4) *
                Matrix.CreateTranslation(300, 300, 0));
            Assert.InRange(turned.Width, 84, 85);
            Assert.InRange(turned.Height, 84, 85);
            Assert.InRange(turned.Center.X, 299, 301);
            Assert.InRange(turned.Center.Y, 299, 301);
        }

        /// <summary>
        /// HelperClass.TurnToFace, as the turrets call it every update (in play: chapter 2's test):
        /// at most turnSpeed a call, the short way round across the +-pi seam, and onto the target
        /// once it is nearer than turnSpeed.
        /// </summary>
        [Fact]
        public void TurnToFace_TurnsByAtMostItsSpeed_TheShortWayRound()
        {
            Vector2 turret = new Vector2(500, 100);
            // Target straight below (pi/2) from facing right: +0.25.
            Assert.Equal(0.25f, HelperClass.TurnToFace(turret, turret + new Vector2(0, 300), 0f, 0.25f), 5);
            // Facing 3.0 (left, a little down), target at -3.0 (left, a little up): 0.28 rad the
            // short way, through pi, not 5.99 back through 0; the result is wrapped to -pi..pi.
            float target = -3.0f;
            Vector2 at = turret + 300 * new Vector2((float)Math.Cos(target), (float)Math.Sin(target));
            float first = HelperClass.TurnToFace(turret, at, 3.0f, 0.25f);
            Assert.Equal(MathHelper.WrapAngle(3.25f), first, 4);
            Assert.Equal(target, HelperClass.TurnToFace(turret, at, first, 0.25f), 4);
            // The other way round: from -3.0 towards 3.0 turns negative through -pi.
            Vector2 below = turret + 300 * new Vector2((float)Math.Cos(3.0), (float)Math.Sin(3.0));
            Assert.Equal(MathHelper.WrapAngle(-3.25f), HelperClass.TurnToFace(turret, below, -3.0f, 0.25f), 4);
        }

        /// <summary>
        /// Issue 7, chapter 1: a paintball hit releases the hit effect's particles at the hit tank's
        /// position; they move away from it, age (the renderer fades them by age over their life)
        /// and are all gone once their life (0.8 s) is over.
        /// </summary>
        [Fact]
        public void Hit_ReleasesParticlesAtTheHitTank_WhichMoveFadeAndAreGoneAfterTheirLife()
        {
            using (GameHarness game = new GameHarness())
            {
                game.EnrolTwo();
                Level1 level = new Level1();
                game.OpenChapter(level, 1);

                // Ben drives within range of Ann, on a row clear of the rocks.
                game.DriveTo(level, null, new Vector2(700, 130));
                Vector2 ben = TankPosition(level, PlayerIndex.Two);
                ParticleEffect effect = game.Screens.mercuryEffect;
                Assert.Empty(effect.ActiveParticles);

                // Snapshots of the effect in the update of the hit and 10 and 20 updates later.
                Particle[] atHit = null, later = null, older = null;
                int updatesSinceHit = -1;
                List<Fireball> balls = Field<List<Fireball>>(level, "GamerOneBullets");
                using (game.OnEveryUpdate(() =>
                {
                    if (updatesSinceHit < 0 && HitLevel(level, PlayerIndex.Two) > 0)
                        updatesSinceHit = 0;
                    else if (updatesSinceHit >= 0)
                        updatesSinceHit++;
                    if (updatesSinceHit == 0)
                        atHit = effect.ActiveParticles.ToArray();
                    else if (updatesSinceHit == 10)
                        later = effect.ActiveParticles.ToArray();
                    else if (updatesSinceHit == 20)
                        older = effect.ActiveParticles.ToArray();
                }))
                {
                    Aim(PlayerIndex.One, ben - TankPosition(level, PlayerIndex.One));
                    game.Frames(2);
                    // One shot: RT is let go in the update the ball leaves.
                    game.PressUntil(PlayerIndex.One, Buttons.RightTrigger, () => balls.Any(b => b.Visible), 30);
                    game.Until(() => older != null, 120);
                }
                VirtualGamePads.SetRightStick(PlayerIndex.One, Vector2.Zero);

                Assert.Equal(game.Screens.SplashIncrement, HitLevel(level, PlayerIndex.Two));
                Assert.True(game.Screens.MercuryParticleFired);
                Assert.NotEmpty(atHit);
                // Released at the hit tank in the update of the hit; ScreenManager advanced them once
                // in that update, after the screens: one update's age and at most one step away.
                Assert.All(atHit, p => Assert.True(Vector2.Distance(ben, p.Position) <= effect.Speed * UpdateSeconds + 0.01f));
                Assert.All(atHit, p => Assert.Equal(UpdateSeconds, p.Age, 4));

                // 10 updates on: the same particles, older (the renderer fades each by Age / Life)
                // and spread out from the hit.
                Assert.Equal(atHit.Length, later.Length);
                Assert.All(later, p => Assert.Equal(11 * UpdateSeconds, p.Age, 4));
                Assert.All(later, p => Assert.True(Vector2.Distance(p.Position, ben) > 0f));
                float spread = later.Average(p => Vector2.Distance(p.Position, ben));
                Assert.True(spread > atHit.Average(p => Vector2.Distance(p.Position, ben)));

                // 20 updates on: farther still, older still.
                Assert.Equal(atHit.Length, older.Length);
                Assert.True(older.Average(p => Vector2.Distance(p.Position, ben)) > spread);
                Assert.All(older, p => Assert.Equal(21 * UpdateSeconds, p.Age, 4));

                // Gone after their life; 0.8 s is 48 updates.
                game.Until(() => effect.ActiveParticles.Count == 0, (int)(effect.Life * 60) + 30);
                Assert.Equal(game.Screens.SplashIncrement, HitLevel(level, PlayerIndex.Two));
            }
        }
    }
}
