using System.Text;
using SharpDepend.Datatypes;

namespace SharpDepend.Utils
{
    public static class Math
    {
        /// <summary>
        /// Multiply degrees by ToRadian, e.g. 180 * ToRadian is PI.
        /// </summary>
        public static double ToRadian = System.Math.PI / 180.0;
        public static double ToDegrees = 180.0 / System.Math.PI;

        /// <summary>
        /// Tries too get an optimized rows and columns amount based of count.
        /// </summary>
        /// <param name="count">The amount that has to fit on the new grid.</param>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        public static void GetOptimizedGrid(int count, out int rows, out int columns)
        {
            // columns is the floor of the square root and rows is the ceiling of count / columns,
            // so rows * columns >= count. For count 10 this gives 3 columns and 4 rows.
            columns = (int)System.Math.Sqrt(count);
            rows = (int)System.Math.Ceiling((double)count / (double)columns);
        }

        /// <summary>
        /// Swaps to variables (in place).
        /// </summary>
        /// <typeparam name="T">The type of variables to swap.</typeparam>
        /// <param name="lhs">The left hand side of the swap, which will xflow to to the right hand side.</param>
        /// <param name="rhs">The right hand side of the swap, which will xflow to to the left hand side.</param>
        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp;
            temp = lhs;
            lhs = rhs;
            rhs = temp;
        }
        
        /// <summary>
        /// Each axis is ordered on its own, so afterwards x1 &lt;= x2 and y1 &lt;= y2.
        /// </summary>
        public static void Flip(ref double x1, ref double y1, ref double x2, ref double y2)
        {
            // We want x2>x1 and y2>y1
            if (x1 > x2)
                Swap<double>(ref x1, ref x2);
            if (y1 > y2)
                Swap<double>(ref y1, ref y2);
        }

        public static Vector2 GetClosestPointOnLineSegment(ref Vector2 A, ref Vector2 B, ref Vector2 P)
        {
            Vector2 AP = P - A;       //Vector from A to P   
            Vector2 AB = B - A;       //Vector from A to B  

            double magnitudeAB = AB.LengthSquared();     //Magnitude of AB vector (it's length squared)     
            double ABAPproduct = Vector2.Dot(AP,AB);    //The DOT product of a_to_p and a_to_b     
            // t = AP·AB / |AB|². Values below 0 clamp to A and above 1 clamp to B. For A (0,0), B
            // (10,0) and P (4,3), t is 0.4 and the result is (4,0).
            double distance = ABAPproduct / magnitudeAB; //The normalized "distance" from a to your closest point  

            if (distance < 0)     //Check if P projection is over vectorAB     
            {
                return A;

            }
            else if (distance > 1)
            {
                return B;
            }
            else
            {
                return A + AB * distance;
            }
        }

        public static double Distance(double x1, double y1, double x2, double y2)
        {
            // The result passes through float, so only about 7 significant digits survive. The
            // Vector3 overload does the same, and the Vector2 overload stays in double.
            return (float)System.Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
        }

        /// <summary>
        /// Calculates the distance between two points.
        /// </summary>
        /// <param name="p1">Point1.</param>
        /// <param name="p2">Point2.</param>
        /// <returns>The distance between the two points, returned as a double.</returns>
        public static double Distance(Vector2 p1, Vector2 p2)
        {
            return System.Math.Sqrt(System.Math.Pow(p2.X - p1.X, 2.0) + System.Math.Pow(p2.Y - p1.Y, 2.0));
        }

        public static double Distance(Vector3 point1, Vector3 point2)
        {
            return (float)System.Math.Sqrt(
                (point1.X - point2.X) * (point1.X - point2.X) +
                (point1.Y - point2.Y) * (point1.Y - point2.Y) +
                (point1.Z - point2.Z) * (point1.Z - point2.Z));
        }

        /// <summary>
        /// Critical class. Tries to ONLY use functions that are faster than corresponding .NET Framework equalient. 
        /// </summary>
        public static class Parse
        {
            public static double Double(System.Text.StringBuilder value)
            {
                return Double(value.ToString());
            }

            public static double Double(string value)
            {
                // A leading '-' is stripped here and the sign is applied again to the result.
                bool negative = false;
                if (value.Length > 0 && value[0] == '-')
                {
                    negative = true;
                    value = value.Substring(1);
                }

                // ',' is tried before '.', so either one works as the decimal separator. The last
                // occurrence splits the integer part from the fraction.
                int pointIndex = value.LastIndexOf(',');
                if (pointIndex == -1)
                {
                    pointIndex = value.LastIndexOf('.');
                    if (pointIndex == -1)
                    {
                        // Without a separator the whole string goes to Int.
                        if (negative)
                            return -Int(value);
                        return Int(value);
                    }
                }

                // If part of the string is exponatenial, use the fallback version.
                if (value.LastIndexOf('+') > -1 || value.LastIndexOf('-') > -1)
                    return negative ? -System.Double.Parse(value) : System.Double.Parse(value);

                // The fraction digits are read as one integer and divided by 10 to the power of
                // their count. For example, "3.05" gives 3 + 5 / 100 = 3.05, and "7." gives 7.
                string firstpart = value.Substring(0, pointIndex);
                string lastpart = value.Substring(pointIndex + 1);

                long i1 = System.Int64.Parse(firstpart);
                long percision = lastpart.Length > 0 ? System.Int64.Parse(lastpart) : 0;
                long mul = 1;
                for (int i = 0; i < lastpart.Length; i++)
                    mul *= 10;

                double result = percision / (double)mul + i1;
                if (negative)
                    return -result;
                return result;
            }

            /// <summary>
            /// Digits accumulate from left to right: "-42" gives 4, then 42, and is then negated to
            /// -42.
            /// </summary>
            public static int Int(string value)
            {
                int startIndex = 0;
                if (value.Length > 0 && value[0] == '-')
                    startIndex = 1;

                int restult = 0;
                for (int i = startIndex; i < value.Length; i++)
                {
                    restult = 10 * restult + (value[i] - '0');
                }
                return restult * (startIndex == 1 ? -1 : 1);
            }
        }

        /// <summary>
        /// Holds strings for 0..1023, filled once by the static constructor. Values outside that
        /// range fall back to int.ToString.
        /// </summary>
        private static string[] sPreIntegerStrings = new string[1024];

        static Math()
        {
            for (int i = sPreIntegerStrings.Length - 1; i >= 0; i--)
            {
                sPreIntegerStrings[i] = i.ToString();
            }
        }

        public static string ToStringFast(this int integer)
        {
            return (integer >= 0 && integer < sPreIntegerStrings.Length) ? 
                sPreIntegerStrings[integer] :
                integer.ToString();
        }

        
    }

    
}
