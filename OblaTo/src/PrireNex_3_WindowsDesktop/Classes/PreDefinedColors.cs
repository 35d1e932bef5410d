/*
 * Shared brushes for the editor views, built once in the static constructor on first use of the
 * class. The setters are private, so each property keeps one brush instance that every reader
 * shares.
 */
using System.Windows.Media;

namespace OblaTo.Classes
{
  public static class PreDefinedColors
  {
    public static SolidColorBrush ReferenceSelectedColor { get; private set; }
    public static SolidColorBrush ReferenceColor { get; private set; }
    public static SolidColorBrush ReferenceNoteColor { get; private set; }

    public static SolidColorBrush InstrumentRollBackground1Color { get; private set; }
    public static SolidColorBrush InstrumentRollBackground2Color { get; private set; }

    public static SolidColorBrush InstrumentRollBeatGrid1Color { get; private set; }
    public static SolidColorBrush InstrumentRollBeatGrid2Color { get; private set; }

    public static SolidColorBrush TrackAreaBackground1Color { get; private set; }
    public static SolidColorBrush TrackAreaBackground2Color { get; private set; }

    public static SolidColorBrush TrackAreaBeatGrid1Color { get; private set; }
    public static SolidColorBrush TrackAreaBeatGrid2Color { get; private set; }

    public static SolidColorBrush OscilloscopeLineColor { get; private set; }
    public static SolidColorBrush OscilloscopeBackgroundColor { get; private set; }

    static PreDefinedColors()
    {
      // A selected reference is orange; unselected references and notes share light green.
      ReferenceSelectedColor = new SolidColorBrush(Colors.Orange);
      ReferenceColor = new SolidColorBrush(Colors.LightGreen);
      ReferenceNoteColor = new SolidColorBrush(Colors.LightGreen);

      // Background 1 is pure black; background 2 is a very dark blue-grey (red 0x0A, green 0x0F,
      // blue 0x14).
      InstrumentRollBackground1Color = new SolidColorBrush(Color.FromRgb(0x0, 0x0, 0x0));
      InstrumentRollBackground2Color = new SolidColorBrush(Color.FromRgb(0x0A, 0x0F, 0x14));

      // Grid lines are translucent greys. Alpha 0x5A is 90 of 255, about 35% opaque. Alpha 0x3C is
      // 60 of 255, about 24%. The background shows through them.
      InstrumentRollBeatGrid1Color = new SolidColorBrush(Color.FromArgb(0x5A, 0xA7, 0xA7, 0xA7));
      InstrumentRollBeatGrid2Color = new SolidColorBrush(Color.FromArgb(0x3C, 0x7F, 0x7F, 0x7F));

      // Same values as the instrument roll, but separate brush objects, so changing one does not
      // change the other.
      TrackAreaBackground1Color = new SolidColorBrush(Color.FromRgb(0x0, 0x0, 0x0));
      TrackAreaBackground2Color = new SolidColorBrush(Color.FromRgb(0x0A, 0x0F, 0x14));

      TrackAreaBeatGrid1Color = new SolidColorBrush(Color.FromArgb(0x5A, 0xA7, 0xA7, 0xA7));
      TrackAreaBeatGrid2Color = new SolidColorBrush(Color.FromArgb(0x3C, 0x7F, 0x7F, 0x7F));

      OscilloscopeLineColor = new SolidColorBrush(Colors.LightSteelBlue);
      OscilloscopeBackgroundColor = new SolidColorBrush(Colors.Black);
    }
  }
}
