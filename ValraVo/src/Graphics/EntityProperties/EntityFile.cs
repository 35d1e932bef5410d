/*
 * Converts a string property to and from text by name through DefinedProperties; parsing stores
 * the text unchanged and formatting returns the stored string, with no trimming or conversion.
 */
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.EntityProperties
{
    public class EntityFile
    {
        public static string ToString(BaseObject baseObject, string propertyName)
        {
            bool success = false;
            return (string)DefinedProperties.GetProperty(baseObject, propertyName, ref success);
        }

        public static void Parse(BaseObject baseObject, string propertyName, string data)
        {
            object d = data;

            DefinedProperties.SetProperty(baseObject, propertyName, d);
        }
    }
}
