/*
 * Implements a text input field built from a Label part showing the text and a thin Panel part
 * used as a blinking caret. Focusing shows the caret colour and opens the platform's virtual
 * keyboard; the text it returns goes through SetText, which raises OnTextChanged. Validity is
 * shown through the background, which turns red when IsValid is false while the chosen colour is
 * remembered. A static constructor registers a "Text" entity property that routes through the same
 * Text property.
 */
using System;
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;
using SharpDepend;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;

namespace ValraVo.Graphics.Components {
	/// <summary>
	/// A textbox is a special input field that enables the input of custom text values.
	/// </summary>
	public class Textbox : Panel {
        /// <summary>
        /// Raised by SetText with the new text.
        /// </summary>
        public event EventOnTextChanged OnTextChanged;

        private Label m_text;
        private Panel m_selector;
        private Color mBackgroundColor = new Color(15, 15, 15);

        private bool mIsValid = false;

        /// <summary>
        /// Caret index in characters, from 0 (before the first character) to Text.Length.
        /// </summary>
        private int mTextMarkerPosition = 0;

        /// <summary>
        /// Gets or sets the text marker position.
        /// </summary>
        public int TextMarkerPosition {
            get {
                return mTextMarkerPosition;
            }
            set {
                // Clamps into range, e.g. with text "abc" a value of 7 becomes 3 and -2 becomes 0.
                if (value >= Text.Length) {
                    value = Text.Length;
                } else if (value < 0) {
                    value = 0;
                }
                this.mTextMarkerPosition = value;
            }
        }

        /// <summary>
        /// Gets a value that determines if the input field has valid data.
        /// </summary>
        public bool IsValid {
            get {
                return mIsValid;
            }
            set {
                mIsValid = value;

                // The remembered colour is applied only while valid; otherwise the base background
                // is red.
                if (value) {
                    base.BackgroundColor = mBackgroundColor;
                } else {
                    base.BackgroundColor = Color.Red;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of this textbox.
        /// </summary>
        public String Text {
            get {
                return GetText();
            }
            set {
                SetText(value);
            }
        }

        /// <summary>
        /// Gets or sets a hint text foor the keyboard title.
        /// </summary>
        public string TitleHint { get; set; }

        /// <summary>
        /// Gets or sets a hint text foor the keyboard description.
        /// </summary>
        public string DescriptionHint { get; set; }

        public override Color BackgroundColor {
            get {
                return this.mBackgroundColor;
            }
            set {
                // Reapplies through IsValid so an invalid box stays red while the new colour is
                // stored for later.
                this.mBackgroundColor = value;
                this.IsValid = mIsValid;
            }
        }

        public Textbox(BasicGuiManager engineCore) : this(engineCore, false) { }

        public Textbox(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart) {
            m_text = new Label(engineCore, true);
            AddPart(m_text);
            m_text.DimensionInProcent = false;
            m_text.AutoSize = true;
            // Set directly on the label, so no OnTextChanged is raised for this initial value.
            m_text.SetText("Text");

            m_selector = new Panel(engineCore, true);
            m_selector.BackgroundColor = Color.Transparent;
            AddPart(m_selector);

            Touchable = true;
            // Also pushes the stored background colour to the base panel.
            IsValid = true;
        }

        public override void OnRemoving() {
            base.OnRemoving();
        }

        public override void LoadEntityProperties() {
            base.LoadEntityProperties();
        }

        private void setText(ref object callbackData) {
            m_text.SetText((string)callbackData);
        }

        private object getText() {
            return m_text.Text;
        }

        public override bool OnMouseDown(double x, double y, int id) {
            return IsMouseOver(x, y, id);
        }

        public override void OnFocusing() {
            base.OnFocusing();

            m_selector.BackgroundColor = Color.White;
            // The keyboard receives the current text and reports the result back through
            // KeyboardManager_OnKeyboardDone.
            KeyboardManager.ShowVirtualKeyboard(TitleHint, DescriptionHint, Text, KeyboardManager_OnKeyboardDone);
        }

        public override void OnUnfocusing() {
            base.OnUnfocusing();

            m_selector.BackgroundColor = Color.Transparent;
        }

        private void KeyboardManager_OnKeyboardDone(string text) {
            SetText(text);
        }

        /// <summary>
        /// Blink counter, advanced by 20 per Render call rather than by elapsed time.
        /// </summary>
        private double m_timer = 0;

        public override void Render(IGraphicsDevice canvas, Parent parent) {
			// Looks up the character just before the caret; at position 0 the index is -1.
			Panel cursorPos = m_text.GetCharPanel(TextMarkerPosition - 1);

            m_timer += 20;

			m_selector.Visible = true;

			// After incrementing, values 20 to 500 show the caret (25 frames) and 520 to 1020 hide
			// it (26 frames), with 1020 resetting to 0.
			if (m_timer > 500) {
				m_selector.Visible = false;
                
			}
			if (m_timer > 1000) {
				m_timer = 0;
			}

            double posX = 3;
            // Without a character panel the caret sits at X 1, Y 0 and 10 units high; otherwise it
            // sits on that character's right edge, 8 units left, matching its height.
            if (cursorPos != null) {
                posX = cursorPos.ActualX + cursorPos.ActualWidth;
            } else {
                posX = 9;
            }

            m_selector.X = posX - 8;
            m_selector.Y = cursorPos == null ? 0 : cursorPos.Y;
            m_selector.Width = 4;
            m_selector.Height = cursorPos == null ? 10 : cursorPos.RealHeight;

            // The label is resized to the box every frame before the parts render.
            m_text.Width = this.ActualWidth;
            m_text.Height = this.ActualHeight;

            base.Render(canvas, parent);
        }

        /// <summary>
        /// Gets or sets a value that determines if the label resize itself.
        /// </summary>
        public bool AutoSize {
            get {
                return m_text.AutoSize;
            }
            set {
                m_text.AutoSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the text size.
        /// </summary>
        public double TextSize {
            get {
                return m_text.TextSize;
            }
            set {
                m_text.TextSize = value;
            }
        }

        /// <summary>
        /// Sets the label text.
        /// </summary>
        /// <param name="text"></param>
        public void SetText(string text) {
            // Fires on every call, even when the text is unchanged, and only if a handler is
            // attached.
            m_text.SetText(text);
            if (OnTextChanged != null) OnTextChanged(text);
        }

        /// <summary>
        /// Gets the label text.
        /// </summary>
        public string GetText() {
            return m_text.Text;
        }

        #region EntityProperties

        /// <summary>
        /// Lets the entity property system read and write Text, so property writes also raise
        /// OnTextChanged.
        /// </summary>
        static Textbox() {
            DefinedProperties.AddProperty("Text", new EntityString<Textbox>(BaseObject_Set_Text, BaseObject_Get_Text));
        }

        private static void BaseObject_Set_Text(Textbox obj, string value) {
            obj.Text = value;
        }
        private static string BaseObject_Get_Text(Textbox obj) {
            return obj.Text;
        }

        #endregion

    }
}
