using SharpDepend;
using SharpDepend.Datatypes;
using Color = SharpDepend.Datatypes.Color;
using ValraVo.Graphics.GUI;
using ValraVo.Graphics.EntityProperties;

namespace ValraVo.Graphics.Components
{
    /// <summary>
    /// Create a panel which is like a floater, allows to define if the floater if locked to width or height.
    /// Usefull for creating panels like a pause button for example if you want a clean button, because buttons
    /// resizes based on objects resize, so if for example the viewport is not square, the button will not be
    /// square then.
    /// </summary>
    public class FloatingPanel : Panel
    {
        /// <summary>
        /// Create a panel which is like a floater, allows to define if the floater if locked to width or height.
        /// Usefull for creating panels like a pause button for example if you want a clean button, because buttons
        /// resizes based on objects resize, so if for example the viewport is not square, the button will not be
        /// square then.
        /// </summary>
        public FloatingPanel(BasicGuiManager engineCore) : this(engineCore, false)
        {
        }

        /// <summary>
        /// Create a panel which is like a floater, allows to define if the floater if locked to width or height.
        /// Usefull for creating panels like a pause button for example if you want a clean button, because buttons
        /// resizes based on objects resize, so if for example the viewport is not square, the button will not be
        /// square then.
        /// </summary>
        public FloatingPanel(BasicGuiManager engineCore, bool isPart) : base(engineCore, isPart)
        {
            BackgroundColor = Color.Transparent;
            floater = new Panel(engineCore, true);
            // Absolute units, so UpdateFloater can size it directly from ActualWidth and
            // ActualHeight.
            floater.DimensionInProcent = false;
            floater.Height = this.ActualHeight;
            floater.Width = this.ActualWidth;
            floater.BackgroundColor = Color.Transparent;
            // This must be base.AddPart, because this class's AddPart forwards to floater and
            // would add floater to itself.
            base.AddPart(floater);
        }

        static FloatingPanel()
        {
            // Texture and background colour are registered to act on floater, not on the outer
            // panel, which stays transparent.
            DefinedProperties.AddProperty(typeof(FloatingPanel), PropertyTexture, new EventOnPropertySet(FloatingPanel_Set_Texture), new EventOnPropertyGet(FloatingPanel_Get_Texture), new EventOnPropertyToString(EntityFile.ToString), new EventOnPropertyParse(EntityFile.Parse));
            DefinedProperties.AddProperty(PropertyBgColor, new EntityColor<FloatingPanel>(FloatingPanel_Set_Color, FloatingPanel_Get_Color));
            DefinedProperties.AddProperty(typeof(FloatingPanel), "Lock to width", new EventOnPropertySet(FloatingPanel_Set_LockedWidth), new EventOnPropertyGet(FloatingPanel_Get_LockedWidth), new EventOnPropertyToString(EntityBoolean.ToString), new EventOnPropertyParse(EntityBoolean.Parse));
            DefinedProperties.AddProperty(typeof(FloatingPanel), "Lock to height", new EventOnPropertySet(FloatingPanel_Set_LockedHeight), new EventOnPropertyGet(FloatingPanel_Get_LockedHeight), new EventOnPropertyToString(EntityBoolean.ToString), new EventOnPropertyParse(EntityBoolean.Parse));
        }

        private static void FloatingPanel_Set_Texture(BaseObject obj, object value)
        {
            string filename = (string)value;
            // "NULL" is the text GetTexture returns when no texture is set. Mapping it back to
            // null keeps the round trip, so a saved "no texture" restores the white texture.
            if (filename == "NULL")
                filename = null;
            ((FloatingPanel)obj).SetTexture(filename);
        }

        private static object FloatingPanel_Get_Texture(BaseObject obj)
        {
            return ((FloatingPanel)obj).GetTexture();
        }

        private static void FloatingPanel_Set_Color(BaseObject obj, Color value)
        {
            ((FloatingPanel)obj).setFloaterColor(value);
        }

        private static Color FloatingPanel_Get_Color(BaseObject obj)
        {
            return ((FloatingPanel)obj).getFloaterColor();
        }

        private static void FloatingPanel_Set_LockedWidth(BaseObject obj, object value)
        {
            ((FloatingPanel)obj).setLockedWidth((bool)value);
        }

        private static object FloatingPanel_Get_LockedWidth(BaseObject obj)
        {
            return ((FloatingPanel)obj).getLockedWidth();
        }

        private static void FloatingPanel_Set_LockedHeight(BaseObject obj, object value)
        {
            ((FloatingPanel)obj).setLockedHeight((bool)value);
        }

