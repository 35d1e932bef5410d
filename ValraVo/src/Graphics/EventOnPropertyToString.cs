/*
 * Delegate that renders the named property of a BaseObject as a string.
 */
using System;
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics
{
    public delegate String EventOnPropertyToString(BaseObject baseObject, string propertyName);
}
