using System;
using Microsoft.Xna.Framework;

namespace PaintBoll2
{
    /// <summary>
    /// Geometry shared by the levels: bounding boxes, per-pixel collision, the barrel tip and the
    /// turrets' turning.
    /// </summary>
    static class HelperClass
    {
        /// <summary>
        /// The axis-aligned rectangle that holds the four corners of rectangle after transform.
        /// </summary>
        public static Rectangle CalculateBoundingRectangle(Rectangle rectangle, Matrix transform)
        {
            Vector2 leftTop = Vector2.Transform(new Vector2(rectangle.Left, rectangle.Top), transform);
            Vector2 rightTop = Vector2.Transform(new Vector2(rectangle.Right, rectangle.Top), transform);
            Vector2 leftBottom = Vector2.Transform(new Vector2(rectangle.Left, rectangle.Bottom), transform);
            Vector2 rightBottom = Vector2.Transform(new Vector2(rectangle.Right, rectangle.Bottom), transform);

            Vector2 min = Vector2.Min(Vector2.Min(leftTop, rightTop), Vector2.Min(leftBottom, rightBottom));
            Vector2 max = Vector2.Max(Vector2.Max(leftTop, rightTop), Vector2.Max(leftBottom, rightBottom));

            return new Rectangle((int)min.X, (int)min.Y, (int)(max.X - min.X), (int)(max.Y - min.Y));
        }

        /// <summary>
        /// True where a non-transparent pixel of A lies on a non-transparent pixel of B, each
        /// texture placed on the screen by its transform.
        /// </summary>
        public static bool IntersectPixels(Matrix transformA, int widthA, int heightA, Color[] dataA,
                                           Matrix transformB, int widthB, int heightB, Color[] dataB)
        {
            // Walking A's pixels, B's coordinates move by fixed steps.
            Matrix transformAToB = transformA * Matrix.Invert(transformB);
            Vector2 stepX = Vector2.TransformNormal(Vector2.UnitX, transformAToB);
            Vector2 stepY = Vector2.TransformNormal(Vector2.UnitY, transformAToB);
            Vector2 yPosInB = Vector2.Transform(Vector2.Zero, transformAToB);

            for (int yA = 0; yA < heightA; yA++)
            {
                Vector2 posInB = yPosInB;

                for (int xA = 0; xA < widthA; xA++)
                {
                    int xB = (int)Math.Round(posInB.X);
                    int yB = (int)Math.Round(posInB.Y);

                    if (0 <= xB && xB < widthB && 0 <= yB && yB < heightB)
                    {
                        if (dataA[xA + yA * widthA].A != 0 && dataB[xB + yB * widthB].A != 0)
                            return true;
                    }

                    posInB += stepX;
                }

                yPosInB += stepY;
            }

            return false;
        }

        /// <summary>
        /// centre plus offset turned by angle.
        /// </summary>
        public static Vector2 RotatePosDiffAroundCenter(Vector2 centre, Vector2 offset, float angle)
        {
            return centre + Vector2.Transform(offset, Matrix.CreateRotationZ(angle));
        }

        /// <summary>
        /// Turns from currentAngle towards target by at most turnSpeed, the short way round.
        /// </summary>
        public static float TurnToFace(Vector2 position, Vector2 target, float currentAngle, float turnSpeed)
        {
            float desiredAngle = (float)Math.Atan2(target.Y - position.Y, target.X - position.X);
            float difference = MathHelper.WrapAngle(desiredAngle - currentAngle);

            difference = MathHelper.Clamp(difference, -turnSpeed, turnSpeed);

            return MathHelper.WrapAngle(currentAngle + difference);
        }
    }
}
