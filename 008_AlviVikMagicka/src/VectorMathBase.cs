/*
 * Provides angle helpers for orientations in radians and point-in-rectangle tests. Orientations
 * are normalized into a single turn and then sorted into four quarter-circle sectors by the
 * IsMostly predicates. NearestCardinalOrientation snaps an orientation to its sector's cardinal
 * angle. NextCardinalOrientationInDirection steps past the current sector before snapping.
 */
using MDX;

namespace AlviVik.Magicka
{
    using System;

    public class VectorMathBase
    {
        public const float Pi = (float)(System.Math.PI);
        public const float PiDiv2 = (float)(System.Math.PI / 2.0);
        public const float PiMul2 = (float)(System.Math.PI * 2.0);

        public const float Epsilon = 0.000001f;

        public const float Sqrt2 = 1.4142135f;

        public static float RotationSign(Rotation direction)
        {
            return direction == Rotation.CounterClockwise ? 1.0f : -1.0f;
        }

        public static float NextCardinalOrientationInDirection(float orientation, Rotation direction)
        {
            // A step of Pi/4 + 0.1 carries an orientation sitting exactly on a cardinal across the
            // sector edge beside it. From 0 counter-clockwise, 0.885 lands in the up sector and
            // snaps to PiDiv2. From 0 clockwise, -0.885 normalizes to about 5.40, in the down
            // sector.
            float maybeCardinalOrientation = RotationSign(direction) * (Pi / 4 + 0.1f);
            return NearestCardinalOrientation(orientation + maybeCardinalOrientation);
        }

        public static float NearestCardinalOrientation(float orientation)
        {
            orientation = NormalizedOrientation(orientation);
            if (IsMostlyRight(orientation))
            {
                return 0.0f;
            }
            if (IsMostlyUp(orientation))
            {
                return VectorMathBase.PiDiv2;
            }
            if (IsMostlyLeft(orientation))
            {
                return Pi;
            }
            if (IsMostlyDown(orientation))
            {
                return 4.712389f;
            }
            // Reached only for NaN, including infinite input turned into NaN by the modulo,
            // because every comparison with NaN is false.
            throw new ArithmeticException("No corresponding cardinal direction found for " + orientation);
        }

        /// <summary>
        /// Returns an orientation between 0 and PiMul2 (2Pi) such that cos(orientation) = cos(originalOrientation) and sin(orientation) = sin(originalOrientation).
        /// </summary>
        public static float NormalizedOrientation(float orientation)
        {
            // Only inputs above -PiMul2 land in the stated range, since C# % keeps the dividend's
            // sign: -1 gives 5.283, but -7 gives about -0.717.
            return (orientation + VectorMathBase.PiMul2) % VectorMathBase.PiMul2;
        }

        #region Normalized Orientation Helper Methods
        public static bool IsMostlyHorizontal(float normalizedOrientation)
        {
            return IsMostlyLeft(normalizedOrientation) || IsMostlyRight(normalizedOrientation);
        }

        public static bool IsMostlyVertical(float normalizedOrientation)
        {
            return IsMostlyUp(normalizedOrientation) || IsMostlyDown(normalizedOrientation);
        }

        public static bool IsMostlyRight(float normalizedOrientation)
        {
            // The sectors are half-open and cover 0 up to PiMul2 without overlap; right wraps
            // around zero, so it also accepts any negative value.
            return normalizedOrientation >= 5.497787143782138 || normalizedOrientation < System.Math.PI / 4;
        }

        public static bool IsMostlyUp(float normalizedOrientation)
        {
            return normalizedOrientation >= System.Math.PI / 4 && normalizedOrientation < 2.356194490192345;
        }

        public static bool IsMostlyLeft(float normalizedOrientation)
        {
            return normalizedOrientation >= 2.356194490192345 && normalizedOrientation < 3.9269908169872414;
        }

        public static bool IsMostlyDown(float normalizedOrientation)
        {
            return normalizedOrientation >= 3.9269908169872414 && normalizedOrientation < 5.497787143782138;
        }
        #endregion

        #region Geometry Helper Methods
        ///-------------------------------------------------------------------------------------------------
        /// <summary>   Checks whether a vector lies within a rectangle, edges included.  </summary>
        /// <param name="rectangle"> rectangle used to specify boundaries.</param>
        /// <param name="vector"> vector whose X and Y are checked against the rectangle.</param>
        /// <returns>   True if the rectangle contains the vector's X and Y, False otherwise. </returns>
        ///-------------------------------------------------------------------------------------------------
        public static bool RectangleContains(ref Rectangle rectangle, ref Vector3 vector)
        {
            // All four edges are inclusive, so a zero-size rectangle still contains its own corner
            // point.
            return (rectangle.X <= vector.X && rectangle.X + rectangle.Width >= vector.X
                && rectangle.Y <= vector.Y && rectangle.Y + rectangle.Height >= vector.Y);
        }

        public static bool RectangleContains(Point rectUpperLeft, Point rectLowerRight, Point pointToCheck)
        {
            // The upper-left corner must have the smaller X and Y; if the corners are swapped on
            // an axis, every point fails unless both corners share that coordinate.
            return (pointToCheck.X >= rectUpperLeft.X
                    && pointToCheck.X <= rectLowerRight.X
                    && pointToCheck.Y >= rectUpperLeft.Y
                    && pointToCheck.Y <= rectLowerRight.Y);
        }
        #endregion
    }
}
