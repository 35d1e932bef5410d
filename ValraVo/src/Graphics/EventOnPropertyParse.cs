/*
 * Delegate that parses string data into the named property of a BaseObject.
 */
using System;
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics
{
    public delegate void EventOnPropertyParse(BaseObject baseObject, String propertyName, string data);
}
