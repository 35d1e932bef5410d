/*
 * Draws a scrolling bar graph of a level value onto a 512 by 256 texture panel that fills this
 * panel. Every change to Value, Max Value, Color or Accuracy calls UpdateGraph, and so does each
 * setAudioBuffer call. UpdateGraph pushes the current value into a circular buffer with one entry
 * per texture column, then redraws every column from oldest on the left to newest on the right.
 * setAudioBuffer turns a block of samples into a value already scaled to pixel height.
 */
using System;
using SoundEngine3;
using SharpDepend;
using SharpDepend.Datatypes;
using ValraVo.Graphics;
using ValraVo.Graphics.EntityProperties;

namespace ValraVo.Graphics.Components
{
    public class AudioDiagram : Panel
    {
        /// <summary>
        /// Registers the four editable properties with DefinedProperties, using the private getters
        /// and setters as callbacks, so each set from the property system also redraws the graph.
        /// </summary>
        static AudioDiagram()
        {
            // Max value
            DefinedProperties.AddProperty(typeof(AudioDiagram), "Max Value",
                (obj, value) => ((AudioDiagram)obj).setMaxValue((double)value),
                (obj) => ((AudioDiagram)obj).getMaxValue(), EntityFloat.ToString,
                    EntityFloat.Parse);

            // Value
            DefinedProperties.AddProperty(typeof(AudioDiagram), "Value", 
                (obj, value) => ((AudioDiagram)obj).setValue((double)value),
                (obj) => ((AudioDiagram)obj).getValue(), EntityFloat.ToString,
                    EntityFloat.Parse);

            // Color
            DefinedProperties.AddProperty("Color", new EntityColor<AudioDiagram>(
                (obj, value) => obj.setColor(value),
                (obj) => obj.getColor()));

            // Accuracy
            DefinedProperties.AddProperty("Accuracy", new EntityInteger<AudioDiagram>(
                (obj, value) => obj.setAccuracy(value),
                (obj) => obj.getAccuracy()));
        }

        private static new void BaseObject_Set_MaxValue(BaseObject obj, Object value)
        {
            ((AudioDiagram)obj).setMaxValue((double)value);
        }

        private static new Object BaseObject_Get_MaxValue(BaseObject obj)
        {
            return ((AudioDiagram)obj).getMaxValue();
        }
        
        private static new void BaseObject_Set_Value(BaseObject obj, Object value)
        {
            ((AudioDiagram)obj).setValue((double)value);
        }

        private static new Object BaseObject_Get_Value(BaseObject obj)
        {
            return ((AudioDiagram)obj).getValue();
        }
        
        private static new void BaseObject_Set_Color(BaseObject obj, SharpDepend.Datatypes.Color value)
        {
            ((AudioDiagram)obj).setColor(value);
        }

        private static new SharpDepend.Datatypes.Color BaseObject_Get_Color(BaseObject obj)
        {
            return ((AudioDiagram)obj).getColor();
        }

        private static void BaseObject_Set_Accuracy(AudioDiagram obj, int value)
        {
            obj.setAccuracy(value);
        }

        private static int BaseObject_Get_Accuracy(AudioDiagram obj)
        {
            return obj.getAccuracy();
        }

        private TexturePanel m_graphics;
        private int m_width = 512;
        private int m_height = 256;
        /// <summary>
        /// Sampling stride used by setAudioBuffer: only every m_accuracy-th sample is read, so it
        /// must be positive, and zero throws on the integer division.
        /// </summary>
        private int m_accuracy = 32;
        private int m_rand;

        private SharpDepend.Datatypes.Color m_color;

        private double m_value;
        /// <summary>
        /// 32767, the largest 16-bit sample, is the level that fills the full graph height in
        /// setAudioBuffer.
        /// </summary>
        private double m_maxValue = Int16.MaxValue;
        /// <summary>
        /// Ring buffer holding one value per texture column; m_pixelIndex always points at the most
        /// recently written entry.
        /// </summary>
        private double[] m_audio;
        private int m_pixelIndex;
        private double m_timeElapsed;

        public AudioDiagram(ValraVo.Graphics.GUI.BasicGuiManager engineCore) : this(engineCore, false)
        {}

