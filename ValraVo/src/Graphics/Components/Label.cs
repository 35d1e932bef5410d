/*
 * Draws a string as a row of child panels, one per character. Each panel gets a glyph texture from
 * CustomCharMap or Factory.TextureChars and is tinted with the text color. SetText sizes or reuses
 * the panel array and places each glyph after the previous one using that character's width.
 * Render lays the glyphs out again every frame from TextSize (or 80% of ActualHeight under
 * AutoSize) and starts a new line at each line feed, then centers them and can resize the label to
 * fit. The static constructor registers Text, Text color, Text size and Text auto as editable
 * entity properties routed through private callbacks, and text changes, color changes and
 * rendering all lock on the instance.
 */
using System.Collections.Generic;
using SharpDepend.Datatypes;
using SharpDepend;
using ValraVo.Graphics.GUI;
using ValraVo.Graphics.EntityProperties;

namespace ValraVo.Graphics.Components
{
    /// <summary>
    /// Glyph panels are attached to and detached from this label with the AddPart and RemovePart
    /// members inherited from Panel.
    /// </summary>
    public class Label : Panel
    {
        private string m_text;
        /// <summary>
        /// Holds one glyph panel per character slot and only ever grows. After a shorter SetText
        /// the extra panels stay allocated but hidden. It starts empty, so the first SetText
        /// allocates.
        /// </summary>
        private Panel[] m_panelTexts = new Panel[0];
        /// <summary>
        /// Tint given to every glyph panel that SetText sets up, and updated by SetTextColor.
        /// </summary>
        private Color m_lastColor = Color.White;
        private double m_old_textSize;
        /// <summary>
        /// Raised by SetText and by scale changes, and cleared at the end of the layout pass in
        /// Render.
        /// </summary>
        private bool m_forceUpdateText;

        /// <summary>
        /// When true, Render resizes the label so it encloses the laid out glyphs.
        /// </summary>
        public bool FitWidthHightToText;
        /// <summary>
        /// Used as glyph width and height in SetText, as the line step in Render, and as glyph size
        /// in Render unless AutoSize is on.
        /// </summary>
        public double TextSize = 16;
        /// <summary>
        /// Subtracted from the width that Render computes when FitWidthHightToText is set.
        /// </summary>
        public double TextPadding = 0.5;
        private bool _CenterText = false;
        private Color _TextColor = Color.White;

        /// <summary>
        /// Glyph overrides that SetText checks before Factory.TextureChars; an entry affects
        /// characters laid out by a later SetText with a different string.
        /// </summary>
        public Dictionary<char, RTexture> CustomCharMap { get; private set; }

        #region construction

        public Label(BasicGuiManager engineCore)
            : this(engineCore, false)
        {
        }

        /// <summary>
        /// init runs before Width and Height here, so this 100 by 20 size replaces init's 200 by
        /// 49. SetText then creates one glyph panel for each character of the default text.
        /// </summary>
        public Label(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart)
        {
            lock (this)
            {
                CustomCharMap = new Dictionary<char, RTexture>();
                BackgroundColor = Color.Transparent;
                init();
                Width = 100;
                Height = 20;
                SetText("Label");
            }
        }

        /// <summary>
        /// Preallocates capacity glyph panels by setting a string of that many spaces, so later
        /// texts up to that length reuse panels instead of rebuilding the array. Unlike the other
        /// constructor, the size stays at init's 200 by 49.
        /// </summary>
        public Label(BasicGuiManager engineCore, int capacity)
            : base(engineCore)
        {
            lock (this)
            {
                CustomCharMap = new Dictionary<char, RTexture>();
                BackgroundColor = Color.Transparent;
                SetText(new string(' ', capacity));
                init();
            }
        }

        public void UpdateCustomMap()
        {
            SetText(Text);
        }

        public override void LoadEntityProperties()
        {
            base.LoadEntityProperties();
        }

        #region Set/Get

        public string Text
        {
            get { return m_text; }
            set { SetText(value); }
        }

        public Color TextColor
        {
            get { return _TextColor; }
            // Recolors only when one of the R, G, B or A channels differs, so assigning an equal
            // color does not walk all glyph panels.
            set
            {
                if (value.R != _TextColor.R
                        || value.G != _TextColor.G
                        || value.B != _TextColor.B
                        || value.A != _TextColor.A
                        )
                {
                    _TextColor = value;
                    SetTextColor(value);
                }
            }
        }

        public bool CenterText
        {
            get { return _CenterText; }
            // UpdateCenterText shifts glyphs here only when the new value is true; Render also
            // re-centers after each layout.
            set
            {
                _CenterText = value;
                UpdateCenterText();
            }
        }

        #endregion

