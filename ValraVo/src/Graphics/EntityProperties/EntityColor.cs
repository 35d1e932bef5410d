/*
 * Describes a Color property of objects of type T through a getter and setter pair; the instance
 * delegates cast the incoming BaseObject to T, while the static text helpers reach the value by
 * property name through DefinedProperties.
 */
using System;
using SharpDepend.Datatypes;
using static SharpDepend.Utils.Math;
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.EntityProperties
{
    public class EntityColor<T> : EntityBase where T : BaseObject
    {
        private readonly Action<T, Color> baseObject_Set_ExpR;
        private readonly Func<T, Color> baseObject_Get_ExpR;

        public EntityColor(Action<T, Color> baseObject_Set_ExpR, Func<T, Color> baseObject_Get_ExpR)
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
            baseObject_Set_ExpR((T)baseObject, (Color)value);
        }
        private object EventOnPropertyGet(BaseObject baseObject)
        {
            return baseObject_Get_ExpR((T)baseObject);
        }

        public static string ToString(BaseObject baseObject, string propertyName)
        {
            bool success = false;
            Color d = (Color)DefinedProperties.GetProperty(baseObject, propertyName, ref success);
            // The text form is the four channels separated by single spaces, in R G B A order.
            return d.R + " " + d.G + " " + d.B + " " + d.A;
        }

        public static void Parse(BaseObject baseObject, string propertyName, string data)
        {
            string[] s = data.Trim().Split(' ');

            // The fourth field, written as A by ToString, is passed first, then the first three;
            // fewer than four fields, doubled spaces or a value above 255 make parsing throw.
            object d = new Color(Byte.Parse(s[3]), Byte.Parse(s[0]), Byte.Parse(s[1]), Byte.Parse(s[2]));

            DefinedProperties.SetProperty(baseObject, propertyName, d);
        }

        public static object ValueBetween(object value1, object value2, float procent)
        {
            Vector4 v1 = ((Color)value1).ToVector4();
            Vector4 v2 = ((Color)value2).ToVector4();

            // Linear blend: procent 0 gives value1 and 1 gives value2, while 0.25 moves a vector
            // component going from 0 to 200 to 50.
            return new Color(v1 + (v2 - v1) * procent);
        }
    }
}
