/*
 * Base for property descriptors: it fixes the owning object type at construction and exposes set,
 * get, to-string and parse delegates, which the generic subclasses assign in their constructors.
 */
using System;
using ValraVo.Graphics.Components;
using static SharpDepend.Utils.Math;
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.EntityProperties
{
    public abstract class EntityBase
    {
        public Type TargetType { get; private set; }

        public EventOnPropertySet FuncSetProperty { get; protected set; }
        public EventOnPropertyGet FuncGetProperty { get; protected set; }
        public EventOnPropertyToString FuncToString { get; protected set; }
        public EventOnPropertyParse FuncParse { get; protected set; }

        public EntityBase(Type targetType)
        {
            TargetType = targetType;
        }
    }
}
