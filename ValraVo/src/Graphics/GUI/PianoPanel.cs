/*
 * Builds an on-screen piano from ten octave panels placed side by side inside a pinch panel that
 * can be dragged sideways. Notes numbered from zero are mapped to an octave and a key by dividing
 * by 12. Press and release events from every octave are raised again as this panel's own events.
 * Extra panels can be attached to individual note buttons, and a dictionary records which panels
 * belong to which note so they can be checked and removed later.
 */
using System.Collections.Generic;
using SharpDepend.Datatypes;
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.GUI
{
    public class PianoPanel : Panel
    {
        public List<PianoOctave> Octaves { get; private set; }
        public event EventOnNotePressed OnNotePressed;
        public event EventOnNoteReleased OnNoteReleased;
        public PianoPanel(BasicGuiManager gui, bool isPart)
            : base(gui, isPart)
        {
            this.BackgroundColor = Color.Transparent;

            // The pinch panel fills this panel, at 100 by 100 in percent units, keeps a fixed size
            // and can be dragged only along X, so the octaves inside scroll sideways.
            m_pinch = new PinchPanel(gui, true);
            m_pinch.DimensionInProcent = true;
            m_pinch.Width = 100;
            m_pinch.Height = 100;
            m_pinch.LockHeight = true;
            m_pinch.LockWidth = true;
            m_pinch.MovableX = true;
            m_pinch.MovableY = false;
            m_pinch.BackgroundColor = Color.Transparent;
            m_pinch.SetAreaBackgroundColor(Color.Transparent);
            m_pinch.Movable = true;
            m_pinch.SetBeginPinchSensitive(8);

            this.AddPart(m_pinch);

            this.Octaves = new List<PianoOctave>(10);

            m_pressedNote = new Dictionary<int, int>(10);

            // Octave i starts at i*10 with a width of 10, so the ten octaves tile 0 to 100 of the
            // pinch panel's width; octave 3, for example, spans 30 to 40.
            for (int i = 0; i < 10; i++)
                InsertOctave(i, 0 + (i * 10), 10);
        }


        public void SetView(double x, double width)
        {
            m_pinch.AreaX = x;
            m_pinch.AreaWidth = width;
        }

        /// <summary>
        /// Octaves are added to the pinch panel, not to this panel, so they move with it when it is
        /// scrolled.
        /// </summary>
        private void InsertOctave(int octave, float x, float width)
        {
            PianoOctave panel = new PianoOctave(this.EngineCore, true, octave);

            panel.OnNotePressed += octavePanel_OnNotePressed;
            panel.OnNoteReleased += octavePanel_OnNoteReleased;
            panel.DimensionInProcent = true;
            panel.Width = OCTAVE_WIDTH;
            panel.Height = 80;
            panel.Y = 0;
            panel.X = x;

            panel.Width = width;

            this.Octaves.Add(panel);
            m_pinch.AddComponent(panel);
        }

        private void octavePanel_OnNotePressed(int note, int velocity)
        {
            if (OnNotePressed != null)
                OnNotePressed.Invoke(note, velocity);
        }

        private void octavePanel_OnNoteReleased(int note)
        {
            if (OnNoteReleased != null)
                OnNoteReleased.Invoke(note);
        }

        /// <summary>
        /// Note 61 gives octave 5 and key 1. There is no range check here: with ten octaves, a note
        /// outside 0 to 119 makes the list index throw.
        /// </summary>
        public Button GetNotePanel(int note)
        {
            int octave = note / 12;
            int numNote = note % 12;

            return this.Octaves[octave].GetNotePanel(numNote);
        }

        public void SetNoteColor(Color color, int note)
        {

            int octave = note / 12;
            int numNote = note % 12;

            this.Octaves[octave].GetNotePanel(numNote).SetButtonColor(color);

        }

        private System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Panel>> m_mappedPanelToNotes = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Panel>>();

        /// <summary>
        /// Attaches the panel as a child of the note's button and records the mapping; attaching
        /// the same panel to the same note twice throws.
        /// </summary>
        public void AddComponentToNote(Panel panel, int note)
        {
            if (m_mappedPanelToNotes.ContainsKey(note) == false)
                m_mappedPanelToNotes.Add(note, new List<Panel>());

            if (m_mappedPanelToNotes[note].Contains(panel) == false)
            {
                m_mappedPanelToNotes[note].Add(panel);

                int octave = note / 12;
                int numNote = note % 12;

                this.Octaves[octave].GetNotePanel(numNote).AddComponent(panel);
            }
            else
                throw new System.Exception("This panel '" + panel.Name + "' has already been mappen.");
        }

        public bool IsPanelAddedNote(Panel panel, int note)
        {
            if (m_mappedPanelToNotes.ContainsKey(note) && m_mappedPanelToNotes[note].Contains(panel))
                return true;
            return false;
        }

        /// <summary>
        /// Throws when the note has no mappings or the panel is not mapped to it. The note's entry
        /// is dropped once its last panel is removed, and the panel is detached from its parent.
        /// </summary>
        public void RemovePanelFromNote(Panel panel, int note)
        {
            if (m_mappedPanelToNotes.ContainsKey(note))
            {
                if (m_mappedPanelToNotes[note].Contains(panel))
                {
                    // Remove the panel from the mapping
                    m_mappedPanelToNotes[note].Remove(panel);

                    // If there is more panels mapped to this note keep it, else remove the mapping
                    if (m_mappedPanelToNotes[note].Count == 0)
                        m_mappedPanelToNotes.Remove(note);

                    // Remove the panel
                    int octave = note / 12;
                    int numNote = note % 12;

                    this.Octaves[octave].GetNotePanel(numNote);

                    panel.Detach();
                }
                else
                    throw new System.Exception("This panel '" + panel.Name + "' is not mapped.");
            }
            else
                throw new System.Exception("This note '" + note + "' is not mapped.");
        }

        private Dictionary<int, int> m_pressedNote;
        private PinchPanel m_pinch;

        private const float OCTAVE_WIDTH = 50;
        private bool m_firstRender = true;
        private const float SCREEN_HALF = 50;

        /// <summary>
        /// On the first render only, the pinch area gets a fixed width and offset; on every render,
        /// its height follows this panel's actual height.
        /// </summary>
        public override void AfterRender(SharpDepend.IGraphicsDevice canvas, Parent parent)
        {
            base.AfterRender(canvas, parent);

            if (m_firstRender)
            {
                m_firstRender = false;
                m_pinch.AreaWidth = 8000;
                m_pinch.AreaX = -4340;
            }

            m_pinch.AreaHeight = this.ActualHeight;
        }

        public void PressNote(int note)
        {
            int octave = note / 12;
            int numNote = note % 12;
            // Octaves past the end of the list are ignored here, unlike in GetNotePanel and
            // SetNoteColor.
            if (octave < this.Octaves.Count)
            {
                this.Octaves[octave].PressNote(numNote);
                this.Octaves[octave].UnpressNote(numNote);
            }
        }

        public void UnpressNote(int note)
        {
            int octave = note / 12;
            int numNote = note % 12;

            if (octave < this.Octaves.Count)
                this.Octaves[octave].UnpressNote(numNote);
        }

        /// <summary>
        /// Releases all 12 keys in every octave.
        /// </summary>
        public void UnpressAllNotes()
        {
            for (int octave = 0; octave < this.Octaves.Count; octave++)
                for (int num = 0; num < 12; num++)
                    this.Octaves[octave].UnpressNote(num);
        }

        /// <summary>
        /// Locking stops the pinch panel from being dragged, which freezes the visible range of
        /// keys.
        /// </summary>
        public void SetLocked(bool locked)
        {
            this.m_pinch.Movable = !locked;
        }
    }
}
