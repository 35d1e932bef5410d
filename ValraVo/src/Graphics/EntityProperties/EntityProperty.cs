/*
 * Handle tying a BaseObject to one property name; every read, write, parse, save and format call
 * forwards to DefinedProperties with that object and name.
 */
using ValraVo.Graphics.Components;
using System.Reflection;
using static SharpDepend.Utils.Math;

namespace ValraVo.Graphics.EntityProperties
{
    public struct EntityProperty
    {
        public readonly string Name;

        BaseObject m_baseObject;
        object m_value;
        bool m_success;

        /// <summary>
        /// Because this is a struct, each copy keeps its own m_value and m_success, so calling
        /// Parse on one copy leaves the cached value of the others unchanged.
        /// </summary>
        public EntityProperty(BaseObject baseObject, string propertyName, object value, bool success)
        {
            m_baseObject = baseObject;
            Name = propertyName;

            m_value = value;
            m_success = success;
        }

        /// <summary>
        /// Returns only the flag given at construction; nothing in this struct updates it.
        /// </summary>
        public bool IsComplete() { return m_success; }

        public void SetValue(object value)
        {
            DefinedProperties.SetProperty(m_baseObject, Name, value);
        }

        /// <summary>
        /// Reads the live value from the object, not the cached m_value.
        /// </summary>
        public object GetValue()
        {
            bool success = false;

            return DefinedProperties.GetProperty(m_baseObject, Name, ref success);
        }

        public void Parse(string data)
        {
            DefinedProperties.Parse(m_baseObject, Name, data);

            bool success = false;
            m_value = DefinedProperties.GetProperty(m_baseObject, Name, ref success);
        }

        public void SaveOriginal()
        {
            DefinedProperties.SavePropertyDefault(m_baseObject, Name);
        }

        public override string ToString()
        {
            return ToString(false);
        }
        public string ToString(bool savedOriginal)
        {
            return DefinedProperties.ToString(m_baseObject, Name, savedOriginal);
        }

        /// <summary>
        /// Ordinal, case-sensitive check: only the exact name "Name" is excluded.
        /// </summary>
        public static bool PropertyIsCopiable(string propertyName)
        {
            return propertyName.Equals("Name") ? false : true;
        }
    }
}
