/*
 * Declares an empty class that holds no state and defines no behavior.
 */
using SharpDepend.Datatypes;
using static SharpDepend.Utils.Math;
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.EntityProperties
{
    public class EntityTrigger
    {
    }
}
