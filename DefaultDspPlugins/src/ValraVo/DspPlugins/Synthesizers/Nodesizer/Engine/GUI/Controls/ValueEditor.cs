/*
 * A labelled text field: a transparent panel holding a label with a textbox below it, which passes
 * validity, text, size and hint properties straight through to the textbox. Text changes from the
 * textbox go first to the virtual TextChanged and then to the OnTextChanged event. The first
 * change after construction is dropped.
 */
using SharpDepend;
using SharpDepend.Datatypes;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI.Controls
{
    public class ValueEditor : Panel
    {
        Label lblEditParameter;

        public Textbox textbox;

        public bool IsValid
        {
            get { return textbox.IsValid; }
            set
            {
                textbox.IsValid = value;
            }
        }

        public event EventOnTextChanged OnTextChanged;

        /// <summary>
        /// False until the first textbox change arrives; from then on every change is forwarded.
        /// </summary>
        bool mFirst;

        public ValueEditor(BasicGuiManager engineCore, string name) : base(engineCore, true)
        {
            this.BackgroundColor = Color.Transparent;

            lblEditParameter = new Label(engineCore, true);
            lblEditParameter.X = 0;
            lblEditParameter.Y = 0;
            lblEditParameter.Text = name;
            this.AddPart(lblEditParameter);

            textbox = new Textbox(engineCore, true);
            textbox.X = 0;
            textbox.Height = 20;
            textbox.OnTextChanged += Textbox_OnTextChanged;
            textbox.BackgroundColor = Color.Black;
            this.AddPart(textbox);
        }

        /// <summary>
        /// The first call only sets mFirst, so the first Text assignment raises nothing. On later
        /// calls the override hook runs before the event subscribers.
        /// </summary>
        void Textbox_OnTextChanged(string text)
        {
            if (mFirst)
            {
                TextChanged(text);

                OnTextChanged?.Invoke(text);
            }

            mFirst = true;
        }

        protected virtual void TextChanged(string newText)
        {
        }

        public string Text
        {
            get { return textbox.GetText(); }
            set
            {
                textbox.SetText(value);
            }
        }

        public bool AutoSize
        {
            get { return textbox.AutoSize; }
            set { textbox.AutoSize = value; }
        }

        public double TextSize
        {
            get { return textbox.TextSize; }
            set { textbox.TextSize = value; }
        }

        public string TitleHint
        {
            get { return textbox.TitleHint; }
            set { textbox.TitleHint = value; }
        }

        public string DescriptionHint
        {
            get { return textbox.DescriptionHint; }
            set { textbox.DescriptionHint = value; }
        }

        /// <summary>
        /// Lays the field out on every render: the textbox's Y equals the label height, placing it
        /// directly under the label, and it spans the parent's full width. Its height stays at the
        /// 20 set in the constructor.
        /// </summary>
        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            //* Vertical.
            textbox.Y = lblEditParameter.Height;
            textbox.Width = parent.Width;

            base.Render(canvas, parent);
        }
    }

}
