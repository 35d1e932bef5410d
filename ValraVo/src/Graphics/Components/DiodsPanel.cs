/*
 * Draws a level meter on a panel. It uses either a solid fill part that slides in by the value's
 * share of the MinValue to MaxValue range, or, when Diods is on, a column of small bars stacked
 * from the bottom whose visible count follows that share. The static constructor registers
 * editable properties whose accessors forward to the Set/Get pairs. SetDiods and the scale-change
 * handler rebuild the bars through createDiods. Render recomputes positions or visibility from
 * Value on every frame, so changing Value needs no further call.
 */
using SharpDepend;
using ValraVo.Graphics;
using ValraVo.Graphics.EntityProperties;
using Color = SharpDepend.Datatypes.Color;
using ValraVo.Graphics.GUI;
using Log = SoundEngine3.Debug.Log;

namespace ValraVo.Graphics.Components
{

    /// <summary>
    /// Creates a panel that has diods and is adapted to change it's ui based on
    /// some value that is set.
    /// </summary>
    public class DiodsPanel : Panel
    {
        /// <summary>
        /// The default height of a diod in the diod panel.
        /// </summary>
        public int DiodHeight = 6;
        /// <summary>
        /// The value that the diod panel is displaying.
        /// </summary>
        public double Value = 50f;
        /// <summary>
        /// Value is mapped linearly between MinValue and MaxValue; the limits are only read at
        /// render time and are not checked against each other or against Value.
        /// </summary>
        public double MinValue = 0;
        public double MaxValue = 100f;
        /// <summary>
        /// Chooses the display mode; set it through SetDiods so the bars are built or removed,
        /// since assigning the field alone only changes which Render branch runs.
        /// </summary>
        public bool Diods = false;
        /// <summary>
        /// Starts with room for 64 bars and is replaced by a larger array when createDiods needs
        /// more; entries past m_diods_length are not in use.
        /// </summary>
        private Panel[] m_diods = new Panel[64];
        /// <summary>
        /// Fill part sized in percent of this panel; its offset, not its size, shows the value.
        /// </summary>
        private Panel m_valueOn;
        /// <summary>
        /// Number of bars currently added as parts; Render and the next createDiods call iterate
        /// only up to this count.
        /// </summary>
        private short m_diods_length = 0;
        private string TextureFilenameValue;
        /// <summary>
        /// Only read by the fill branch of Render; the bars always stack vertically.
        /// </summary>
        private bool m_horizontal = false;


        /// <summary>
        /// Creates a panel that has diods and is adapted to change it's ui based on
        /// some value that is set.
        /// </summary>
        /// <param name="engineCore"></param>
        public DiodsPanel(BasicGuiManager engineCore) : this(engineCore, false)
        {
        }

        /// <summary>
        /// Creates a panel that has diods and is adapted to change it's ui based on
        /// some value that is set.
        /// </summary>
        /// <param name="isPart"></param>
        /// <param name="engineCore"></param>
        public DiodsPanel(BasicGuiManager engineCore, bool isPart) : base(engineCore, isPart)
        {
            BackgroundColor = Color.White;
            m_valueOn = new Panel(engineCore, true);
            m_valueOn.DimensionInProcent = true;
            m_valueOn.BackgroundColor = Color.White;
            m_valueOn.Width = 100f;
            m_valueOn.Height = 100f;
            // Starts shifted a full height down, so the fill begins outside the panel until the
            // first Render positions it.
            m_valueOn.Y = 100f;
            base.AddPart(m_valueOn);

            // Resizes rebuild the bars so their count follows the new height; the handler does
            // nothing in fill mode.
            this.Events.OnScaleChanged += DiodsPanel_OnResizing;
        }