        public AudioDiagram(ValraVo.Graphics.GUI.BasicGuiManager engineCore, bool part) : base(engineCore, part)
        {
            BackgroundColor = SharpDepend.Datatypes.Color.Transparent;

            m_graphics = new TexturePanel(engineCore, m_width, m_height, true);
            m_graphics.BackgroundColor = SharpDepend.Datatypes.Color.White;

            // Width and height of 100 are percentages here, so the texture stretches over the
            // whole panel.
            m_graphics.DimensionInProcent = true;
            m_graphics.Width = 100;
            m_graphics.Height = 100;
            AddPart(m_graphics);

            m_color = SharpDepend.Datatypes.Color.Blue;
            m_audio = new double[m_width];

            m_rand = 0;
        }

        public override void LoadEntityProperties()
        {
            base.LoadEntityProperties();
        }

        private void setValue(double callbackData)
        {
            // Stored as given and used directly as a pixel height, unlike setAudioBuffer, which
            // scales first.
            m_value = callbackData;
            UpdateGraph();
        }

        private double getValue()
        {
            return m_value;
        }

        private void setMaxValue(double callbackData)
        {
            m_maxValue = callbackData;
            UpdateGraph();
        }

        private double getMaxValue()
        {
            return m_maxValue;
        }

        private void setColor(SharpDepend.Datatypes.Color callbackData)
        {
            m_color = callbackData;
            UpdateGraph();
        }

        private SharpDepend.Datatypes.Color getColor()
        {
            return m_color;
        }

        private void setAccuracy(int callbackData)
        {
            m_accuracy = callbackData;
            UpdateGraph();
        }

        private int getAccuracy()
        {
            return m_accuracy;
        }

        public void setAudioBuffer(double[] buffer)
        {
            double total = 0;

            // Takes buffer.Length / m_accuracy samples at x * m_accuracy; a buffer shorter than
            // the stride gives zero samples and a 0 by 0 division.
            for (int x = 0; x < buffer.Length / m_accuracy; x++)
            {
                total += Math.Abs(buffer[x * m_accuracy]);
            }
            // Mean absolute sample scaled to pixels. For example, 1024 samples with accuracy 32
            // read 32 samples; a mean of 16383.5 with max 32767 gives 256 / 32767 * 16383.5 = 128
            // pixels.
            m_value = (m_height / m_maxValue) * ((float)total / (buffer.Length / m_accuracy));

            UpdateGraph();
        }
        
        private void addPixel(double value)
        {
            // Advances before writing and wraps to 0 after column 511, so the newest value
            // replaces the oldest.
            if (m_pixelIndex + 1 >= m_width)
            {
                m_pixelIndex = 0;
            }
            else
            {
                m_pixelIndex++;
            }

            m_audio[m_pixelIndex] = value;
        }
        
        private double getPixel(int index)
        {
            // Only logs an error and then still goes on to index the buffer.
            if (index < 0 || index >= m_width)
            {
                SoundEngine3.Debug.Log.Error(this, "Audio diagram pixel index out of bounds of the texture.");
            }

            // Maps logical column 0 to the oldest entry just after the newest. With m_pixelIndex
            // 510, index 0 reads 511, index 1 wraps to 0, and index 511 reads 510, the newest.
            index += m_pixelIndex + 1;

            if (index >= m_width)
            {
                index -= m_width;
            }

            return m_audio[index];
        }

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            base.Render(canvas, parent);
        }

        public void UpdateGraph()
        {
            // Sets the new pixel.
            m_graphics.BeginEdit();
            // Each call appends a column even when only the color or accuracy changed, so the
            // graph scrolls one pixel per update.
            addPixel(m_value);

            m_graphics.Clear();

            for (int x = 0; x < m_width; x++)
            {
                int i = x;
                // Fractions are truncated to whole pixels; the rectangle spans from m_height -
                // value down to the bottom edge, so the bar is value pixels tall.
                int value = (int)getPixel(i);

                // Draws value
                m_graphics.DrawRectangle(i, m_height - value, 
                    i + 1, m_height, m_color);
            }
            m_graphics.EndEdit();
        }
    }
}
