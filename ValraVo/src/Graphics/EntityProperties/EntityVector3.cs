/*
 * Text and interpolation helpers for a Vector3 property; the constructor records only the target
 * type and sets none of the base delegates.
 */
using System;
using SharpDepend.Datatypes;
using static SharpDepend.Utils.Math;
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.EntityProperties
{
    public class EntityVector3 : EntityBase
    {
        public EntityVector3(Type targetType) : base(targetType) { }
        
        public static string ToString(BaseObject baseObject, string propertyName)
        {
            bool success = false;
            Vector3 d = (Vector3)DefinedProperties.GetProperty(baseObject, propertyName, ref success);
            return d.X + " " + d.Y + " " + d.Z;
        }

        public static void Parse(BaseObject baseObject, string propertyName, string data)
        {
            // Three space-separated fields become X, Y and Z, so "1 2 3" gives X 1, Y 2, Z 3;
            // extra fields are ignored, and fewer than three throw.
            string[] s = data.Trim().Split(' ');

            object d = new Vector3(SharpDepend.Utils.Math.Parse.Double(s[0]), SharpDepend.Utils.Math.Parse.Double(s[1]), SharpDepend.Utils.Math.Parse.Double(s[2]));

            DefinedProperties.SetProperty(baseObject, propertyName, d);
        }

        public static object ValueBetween(object value1, object value2, float procent)
        {
            Vector3 v1 = (Vector3)value1;
            Vector3 v2 = (Vector3)value2;

            // Linear blend: (0,0,0) to (4,8,12) at 0.25 gives (1,2,3).
            return v1 + (v2 - v1) * procent;
        }
    }
}
