/*
 * Keeps a registry of component types grouped by category name, filled with the built-in set when
 * the class is first used. The static constructor runs before any member is read, so a caller
 * reading AllComponents always sees the built-in entries and can then register more types with
 * AddComponent under an existing or new category.
 */
using System;
using System.Collections.Generic;

namespace ValraVo.Graphics
{
    public static class DefinedComponents
    {
        /// <summary>
        /// Category keys used by the built-in registrations; any other string works as a category
        /// too.
        /// </summary>
        public static readonly string DEFAULT_2D = "2D";
    public static readonly string DEFAULT_3D = "3D";
    public static readonly string DEFAULT_LOGIC = "Logic";
	public static readonly string DEFAULT_GAME = "Game";
	
		/// <summary>
		/// Maps a category to its types in registration order. The field initializer runs before
		/// the static constructor body, so the dictionary already exists when the built-in types
		/// are added.
		/// </summary>
		public static Dictionary<string, List<Type>> AllComponents = new Dictionary<string, List<Type>>();

        /// <summary>
        /// Creates the category list on first use, then appends. The same type can be added twice
        /// and will then appear twice.
        /// </summary>
        public static void AddComponent(string category, Type component)
        {
            if (AllComponents.ContainsKey(category) == false)
            {
                AllComponents.Add(category, new List<Type>());
            }

            AllComponents[category].Add(component);
        }
        static DefinedComponents()
        {
			// BASIC
			AddComponent(DEFAULT_2D, typeof(Components.Border));
			AddComponent(DEFAULT_2D, typeof(Components.Button));
			AddComponent(DEFAULT_2D, typeof(Components.ButtonGroup));
			AddComponent(DEFAULT_2D, typeof(Components.DialButton));
			AddComponent(DEFAULT_2D, typeof(Components.Diod));
			AddComponent(DEFAULT_2D, typeof(Components.DiodsPanel));
			AddComponent(DEFAULT_2D, typeof(Components.FramePanel));
			AddComponent(DEFAULT_2D, typeof(Components.Label));
			AddComponent(DEFAULT_2D, typeof(Components.Listbox));
			AddComponent(DEFAULT_2D, typeof(Components.Listbox2));
			AddComponent(DEFAULT_2D, typeof(Components.Listbox2Item));
			AddComponent(DEFAULT_2D, typeof(Components.Textbox));
			AddComponent(DEFAULT_2D, typeof(Components.Panel));
			AddComponent(DEFAULT_2D, typeof(Components.ScrollPanel));
			AddComponent(DEFAULT_2D, typeof(Components.Slider));
			AddComponent(DEFAULT_2D, typeof(Components.ShinePanel));
			AddComponent(DEFAULT_2D, typeof(Components.SwipeView));
			AddComponent(DEFAULT_2D, typeof(Components.TexturePanel));
			AddComponent(DEFAULT_2D, typeof(Components.Containers.HorizontalLayout));
			AddComponent(DEFAULT_2D, typeof(Components.Containers.VerticalLayout));
			AddComponent(DEFAULT_2D, typeof(Components.Spinbox));
			AddComponent(DEFAULT_2D, typeof(Components.AudioDiagram));
			AddComponent(DEFAULT_2D, typeof(Components.FloatingPanel));
			AddComponent(DEFAULT_2D, typeof(Components.PinchPanel));
			AddComponent(DEFAULT_2D, typeof(GUI.ParameterDialButton));
			AddComponent(DEFAULT_2D, typeof(GUI.HorizontalSlider));
			AddComponent(DEFAULT_2D, typeof(GUI.PianoOctave));
			
			// Test
            AddComponent(DEFAULT_2D, typeof(Components.Experiments.Pingpong));
            AddComponent(DEFAULT_2D, typeof(Components.Experiments.AnimatedTexture));
            AddComponent(DEFAULT_2D, typeof(Components.Experiments.PerformenceVisualizer));
            // Only this type goes to the Logic category; every other built-in type above goes to
            // the 2D one.
            AddComponent(DEFAULT_LOGIC, typeof(Animations.Animation));			
        }
    }
}
