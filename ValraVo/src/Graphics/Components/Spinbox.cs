/*
 * Shows a vertical drum of ten digit panels that the user drags up or down, with fling momentum
 * and snapping, and reports the digit at rest. Mouse handlers on a transparent overlay only record
 * drag distance into m_position and m_swipe. uppdate runs on every Render: it lays the panels out
 * from m_position, decays the swipe, eases toward the nearest multiple of 100, and derives the
 * digit. The Value setter writes the same position fields directly.
 */
using SharpDepend.Datatypes;
using System.Collections.Generic;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.Components
{
    public class Spinbox : Panel
    {
        public event EventOnSpinboxValueChanged OnSpinboxValueChanged;

        /// <summary>
        /// Base of m_position. Keeping positions far below zero makes % 100 yield remainders in
        /// (-100, 0], which the snapping branches in uppdate rely on.
        /// </summary>
        private const float OFFSET_FAR_AWAY = -100100;

        private string m_spinTextureFilenam;

        private Panel m_overlay;
        private List<Panel> m_spinPanels = new List<Panel>();

        private bool m_mouseDown = false;
        private double m_mouseStart_y;

        private double m_position = OFFSET_FAR_AWAY;
        private double m_lastPosition;
        private double m_swipe = 0;
        private double m_ajust = 0;
        private double m_positionBeforeAjust = 0;

        private double m_anim = 0;

        private int m_lastValue = 0;
        public int Value
        {
            get { return m_lastValue; }
            // Places the drum exactly on the digit: value 3 gives -100100 + 300 = -99800. It also
            // stores m_lastValue, so the next uppdate sees no change and raises no event.
            set { m_swipe = 0; m_positionBeforeAjust = 0; m_anim = 0; m_position = 100 * value + (OFFSET_FAR_AWAY); m_lastPosition = m_position; m_lastValue = value; }
        }

        public Spinbox(BasicGuiManager engineCore)
            : base(engineCore)
        {
            BackgroundColor = Color.Transparent;

            m_overlay = new Panel(engineCore, true);
            m_overlay.BackgroundColor = Color.Transparent;
            m_overlay.DimensionInProcent = true;
            m_overlay.Width = 100;
            m_overlay.Height = 100;
            m_overlay.Events.OnMousePressing += m_overlay_OnMousePressing;
            m_overlay.Events.OnMouseMoving += m_overlay_OnMouseMoving;
            m_overlay.Events.OnMouseUnpressing += m_overlay_OnMouseUnpressing;
            m_overlay.Touchable = true;
            AddPart(m_overlay);

            // One panel per digit, each holding a black child textured from Factory.TextureChars
            // entries 48 to 57; their order fixes which digit each position shows.
            for (int n = 0; n < 10; n++)
            {
                Panel m_spinPanel = new Panel(engineCore, true);
                m_spinPanel.BackgroundColor = Color.White;
                m_spinPanel.DimensionInProcent = true;
                m_spinPanel.Width = 100;
                m_spinPanel.Height = 100;
                m_spinPanels.Add(m_spinPanel);
                AddPart(m_spinPanel);

                Panel m_spin = new Panel(engineCore, true);
                m_spin.DimensionInProcent = true;
                m_spin.BackgroundColor = Color.Black;
                m_spin.X = 0;
                m_spin.Y = 0;
                m_spin.Width = 100;
                m_spin.Height = 100;
                m_spin.Texture = Factory.TextureChars[48 + n];
                m_spinPanel.AddPart(m_spin);                
            }
        }

        void m_overlay_OnMousePressing(object sender, double x, double y, int id)
        {
            m_mouseDown = true;
            m_mouseStart_y = y;
        }

        void m_overlay_OnMouseMoving(object sender, double x, double y, int id)
        {
            if (m_mouseDown)
            {
                m_lastPosition = m_position;
                // Dragging upward (y shrinking) increases m_position, and the per-move delta kept
                // in m_swipe becomes the fling speed after release.
                m_position += m_mouseStart_y - y;
                m_swipe = m_position - m_lastPosition;
                m_mouseStart_y = y;
            }
        }

        void m_overlay_OnMouseUnpressing(object sender, double x, double y, int id)
        {
            if (m_mouseDown)
            {
                m_mouseDown = false;
            }
        }

        public void uppdate()
        {
            List<BaseObject> temp = this.Parts;

            // Starts at 1 to skip the overlay, the first part added. The fields set at the end of
            // the loop get the same values on every pass.
            for (int n = 1; n < temp.Count; n++)
            {
                BaseObject m = temp[n];
                m.Y = 100 * (n - 1) - m_position;

                float height = 100 * (temp.Count - 1);
                // Wraps each panel into a band of 100 * (Count - 1) units. With 11 parts and
                // m_position -100100, the first digit panel gets 100100 % 1000 - 100 = 0.
                m.Y = m.Y % height - 100;

                m_ajust = m_position % 100;
                m_positionBeforeAjust = m_position;
                m_anim = 0;
            }

            if (!m_mouseDown)
            {
                // Fling decay: a swipe of 10 falls to 9.5 and moves the drum 9.5 units this frame.
                m_swipe *= 0.95f;
                m_position += m_swipe;
            }

            if (!m_mouseDown)
            {
                // Below 1 unit per frame, the drum moves a tenth of the way to the nearest
                // multiple of 100 each frame. With m_ajust -30 the position rises by 3; with -70
                // it falls by 3 toward the next digit.
                if (m_swipe > -1 && m_swipe < 1 && m_anim < 1)
                {
                    m_swipe = 0;
                    m_anim -= 0.05f * 2;

                    if (m_ajust >= -50)
                    {
                        m_position = m_positionBeforeAjust + (m_ajust) * m_anim;
                    }
                    else if (m_ajust < -50)
                    {
                        m_position = m_positionBeforeAjust - (-m_ajust - 100) * m_anim;
                    }
                }
                else if (m_anim >= 1)
                {
                    m_anim = 0;
                    m_position = m_positionBeforeAjust + m_ajust; 
                }                       
            }

            // Rounds the offset-relative position to the nearest hundred, e.g. (250 + 50) / 100 =
            // 3. C# % can return a negative digit, so the loop below wraps it into 0 to 9.
            int value = ((int)(m_position-OFFSET_FAR_AWAY)+50)/100 % 10;
            if (value < 0)
            {
                while (value < 0)
                    value += 10;
            }
            // Fires only when the digit changes, not on every frame of motion.
            if (m_lastValue != value)
            {
                if (OnSpinboxValueChanged != null)
                    OnSpinboxValueChanged(this, value);
                m_lastValue = value;
            }

            m_lastPosition = m_position;
        }

        public override void Render(SharpDepend.IGraphicsDevice canvas, Parent parent)
        {
            // Motion advances once per render, so its speed depends on frame rate.
            uppdate();
            base.Render(canvas, parent);
        }

        public override void LoadEvents()
        {
            base.LoadEvents();
        }

        private void setSpinTexture(ref object callbackData)
        {
            m_spinTextureFilenam = (string)callbackData;
            // The texture goes on the digit backgrounds, not the digit children, and the filename
            // is kept for the property getter.
            RTexture t = base.EngineCore.FileManager.LoadTexture2(m_spinTextureFilenam);
            for (int n = 0; n < m_spinPanels.Count; n++)
            {
                m_spinPanels[n].Texture = t;
            }
        }
        private object getSpinTexture()
        {
            return m_spinTextureFilenam;
        }

        public void SetSpinBackgroundColor(Color color)
        {
            for (int n = 0; n < m_spinPanels.Count; n++)
            {
                m_spinPanels[n].SetBackgroundColor(color);                
            }
        }
        public Color GetSpinBackgroundColor()
        {
            // SetSpinBackgroundColor gives every panel the same color, so the first stands for
            // all.
            return m_spinPanels[0].GetBackgroundColor();
        }

        static Spinbox()
        {
            DefinedProperties.AddProperty(typeof(Spinbox), "Spin Texture", BaseObject_Set_SpinTexture, BaseObject_Get_SpinTexture, ValraVo.Graphics.EntityProperties.EntityFile.ToString, ValraVo.Graphics.EntityProperties.EntityFile.Parse);
        }

        static void BaseObject_Set_SpinTexture(BaseObject obj, object value)
        {
            ((Spinbox)obj).setSpinTexture(ref value);
        }

        static object BaseObject_Get_SpinTexture(BaseObject obj)
        {
            return ((Spinbox)obj).getSpinTexture();
        }
   }
}
