/*
 * Collects keyframe data during loading, grouped under a key "animation,owner,property". The
 * three-argument Prepeare must run first to create the list for that key. The five-argument
 * overload then appends one entry per keyframe, holding the frame, the three names and the value
 * as text.
 */
using System.Collections.Generic;

using SharpDepend.Datatypes;
using ValraVo.Graphics.Components;
using ValraVo.Resources;
using SoundEngine3.Debug;

namespace ValraVo.Graphics.Animations
{
    public static class AnimationProcessor
    {


        /// <summary>
        /// Keys join the three names with commas. Names that contain commas can therefore produce
        /// the same key from different triples.
        /// </summary>
        private static Dictionary<string, List<PrepeareAnimationHolder>> listToPrepeare = new Dictionary<string, List<PrepeareAnimationHolder>>();
        
        private struct PrepeareAnimationHolder
        {
            public int Frame;
            public string[] EntityObject;
            public string EntityValue;

            public PrepeareAnimationHolder(string OwnerName, string OwnerEntityPropertyName, int framePosition, string entityValue)
            {
                this.Frame = framePosition;
                this.EntityObject = new string[] { OwnerName, OwnerEntityPropertyName };
                this.EntityValue = entityValue;
            }
        }

        public static void Process()
        {
            SoundEngine3.Debug.Log.Error(null, "Animcation.Process() Not implemented.");
        }

        public static void Prepeare(string animationName, string ownerName, string ownerEntityPropertyName)
        {
            // Dictionary.Add throws if the key already exists.
            listToPrepeare.Add(
                animationName + "," + ownerName + "," + ownerEntityPropertyName,
                new List<PrepeareAnimationHolder>()
                );
        }

        public static void Prepeare(string animationName, string ownerName, string ownerEntityPropertyName, int framePosition, string entityValue)
        {
            PrepeareAnimationHolder h = new PrepeareAnimationHolder();
            h.Frame = framePosition;
            h.EntityObject = new string[] { animationName, ownerName, ownerEntityPropertyName };
            h.EntityValue = entityValue;
            // Throws KeyNotFoundException if the three-argument overload has not created this key.
            listToPrepeare[animationName + "," + ownerName + "," + ownerEntityPropertyName].Add(h);
        }

    }
}
