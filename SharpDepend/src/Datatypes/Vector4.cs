/*
 * Stores a rectangle as two corners, (X1,Y1) and (X2,Y2), and computes position, size and center
 * from them. Operators work on all four coordinates at once, and the containment test is strict.
 */
using System;

namespace SharpDepend.Datatypes
{
    public struct Vector4
    {
        public static readonly Vector4 Default = new Vector4();
        public static readonly Vector4 Zero = new Vector4();
        public static readonly Vector4 ZeroOne = new Vector4(0, 0, 1, 1);
        /// <summary>
        /// These widths and heights come out as infinities, because the coordinate differences
        /// overflow a double.
        /// </summary>
        public static readonly Vector4 MaxRectanlge = new Vector4(Double.MinValue, Double.MinValue, Double.MaxValue, Double.MaxValue);
        public static readonly Vector4 MaxRectanlgeInverted = new Vector4(Double.MaxValue, Double.MaxValue, Double.MinValue, Double.MinValue);

        public Double X1;
        public Double Y1;
        public Double X2;
        public Double Y2;

        /// <summary>
        /// Setting X or Y moves the whole rectangle: the size is saved first and then reapplied, so
        /// X2 or Y2 shift too. For example, (0,0,10,5) with X set to 3 becomes (3,0,13,5).
        /// </summary>
        public Double X { get { return X1; } set { var w = Width; X1 = value; Width = w; } }
        public Double Y { get { return Y1; } set { var w = Height; Y1 = value; Height = w; } }
        /// <summary>
        /// Setting Width or Height moves only the far corner and leaves X1 and Y1 unchanged.
        /// </summary>
        public Double Width { get { return X2 - X1; } set { X2 = X1 + value; } }
        public Double Height { get { return Y2 - Y1; } set { Y2 = Y1 + value; } }

        public Double CenterX { get { return X + (Width * 0.5); } }
        public Double CenterY { get { return Y + (Height * 0.5); } }

        public Vector4(Double x1, Double y1, Double x2, Double y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        /// <summary>
        /// Reorders the corners so that X1&lt;=X2 and Y1&lt;=Y2, which makes Width and Height
        /// non-negative; for example, (5,0,1,2) becomes (1,0,5,2).
        /// </summary>
        public void SwapNegativeDimensions()
        {
            if (X1 > X2)
            {
                double t = X1;
                X1 = X2;
                X2 = t;
            }

            if (Y1 > Y2)
            {
                double t = Y1;
                Y1 = Y2;
                Y2 = t;
            }
        }

        public static Vector4 operator +(Vector4 left, Vector4 right)
        {
            return new Vector4(left.X1 + right.X1, left.Y1 + right.Y1, left.X2 + right.X2, left.Y2 + right.Y2);
        }

        public static Vector4 operator -(Vector4 left, Vector4 right)
        {
            return new Vector4(left.X1 - right.X1, left.Y1 - right.Y1, left.X2 - right.X2, left.Y2 - right.Y2);
        }

        public static Vector4 operator *(Vector4 left, Double right)
        {
            return new Vector4(left.X1 * right, left.Y1 * right, left.X2 * right, left.Y2 * right);
        }

        public static Vector4 operator /(Vector4 left, Double right)
        {
            return new Vector4(left.X1 / right, left.Y1 / right, left.X2 / right, left.Y2 / right);
        }

        /// <summary>
        /// Edges are excluded, so a point lying exactly on a border does not count as inside.
        /// </summary>
        public bool IsInside(Vector2 point)
        {
            return (point.X > X1 && point.X < X2 && point.Y > Y1 && point.Y < Y2);
        }
    }
}
