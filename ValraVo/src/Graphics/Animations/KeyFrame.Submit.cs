using SharpDepend.Datatypes;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.EntityProperties;

namespace ValraVo.Graphics.Animations
{
    public partial class KeyFrame
    {
        /// <summary>
        /// Sets the property to the value lying procent of the way from this keyframe's value to
        /// next's (0 gives this value, 1 gives next's). A value of a type that does not blend (text,
        /// flags) is set unchanged.
        /// </summary>
        public void Submit(KeyFrame next, float procent)
        {
            object value = EntityValue;
            object nextValue = next.EntityValue;

            if (value is double)
                value = (double)value + ((double)nextValue - (double)value) * procent;
            else if (value is float)
                value = EntityFloat.ValueBetween(value, nextValue, procent);
            else if (value is int)
                value = EntityInteger<BaseObject>.ValueBetween(value, nextValue, procent);
            else if (value is Color)
                value = EntityColor<BaseObject>.ValueBetween(value, nextValue, procent);
            else if (value is Vector2)
                value = EntityVector2.ValueBetween(value, nextValue, procent);
            else if (value is Vector3)
                value = EntityVector3.ValueBetween(value, nextValue, procent);
            else if (value is Vector4)
                value = EntityVector4.ValueBetween(value, nextValue, procent);

            EntityObject.SetValue(value);
        }
    }
}
