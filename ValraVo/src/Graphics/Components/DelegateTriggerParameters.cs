/*
 * Delegate that passes an untyped parameters object to a trigger handler.
 */
using System;

namespace ValraVo.Graphics.Components
{
    public delegate void DelegateTriggerParameters(Object parameters);
}