        static DiodsPanel()
        {
            // Each property pairs a static setter and getter with text conversion helpers; Value
            // and the limits use float conversion, so their accessors cast to float even though
            // the fields are double.
            DefinedProperties.AddProperty(typeof(DiodsPanel), "Diods", new EventOnPropertySet(BaseObject_Set_Diods), new EventOnPropertyGet(BaseObject_Get_Diods), new EventOnPropertyToString(EntityBoolean.ToString), new EventOnPropertyParse(EntityBoolean.Parse));
            DefinedProperties.AddProperty(typeof(DiodsPanel), "Value Texture", new EventOnPropertySet(BaseObject_Set_ValueTexture), new EventOnPropertyGet(BaseObject_Get_ValueTexture), new EventOnPropertyToString(EntityFile.ToString), new EventOnPropertyParse(EntityFile.Parse));
            DefinedProperties.AddProperty("Value Color", new EntityColor<DiodsPanel>(BaseObject_Set_ValueColor, BaseObject_Get_ValueColor));
            DefinedProperties.AddProperty(typeof(DiodsPanel), "Value", new EventOnPropertySet(BaseObject_Set_Value), new EventOnPropertyGet(BaseObject_Get_Value), new EventOnPropertyToString(EntityFloat.ToString), new EventOnPropertyParse(EntityFloat.Parse));
            DefinedProperties.AddProperty(typeof(DiodsPanel), "Max value", new EventOnPropertySet(BaseObject_Set_Maxvalue), new EventOnPropertyGet(BaseObject_Get_Maxvalue), new EventOnPropertyToString(EntityFloat.ToString), new EventOnPropertyParse(EntityFloat.Parse));
            DefinedProperties.AddProperty(typeof(DiodsPanel), "Min value", new EventOnPropertySet(BaseObject_Set_Minvalue), new EventOnPropertyGet(BaseObject_Get_Minvalue), new EventOnPropertyToString(EntityFloat.ToString), new EventOnPropertyParse(EntityFloat.Parse));
            DefinedProperties.AddProperty(typeof(DiodsPanel), "Horizontal", new EventOnPropertySet(BaseObject_Set_Horizontal), new EventOnPropertyGet(BaseObject_Get_Horizontal), new EventOnPropertyToString(EntityBoolean.ToString), new EventOnPropertyParse(EntityBoolean.Parse));
        }
        /// <summary>
        /// The accessors below cast the object to DiodsPanel and the value to the registered type,
        /// so a mismatch throws InvalidCastException.
        /// </summary>
        private static void BaseObject_Set_Diods(BaseObject obj, object value)
        {
            ((DiodsPanel)obj).SetDiods((bool)value);
        }

        private static object BaseObject_Get_Diods(BaseObject obj)
        {
            return ((DiodsPanel)obj).GetDiods();
        }

        private static void BaseObject_Set_ValueTexture(BaseObject obj, object value)
        {
            ((DiodsPanel)obj).SetTextureValue((string)value);
        }

        private static object BaseObject_Get_ValueTexture(BaseObject obj)
        {
            return ((DiodsPanel)obj).GetTextureValue();
        }

        private static void BaseObject_Set_ValueColor(BaseObject obj, Color value)
        {
            ((DiodsPanel)obj).SetValueColor(value);
        }

        private static Color BaseObject_Get_ValueColor(BaseObject obj)
        {
            return ((DiodsPanel)obj).GetValueColor();
        }

        private static void BaseObject_Set_Value(BaseObject obj, object value)
        {
            ((DiodsPanel)obj).SetValue((float)value);
        }

        private static object BaseObject_Get_Value(BaseObject obj)
        {
            return ((DiodsPanel)obj).GetValue();
        }

        private static void BaseObject_Set_Maxvalue(BaseObject obj, object value)
        {
            ((DiodsPanel)obj).SetMaxValue((float)value);
        }

        private static object BaseObject_Get_Maxvalue(BaseObject obj)
        {
            return ((DiodsPanel)obj).GetMaxValue();
        }

        private static void BaseObject_Set_Minvalue(BaseObject obj, object value)
        {
            ((DiodsPanel)obj).SetMinValue((float)value);
        }

        private static object BaseObject_Get_Minvalue(BaseObject obj)
        {
            return ((DiodsPanel)obj).GetMinValue();
        }

        private static void BaseObject_Set_Horizontal(BaseObject obj, object value)
        {
            ((DiodsPanel)obj).SetHorizontal((bool)value);
        }

        private static object BaseObject_Get_Horizontal(BaseObject obj)
        {
            return ((DiodsPanel)obj).GetHorizontal();
        }

        public void SetDiods(bool callbackData)
        {
            Diods = callbackData;
            if (Diods)
            {
                // Builds the bars for the current height, then moves the fill part just past the
                // bottom edge so it stays out of the bar display.
                DiodsPanel_OnResizing();
                m_valueOn.Y = 101f;
            }
            else
            {
                // Passing zero removes every bar part and leaves m_diods_length at zero.
                createDiods(0);
            }
        }

        public bool GetDiods()
        {
            return Diods;
        }

        public void SetValueColor(Color callbackData)
        {
            m_valueOn.BackgroundColor = callbackData;
        }

        public Color GetValueColor()
        {
            return m_valueOn.BackgroundColor;
        }

        public void SetValue(float callbackData)
        {
            Value = callbackData;
        }

        public float GetValue()
        {
            return (float)Value;
        }

        public void SetTextureValue(string callbackData)
        {
            try
            {
                TextureFilenameValue = callbackData;
                // The filename is stored before loading, so GetTextureValue reports it even when
                // loading throws and only a log entry is written.
                m_valueOn.Texture = this.EngineCore.FileManager.LoadTexture2(TextureFilenameValue);
            }
            catch (System.Exception ex)
            {
                Log.Error(this, "Could set texture. " + ex.Message);
            }
        }