        private static object FloatingPanel_Get_LockedHeight(BaseObject obj)
        {
            return ((FloatingPanel)obj).getLockedHeight();
        }

        private Panel floater;
        private string TextureFilename = null;
        private bool m_lockedWidth = false;
        private bool m_lockedHeight = false;

        public void SetTexture(string callbackData)
        {
            try
            {
                TextureFilename = callbackData;
                // A null filename resets floater to Factory.TextureWhite instead of loading a
                // file. Load errors are logged, not rethrown.
                if (TextureFilename != null)
                    initTextures();
                else
                    floater.Texture = Factory.TextureWhite;
            }
            catch (System.Exception ex)
            {
                Log.Error(this, "Couldn't set texture. " + ex.Message);
            }
        }

        public string GetTexture()
        {
            if (TextureFilename == null)
                return "NULL";
            return TextureFilename;
        }

        public RTexture FloaterTexture
        {
            get
            {
                return floater.Texture;
            }
            set
            {
                floater.Texture = value;
            }
        }

        public void setFloaterColor(Color color)
        {
            floater.BackgroundColor = color;
        }

        public Color getFloaterColor()
        {
            return floater.BackgroundColor;
        }

        public void setLockedWidth(bool callbackData)
        {
            // The lock flags are exclusive: setting one true clears the other. The warning is
            // logged on every true, even when the other flag was already false; setting false
            // leaves the other flag unchanged.
            m_lockedWidth = callbackData;
            if (callbackData == true)
            {
                Log.Warning(this, "Locked width was set to true after locked height of floating panel. (ignore when setting properties)");
                m_lockedHeight = false;
            }
        }

        private bool getLockedWidth()
        {
            return m_lockedWidth;
        }

        public void setLockedHeight(bool callbackData)
        {
            m_lockedHeight = callbackData;
            if (callbackData == true)
            {
                Log.Warning(this, "Locked height was set to true after locked width of floating panel. (ignore when setting properties)");
                m_lockedWidth = false;
            }
        }

        private bool getLockedHeight()
        {
            return m_lockedHeight;
        }

        /// <summary>
        /// Components and parts are redirected into floater, so children are laid out inside the
        /// square area rather than across the full panel.
        /// </summary>
        public override void AddComponent(BaseObject component)
        {
            floater.AddComponent(component);
        }

        public override void RemoveComponent(BaseObject component)
        {
            floater.RemoveComponent(component);
        }

        public override GlobalLockedList<BaseObject> GetComponents()
        {
            return floater.GetComponents();
        }

        public override void AddPart(BaseObject component)
        {
            floater.AddPart(component);
        }

        public override void RemovePart(BaseObject component)
        {
            floater.RemovePart(component);
        }

        public override GlobalLockedList<BaseObject> GetParts()
        {
            return floater.GetParts();
        }

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            // Recomputed every frame before drawing, so the floater follows size changes without a
            // resize handler.
            UpdateFloater();

            base.Render(canvas, parent);
        }

        private void initTextures()
        {
            ((Panel)floater).SetTexture(TextureFilename);
        }

        private void UpdateFloater()
        {
            // Each branch below offsets only one axis, so both axes are reset first.
            floater.X = 0f;
            floater.Y = 0f;
            if (m_lockedWidth)
            {
                // The side follows the height and is centred across the width. Example: 200 wide
                // and 100 high gives a 100 square at X 50. If the panel is taller than it is wide,
                // X turns negative and the floater overflows the sides.
                floater.Height = this.ActualHeight;
                floater.Width = this.ActualHeight;
                floater.X = this.ActualWidth / 2f - floater.Width / 2f;
            }
                
            else if (m_lockedHeight)
            {
                // The side follows the width and is centred vertically. Example: 100 wide and 300
                // high gives a 100 square at Y 100.
                floater.Height = this.ActualWidth;
                floater.Width = this.ActualWidth;
                floater.Y = this.ActualHeight / 2f - floater.Height / 2f;
            }
            else
            {
                // Fits the shorter side. Example: 300 by 120 gives a 120 square at X 90. Equal
                // sides take the second branch with both offsets 0.
                if (ActualHeight < ActualWidth)
                {
                    floater.Height = ActualHeight;
                    floater.Width = ActualHeight;
                    floater.X = ActualWidth / 2 - floater.Width / 2f;
                }
                else if(ActualHeight >= ActualWidth)
                {
                    floater.Height = this.ActualWidth;
                    floater.Width = this.ActualWidth;
                    floater.Y = this.ActualHeight / 2f - floater.Height / 2f;
                }
            }
        }
    }
}
