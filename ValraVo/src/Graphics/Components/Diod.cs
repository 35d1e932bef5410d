using SharpDepend;
using SharpDepend.Datatypes;
using ValraVo.Graphics;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.Components
{

    /// <summary>
    /// Create Panel that shines when diod on, reproduce realistic, helps with debugging.
    /// </summary>
    public class Diod : Panel
    {
        private bool m_status = false;

        /// <summary>
        /// Create Panel that shines when diod on, reproduce realistic, helps with debugging.
        /// </summary>
        public Diod(BasicGuiManager engineCore) : this(engineCore, false)
        {
        }

        /// <summary>
        /// Create Panel that shines when diod on, reproduce realistic, helps with debugging.
        /// </summary>
        public Diod(BasicGuiManager engineCore, bool isPart) : base(engineCore, isPart)
        {
            Width = 24f;
            Height = 24f;
            init();
        }

        public void init()
        {
            // Circle texture makes the square panel draw as a round light. White is a neutral
            // start colour: until Set is called, neither the on nor the off colour shows, though
            // Get reports false.
            Texture = Factory.TextureCircle;
            BackgroundColor = SharpDepend.Datatypes.Color.White;
        }

        public void Set(bool set)
        {
            if ((m_status = set) == true)
            {
                BackgroundColor = SharpDepend.Datatypes.Color.LightBlue;
            }
            else
            {
                BackgroundColor = SharpDepend.Datatypes.Color.Black;
            }
        }

        public bool Get()
        {
            return m_status;
        }
    }
}
