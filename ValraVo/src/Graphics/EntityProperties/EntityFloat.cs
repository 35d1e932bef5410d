/*
 * Text and interpolation helpers for a float property; the constructor records only the target
 * type and leaves all four base delegates unset.
 */
using System;
using static SharpDepend.Utils.Math;
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.EntityProperties
{
    public class EntityFloat : EntityBase
    {
        public EntityFloat(Type targetType) : base(targetType) { }
        
        public static string ToString(BaseObject baseObject, string propertyName)
        {
            bool success = false;
            return DefinedProperties.GetProperty(baseObject, propertyName, ref success).ToString();
        }

        public static void Parse(BaseObject baseObject, string propertyName, string data)
        {
            object d = SharpDepend.Utils.Math.Parse.Double(data);

            DefinedProperties.SetProperty(baseObject, propertyName, d);
        }

        public static object ValueBetween(object value1, object value2, float procent)
        {
            float d1 = (float)value1;
            float d2 = (float)value2;

            // Linear blend: 2 to 6 at procent 0.5 gives 4; values outside 0 to 1 extrapolate past
            // the ends.
            return d1 + (d2 - d1) * procent;
        }
    }
}
