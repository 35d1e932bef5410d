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

    public class ThemeBrush
    {
        public string Key { get; private set; }
        public Brush Brush { get; private set; }

        public ThemeBrush(string key, Brush brush)
        {
            Key = key;
            Brush = brush;
        }
    }

    public class GenericTheme : Theme
    {
        public GenericTheme() : base(SystemColors.ControlColor, SystemColors.ControlTextColor) { }
    }

    public class ExpressionDarkTheme : Theme
    {
        public ExpressionDarkTheme() : base(Color.FromRgb(0x33, 0x33, 0x33), Color.FromRgb(0xDD, 0xDD, 0xDD)) { }
    }

    public class ExpressionLightTheme : Theme
    {
        public ExpressionLightTheme() : base(Color.FromRgb(0xF0, 0xF0, 0xF0), Color.FromRgb(0x20, 0x20, 0x20)) { }
    }
}
