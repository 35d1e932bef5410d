/*
 * A mutable value type of two doubles with addition, subtraction, scaling, dot product and
 * distance; each operator returns a new vector and leaves its operands unchanged.
 */
using System;

namespace SharpDepend.Datatypes
{
    /// <summary>
    /// A point or direction in two dimensions.
    /// </summary>
    public struct Vector2
    {
        public static readonly Vector2 Zero = new Vector2(0, 0);
        public static readonly Vector2 One = new Vector2(1, 1);
        public static readonly Vector2 NaN = new Vector2(double.NaN, double.NaN);

        public double X;
        public double Y;

        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// No square root is taken, so lengths can be compared without one.
        /// </summary>
        public double LengthSquared()
        {
            return X * X + Y * Y;
        }

        public static double Dot(Vector2 left, Vector2 right)
        {
            return left.X * right.X + left.Y * right.Y;
        }

        public static double DistanceBetween(Vector2 p1, Vector2 p2)
        {
            // From (0, 0) to (3, 4) the squared difference is 25, so the distance is 5.
            return Math.Sqrt((p2 - p1).LengthSquared());
        }

        public static Vector2 operator +(Vector2 left, Vector2 right) { return new Vector2(left.X + right.X, left.Y + right.Y); }
        public static Vector2 operator -(Vector2 left, Vector2 right) { return new Vector2(left.X - right.X, left.Y - right.Y); }
        public static Vector2 operator *(Vector2 left, double right) { return new Vector2(left.X * right, left.Y * right); }
        /// <summary>
        /// Component-wise: (2, 3) * (4, 5) gives (8, 15).
        /// </summary>
        public static Vector2 operator *(Vector2 left, Vector2 right) { return new Vector2(left.X * right.X, left.Y * right.Y); }

        public override string ToString()
        {
            // Doubles print in the current culture, so the decimal separator may be a comma, as in
            // "1,5 2".
            return X + " " + Y;
        }
    }
}
