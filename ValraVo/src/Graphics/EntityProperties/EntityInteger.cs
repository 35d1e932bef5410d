/*
 * Describes an int property of objects of type T through a getter and setter pair, and converts it
 * to and from text by name through DefinedProperties; the constructor wires the base delegates to
 * these methods.
 */
using System;
using static SharpDepend.Utils.Math;
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.EntityProperties
{
    public class EntityInteger<T> : EntityBase where T : BaseObject
    {
        private readonly Action<T, int> baseObject_Set_ExpR;
        private readonly Func<T, int> baseObject_Get_ExpR;

        public EntityInteger(Action<T, int> baseObject_Set_ExpR, Func<T, int> baseObject_Get_ExpR)
            : base(typeof(T))
        {
            this.baseObject_Set_ExpR = baseObject_Set_ExpR;
            this.baseObject_Get_ExpR = baseObject_Get_ExpR;

            this.FuncSetProperty = new EventOnPropertySet(EventOnPropertySet);
            this.FuncGetProperty = new EventOnPropertyGet(EventOnPropertyGet);
            this.FuncToString = new EventOnPropertyToString(ToString);
            this.FuncParse = new EventOnPropertyParse(Parse);
        }

        private void EventOnPropertySet(BaseObject baseObject, object value)
        {
            // The value must box an int; any other boxed numeric type fails the cast.
            baseObject_Set_ExpR((T)baseObject, (int)value);
        }
        private object EventOnPropertyGet(BaseObject baseObject)
        {
            return baseObject_Get_ExpR((T)baseObject);
        }

        public static string ToString(BaseObject baseObject, string propertyName)
        {
            bool success = false;
            return DefinedProperties.GetProperty(baseObject, propertyName, ref success).ToString();
        }

        public static void Parse(BaseObject baseObject, string propertyName, string data)
        {
            // Text is read as a double and truncated toward zero, so "3.9" stores 3 and "-2.7"
            // stores -2.
            object d = (int)SharpDepend.Utils.Math.Parse.Double(data);

            DefinedProperties.SetProperty(baseObject, propertyName, d);
        }

        public static object ValueBetween(object value1, object value2, float procent)
        {
            float d1 = (int)value1;
            float d2 = (int)value2;

            // Interpolation runs in float and the cast truncates: 1 to 4 at procent 0.5 gives 2.5,
            // stored as 2.
            return (int)(d1 + (d2 - d1) * procent);
        }
    }
}
