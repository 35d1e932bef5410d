/*
 * Text and interpolation helpers for a Vector4 property; the constructor records only the target
 * type and sets none of the base delegates.
 */
using SharpDepend.Datatypes;
using ValraVo.Graphics.Components;
using System;
using static SharpDepend.Utils.Math;

namespace ValraVo.Graphics.EntityProperties
{
    public class EntityVector4 : EntityBase
    {
        public EntityVector4(Type targetType) : base(targetType) { }

        public static string ToString(BaseObject baseObject, string propertyName)
        {
            bool success = false;
            Vector4 d = (Vector4)DefinedProperties.GetProperty(baseObject, propertyName, ref success);
            // The value is written in X, Y, X2, Y2 order; Parse hands the four fields to the
            // constructor in text order.
            return d.X + " " + d.Y + " " + d.X2 + " " + d.Y2;
        }

        public static void Parse(BaseObject baseObject, string propertyName, string data)
        {
            string[] s = data.Trim().Split(' ');

            object d = new Vector4(SharpDepend.Utils.Math.Parse.Double(s[0]), SharpDepend.Utils.Math.Parse.Double(s[1]), SharpDepend.Utils.Math.Parse.Double(s[2]), SharpDepend.Utils.Math.Parse.Double(s[3]));

            DefinedProperties.SetProperty(baseObject, propertyName, d);
        }

        public static object ValueBetween(object value1, object value2, double procent)
        {
            Vector4 v1 = (Vector4)value1;
            Vector4 v2 = (Vector4)value2;

            // Unlike the other helpers, procent is a double here; (0,0,0,0) to (2,4,6,8) at 0.5
            // gives (1,2,3,4).
            return v1 + (v2 - v1) * procent;
        }
    }
}
