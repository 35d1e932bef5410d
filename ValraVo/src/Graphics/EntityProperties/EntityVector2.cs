/*
 * Text and interpolation helpers for a Vector2 property; the constructor records only the target
 * type and sets none of the base delegates.
 */
using System;
using SharpDepend.Datatypes;
using static SharpDepend.Utils.Math;
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.EntityProperties
{
    public class EntityVector2 : EntityBase
    {
        public EntityVector2(Type targetType) : base(targetType) { }
        
        public static string ToString(BaseObject baseObject, string propertyName)
        {
            bool success = false;
            Vector2 d = (Vector2)DefinedProperties.GetProperty(baseObject, propertyName, ref success);
            return d.X + " " + d.Y;
        }

        public static void Parse(BaseObject baseObject, string propertyName, string data)
        {
            // Fields are split on single spaces, so "1 2" gives X 1 and Y 2; extra fields are
            // ignored, and fewer than two throw.
            string[] s = data.Trim().Split(' ');

            object d = new Vector2(SharpDepend.Utils.Math.Parse.Double(s[0]), SharpDepend.Utils.Math.Parse.Double(s[1]));

            DefinedProperties.SetProperty(baseObject, propertyName, d);
        }

        public static object ValueBetween(object value1, object value2, float procent)
        {
            Vector2 v1 = (Vector2)value1;
            Vector2 v2 = (Vector2)value2;

            // Linear blend: (0,0) to (10,20) at 0.5 gives (5,10).
            return v1 + (v2 - v1) * procent;
        }
    }
}
