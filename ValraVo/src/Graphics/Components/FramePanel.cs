/*
 * A panel that draws a border around itself by moving one child panel, FramePart, to each of the
 * four edges and rendering it there after the panel itself has rendered. Whether the border shows,
 * its colour and its thickness are registered as entity properties in the static constructor.
 * Static callbacks pass those properties to private accessors. A BorderSize of -1 means unset and
 * becomes GlobalBorderSize at the first bordered render. A transparent content panel is created
 * here, handed out by GetContentPanel and removed with FramePart in OnRemoving.
 */
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3;
using System.Collections.Generic;
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.Components
{
    public class FramePanel : Panel
    {
        /// <summary>
        /// Shared default thickness for every FramePanel. A panel copies it only while its own
        /// BorderSize is still -1, so a later change does not reach panels that have already
        /// rendered a border.
        /// </summary>
        public static int GlobalBorderSize = 2;
        private Panel FramePart;
        private Panel m_contentPanel;
        private bool m_borderEnabled = false;
        private Color m_borderColor;
        /// <summary>
        /// -1 marks the size as unset. Any other value, including 0, is used as it stands.
        /// </summary>
        public int BorderSize = -1;

        static FramePanel()
        {
            // Registered under the name "Boarder" as written. Its text form is handled by
            // EntityBoolean.
            DefinedProperties.AddProperty(typeof(FramePanel), "Boarder",
                new EventOnPropertySet(BaseObject_Set_Boarder),
                new EventOnPropertyGet(BaseObject_Get_Boarder),
                new EventOnPropertyToString(EntityBoolean.ToString),
                new EventOnPropertyParse(EntityBoolean.Parse));
            DefinedProperties.AddProperty("Border Color",
                new EntityColor<FramePanel>(BaseObject_Set_BorderColor, BaseObject_Get_BorderColor));
            DefinedProperties.AddProperty("Border size",
                new EntityInteger<FramePanel>(BaseObject_Set_Bordersize, BaseObject_Get_Bordersize));
        }

        public FramePanel(BasicGuiManager engineCore)
            : this(engineCore, false, "")
        {
        }

        public FramePanel(BasicGuiManager engineCore, bool isPart)
            : this(engineCore, isPart, "")
        {
        }

        public FramePanel(BasicGuiManager engineCore, bool isPart, string skin)
            : base(engineCore, isPart)
        {
            // Starting border colour and a GlobalBorderSize square. Render replaces the position
            // and size before each draw.
            Color border = new Color(155, 166, 185, 222);
            FramePart = new Panel(engineCore, true);
            FramePart.X = 0;
            FramePart.Y = 0;
            FramePart.Width = GlobalBorderSize;
            FramePart.Height = GlobalBorderSize;
            FramePart.BackgroundColor = border;


            m_contentPanel = new Panel(engineCore, true);
            m_contentPanel.BackgroundColor = Color.Transparent;
            // With sizes in percent, 100 by 100 makes the content panel fill the frame.
            m_contentPanel.DimensionInProcent = true;
            m_contentPanel.Width = 100;
            m_contentPanel.Height = 100;
        }

        /// <summary>
        /// The value is unboxed in setBorder, so anything other than a bool throws
        /// InvalidCastException.
        /// </summary>
        private static void BaseObject_Set_Boarder(BaseObject obj, object value)
        {
            ((FramePanel)obj).setBorder(ref value);
        }

        private static object BaseObject_Get_Boarder(BaseObject obj)
        {
            return ((FramePanel)obj).getBorder();
        }

        private static void BaseObject_Set_BorderColor(BaseObject obj, Color value)
        {
            ((FramePanel)obj).setBorderColor(value);
        }

        private static Color BaseObject_Get_BorderColor(BaseObject obj)
        {
            return ((FramePanel)obj).getBorderColor();
        }

        private static void BaseObject_Set_Bordersize(FramePanel obj, int value)
        {
            obj.setBorderSize(value);
        }

        private static int BaseObject_Get_Bordersize(FramePanel obj)
        {
            return obj.getBorderSize();
        }

        /// <summary>
        /// Both child panels were created by this panel, so they are removed before the base
        /// removal runs.
        /// </summary>
        public override void OnRemoving()
        {
            FramePart.Remove();
            m_contentPanel.Remove();
            base.OnRemoving();
        }

        public override void LoadEntityProperties()
        {
            base.LoadEntityProperties();
            // This runs after the base load, so the border is enabled once loading ends.
            m_borderEnabled = true;
        }

        private void setBorder(ref object callbackData)
        {
            m_borderEnabled = (bool)callbackData;
        }

        private object getBorder()
        {
            return m_borderEnabled;
        }

        private void setBorderColor(Color callbackData)
        {
            // FramePart's colour is set too, because the getter reads the colour from FramePart.
            m_borderColor = callbackData;
            SetBorderColor(m_borderColor);
        }

        private Color getBorderColor()
        {
            // The border's own colour, which SetBorderColor and SetColor also change.
            return GetBorderColor();
        }

        private void setBorderSize(int callbackData)
        {
            BorderSize = callbackData;
        }

        private int getBorderSize()
        {
            return BorderSize;
        }



        public void SetBorderColor(Color color)
        {
            FramePart.BackgroundColor = color;
        }

        private Color GetBorderColor()
        {
            return FramePart.BackgroundColor;
        }

        public Panel GetContentPanel()
        {
            return m_contentPanel;
        }

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            // An invisible panel returns before BorderSize is resolved and before anything is
            // drawn.
            if (!Visible)
                return;
            if (m_borderEnabled)
            {
                if (BorderSize == -1)
                {
                    BorderSize = GlobalBorderSize;
                }
            }
            // The base panel is drawn first, so the four strips are painted over its edges.
            base.Render(canvas, parent);
            if (m_borderEnabled)
            {
                // Hit testing on the strips follows the panel's own Intersectable setting.
                FramePart.Intersectable = Intersectable;
                FramePart.X = ActualX;
                FramePart.Y = ActualY;
                FramePart.Width = ActualWidth;
                FramePart.Height = BorderSize;
                FramePart.Render(canvas, parent);

                // Right strip: with ActualX 10, ActualWidth 100 and BorderSize 2, it starts at X
                // 108 and is 2 wide, ending at the panel's right edge.
                FramePart.X = ActualX + ActualWidth - BorderSize;
                FramePart.Y = ActualY;
                FramePart.Width = BorderSize;
                FramePart.Height = RealHeight;
                FramePart.Render(canvas, parent);

                FramePart.X = ActualX;
                // Bottom strip: ActualY 20 with ActualHeight 50 and size 2 puts it at Y 68.
                FramePart.Y = ActualY + ActualHeight - BorderSize;
                FramePart.Width = ActualWidth;
                FramePart.Height = BorderSize;
                FramePart.Render(canvas, parent);

                // Left strip. Its corners overlap the top and bottom strips.
                FramePart.X = ActualX;
                FramePart.Y = ActualY;
                FramePart.Width = BorderSize;
                FramePart.Height = ActualHeight;
                FramePart.Render(canvas, parent);
            }
        }

        public void SetColor(Color color)
        {
            // Adds 9 to each colour channel and keeps alpha. For example, (A, 100, 120, 140)
            // becomes (A, 109, 129, 149).
            Color newColor = new Color((int)color.A,
                color.R + 0x09,
                color.G + 0x09,
                color.B + 0x09);
            FramePart.BackgroundColor = newColor;
        }
    }
}