        #region callbackfunctions

        /// <summary>
        /// Property-system callback; the cast needs a string, and a null string is turned into an
        /// empty one by SetText.
        /// </summary>
        private void setText(ref object callbackData)
        {
            SetText((string)callbackData);
        }

        private object getText()
        {
            return Text;
        }

        private void setTextColor(Color callbackData)
        {
            TextColor = callbackData;
        }

        private Color getTextColor()
        {
            return TextColor;
        }

        /// <summary>
        /// Only stores the size; glyph sizes and positions change when Render next lays out the
        /// text.
        /// </summary>
        private void setTextSize(ref object callbackData)
        {
            TextSize = (double)callbackData;
        }

        private object getTextSize()
        {
            return TextSize;
        }

        /// <summary>
        /// With AutoSize on, Render sizes glyphs at 80% of ActualHeight instead of TextSize.
        /// </summary>
        private void setTextAuto(ref object callbackData)
        {
            AutoSize = (bool)callbackData;
        }

        private object getTextAuto()
        {
            return AutoSize;
        }

        #endregion

        #region Set/Get properties

        /// <summary>
        /// OffsetX and OffsetY give the origin of the first glyph in both SetText and Render.
        /// </summary>
        public float OffsetX { get; set; }

        public float OffsetY { get; set; }

        public bool AutoSize { get; set; }

        #endregion

        /// <summary>
        /// Places the label at the origin, sets a 200 by 49 size and hooks scale changes to
        /// InvalidateText. Each constructor calls it once, so each instance subscribes once.
        /// </summary>
        private void init()
        {
            X = 0;
            Y = 0;
            Width = 200;
            Height = 49;

            // Allign font when size changes
            Events.OnScaleChanged += InvalidateText;
        }

        #endregion construction

        #region Text managment

        /// <summary>
        /// Detaches every existing glyph panel from this label and nulls its slot. SetText calls it
        /// only just before the array is replaced by a larger one.
        /// </summary>
        private void ClearTextArray()
        {
            for (int i = 0; i < m_panelTexts.Length; i++)
            {
                if (m_panelTexts[i] != null)
                {
                    RemovePart(m_panelTexts[i]);
                    m_panelTexts[i] = null;
                }
            }
        }

        /// <summary>
        /// Valid indexes run from 0 to Text.Length - 1. The array may be longer, but slots past the
        /// text are hidden leftovers and are not returned.
        /// </summary>
        public Panel GetCharPanel(int index)
        {
            // Return null on illegal indexes
            if (index < 0 || index >= Text.Length)
            {
                return null;
            }
            return m_panelTexts[index];
        }

        /// <summary>
        /// Assigning the same string returns at once. Text longer than the array rebuilds all
        /// panels; otherwise the existing panels are hidden and reused. Glyph i is placed after
        /// glyph i-1 by (previous char width + 20) * TextSize * 0.009, so for TextSize 16 and a
        /// previous width of 30 the step is 50 * 16 * 0.009 = 7.2.
        /// </summary>
        public void SetText(string text)
        {
            if (m_text != text)
            {
                // Null becomes empty only after the equality check, so null clears a non-empty
                // label just as an empty string does.
                if (text == null) { text = string.Empty; }
                lock (this)
                {
                    if (text.Length > m_panelTexts.Length)
                    {
                        // The old panels must be detached before the array reference is replaced;
                        // otherwise they would stay attached as parts with no slot left to reach
                        // them.
                        ClearTextArray();

                        m_panelTexts = new Panel[text.Length];
                        for (int i = 0; i < m_panelTexts.Length; i++)
                        {
                            m_panelTexts[i] = new Panel(EngineCore, true);
                            AddPart(m_panelTexts[i]);
                        }
                    }
                    else
                    {
                        // Every reused panel is hidden first; the layout loop below shows only the
                        // ones the new text needs.
                        for (int i = 0; i < m_panelTexts.Length; i++)
                        {
                            m_panelTexts[i].Visible = false;
                        }
                    }
                    m_text = text;
                    if (text.Length > 0)
                    {
                        for (int i = 0; i < text.Length; i++)
                        {
                            // The first glyph gets no advance and sits at OffsetX.
                            int char_width = 0;
                            if (i != 0)
                            {
                                //Guessed multiplyer
                                char_width = Factory.TextureCharsWidth[m_text[i - 1]];
                            }

                            // Get texture from custom char map or default map
                            char current_char = text[i];
                            // A custom mapping takes priority over the default glyph table for
                            // that character.
                            if (CustomCharMap.ContainsKey(current_char))
                            {
                                m_panelTexts[i].Texture = CustomCharMap[current_char];
                            }
                            else
                            {
                                m_panelTexts[i].Texture = Factory.TextureChars[current_char];
                            }

                            double ppx = (i == 0) ? OffsetX : m_panelTexts[i - 1].X + ((char_width + 20) * TextSize * 0.009f);

                            m_panelTexts[i].X = ppx;
                            m_panelTexts[i].Y = OffsetY;
                            m_panelTexts[i].Width = TextSize;
                            m_panelTexts[i].Height = TextSize;
                            // New and reused panels take the last color given to SetTextColor, so
                            // a text change keeps the current tint.
                            m_panelTexts[i].BackgroundColor = m_lastColor;
                            m_panelTexts[i].Visible = true;
                        }

                        // Hide rest - remove it
                        for (int i = text.Length; i < m_panelTexts.Length; i++)
                        {
                            m_panelTexts[i].Visible = false;
                        }

                        // Center text
                        if (CenterText)
                        {
                            UpdateCenterText();
                        }
                    }
                    else
                    {
                        // Hide all - we would remove it entirely but can't - set visible to false for all
                        for (int i = 0; i < m_panelTexts.Length; i++)
                        {
                            if (m_panelTexts[i] != null)
                            {
                                m_panelTexts[i].Visible = false;
                            }
                        }
                    }

                }
                // Set on both the non-empty and the empty path.
                m_forceUpdateText = true;
            }
        }

