/*
 * Holds one keyframe: the frame number it sits at, the entity property it drives, and the value
 * that property takes at that frame.
 */
using System;
using SharpDepend.Storage;

using ValraVo.Graphics.EntityProperties;
using ValraVo.Resources;
using SoundEngine3.Debug;



namespace ValraVo.Graphics.Animations
{
    public partial class KeyFrame
    {
 
        // Public variables
        public Int32 Frame
        {
            get;
            set;
        }

        public EntityProperty EntityObject
        {
            get;
            set;
        }
        public Object EntityValue
        {
            get;
            set;
        }
    }
}
