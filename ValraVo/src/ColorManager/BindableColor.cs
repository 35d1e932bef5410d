/*
 * Keeps named colors per class and pushes them into objects that implement IGlobalColors. Each
 * BindableColor constructor adds a color slot under a type. Registrate finds the nearest
 * registered type in an instance's base chain, records the instance weakly, and gives it every
 * slot's current color. SetColor changes one named slot and pushes the new color to each live
 * instance. All state is static, so slots and registrations are shared across the whole process.
 */
using System.Collections.Generic;

using SharpDepend.Datatypes;

namespace ValraVo.ColorManager
{
    public class BindableColor
    {
        /// <summary>
        /// One color slot for a type. No Equals or GetHashCode override is shown, so the
        /// dictionaries key it by reference: two constructor calls with the same name and type make
        /// two separate slots.
        /// </summary>
        private class ColorObjectMap
        {
            internal string ColorName;
            internal System.Type Object;
            internal readonly List<System.WeakReference> Instances = new List<System.WeakReference>();
        }

        /// <summary>
        /// Current color of each slot. It starts as the constructor's default and is replaced by
        /// SetColor.
        /// </summary>
        private static Dictionary<ColorObjectMap, Color> mColorObjectMapping = new Dictionary<ColorObjectMap, Color>();
        /// <summary>
        /// Slots grouped by the type they were declared for. Both Registrate and SetColor look up
        /// types here.
        /// </summary>
        private static Dictionary<System.Type, List<ColorObjectMap>> mColorObjectMapping2 = new Dictionary<System.Type, List<ColorObjectMap>>();

        public string Name { get; private set; }
        public System.Type Type { get; private set; }

        /// <summary>
        /// Always adds a new slot and creates the type's list on first use. Existing slots with the
        /// same name are not replaced.
        /// </summary>
        public BindableColor(string colorName, Color defaultColor, System.Type toObject)     
        {
            this.Name = colorName;
            this.Type = toObject;

            ColorObjectMap c = new ColorObjectMap();
            c.Object = toObject;
            c.ColorName = colorName;
            mColorObjectMapping.Add(c, defaultColor);
            if (!mColorObjectMapping2.ContainsKey(toObject))
                mColorObjectMapping2.Add(toObject, new List<ColorObjectMap>());

            mColorObjectMapping2[toObject].Add(c);
        }

        public void Tap()
        {

        }

        public static void Registrate(IGlobalColors instance)
        {
            System.Type type = instance.GetType();

            // Walks up the base types until one has slots, so an instance of a subclass of a
            // registered type matches after one step. If the walk reaches object first, it throws.
            while (!mColorObjectMapping2.ContainsKey(type))
            {
                type = type.BaseType;

                if (type == typeof(object))
                    throw new System.Exception("IGlobalColors class type not registrated.");
            }

            foreach (ColorObjectMap c in mColorObjectMapping2[type])
            {
                // A weak reference, so registering does not keep the instance alive. The current
                // color is pushed at once, so the instance starts in sync even if SetColor ran
                // earlier.
                System.WeakReference w = new System.WeakReference(instance);
                c.Instances.Add(w);

              Color curColor = mColorObjectMapping[c];
                instance.SetColor(c.ColorName, curColor);
            }            
        }

        

        /// <summary>
        /// Every slot of the bindable's type whose name matches is updated, so duplicate slots all
        /// receive the color.
        /// </summary>
        public static void SetColor(BindableColor bindable, Color color)
        {
            System.Type type = bindable.Type;

            while (!mColorObjectMapping2.ContainsKey(type))
            {
                type = type.BaseType;

                if (type == typeof(object))
                    throw new System.Exception("IGlobalColors class type not registrated.");
            }

            foreach (ColorObjectMap c in mColorObjectMapping2[type])
            {
                if (c.ColorName.Equals(bindable.Name))
                {
                    mColorObjectMapping[c] = color;

                    // Runs backwards so that RemoveAt does not shift entries not yet visited. Dead
                    // references are dropped only here.
                    for (int i = c.Instances.Count - 1; i >= 0; --i)
                    {
                        System.WeakReference w = c.Instances[i];
                        if (w.IsAlive)
                            (w.Target as IGlobalColors).SetColor(c.ColorName, color);
                        else
                            c.Instances.RemoveAt(i);
                    }                  
                }
            }
        }
    }
}
