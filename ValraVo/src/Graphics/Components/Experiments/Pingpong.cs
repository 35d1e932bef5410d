/*
 * Counts presses of a player-one input and draws that count as the end height of a line. On the
 * press after the count reaches 10, it fires the OnPlayer1Win output event and resets the count. A
 * static constructor registers the Player1Up input and OnPlayer1Win output. The full-size child
 * texture panel is cleared and redrawn on every Render.
 */
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;
using SharpDepend;
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.Components.Experiments
{
    public class Pingpong : Panel
    {
        #region Properties
        private TexturePanel drawArea;
        /// <summary>
        /// Counts up from 0 to 10. It is used both as the win counter and as the line's end Y
        /// value.
        /// </summary>
        private int pos = 0;
        #endregion
        #region Initializing - Constructors
        /// <summary>
        /// A basic pixel element.
        /// </summary>
        /// <param name="engineCore">The LyaEngine object.</param>
        public Pingpong(BasicGuiManager engineCore)
            : this(engineCore, false)
        {
        }

        /// <summary>
        /// A basic pixel element.
        /// </summary>
        /// <param name="engineCore">The LyaEngine object.</param>
        /// <param name="isPart">Should this object be a child element (acts as an transparent lookup for this parent object).</param>
        public Pingpong(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart)
        {
            this.BackgroundColor = Color.Transparent;
            this.drawArea = new TexturePanel(engineCore, true);
            this.drawArea.DimensionInProcent = true;
            this.drawArea.Width = 100;
            this.drawArea.Height = 100;
            AddPart(drawArea);
        }
        #endregion

        public override void LoadEvents()
        {
            base.LoadEvents();
        }

        public void Player1Up()
        {
            // The check comes before the increment, so the win fires on the eleventh call from 0,
            // when pos is already 10.
            if (pos == 10)
            {
                Trigger("OnPlayer1Win");
                pos = 0;
                return;
            }
            pos++;
        }

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            // Cleared first so that only the line for the current pos shows, not lines left from
            // earlier frames.
            this.drawArea.Clear();

            this.drawArea.DrawLine(0, 0, 100, pos, Color.White);

            base.Render(canvas, parent);
        }

        static Pingpong()
        {
            // The input and output names given here are the strings that Player1Up and Trigger
            // rely on, so they must match exactly.
            DefinedEvents.AddEventInput(typeof(Pingpong), "Player1Up", BaseObject_Event_Player1Up);
            DefinedEvents.AddEventOutput(typeof(Pingpong), "OnPlayer1Win");
        }

        static void BaseObject_Event_Player1Up(BaseObject obj)
        {
            ((Pingpong)obj).Player1Up();
        }
    }
}