        /// <summary>
        /// Stores the tint for panels set up later and tints every slot in the array, including
        /// hidden ones. It does not change _TextColor, which only the TextColor setter writes.
        /// </summary>
        public void SetTextColor(Color color)
        {
            lock (this)
            {
                m_lastColor = color;
                for (int i = 0; i < m_panelTexts.Length; i++)
                {
                    m_panelTexts[i].BackgroundColor = color;
                }
            }
        }

        public Color GetTextColor()
        {
            return _TextColor;
        }

        /// <summary>
        /// Subscribed to OnScaleChanged in init; it only raises the flag and leaves the layout to
        /// the next Render.
        /// </summary>
        private void InvalidateText()
        {
            m_forceUpdateText = true;
        }

        /// <summary>
        /// Computed as the X plus Width of the glyph panel for the last character of the current
        /// text; 0 when there is no text.
        /// </summary>
        public double LastCalculatedTextWidth
        {
            get
            {
                if (m_panelTexts.Length > 0 && !string.IsNullOrEmpty(m_text))
                {
                    Panel last = m_panelTexts[m_text.Length - 1];
                    return last.X + last.Width;
                }
                return 0;
            }
        }

        #endregion

        /// <summary>
        /// Recomputes every glyph position from scratch on each call, so changes to TextSize,
        /// AutoSize or the offsets show on the next frame. Within a line each glyph starts at the
        /// previous glyph's X plus (char_height / 85) * previous char width - 1; with char_height
        /// 17 and a previous width of 40 that is 8 - 1 = 7 further right. A line feed hides its own
        /// panel and moves later glyphs down one TextSize step.
        /// </summary>
        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            lock (this)
            {
                double char_height = TextSize;
                // AutoSize ties glyph size to 80% of the label's actual height, but line spacing
                // below still uses TextSize.
                if (AutoSize)
                    char_height = ActualHeight * 0.8f;
                // Rendering characters
                if (m_panelTexts != null)
                {
                    int line_count = 0;
                    int last_line_count = 0;
                    double last_pos = 0;
                    for (int i = 0; i < m_text.Length; i++)
                    {

                        Panel last = null;
                        if (m_text[i] == (char)10)
                        {
                            line_count++;
                            m_panelTexts[i].Visible = false;
                        }
                        else
                        {
                            // last_line_count lags line_count only for the first glyph after a
                            // line feed, and that glyph restarts from the left edge.
                            if (last_line_count == line_count)
                            {
                                if (i != 0)
                                {
                                    last = m_panelTexts[i - 1];
                                    last_pos = last.X - OffsetX;
                                }
                            }
                            else
                            {
                                last_pos = 0;
                            }

                            if (m_panelTexts[i] != null)
                            {
                                int char_width = 0;
                                if (i != 0)
                                {
                                    //Guessed multiplyer
                                    char_width = Factory.TextureCharsWidth[m_text[i - 1]];
                                }

                                m_panelTexts[i].Height = char_height;
                                m_panelTexts[i].Width = char_height;
                                if (i > 0 && m_panelTexts[i - 1] != null)
                                {
                                    // The chained assignment keeps last_pos equal to the X just
                                    // set, which the next glyph builds on.
                                    m_panelTexts[i].X = last_pos = OffsetX + last_pos + ((char_height / 85) * char_width) - 1f;
                                }
                                else
                                {
                                    // Reached for the first character, which has a char_width of 0
                                    // and so sits at OffsetX.
                                    m_panelTexts[i].X = last_pos = OffsetX + char_width;
                                }

                                // Lines step by TextSize even when AutoSize sets the glyph size.
                                m_panelTexts[i].Y = OffsetY + (line_count * TextSize);
                            }
                            last_line_count = line_count;
                        }
                    }
                    // Records the glyph size used and clears the flag raised by SetText or a scale
                    // change.
                    m_old_textSize = char_height;
                    m_forceUpdateText = false;


                    // Centering runs after every layout because the positions above have just been
                    // reset to left-aligned.
                    UpdateCenterText();

                    if (FitWidthHightToText && Text.Length > 0 && m_panelTexts[0] != null)
                    {
                        // Width reaches from the label's left edge to the last glyph's right edge
                        // (its X plus the first glyph's width, since all glyphs share one size),
                        // minus TextPadding. Height reaches the bottom of the first line.
                        Width = (m_panelTexts[Text.Length - 1].X + m_panelTexts[0].Width) - TextPadding;
                        Height = m_panelTexts[0].Y + m_panelTexts[0].Height;
                    }
                }
                // A null canvas lays out the glyphs without drawing.
                if (canvas != null)
                {
                    base.Render(canvas, parent);
                }
            }
        }
        /// <summary>
        /// Shifts every glyph panel by half the difference between the label's RealWidth and the
        /// span from the first glyph's left edge to the last glyph's right edge; for a RealWidth of
        /// 200 and a span of 120 the shift is 40. The shift is added to the current X, so two calls
        /// without a new layout shift the glyphs twice.
        /// </summary>
        public void UpdateCenterText()
        {
            if (CenterText)
            {
                if (Text.Length > 0 && m_panelTexts[0] != null)
                {
                    double analog_width = RealWidth;

                    Panel last = m_panelTexts[Text.Length - 1];
                    double calc_width = last.RealX + last.RealWidth - m_panelTexts[0].RealX;
                    double center_offset = (analog_width * 0.5f) - (calc_width * 0.5f);

                    // Walks the whole array, so hidden leftover panels are shifted too.
                    for (int i = m_panelTexts.Length - 1; i > -1; i--)
                    {
                        m_panelTexts[i].X += center_offset;
                    }
                }
            }
        }

