/*
 * Describes a string property of objects of type T through a getter and setter pair, with text
 * conversion that stores and returns strings unchanged, by name through DefinedProperties.
 */
using System;
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.EntityProperties
{
    public class EntityString<T> : EntityBase where T : BaseObject
    {
        readonly Action<T, string> baseObject_Set_ExpR;
        readonly Func<T, string> baseObject_Get_ExpR;

        public EntityString(Action<T, string> baseObject_Set_ExpR, Func<T, string> baseObject_Get_ExpR)
            : base(typeof(T))
        {
            this.baseObject_Set_ExpR = baseObject_Set_ExpR;
            this.baseObject_Get_ExpR = baseObject_Get_ExpR;

            // These method groups bind the private BaseObject overloads below, because the same
            // delegate types take BaseObject methods for the other property types and BaseObject
            // does not convert implicitly to T; the public static T overloads do the same work for
            // callers that already hold a T.
            this.FuncSetProperty = new EventOnPropertySet(EventOnPropertySet);
            this.FuncGetProperty = new EventOnPropertyGet(EventOnPropertyGet);
            this.FuncToString = new EventOnPropertyToString(ToString);
            this.FuncParse = new EventOnPropertyParse(Parse);
        }

        private void EventOnPropertySet(BaseObject baseObject, object value)
        {
            // A null value passes the cast unchanged; an object that is not a T throws
            // InvalidCastException.
            baseObject_Set_ExpR((T)baseObject, (string)value);
        }
        private object EventOnPropertyGet(BaseObject baseObject)
        {
            return baseObject_Get_ExpR((T)baseObject);
        }

        private string ToString(BaseObject baseObject, string propertyName)
        {
            bool success = false;
            return (string)DefinedProperties.GetProperty(baseObject, propertyName, ref success);
        }

        private void Parse(BaseObject baseObject, string propertyName, string data)
        {
            // No trimming or validation happens here: the raw text becomes the value.
            object d = data;

            DefinedProperties.SetProperty(baseObject, propertyName, d);
        }

        public static string ToString(T baseObject, string propertyName)
        {
            bool success = false;
            return (string)DefinedProperties.GetProperty(baseObject, propertyName, ref success);
        }

        public static void Parse(T baseObject, string propertyName, string data)
        {
            object d = data;

            DefinedProperties.SetProperty(baseObject, propertyName, d);
        }
    }
}
