/*
 * A mutable value type of three doubles with only addition, subtraction and scaling by a number,
 * each returning a new vector.
 */
namespace SharpDepend.Datatypes
{
    /// <summary>
    /// A point or direction in three dimensions.
    /// </summary>
    public struct Vector3
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator +(Vector3 left, Vector3 right) { return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z); }
        public static Vector3 operator -(Vector3 left, Vector3 right) { return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z); }
        /// <summary>
        /// Every component is scaled: (1, 2, 3) * 2 gives (2, 4, 6).
        /// </summary>
        public static Vector3 operator *(Vector3 left, double right) { return new Vector3(left.X * right, left.Y * right, left.Z * right); }
    }
}