        #region Properties

        /// <summary>
        /// Runs once for the type and registers four editable properties under these display names.
        /// The static accessors below adapt the registry's calls to the instance members.
        /// </summary>
        static Label()
        {
            #region text

            DefinedProperties.AddProperty("Text", new EntityString<Label>(
                  BaseObject_Set_Text,
                  BaseObject_Get_Text));

            #endregion

            #region text color

            DefinedProperties.AddProperty("Text color", new EntityColor<Label>(
                BaseObject_Set_Textcolor,
                BaseObject_Get_Textcolor));

            #endregion
            #region text size

            // Text size and Text auto pass boxed values that are converted to and from text with
            // the EntityFloat and EntityBoolean helpers.
            DefinedProperties.AddProperty(typeof(Label), "Text size", BaseObject_Set_Textsize, BaseObject_Get_Textsize, EntityFloat.ToString, EntityFloat.Parse);

            #endregion
            #region text auto

            DefinedProperties.AddProperty(typeof(Label), "Text auto", BaseObject_Set_Textauto, BaseObject_Get_Textauto, EntityBoolean.ToString, EntityBoolean.Parse);

            #endregion
        }

        private static void BaseObject_Set_Text(Label obj, string value)
        {
            obj.Text = value;
        }

        private static string BaseObject_Get_Text(Label obj)
        {
            return obj.Text;
        }

        /// <summary>
        /// Each accessor casts the BaseObject to Label, so the registry must pass only Label
        /// instances.
        /// </summary>
        private static void BaseObject_Set_Textcolor(BaseObject obj, Color value)
        {
            ((Label)obj).setTextColor(value);
        }

        private static Color BaseObject_Get_Textcolor(BaseObject obj)
        {
            return ((Label)obj).getTextColor();
        }

        private static void BaseObject_Set_Textsize(BaseObject obj, object value)
        {
            ((Label)obj).setTextSize(ref value);
        }

        private static object BaseObject_Get_Textsize(BaseObject obj)
        {
            return ((Label)obj).getTextSize();
        }

        private static void BaseObject_Set_Textauto(BaseObject obj, object value)
        {
            ((Label)obj).setTextAuto(ref value);
        }

        private static object BaseObject_Get_Textauto(BaseObject obj)
        {
            return ((Label)obj).getTextAuto();
        }

        #endregion Properties

    }
}
