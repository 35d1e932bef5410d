/*
 * Builds a one-octave piano keyboard from an embedded UI design text, then gathers its twelve key
 * buttons into a semitone-ordered array. Each key is tagged with an absolute note number, and its
 * mouse press and release handlers raise OnNotePressed and OnNoteReleased with that number. Render
 * draws the base panel first, then black separator lines between the white keys. PressNote and
 * UnpressNote let outside code show a key as held, using the key's index within the octave rather
 * than its absolute number.
 */
using System.Collections.Generic;

using ValraVo.Graphics.Components;

using SharpDepend;
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.GUI
{
    /// <summary>
    /// Fills its parent by percentage and carries one loaded octave panel as its only direct part.
    /// A C label is attached to the first key.
    /// </summary>
    public class PianoOctave : ValraVo.Graphics.Components.Panel
    {
        // A small panel used for getting an octave rendered
        private static ValraVo.Graphics.Components.Panel pianoOctavePanel;

        /// <summary>
        /// Number of octave starting from zero
        /// </summary>
        private int m_octaveNumber;

        /// <summary>
        /// Indexed by semitone from C: 0 is C, 1 is C#, and so on up to 11, which is B. Even
        /// indices except 6 and 10 are white keys.
        /// </summary>
        private ValraVo.Graphics.Components.Button[] m_notes
            = new ValraVo.Graphics.Components.Button[12];

        /// <summary>
        /// Holds only the seven white keys, in left-to-right order C D E F G A B. Render uses it to
        /// place the separator lines.
        /// </summary>
        private System.Collections.Generic.List<ValraVo.Graphics.Components.Panel> mPanels
            = new System.Collections.Generic.List<ValraVo.Graphics.Components.Panel>();

        /// <summary>
        /// Raised with the pressed key's absolute note number and a fixed 127.
        /// </summary>
        public event EventOnNotePressed OnNotePressed;

        /// <summary>
        /// Raised with the released key's absolute note number.
        /// </summary>
        public event EventOnNoteReleased OnNoteReleased;

        /// <summary>
        /// Builds a standalone panel (isPart false) for octave 4, so the keys carry tags 48 through
        /// 59.
        /// </summary>
        public PianoOctave(BasicGuiManager gui)
            : this(gui, false, 4)
        {
        }

        public PianoOctave(BasicGuiManager gui, bool isPart, int octaveNumber)
            : base(gui, isPart)
        {
            // Width and Height are percentages of the parent, so the octave always fills it.
            this.DimensionInProcent = true;
            this.Width = 100;
            this.Height = 100;

            // Stored before the key loop below, because each key's Tag is computed from it.
            m_octaveNumber = octaveNumber;

            #region Initial stuff

            this.BackgroundColor = Color.Transparent;


            // Setup the piano
            // Panel for notes
            ValraVo.Graphics.Components.Panel panelNotes

                = InitOctave(gui);

            // The loaded panel is added as a part before the lookups, and FindPart then searches
            // it by each key's TagName from the design text.
            this.AddPart(panelNotes);

            // White keys
            m_notes[0] = (Button)panelNotes.FindPart(PropertyTagName, "C");
            // The indices follow semitone order rather than lookup order, so white keys fill the
            // even slots and skip 6 and 10, where F# and A# go.
            m_notes[2] = (Button)panelNotes.FindPart(PropertyTagName, "D");
            m_notes[4] = (Button)panelNotes.FindPart(PropertyTagName, "E");
            m_notes[5] = (Button)panelNotes.FindPart(PropertyTagName, "F");
            m_notes[7] = (Button)panelNotes.FindPart(PropertyTagName, "G");
            m_notes[9] = (Button)panelNotes.FindPart(PropertyTagName, "A");
            m_notes[11] = (Button)panelNotes.FindPart(PropertyTagName, "B");

            // Black keys take the remaining indices 1, 3, 6, 8 and 10, which completes all twelve
            // slots before the loop reads them.
            m_notes[1] = (Button)panelNotes.FindPart(PropertyTagName, "C#");
            m_notes[3] = (Button)panelNotes.FindPart(PropertyTagName, "D#");
            m_notes[6] = (Button)panelNotes.FindPart(PropertyTagName, "F#");
            m_notes[8] = (Button)panelNotes.FindPart(PropertyTagName, "G#");
            m_notes[10] = (Button)panelNotes.FindPart(PropertyTagName, "A#");

            // Only white keys go into this list, in visual order. Render's index checks depend on
            // this exact order.
            mPanels.Add(m_notes[0]);
            mPanels.Add(m_notes[2]);
            mPanels.Add(m_notes[4]);
            mPanels.Add(m_notes[5]);
            mPanels.Add(m_notes[7]);
            mPanels.Add(m_notes[9]);
            mPanels.Add(m_notes[11]);

            // Initialize the notes
            for (int i = 0; i < m_notes.Length; i++)
            {
                // Every slot is filled by this point, since the twelve lookups above cover indices
                // 0 to 11.
                Button button = m_notes[i];

                button.setOverlayTexture("NULL");

                // The absolute note number is 12 times the octave plus the semitone. For example,
                // in octave 4, C# (i = 1) gets 49 and B (i = 11) gets 59. The mouse handlers read
                // this value back from Tag.
                button.Tag = 12 * m_octaveNumber + i;

                // Both handlers are shared by all twelve keys and tell them apart only by the
                // sender's Tag.
                button.Events.OnMousePressing
                    += new ValraVo.Graphics.Components.EventOnMouseAction(this.PianoOctave_OnMousePressing);
                button.Events.OnMouseUnpressing
                    += new ValraVo.Graphics.Components.EventOnMouseAction(this.PianoOctave_OnMouseUnpressing);
            }

            // A floating overlay that covers the lower part of the C key, from 65% down with 40%
            // height, and holds the octave label.
            FloatingPanel noteNamePanel = new FloatingPanel(gui, true);
            noteNamePanel.setFloaterColor(Color.Transparent);
            noteNamePanel.DimensionInProcent = true;
            noteNamePanel.Width = 100;
            noteNamePanel.Height = 40;
            noteNamePanel.Y = 65;

            Label noteName = new Label(gui, true);
            noteName.BackgroundColor = Color.Transparent;
            noteName.DimensionInProcent = true;
            noteName.Width = 100;
            // Leaves the label 77.5% of the panel's height, starting 15% down.
            noteName.Height = 100 - 22.5;
            noteName.Y = 15;

            // Uses the constructor argument, so octave 4 is labelled "C4".
            noteName.SetText("C" + octaveNumber);
            noteName.AutoSize = true;
            noteName.SetTextColor(new Color(90, 77, 77, 77));

            noteNamePanel.AddPart(noteName);

            // Attached to index 0, the C key, so the label sits on the octave's lowest white key.
            m_notes[0].AddPart(noteNamePanel);

            #endregion
        }

        // A function for reading a UI Design which stands for an octave as
        // a small panel
        private static ValraVo.Graphics.Components.Panel InitOctave(BasicGuiManager gui)
        {
            #region definition
            // In this layout text, numbers use a comma as the decimal separator. Each white key is
            // 14,29 wide, about 100/7, and the keys are spaced about 14,29 apart, so all seven
            // fill the width. Black keys are 11 wide and 67 high, sit at -2,5 on Y, and are listed
            // after the white keys.
            string data = @"
[Panel]
{
	Name = freepianooctave;
	[Properties]
	{
		Dimension procent = True;
		MinSize = 0 0;
		MaxSize = 1E+10 1E+10;
		Bg Color = 0 0 0 0;
		Texture = NULL;
		Overlay texture = NULL;
		Overlay texture color = 255 255 255 255;
		Name = freepianooctave;
		TagName = ;
		Position = 0 0 0;
		Rotation = 0 0 0;
		Scale = 100 100 1;
		Visible = True;
	}
	[SpecificContents]
	{
	}
	[Parts]
	{
		[Button]
		{
			Name = C;
			[Properties]
			{
				Bg Color = 255 255 255 255;
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = C;
				TagName = C;
				Position = 0 0 0;
				Rotation = 0 0 0;
				Scale = 14,29 100 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
		[Button]
		{
			Name = D;
			[Properties]
			{
				Bg Color = 255 255 255 255;
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = D;
				TagName = D;
				Position = 14,28955 0 0;
				Rotation = 0 0 0;
				Scale = 14,29 100 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
		[Button]
		{
			Name = E;
			[Properties]
			{
				Bg Color = 255 255 255 255;
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = E;
				TagName = E;
				Position = 28,5791 0 0;
				Rotation = 0 0 0;
				Scale = 14,29 100 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
		[Button]
		{
			Name = F;
			[Properties]
			{
				Bg Color = 255 255 255 255;
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = F;
				TagName = F;
				Position = 42,8685 0 0;
				Rotation = 0 0 0;
				Scale = 14,29 100 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
		[Button]
		{
			Name = G;
			[Properties]
			{
				Bg Color = 255 255 255 255;
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = G;
				TagName = G;
				Position = 57,15851 0 0;
				Rotation = 0 0 0;
				Scale = 14,29 100 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
		[Button]
		{
			Name = A;
			[Properties]
			{
				Bg Color = 255 255 255 255;
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = A;
				TagName = A;
				Position = 71,44806 0 0;
				Rotation = 0 0 0;
				Scale = 14,29 100 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
		[Button]
		{
			Name = B;
			[Properties]
			{
				Bg Color = 255 255 255 255;
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = B;
				TagName = B;
				Position = 85,73761 0 0;
				Rotation = 0 0 0;
				Scale = 14,29 100 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
		[Button]
		{
			Name = C#;
			[Properties]
			{
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Bg Color = 0 0 0 255;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = C#;
				TagName = C#;
				Position = 6,875 -2,5 0;
				Rotation = 0 0 0;
				Scale = 11 67 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
		[Button]
		{
			Name = D#;
			[Properties]
			{
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Bg Color = 0 0 0 255;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = D#;
				TagName = D#;
				Position = 25 -2,5 0;
				Rotation = 0 0 0;
				Scale = 11 67 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
		[Button]
		{
			Name = F#;
			[Properties]
			{
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Bg Color = 0 0 0 255;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = F#;
				TagName = F#;
				Position = 49,375 -2,5 0;
				Rotation = 0 0 0;
				Scale = 11 67 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
		[Button]
		{
			Name = G#;
			[Properties]
			{
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Bg Color = 0 0 0 255;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = G#;
				TagName = G#;
				Position = 65,625 -2,5 0;
				Rotation = 0 0 0;
				Scale = 11 67 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
		[Button]
		{
			Name = A#;
			[Properties]
			{
				Text = ;
				Active = False;
				Bg color pressed = 0 128 255 255;
				Texture = NULL;
				Texture pressed = NULL;
				Texture icon = ;
				Texture icon pressed = ;
				Texture icon size = 0;
				Color icon = 255 255 255 255;
				Color icon pressed = 255 255 255 255;
				Icon horizontal align = 0,5;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Bg Color = 0 0 0 255;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = A#;
				TagName = A#;
				Position = 82,5 -2,5 0;
				Rotation = 0 0 0;
				Scale = 11 67 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
		}
	}
}
";
            #endregion

            // Saves the global rename flag so it can be restored after loading. The flag is set to
            // true only for the duration of this load.
            bool AutoRename = ValraVo.Graphics.Components.BaseObject.AutoRenameNames;
            ValraVo.Graphics.Components.BaseObject.AutoRenameNames = true;

            // A fresh panel is made on each call and stored in the shared static field before it
            // is returned.
            pianoOctavePanel = new ValraVo.Graphics.Components.Panel(gui, true);
            gui.LoadUICodeToPanel(data,
                pianoOctavePanel, true);
            // These settings are applied after loading so they replace whatever the design text
            // set for the panel itself: it becomes transparent, fills its parent and sits at the
            // origin.
            pianoOctavePanel.BackgroundColor = Color.Transparent;
            pianoOctavePanel.DimensionInProcent = true;
            pianoOctavePanel.Width = 100;
            pianoOctavePanel.Height = 100;
            pianoOctavePanel.X = 0;
            pianoOctavePanel.Y = 0;

            // Puts back the caller's setting so later loads elsewhere see the flag as it was.
            ValraVo.Graphics.Components.BaseObject.AutoRenameNames = AutoRename;

            return pianoOctavePanel;
        }

        /// <summary>
        /// Draws one vertical line at the left edge of each white key, running from the top to the
        /// bottom of the parent's section. The base render runs first, so the lines are drawn over
        /// the keys.
        /// </summary>
        public override void Render(IGraphicsDevice canvas, ValraVo.Graphics.Components.Parent parent)
        {
            base.Render(canvas, parent);

            // C# is used only for its rendered height. Every black key shares the same 67% height
            // in the design text, so any one of them would serve.
            Button blackKey = m_notes[1];

            for (int i = 0; i < mPanels.Count; i++)
            {
                Panel panel = mPanels[i];

                // RealX is the white key's left edge. Start and end share X, which makes the line
                // vertical.
                Vector2 start = new Vector2(panel.RealX, parent.SectY);
                Vector2 end = start;
                end.Y = parent.SectY + parent.SectHeight;

                // Lines whose X lies outside the parent's section, or exactly on its edge, are
                // skipped. This is why the C key's left edge is usually not drawn when it touches
                // the section's left side.
                if (start.X > parent.SectX
                    && start.X < parent.SectX + parent.SectWidth)
                {
                    // The list indices are 1 D, 2 E, 4 G, 5 A and 6 B. A black key covers the top
                    // of each of these left edges, so the line starts just below it. C (0) and F
                    // (3) have no black key on their left, so their lines run the full height.
                    if (i == 1 || i == 2 || i == 4 || i == 5 || i == 6)
                    {
                        start.Y = parent.SectY + blackKey.RealHeight - 1;
                    }
                    canvas.DrawLine(start, end, Color.Black);
                }
            }
        }

        /// <summary>
        /// note is the index within the octave, 0 to 11. Any other value throws from the array
        /// access.
        /// </summary>
        public Button GetNotePanel(int note)
        {
            return m_notes[note];
        }

        /// <summary>
        /// The null check means a release is ignored when nobody subscribes. The note number comes
        /// from the Tag set in the constructor.
        /// </summary>
        private void PianoOctave_OnMouseUnpressing(object sender, double x, double y, int id)
        {
            if (OnNoteReleased != null)
            {
                int note = (int)((BaseObject)sender).Tag;
                OnNoteReleased(note);
            }
        }

        /// <summary>
        /// Forwards the sender's absolute note number along with the constant 127. Presses are
        /// ignored when there are no subscribers.
        /// </summary>
        private void PianoOctave_OnMousePressing(object sender, double x, double y, int id)
        {
            if (OnNotePressed != null)
            {
                int note = (int)((BaseObject)sender).Tag;
                OnNotePressed(note, 127);
            }
        }


        /// <summary>
        /// Takes the semitone index, 0 to 11, not the absolute number carried in events. For
        /// example, to show note 49 in octave 4, pass 1.
        /// </summary>
        public void PressNote(int noteInOctave)
        {
            m_notes[noteInOctave].Activate();
        }

        /// <summary>
        /// The counterpart to PressNote, using the same 0 to 11 indexing.
        /// </summary>
        public void UnpressNote(int noteInOctave)
        {
            m_notes[noteInOctave].UnActivate();
        }
    }
}
