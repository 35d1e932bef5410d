/*
 * Keeps a static registry of named properties per object type, each carrying delegates to set,
 * get, format and parse a value on a BaseObject instance. Lookups start at the object's runtime
 * type and climb BaseType until a match or a type named BaseObject, so a registration on a derived
 * type shadows one of the same name on a base type. Names can be hidden per type through the
 * ignore list, which the set, get, info, default and listing paths consult but the plain
 * formatting and parsing lookups do not. Per-instance snapshots of values act as defaults that
 * Reset, ToString with originalValue and ParseReturn read or write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.EntityProperties;

namespace ValraVo.Graphics
{
    using Data = System.Collections.Generic.Dictionary<
        Type,
        System.Collections.Generic.Dictionary<string, EntitySpecifiedPropertyInfo>>;

    public static class DefinedProperties
    {
        /// <summary>
        /// Registry keyed first by the type that registered a property, then by property name; each
        /// type gets its own inner dictionary on its first AddProperty.
        /// </summary>
        static Data DefinedEntityProperties2 = new Data();
        /// <summary>
        /// Saved defaults keyed by object instance and then property name; filled by
        /// SavePropertyDefault and read back by GetPropertyDefault, Reset and the ToString overload
        /// with originalValue.
        /// </summary>
        static Dictionary<Components.BaseObject, Dictionary<string, object>> EntitySavedProperties =
            new Dictionary<Components.BaseObject, Dictionary<string, object>>();

        /// <summary>
        /// Ignored property names per type; IsIgnored checks these along the inheritance chain.
        /// </summary>
        static Dictionary<Type, HashSet<string>> mIgnoredProperties = new Dictionary<Type, HashSet<string>>();

        /// <summary>
        /// Registers the four delegates under propertyName for exactly baseObjectType; the same
        /// name may also be registered on a base or derived type, and lookups take the most derived
        /// one.
        /// </summary>
        public static void AddProperty(
            Type baseObjectType,
            string propertyName,
            EventOnPropertySet setProperty,
            EventOnPropertyGet getProperty,
            EventOnPropertyToString toString,
            EventOnPropertyParse parse)
        {
            if (DefinedEntityProperties2.ContainsKey(baseObjectType) == false)
            {
                DefinedEntityProperties2.Add(baseObjectType, new Dictionary<string, EntitySpecifiedPropertyInfo>());
            }

            if (DefinedEntityProperties2[baseObjectType].ContainsKey(propertyName)==false)
            {
                var info = new EntitySpecifiedPropertyInfo(
                    propertyName,
                    setProperty,
                    getProperty,
                    toString,
                    parse);
                DefinedEntityProperties2[baseObjectType].Add(propertyName, info);
            }
            else
            {
                // A second registration of the same name on the same type is rejected rather than
                // replacing the first.
                throw new Exception("PropertyName '" + propertyName + "' already exist in baseObject '" +
                                    baseObjectType.Name + "'");
            }
        }
        /// <summary>
        /// HashSet.Add ignores repeats, so ignoring the same name twice has no further effect; the
        /// entry also covers types derived from type, since IsIgnored climbs from the object's own
        /// type.
        /// </summary>
        public static void IgnoreProperty(Type type, string property)
        {
            if (mIgnoredProperties.ContainsKey(type) == false)
            {
                mIgnoredProperties.Add(type, new HashSet<string>());
            }

            mIgnoredProperties[type].Add(property);
        }

        /// <summary>
        /// Takes the target type and the delegates from target, then follows the same duplicate
        /// rule as the overload above.
        /// </summary>
        public static void AddProperty(string propertyName, EntityBase target)
        {
            AddProperty(target.TargetType,propertyName, target.FuncSetProperty, target.FuncGetProperty, target.FuncToString, target.FuncParse);
        }

        /// <summary>
        /// Tests the given type first, then each base type in turn, and stops once the next type to
        /// test would be BaseObject, so starting from a derived type, names ignored directly on
        /// BaseObject are not consulted. Example: with C deriving from B deriving from BaseObject
        /// and the name ignored on B, the check on C fails, moves to B, succeeds and returns true.
        /// </summary>
        public static bool IsIgnored(Type type, string property)
        {
            Type originType = type;

            bool ignored = false;
            do
            {
                ignored = mIgnoredProperties.ContainsKey(originType) && mIgnoredProperties[originType].Contains(property);
                if (ignored) break;
                originType = originType.BaseType;
            }
            while (originType != typeof(BaseObject));

            return ignored;
        }
        public static bool IsIgnored(Components.BaseObject obj, string property)
        {
            return IsIgnored(obj.GetType(), property);
        }


        /// <summary>
        /// Walks from the runtime type upward and calls the first setter registered for
        /// propertyName, returning true; returns false when no type up to BaseObject has it or when
        /// the name is ignored for the object.
        /// </summary>
        public static bool SetProperty(Components.BaseObject baseObject, string propertyName, object value)
        {
            var originType = baseObject.GetType();
            while (true)
            {
                // IsIgnored depends only on the object, not on originType, so an ignored name
                // fails at every level and the loop runs on to BaseObject.
                if (
                    DefinedEntityProperties2.ContainsKey(originType) &&
                    DefinedEntityProperties2[originType].ContainsKey(propertyName) && 
                    IsIgnored(baseObject, propertyName) == false)
                {
                    DefinedEntityProperties2[originType][propertyName].SetProperty(baseObject, value);
                    return true;
                }
                else if (originType.Name.Equals("BaseObject"))
                {
                    break;
                }
                // The type named BaseObject is checked before the loop breaks, so registrations on
                // BaseObject itself are reachable.
                originType = originType.BaseType;
            }

            return false;
        }

        /// <summary>
        /// Same walk as SetProperty; success tells a stored null apart from a missing or ignored
        /// property, both of which also return null.
        /// </summary>
        public static object GetProperty(
            Components.BaseObject baseObject,
            string propertyName,
            ref bool success)
        {
            var originType = baseObject.GetType();
            while (true)
            {
                if (DefinedEntityProperties2.ContainsKey(originType) &&
                    DefinedEntityProperties2[originType].ContainsKey(propertyName) &&
                    IsIgnored(baseObject, propertyName) == false)
                {
                    success = true;
                    return DefinedEntityProperties2[originType][propertyName].GetProperty(baseObject);
                }
                else if (originType.Name.Equals("BaseObject"))
                {
                    break;
                }
                originType = originType.BaseType;
            }
            success = false;
            return null;
        }
        /// <summary>
        /// Same walk as GetProperty but hands back the registration itself, so a caller can use its
        /// delegates directly; null with success false when not found or ignored.
        /// </summary>
        public static EntitySpecifiedPropertyInfo GetPropertyInfo(
            Components.BaseObject baseObject,
            string propertyName,
            ref bool success)
        {
            var originType = baseObject.GetType();
            while (true)
            {
                if (DefinedEntityProperties2.ContainsKey(originType) &&
                    DefinedEntityProperties2[originType].ContainsKey(propertyName) &&
                    IsIgnored(baseObject, propertyName) == false)
                {
                    success = true;
                    return DefinedEntityProperties2[originType][propertyName];
                }
                else if (originType.Name.Equals("BaseObject"))
                {
                    break;
                }
                originType = originType.BaseType;
            }
            success = false;
            return null; 
        }
        /// <summary>
        /// Save the value of the property. This can later be used to reset
        /// this properties value.
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="propertyName"></param>
        public static void SavePropertyDefault(Components.BaseObject baseObject, string propertyName)
        {

            // Snapshots the current value through GetProperty, so an ignored or unregistered name
            // throws instead of saving; a later call for the same object and name overwrites the
            // earlier snapshot.
            bool success = false;
            object value = GetProperty(baseObject, propertyName, ref success);
            if (success)
            {

                if (EntitySavedProperties.ContainsKey(baseObject) == false)
                {
                    EntitySavedProperties.Add(baseObject, new Dictionary<string, object>());
                }

                if (EntitySavedProperties[baseObject].ContainsKey(propertyName) == false)
                {
                    EntitySavedProperties[baseObject].Add(propertyName, value);
                }
                else
                {
                    EntitySavedProperties[baseObject][propertyName] = value;
                }
            }
            else throw new Exception("Did not found property '" + propertyName + "'");

        }
        /// <summary>
        /// Returns the snapshot from SavePropertyDefault, or null when none was saved or the name
        /// is ignored for the object; a saved null looks the same as no snapshot.
        /// </summary>
        public static object GetPropertyDefault(Components.BaseObject baseObject, string propertyName)
        {
            if (EntitySavedProperties.ContainsKey(baseObject) &&
                EntitySavedProperties[baseObject].ContainsKey(propertyName) && 
                IsIgnored(baseObject, propertyName) == false)
            {
                return EntitySavedProperties[baseObject][propertyName];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Writes the snapshot back through SetProperty; without a snapshot, or for an ignored
        /// name, it does nothing.
        /// </summary>
        public static void Reset(Components.BaseObject baseObject, string propertyName)
        {
            if (EntitySavedProperties.ContainsKey(baseObject) &&
                EntitySavedProperties[baseObject].ContainsKey(propertyName) &&
                IsIgnored(baseObject, propertyName) == false)
            {
                object value = EntitySavedProperties[baseObject][propertyName];
                SetProperty(baseObject, propertyName, value);
            }
        }

        /// <summary>
        /// Applies Reset to every saved pair of every object; the snapshots stay in place, so it
        /// can be repeated.
        /// </summary>
        public static void ResetAllProperties()
        {
            foreach (var outer in EntitySavedProperties)
            {
                Components.BaseObject baseObj = outer.Key;

                foreach (var inner in outer.Value)
                {
                    string propNames = inner.Key;

                    Reset(baseObj, propNames);
                }
            }
        }

        /// <summary>
        /// ToString. Returns "#NOTSET" if originalValue is true and the
        /// property does not exist.
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="propertyName"></param>
        /// <param name="originalValue"></param>
        /// <returns></returns>
        public static string ToString(Components.BaseObject baseObject, string propertyName, bool originalValue)
        {
            // Temporarily puts the saved default in place, or keeps the current value when there
            // is none, formats it with the registered delegate, then writes the current value
            // back. Example: current 5, default 2: the property is set to 2, formatted while it
            // holds 2, then set back to 5, so the setter runs twice.
            if (originalValue)
            {

                bool success = false;
                var originalValue2 = GetProperty(baseObject, propertyName, ref success);

                if (success == false) return "#NOTSET";

                SetProperty(baseObject, propertyName, GetPropertyDefault(baseObject, propertyName) ?? originalValue2);
                string val = ToString(baseObject, propertyName);
                SetProperty(baseObject, propertyName, originalValue2);
                return val;
            }
            else
            {
                return ToString(baseObject, propertyName);
            }
        }
        
        /// <summary>
        /// ToString of the given value. The current value of the property is restored afterwards.
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToString(Components.BaseObject baseObject, string propertyName, object value)
        {
            // Swaps value in, formats, and writes the earlier value back; success is not checked,
            // so an unregistered name yields null, and for an ignored name both sets do nothing
            // and the current value is formatted.
            bool success = false;
            var originalValue = GetProperty(baseObject, propertyName, ref success);
            SetProperty(baseObject, propertyName, value);
            string val = ToString(baseObject, propertyName);
            SetProperty(baseObject, propertyName, originalValue);
            return val;
        }
        
        /// <summary>
        /// ToString. Assume that the stored value in the property is correct.
        /// </summary>
        /// <param name="baseObject"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static string ToString(Components.BaseObject baseObject, string propertyName)
        {
            // Unlike the get and set walks this one makes no ignore check, so an ignored property
            // still formats; it returns null only when no type up to BaseObject registers the
            // name.
            var originType = baseObject.GetType();
            while (true)
            {
                if (DefinedEntityProperties2.ContainsKey(originType) &&
                    DefinedEntityProperties2[originType].ContainsKey(propertyName))
                {
                    return DefinedEntityProperties2[originType][propertyName].ToString(baseObject);
                }
                else if (originType.Name.Equals("BaseObject"))
                {
                    break;
                }
                originType = originType.BaseType;
            }
            return null;
        }

        public static void Parse(Components.BaseObject baseObject, string propertyName, string data)
        {
            // The #NOTSET marker that ToString returns for a missing property, and the text NULL,
            // leave the property untouched; data must not be null, since Equals is called on it.
            if (data.Equals("#NOTSET"))
                return;
            if (data.Equals("NULL"))
                return;

            // Like the formatting walk, no ignore check is made, and an unregistered name is
            // skipped without error.
            var originType = baseObject.GetType();
            while (true)
            {
                if (DefinedEntityProperties2.ContainsKey(originType) &&
                    DefinedEntityProperties2[originType].ContainsKey(propertyName))
                {
                    DefinedEntityProperties2[originType][propertyName].Parse(baseObject, data);
                    return;
                }
                else if (originType.Name.Equals("BaseObject"))
                {
                    break;
                }
                originType = originType.BaseType;
            }
        }
        /// <summary>
        /// Parses data into the live property, reads back the parsed value, stores it as the new
        /// saved default, then restores the value the property held before, so only the saved
        /// default changes.
        /// </summary>
        public static object ParseReturn(Components.BaseObject baseObject, string propertyName, string data)
        {
            bool success = false;
            object orgValue = GetProperty(baseObject, propertyName, ref success);
            object resetValue = GetPropertyDefault(baseObject, propertyName);

            Parse(baseObject, propertyName, data);

            object value = GetProperty(baseObject, propertyName, ref success);

            // Must run before the restore on the next line, because SavePropertyDefault snapshots
            // whatever the property holds at this moment; it throws if the name is unknown or
            // ignored.
            SavePropertyDefault(baseObject, propertyName);

            SetProperty(baseObject, propertyName, orgValue);
            return value;
        }

        /// <summary>
        /// Gathers names from the runtime type up to BaseObject, leaving out ignored ones; names of
        /// the most derived type come first, and a name registered on several levels appears once
        /// per level.
        /// </summary>
        public static string[] GetAllPropertyDefinisions(Components.BaseObject baseObject)
        {
            Type type = baseObject.GetType();

            List<string> res = new List<string>();

            while (true)
            {
                if (DefinedEntityProperties2.ContainsKey(type))
                {
                    var info = DefinedEntityProperties2[type];

                    int len = info.Count;

                    foreach (var p in DefinedEntityProperties2[type])
                    {
                        if (IsIgnored(baseObject, p.Key) == false)
                        {
                            res.Add(p.Key);
                        }
                    }
                }
                // Stops after BaseObject's own registrations have been read.
                if (type == typeof(Components.BaseObject)) break;
                type = type.BaseType;
            }

            return res.ToArray();
        }
         
    }
}
