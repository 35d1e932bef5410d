/*
 * Reads and writes boolean entity properties as text through DefinedProperties.
 */
using System;
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.EntityProperties
{
    public class EntityBoolean : EntityBase
    {
        public EntityBoolean(Type targetType)
            : base(targetType)
        { }

        public static string ToString(BaseObject baseObject, string propertyName)
        {
            // The false default goes to GetProperty by ref; the stored value is cast to bool and
            // formatted as True or False.
            bool def = false;
            return ((bool)DefinedProperties.GetProperty(baseObject, propertyName, ref def)).ToString();
        }

        public static void Parse(BaseObject baseObject, string propertyName, string data)
        {
            // bool.Parse accepts True or False in any letter case, with surrounding whitespace,
            // and throws on any other text; the result is boxed before it is stored.
            object d = bool.Parse(data);
            DefinedProperties.SetProperty(baseObject, propertyName, d);
        }
    }
}