        public string GetTextureValue()
        {
            // Reports the text "NULL" when no value texture has been set.
            if (TextureFilenameValue == null)
                return "NULL";
            return TextureFilenameValue;
        }

        public void SetMaxValue(float callbackData)
        {
            MaxValue = callbackData;
        }

        public float GetMaxValue()
        {
            return (float)MaxValue;
        }

        public void SetMinValue(float callbackData)
        {
            MinValue = callbackData;
        }

        public float GetMinValue()
        {
            return (float)MinValue;
        }

        public void SetHorizontal(bool value)
        {
            m_horizontal = value;
        }

        public bool GetHorizontal()
        {
            return m_horizontal;
        }

        private void DiodsPanel_OnResizing()
        {
            if (Diods)
            {
                // One bar plus a 2-unit gap per slot, truncated: ActualHeight 100 and DiodHeight 6
                // give 100 / 8 = 12.5, so 12 bars.
                short newLength = (short)(ActualHeight / (DiodHeight + 2));
                createDiods(newLength);
            }
        }

        private void createDiods(short numberOfDiods)
        {
            if (m_diods != null)
            {
                // Removes every bar of the previous layout and clears its slot, so the loop below
                // always creates new ShinePanel objects rather than reusing old ones.
                for (int i = 0; i < m_diods_length; i++)
                {
                    if (m_diods[i] != null)
                    {
                        base.RemovePart(m_diods[i]);
                        m_diods[i] = null;
                    }
                }
            }
            // Grows to twice the requested count; the copied entries are already null after the
            // removal above.
            if (numberOfDiods > m_diods.Length)
            {
                Panel[] array = m_diods;
                m_diods = new Panel[numberOfDiods * 2];
                for (int i = 0; i < m_diods_length; i++)
                {
                    m_diods[i] = array[i];
                }
            }

            for (int currentDiod = 0; currentDiod < numberOfDiods; currentDiod++)
            {
                Panel p = m_diods[currentDiod];

                if (p == null)
                {
                    p = new ShinePanel(this.EngineCore, true);
                    // New bars start hidden; Render decides their visibility each frame.
                    p.Visible = false;
                }
                base.AddPart(p);
                p.X = 5f;
                // Bars stack upward from the bottom edge: with ActualHeight 100 and DiodHeight 6,
                // bar 0 sits at Y 94, bar 1 at 86 and bar 11 at 6.
                p.Y = ActualHeight - (DiodHeight + 2) * currentDiod - DiodHeight;
                p.Width = ActualWidth - 10f;
                p.Height = DiodHeight;
                p.BackgroundColor = Color.LightSkyBlue;
                m_diods[currentDiod] = p;
            }
            m_diods_length = numberOfDiods;
        }

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            if (Diods)
            {
                if (m_diods != null)
                {
                    // The value's share of the range times the bar count, truncated toward zero:
                    // Min 0, Max 100, Value 50 and 12 bars give 0.5 * 12 = 6.
                    int on = (int)((1 / (MaxValue - MinValue)) * (Value - MinValue) * m_diods_length);
                    // Clamped into 0 to m_diods_length - 1; with no bars this yields -1, and the
                    // loop below then runs zero times.
                    if (on >= m_diods_length)
                    {
                        on = m_diods_length - 1;
                    }
                    else if (on < 0)
                    {
                        on = 0;
                    }
                    // Shows bars with index 1 through on and hides the higher ones; in the example
                    // above, bars 1 to 6 show and 7 to 11 are hidden.
                    for (int i = 1; i < m_diods_length; i++)
                    {
                        if (i <= on)
                        {
                            m_diods[i].Visible = true;
                        }
                        else
                        {
                            m_diods[i].Visible = false;
                        }
                    }
                }
            }
            else if (m_valueOn != null)
            {
                // Percent of the range, not clamped: Min 0, Max 100 and Value 50 give 50, while
                // values outside the range give results below 0 or above 100.
                double valuePercent = (100.0 / (MaxValue - MinValue)) * (Value - MinValue);
                // Size is reset every frame so the fill always spans the whole panel and only its
                // offset changes.
                m_valueOn.Height = 100f;
                m_valueOn.Width = 100f;
                if (m_horizontal)
                {
                    // Shifts the fill left by the missing share: 25 percent puts X at -75, so only
                    // a quarter of its width overlaps the panel.
                    m_valueOn.X = (float)(valuePercent - 100.0);
                    m_valueOn.Y = 0f;
                }
                else
                {
                    // Shifts the fill down by the missing share: 50 percent puts Y at 50, covering
                    // the lower half, and 100 percent puts it at 0.
                    m_valueOn.Y = (float)(100.0 - valuePercent);
                    m_valueOn.X = 0f;
                }
            }
            // Runs after the parts are positioned, so they draw with this frame's layout.
            base.Render(canvas, parent);
        }
    }
}
