// Stand-in for Xceed AvalonDock's themes (not served): each theme is a set of named brushes.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public abstract class Theme
    {
        public const string BackgroundKey = "AvalonDock_Background";
        public const string ForegroundKey = "AvalonDock_Foreground";

        public ResourceDictionary Resources { get; private set; }

        protected Theme(Color background, Color foreground)
        {
            Resources = new ResourceDictionary();
            Resources[BackgroundKey] = new SolidColorBrush(background);
            Resources[ForegroundKey] = new SolidColorBrush(foreground);
        }

        /// <summary>
        /// Adds each brush of the theme, with its key.
        /// </summary>
        public void GetBrushes(List<ThemeBrush> brushes)
        {
            foreach (DictionaryEntry entry in Resources)
            {
                Brush brush = entry.Value as Brush;
                if (brush != null)
                    brushes.Add(new ThemeBrush(entry.Key.ToString(), brush));
            }
        }
    }
}
