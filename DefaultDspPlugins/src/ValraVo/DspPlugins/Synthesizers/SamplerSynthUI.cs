/*
 * Editor interface for a sampler synth plugin. It builds its layout from an embedded description,
 * binds the volume, pitch and note dials and a loop button to the plugin, and shows the library
 * folders as a tree. Picking a sample file from the tree loads it into the piano key that was
 * released last. Keys that hold audio get a blue marker, and the last released key gets an orange
 * one. Loading runs from the FileItem overload of LoadAudioFromFile, which may first copy the file
 * into the album, to the string overload, which resolves or creates a ContentFile, and then to
 * _LoadAudioFromContent, which decodes the audio and hands it to the plugin. The plugin must be
 * set through OnSetDspPlugin before InitializeGuiComponents runs, because the dial bindings read
 * its parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RaltaTo.Core.Album;
using RaltaTo.Core.DspPlugins;
using RaltaTo.Core.Utils;
using ValraVo.Graphics;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.DspPlugins;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;
using SoundEngine3.AudioFile;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.Internal;

namespace ValraVo.DspPlugins.Synthesizers
{
	/// <summary>
	/// Holds the plugin instance and every control created from the layout. Some plugin calls, such
	/// as InsertLabelInNote, can arrive before the controls exist, so they are queued and replayed
	/// once the controls are built.
	/// </summary>
	public class SamplerSynthUI : GuiDspPlugin, ISamplerSynthUI
	{
        /// <summary>
        /// Same object as the plugin passed to OnSetDspPlugin, kept with its concrete type so its
        /// sampler-specific members can be reached.
        /// </summary>
        private SamplerSynth mSamplerSynth;

        protected override void OnSetDspPlugin(BaseDspPluginInstance dsp)
        {
            // The cast throws if the plugin is not a SamplerSynth, so this UI only works with that
            // plugin type.
            mSamplerSynth = (SamplerSynth)dsp;
            // Registers this object with the plugin, so the plugin can call back into the
            // ISamplerSynthUI members such as InsertLabelInNote and RemoveLabelInNote.
            mSamplerSynth.SetUI(this);
            
            // Keeps the loop button in step when the looping parameter changes. The handler
            // ignores the passed value and reads the plugin's Loop instead. It checks for null
            // because it can fire before InitializeGuiComponents has created the button.
            mSamplerSynth.looping.DirectSet += (double value) => {
                if (m_loop != null)
                    m_loop.IsActivated = mSamplerSynth.Loop;
            };

            base.OnSetDspPlugin(dsp);
        }

        /// <summary>
        /// Height of every folder and sample row in the sample tree.
        /// </summary>
        const int ITEM_HEIGHT = 30;
        /// <summary>
        /// Notes whose markers were requested before the piano existed. They are drained at the end
        /// of InitializeGuiComponents.
        /// </summary>
        List<int> mReadyLabels = new List<int>();

        /// <summary>
        /// Orange marker that is moved onto whichever piano key was released last, showing the key
        /// that selected samples will be loaded into.
        /// </summary>
        Panel mCurrentSelectedVisual;


        static int UniqueIdNext;
        /// <summary>
        /// A value of -1 means no key has been released yet. Selecting a sample in that state loads
        /// it into note 0.
        /// </summary>
        int m_lastSelectedNote = -1;
        /// <summary>
        /// Each note number given a blue marker is appended here after the piano exists.
        /// </summary>
        List<int> m_mappedNotes = new List<int>();
        /// <summary>
        /// Maps a note to its blue marker panel, so RemoveLabelInNote can detach the exact panel it
        /// added. At most one marker exists per note, because Dictionary.Add throws on a repeated
        /// key.
        /// </summary>
        Dictionary<int, Panel> m_mappedLabel = new Dictionary<int, Panel>();
        private Listbox2 m_listOfSamples;

        private DialButton m_volyme;
        private DialButton m_pitch;
        private DialButton m_note;
        private Button m_loop;
        private Panel m_panel;
        private PianoPanel m_piano;

        /// <summary>
        /// Folder most recently picked in the tree, which Auto set works from. It is set to null
        /// when the "None" row is picked.
        /// </summary>
        private FileItem mLastFolderPath;

        /// <summary>
        /// Builds all controls, wires their events to the plugin, then fills the tree and replays
        /// any queued markers. It assumes mSamplerSynth is already set.
        /// </summary>
        protected override void InitializeGuiComponents(Panel panel)
        {
            // Sizes are percentages of the key it is later attached to: 80% wide and 30% high,
            // inset 10% from the left and 65% from the top.
            mCurrentSelectedVisual = new Panel(Gui, true)
            {
                DimensionInProcent = true,
                X = 10d,
                Width = 80d,
                Height = 30d,
                Y = 65d
            };
            mCurrentSelectedVisual.SetTexture("Images/Icons/musicmenu_stop.png");
            mCurrentSelectedVisual.BackgroundColor = Color.Orange;

            // Layout description. The controls are looked up below by their TagName values
            // (ListSamples, Volyme, Pitch, Note, BtnAudoSet, BtnLoop, PianoOctavesPanel), so those
            // names must stay in step with the Find calls.
            string str = @"
[Panel]
{
	Name = FormDspAudioSamplerSynth;
	[Properties]
	{
		Text = Form window;
		Resize icon = NULL;
		Dimension procent = true;
		MinSize = 48 49;
		MaxSize = 2,147484E+09 2,147484E+09;
		Bg Color = 41 50 60 255;
		Overlay texture = NULL;
		Overlay texture color = 255 255 255 255;
		Name = FormDspAudioSamplerSynth;
		TagName = FormDspAudioSamplerSynth;
		Position = 0 0 0;
		Rotation = 0 0 0;
		Scale = 100 100 1;
		Visible = True;
	}
	[SpecificContents]
	{
	}
	[Components]
	{
		[Panel]
		{
			Name = Panel188;
			[Properties]
			{
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Bg Color = 153 153 153 255;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = Panel188;
				TagName = ;
				Position = 0 0 0;
				Rotation = 0 0 0;
				Scale = 100 100 1;
				Visible = True;
			}
			[SpecificContents]
			{
			}
			[Components]
			{
				[Panel]
				{
					Name = Panel343;
					[Properties]
					{
						Dimension procent = True;
						MinSize = 0 0;
						MaxSize = 1E+10 1E+10;
						Bg Color = 153 153 153 255;
						Overlay texture = NULL;
						Overlay texture color = 255 255 255 255;
						Name = Panel343;
						TagName = Box;
						Position = -0,6835938 -0,3125 0;
						Rotation = 0 0 0;
						Scale = 101,7 101,5 0;
						Visible = True;
					}
					[SpecificContents]
					{
					}
				}
				[DialButton]
				{
					Name = DialButton189;
					[Properties]
					{
						Value = 49,83333;
						Max value = 100;
						Min value = 0;
						Multiplier = -1;
						Degrees Offset = 0;
						Degrees Max = 0;
						Center = True;
						Texture = NULL;
						Bg Color = 255 255 255 0;
						Lock to width = False;
						Lock to height = False;
						Dimension procent = True;
						MinSize = 0 0;
						MaxSize = 1E+10 1E+10;
						Bg Color = 255 255 255 0;
						Texture = NULL;
						Overlay texture = NULL;
						Overlay texture color = 255 255 255 255;
						Name = DialButton189;
						TagName = Pitch;
						Position = 76,25 50,15625 0;
						Rotation = 0 0 0;
						Scale = 22 27 1;
						Visible = True;
					}
					[SpecificContents]
					{
					}
				}
				[DialButton]
				{
					Name = DialButton190;
					[Properties]
					{
						Value = 51,00005;
						Max value = 100;
						Min value = 0;
						Multiplier = -1;
						Degrees Offset = 0;
						Degrees Max = 0;
						Center = False;
						Texture = NULL;
						Bg Color = 255 255 255 0;
						Lock to width = False;
						Lock to height = False;
						Dimension procent = True;
						MinSize = 0 0;
						MaxSize = 1E+10 1E+10;
						Bg Color = 255 255 255 0;
						Texture = NULL;
						Overlay texture = NULL;
						Overlay texture color = 255 255 255 255;
						Name = DialButton190;
						TagName = Volyme;
						Position = 76,25 21,875 0;
						Rotation = 0 0 0;
						Scale = 22 27 1;
						Visible = True;
					}
					[SpecificContents]
					{
					}
				}
				[Panel]
				{
					Name = Panel211;
					[Properties]
					{
						Dimension procent = True;
						MinSize = 0 0;
						MaxSize = 1E+10 1E+10;
						Bg Color = 151 138 159 255;
						Texture = NULL;
						Overlay texture = NULL;
						Overlay texture color = 255 255 255 255;
						Name = Panel211;
						TagName = PianoOctavesPanel;
						Position = 1,25 64,375 0;
						Rotation = 0 0 0;
						Scale = 75 34 0;
						Visible = True;
					}
					[SpecificContents]
					{
					}
				}
				[DialButton]
				{
					Name = DialButton212;
					[Properties]
					{
						Value = 49,83331;
						Max value = 100;
						Min value = 0;
						Multiplier = -1;
						Degrees Offset = 0;
						Degrees Max = 0;
						Center = True;
						Texture = NULL;
						Bg Color = 255 255 255 0;
						Lock to width = False;
						Lock to height = False;
						Dimension procent = True;
						MinSize = 0 0;
						MaxSize = 1E+10 1E+10;
						Bg Color = 255 255 255 0;
						Texture = NULL;
						Overlay texture = NULL;
						Overlay texture color = 255 255 255 255;
						Name = DialButton212;
						TagName = Note;
						Position = 76,25 77,5 0;
						Rotation = 0 0 0;
						Scale = 22 22 1;
						Visible = True;
					}
					[SpecificContents]
					{
					}
				}
				[Listbox2]
				{
					Name = Listbox2331;
					[Properties]
					{
						Expanded texture = NULL;
						Collapsed texture = NULL;
						Dimension procent = True;
						MinSize = 0 0;
						MaxSize = 1E+10 1E+10;
						Bg Color = 0 0 0 255;
						Overlay texture = NULL;
						Overlay texture color = 255 255 255 255;
						Name = Listbox2331;
						TagName = ListSamples;
						Position = 1,25 2,5 0;
						Rotation = 0 0 0;
						Scale = 75 60 0;
						Visible = True;
					}
					[SpecificContents]
					{
					}
				}
                [Button]
				{
					Name = Button339_;
					[Properties]
					{
						Bg Color = 255 255 255 255;
						Text = Auto set;
						Active = False;
						Bg color pressed = 120 150 210 255;
						Texture icon = ;
						Texture icon pressed = ;
						Texture icon size = 75;
						Color icon = 255 255 255 255;
						Color icon pressed = 255 255 255 255;
						Icon horizontal align = 0,5;
						Dimension procent = True;
						MinSize = 0 0;
						MaxSize = 1E+10 1E+10;
						Bg Color = 255 255 255 255;
						Overlay texture = NULL;
						Overlay texture color = 255 255 255 255;
						Name = Button339_;
						TagName = BtnAudoSet;
						Position = 77,5 2 0;
						Rotation = 0 0 0;
						Scale = 20 7,5 0;
						Visible = True;
					}
					[SpecificContents]
					{
					}
				}
				[Button]
				{
					Name = Button339;
					[Properties]
					{
						Bg Color = 255 255 255 255;
						Text = Loop;
						Active = True;
						Bg color pressed = 120 150 210 255;
						Texture icon = ;
						Texture icon pressed = ;
						Texture icon size = 75;
						Color icon = 255 255 255 255;
						Color icon pressed = 255 255 255 255;
						Icon horizontal align = 0,5;
						Dimension procent = True;
						MinSize = 0 0;
						MaxSize = 1E+10 1E+10;
						Bg Color = 255 255 255 255;
						Overlay texture = NULL;
						Overlay texture color = 255 255 255 255;
						Name = Button339;
						TagName = BtnLoop;
						Position = 77,5 10,625 0;
						Rotation = 0 0 0;
						Scale = 20 7,5 0;
						Visible = True;
					}
					[SpecificContents]
					{
					}
				}
				[Label]
				{
					Name = Label350;
					[Properties]
					{
						Text = Volyme;
						Text color = 255 255 255 255;
						Text size = 16;
						Text auto = True;
						Dimension procent = True;
						MinSize = 0 0;
						MaxSize = 1E+10 1E+10;
						Bg Color = 0 0 0 0;
						Texture = NULL;
						Overlay texture = NULL;
						Overlay texture color = 255 255 255 255;
						Name = Label350;
						TagName = ;
						Position = 77,5 18,75 0;
						Rotation = 0 0 0;
						Scale = 20 6 0;
						Visible = True;
					}
					[SpecificContents]
					{
					}
				}
				[Label]
				{
					Name = Label351;
					[Properties]
					{
						Text = Tune;
						Text color = 255 255 255 255;
						Text size = 16;
						Text auto = True;
						Dimension procent = True;
						MinSize = 0 0;
						MaxSize = 1E+10 1E+10;
						Bg Color = 0 0 0 0;
						Texture = NULL;
						Overlay texture = NULL;
						Overlay texture color = 255 255 255 255;
						Name = Label351;
						TagName = ;
						Position = 77,5 46,25 0;
						Rotation = 0 0 0;
						Scale = 20 6 0;
						Visible = True;
					}
					[SpecificContents]
					{
					}
				}
				[Label]
				{
					Name = Label352;
					[Properties]
					{
						Text = Note;
						Text color = 255 255 255 255;
						Text size = 16;
						Text auto = True;
						Dimension procent = True;
						MinSize = 0 0;
						MaxSize = 1E+10 1E+10;
						Bg Color = 0 0 0 0;
						Texture = NULL;
						Overlay texture = NULL;
						Overlay texture color = 255 255 255 255;
						Name = Label352;
						TagName = ;
						Position = 77,5 73,75 0;
						Rotation = 0 0 0;
						Scale = 20 6 0;
						Visible = True;
					}
					[SpecificContents]
					{
					}
				}
			}
		}
	}
}
";

            // Builds the described components under Gui.MainPanel. It must run before any of the
            // Find calls below.
            Gui.LoadUICode(str);

            Gui.MainPanel.BackgroundColor = Color.Transparent;
            // Gives every button created by the layout the global button color.
            foreach (var b in Gui.MainPanel.FindAll<Button>())
                b.SetButtonColor(Resources.GlobalColors.ButtonColor);
            m_listOfSamples = (Listbox2)Gui.MainPanel.Find("TagName", "ListSamples");
            m_listOfSamples.OnSelectedListboxItem += m_listOfSamples_OnSelectedListboxItem;
            m_listOfSamples.SetItemColorSelected(ValraVo.Resources.GlobalColors.BaseAudioColor);
            m_volyme = (DialButton)Gui.MainPanel.Find("TagName", "Volyme");
            // Volume keeps the dial range 0 to 100 set in the layout. Pitch and note get their
            // ranges set before they are bound.
            BindParameter(mSamplerSynth.volyme, m_volyme);
            m_pitch = (DialButton)Gui.MainPanel.Find("TagName", "Pitch");
            // Pitch is limited to the range -1 to 1, with the layout's centered dial.
            m_pitch.MinValue = -1;
            m_pitch.MaxValue = 1;
            BindParameter(mSamplerSynth.pitch, m_pitch);
            m_note = (DialButton)Gui.MainPanel.Find("TagName", "Note");
            // Note is offset in whole steps from -12 to 12. AsInteger keeps the dial on integer
            // values.
            m_note.MinValue = -12;
            m_note.MaxValue = 12;
            m_note.AsInteger = true;
            BindParameter(mSamplerSynth.note, m_note);
            // Kept only as a local, because nothing else needs the Auto set button after its click
            // handler is attached.
            var m_autoSet = (Button)Gui.MainPanel.Find("TagName", "BtnAudoSet");
            m_autoSet.OnClicked += M_autoSet_OnClicked;
            m_loop = (Button)Gui.MainPanel.Find("TagName", "BtnLoop");
            m_loop.OnActivate += m_loop_OnActivate;
            m_loop.OnDeactivate += m_loop_OnDeactivate;
            // Starts the button in the plugin's current loop state. Later plugin-side changes
            // arrive through the DirectSet handler.
            m_loop.IsActivated = mSamplerSynth.Loop;
            m_panel = (Panel)Gui.MainPanel.Find("TagName", "PianoOctavesPanel");
            // The piano fills 100% of the PianoOctavesPanel. Its press and release events drive
            // note playback and key selection.
            m_piano = new PianoPanel(Gui, true);
            m_piano.BackgroundColor = Color.Black;
            m_piano.OnNotePressed += m_piano_OnNotePressed;
            m_piano.OnNoteReleased += m_piano_OnNoteReleased;

            m_piano.DimensionInProcent = true;
            m_piano.Width = 100;
            m_piano.Height = 100;

            m_panel.AddComponent(m_piano);
            // Requires m_listOfSamples to be assigned already, and the piano too, because loading
            // a sample can add key markers.
            InitializeListbox();
            
            // InsertLabelInNote queues notes while m_piano is null. Now that the piano exists,
            // each queued note gets its marker, and the queue is cleared so the notes are not
            // marked again.
            if (mReadyLabels.Count > 0)
            {
                foreach (var r in mReadyLabels)
                {
                    InsertLabelInNote(r);
                }

                mReadyLabels.Clear();
            }
        }


        /// <summary>
        /// Handles the "None" row and every folder row. A folder row stores its FileItem as the
        /// Auto set source. The "None" row carries a null ItemObject: it is unselected again and
        /// the audio on the last released key is unloaded, and that key is still -1 if none has
        /// been released yet.
        /// </summary>
        private void FolderItem_OnSelectedListboxItem(object sender, Listbox2Item selectedItem)
        {
            mLastFolderPath = (FileItem)selectedItem.ItemObject;
            if (mLastFolderPath == null)
            {
                selectedItem.Unselect();
                mSamplerSynth.UnloadAudio(m_lastSelectedNote);
            }
        }

        /// <summary>
        /// Does nothing until a folder has been picked in the tree.
        /// </summary>
        private void M_autoSet_OnClicked(object sender, double x, double y, int id)
        {
            if (mLastFolderPath != null)
            {
                AudioSetPath(mLastFolderPath);
            }
        }

        private void AudioSetPath(FileItem folderPath)
        {
            // Asks for confirmation and passes the folder through as the dialog parameter, so
            // AutoSetPathResult receives it with the answer.
            DialogManager.Show("Auto set will clear settings. Do you want to continue?", "Auto set", SharpDepend.DialogButtons.YesNo, SharpDepend.DialogIcon.Question, AutoSetPathResult, folderPath);
        }

        /// <summary>
        /// Runs only on Yes. It clears every sample, then maps each file directly inside the folder
        /// to a note: files named c0 to c11 go to octave C notes, and every other file gets the
        /// next free sequential number. Subfolders are ignored.
        /// </summary>
        private void AutoSetPathResult(SharpDepend.DialogButtonResult clickedButton, object parameter)
        {
                if (clickedButton != SharpDepend.DialogButtonResult.Yes)
                    return;

                var path = (FileItem)parameter;
                if (SharpDepend.Manager.FileManager.PathExist(path.Path, true))
                {
                    // Clears first, so the new mapping replaces the whole previous set. This is
                    // the setting loss the dialog warns about.
                    mSamplerSynth.ClearAudioSamples();

                    var children = path.Children;
                    // Starts at -1 so that the first non-C file lands on note 0.
                    int counter = -1;
                    foreach (var item in children)
                    {
                        if (item.IsFile)
                        {
                            // The name is lowercased, so "C3" and "c3" match alike. A name "cN"
                            // maps to note N × 12; for example "c3" gives 3 × 12 = 36 and "c11"
                            // gives 132.
                            var filename = StringUtils.GetFilenameFromFullPath(item.Path).ToLower();
                            switch (filename)
                            {
                                case "c0":
                                    LoadAudioFromFile(item, 0);
                                    // Continue skips the sequential counter, so C files do not use
                                    // up sequential numbers.
                                    continue;
                                case "c1":
                                    LoadAudioFromFile(item, 12);
                                    continue;
                                case "c2":
                                    LoadAudioFromFile(item, 24);
                                    continue;
                                case "c3":
                                    LoadAudioFromFile(item, 36);
                                    continue;
                                case "c4":
                                    LoadAudioFromFile(item, 48);
                                    continue;
                                case "c5":
                                    LoadAudioFromFile(item, 60);
                                    continue;
                                case "c6":
                                    LoadAudioFromFile(item, 72);
                                    continue;
                                case "c7":
                                    LoadAudioFromFile(item, 84);
                                    continue;
                                case "c8":
                                    LoadAudioFromFile(item, 96);
                                    continue;
                                case "c9":
                                    LoadAudioFromFile(item, 108);
                                    continue;
                                case "c10":
                                    LoadAudioFromFile(item, 120);
                                    continue;
                                case "c11":
                                    LoadAudioFromFile(item, 132);
                                    continue;
                            }
                            // Other files take notes 0, 1, 2 and so on in the order of
                            // path.Children, whatever notes the C files took.
                            counter++;
                            LoadAudioFromFile(item, counter);
                        }
                    }

                    // A folder path that contains "looped" (case-sensitive) switches the loop
                    // button on after loading.
                    if (path.Path.Contains("looped"))
                        m_loop.IsActivated = true;
                }      
        }

        /// <summary>
        /// Loads the picked sample into the last released key, replacing whatever that key held,
        /// and plays a preview. Folder rows are not wired to this handler, so a null ItemObject
        /// here is simply ignored.
        /// </summary>
        void m_listOfSamples_OnSelectedListboxItem(object sender, Listbox2Item selectedItem)
        {
            // ist ett sample som ska laddas in i noten
            var path = (FileItem)selectedItem.ItemObject;
            if (path != null)
            {
                // With no key released yet, note 0 is used, and that choice is stored so later
                // picks also go to 0.
                if (m_lastSelectedNote == -1)
                    m_lastSelectedNote = 0;
                // Unloads first, so the key ends up holding only the new sample.
                mSamplerSynth.UnloadAudio(m_lastSelectedNote);
                LoadAudioFromFile(path, m_lastSelectedNote);
                Application.PreviewFileItem(path);
            }
        }

        /// <summary>
        /// The loop button writes 1 or 0 straight into the plugin's looping parameter.
        /// </summary>
        void m_loop_OnActivate(object sender, double x, double y, int id)
        {
            mSamplerSynth.looping.RawValue = 1;
        }

        void m_loop_OnDeactivate(object sender, double x, double y, int id)
        {
            mSamplerSynth.looping.RawValue = 0;
        }

        /// <summary>
        /// Plays the key through the plugin with the piano's velocity. Both values are cast to
        /// byte.
        /// </summary>
        void m_piano_OnNotePressed(int note, int velocity)
        {
            BaseDsp.PressNote((byte)note, (byte)velocity, 0);
        }

        /// <summary>
        /// Releasing a key, not pressing it, is what selects it as the target for sample loading.
        /// </summary>
        void m_piano_OnNoteReleased(int note)
        {
            // Detaches the orange marker from the previous key only if it is attached there. On
            // the first release the previous note is -1.
            if (m_piano.IsPanelAddedNote(mCurrentSelectedVisual, m_lastSelectedNote))
                m_piano.RemovePanelFromNote(mCurrentSelectedVisual, m_lastSelectedNote);

            // Updates the target before moving the marker, so the marker and m_lastSelectedNote
            // always name the same key.
            m_lastSelectedNote = note;
            m_piano.AddComponentToNote(mCurrentSelectedVisual, note);

            // Stops the note started in m_piano_OnNotePressed.
            BaseDsp.ReleaseNote((byte)note, 0, 0);
        }


        /// <summary>
        /// Builds the tree: a "None" row first, then one row per library root path with its
        /// contents filled in recursively.
        /// </summary>
        void InitializeListbox()
        {

            mNoneItem = new Listbox2Item(Gui, "None", null);
            mNoneItem.OnSelectedListboxItem += FolderItem_OnSelectedListboxItem;
            m_listOfSamples.AddItem(mNoneItem);

            // Each root gets a folder icon, the shared row color and the list's selected color. It
            // is routed to the folder handler, so picking it chooses it for Auto set.
            foreach (FileItem path in Application.Library.Paths)
            {
                Listbox2Item folderItem = new Listbox2Item(Gui, path.Filename, path);
                folderItem.SetExpandedTexture(Gui.FileManager.LoadTexture2("Images/Icons/albumexp_folder.png"));
                folderItem.SetCollapsedTexture(Gui.FileManager.LoadTexture2("Images/Icons/albumexp_folder.png"));
                folderItem.SetItemColor(s_itemColor);
                folderItem.SetItemColorSelected(m_listOfSamples.GetItemColorSelected());
                folderItem.Height = ITEM_HEIGHT;
                folderItem.OnSelectedListboxItem += FolderItem_OnSelectedListboxItem;
                m_listOfSamples.AddItem(folderItem);
                // Fills the root with its subfolders and supported files. The depth count starts
                // at 1 for this level.
                FixItem(folderItem, path, 1);
                // Each root is collapsed after filling, and only the top list is expanded, so just
                // the root folders show at first.
                folderItem.Collapse();
            }
            m_listOfSamples.Expand();
        }

        /// <summary>
        /// Chooses which path the sample is read from. If the application has no content file for
        /// this FileItem, the disk path is used directly. If it has one but the file on disk
        /// differs from that album copy, the disk bytes are copied into a new uniquely named
        /// content file and that copy is loaded; both copying branches do the same. Otherwise the
        /// disk path is loaded.
        /// </summary>
        void LoadAudioFromFile(FileItem file, int note)
        {
            var existingFile = Application.GetContentFileByFileItem(file);

            if (existingFile != null)
            {
                var filename = StringUtils.GetFilenameOrFolderNameFromFullPath(file.Path);
                var candidate = mSamplerSynth.GetContentFileByFilename(filename);
                // Compares the file on disk with the stored album copy. The result, not the
                // candidate lookup, decides whether a fresh copy is made.
                bool theSameAlbumFile = FileHelper.FileEqual(file.Path, existingFile.FromAlbumFilePath);
                if (candidate == null && !theSameAlbumFile)
                {  // Create a copy
                    Stream copyMemoryStream;
                    ContentFile copyCandidate = mSamplerSynth.CoreContext.CreateUniqueContentFile(existingFile.FilenameWithExtension, out copyMemoryStream);
                    // Both streams are disposed when the block ends, so the copy has finished
                    // before the new content file is loaded below.
                    using (copyMemoryStream)
                    using (Stream diskStream = SharpDepend.Manager.FileManager.OpenFile(file.Path))
                    {
                        diskStream.CopyTo(copyMemoryStream);
                    }
                    // The argument is a string, so this calls the path overload, not this method
                    // again.
                    LoadAudioFromFile(copyCandidate.FromAlbumFilePath, note);
                }
                else if (candidate != null && !theSameAlbumFile)
                {   // The file is added on album but has changed on file sytem.
                    Stream copyMemoryStream;
                    ContentFile copyCandidate = mSamplerSynth.CoreContext.CreateUniqueContentFile(existingFile.FilenameWithExtension, out copyMemoryStream);
                    using (copyMemoryStream)
                    using (Stream diskStream = SharpDepend.Manager.FileManager.OpenFile(file.Path))
                    {
                        diskStream.CopyTo(copyMemoryStream);
                    }
                    LoadAudioFromFile(copyCandidate.FromAlbumFilePath, note);
                }
                else
                {
                    LoadAudioFromFile(file.Path, note);
                }
            }
            else
                LoadAudioFromFile(file.Path, note);
        }

        /// <summary>
        /// Finds the ContentFile for a path and loads it into the note. First it tries the plugin's
        /// own files by the full path, then the core context by bare file name. It makes a new
        /// album copy when none exists or the found one differs from the file. A newly resolved
        /// file is registered with the plugin. The calls in this class leave customStream null.
        /// </summary>
        void LoadAudioFromFile(string filePath, int note, Stream customStream = null)
        {
            ContentFile content = mSamplerSynth.GetContentFileByFilename(filePath);

            // do I already have the content file?
            if (content == null)
            {
                // get content file by filename
                var filename = StringUtils.GetFilenameOrFolderNameFromFullPath(filePath);
                // check if it was an content file
                content = mSamplerSynth.CoreContext.GetContentFileByFileItem(filename);

                if (content == null)
                {
                    // create new content file
                    content = mSamplerSynth.CoreContext.CopyFileItemToAlbum(filePath);
                    // New album copies are marked AllowAutomaticRemoveWhenNotUsed so they can be
                    // dropped again when no sample uses them.
                    content.AllowAutomaticRemoveWhenNotUsed = true;
                }
                else
                {
                    // It's a content file
                    if (!FileHelper.FileEqual(filePath, content.FromAlbumFilePath))
                    {
                        // create new content file
                        content = mSamplerSynth.CoreContext.CopyFileItemToAlbum(filePath);
                        content.AllowAutomaticRemoveWhenNotUsed = true;
                    }
                }


                // Reached only when the plugin did not already hold the content, so each content
                // file is added to the plugin once through this path.
                mSamplerSynth.AddContentFile(content);
            }

            _LoadAudioFromContent(note, customStream, content);
        }

        /// <summary>
        /// Mirrors the loop button directly, so it needs InitializeGuiComponents to have created
        /// m_loop.
        /// </summary>
        public bool LoopIsActivated
        {
            get
            {
                return m_loop.IsActivated;
            }
            set
            {
                m_loop.IsActivated = value;
            }
        }

        /// <summary>
        /// Decodes the content into an audio sample, adds a key marker if the note was empty, and
        /// gives the plugin an AudioBaseWithPath for the note. If the file is missing on disk, it
        /// reports an error on the plugin and leaves the note unchanged.
        /// </summary>
        void _LoadAudioFromContent(int note, Stream customStream, ContentFile content)
        {
            AudioBase audio = null;

            if (customStream == null)
            {
                // check if content file exist on disk
                if (mSamplerSynth.CoreContext.ContentFileExistOnDisk(content))
                {
                    // The stream is disposed once the sample has been created from it.
                    using (Stream stream = mSamplerSynth.CoreContext.OpenContentFile(content))
                    {
                        audio = BaseDsp.SoundEngineContext.CreateAudioSampleByStream(stream);
                    }
                }
                else
                {
                    mSamplerSynth.AddError("'" + content.FromAlbumFilePath + "' was not found on disk.");
                }
            }
            else
            {
                audio = BaseDsp.SoundEngineContext.CreateAudioSampleByStream(customStream);
            }



            if (audio != null)
            {
                // Adds a marker only for a note with no audio yet. This keeps InsertLabelInNote
                // from adding a second entry for the same key, which would throw in
                // m_mappedLabel.Add.
                if (!mSamplerSynth.AudioExist(note))
                {

                    InsertLabelInNote(note);
                }

                // try to find the loaded audio for the content file
				SamplerSynth.AudioBaseWithPath audioWithPath = mSamplerSynth.GetAudioBase(content.FilenameWithExtension);

                // Reuses the audio the plugin already holds for a file with the same
                // FilenameWithExtension, in which case the sample just decoded is not used.
                // Otherwise it pairs the new audio with its content file.
                if (audioWithPath == null)
                {
                    audioWithPath = new SamplerSynth.AudioBaseWithPath
                    {
                        Audio = audio,
                        File = content
                    };
                }

                mSamplerSynth.LoadAudio(audioWithPath, note);
            }
        }

        /// <summary>
        /// Removes the label in Note
        /// </summary>
        /// <param name="note">The note.</param>
        public void RemoveLabelInNote(int note)
        {
            // Does nothing if the note has no marker. Otherwise it detaches the panel and resets
            // the key to white, undoing the changes made by InsertLabelInNote.
            if (m_mappedLabel.ContainsKey(note))
            {
                Panel panel = m_mappedLabel[note];
                m_mappedLabel.Remove(note);

                m_piano.RemovePanelFromNote(panel, note);
                m_piano.SetNoteColor(Color.White, note);
            }
        }

        /// <summary>
        /// Inserts the label in note.
        /// </summary>
        /// <param name="note">The note.</param>
        public void InsertLabelInNote(int note)
        {
            // Before InitializeGuiComponents has built the piano, the note is only queued; the
            // marker is added when the controls are ready.
            if (m_piano == null)
            {

                mReadyLabels.Add(note);
                return;
            }
            // Blue marker covering the lower 40% of the key (Y = 60, height 40), which sits above
            // the orange selection marker at Y = 65.
            Panel panel = new Panel(Gui, true);
            panel.DimensionInProcent = true;
            panel.Width = 100;
            panel.Height = 40;
            panel.Y = 60;
            panel.SetTexture("Images/Icons/musicmenu_stop.png");
            panel.BackgroundColor = Color.Blue;

            m_piano.AddComponentToNote(panel, note);
            m_piano.SetNoteColor(Color.LightBlue, note);
            // Throws if this note already has a marker. Callers in this class check AudioExist
            // first to avoid that.
            m_mappedLabel.Add(note, panel);
            m_mappedNotes.Add(note);
        }

        /// <summary>
        /// Shared translucent grey used for folder rows. Sample rows use a transparent color
        /// instead.
        /// </summary>
        static Color s_itemColor = new Color(64, 66, 68, 80);
        private Listbox2Item mNoneItem;

        /// <summary>
        /// Recursively adds a folder's children under inItem. Subfolders become collapsed rows
        /// handled by the folder handler. Files become sample rows only if the sound engine
        /// supports their type. The method throws if given a file instead of a folder. deep is
        /// increased once per level and passed down.
        /// </summary>
        void FixItem(Listbox2Item inItem, FileItem folder, int deep)
        {
            if (folder.IsFile)
                throw new Exception("folder parameter is a File. Only Folder is allowed.");

            deep++;

            foreach (FileItem item in folder.Children)
            {
                string path;
                if (item.IsFolder)
                {
                    path = StringUtils.GetFilenameOrFolderNameFromFullPath(item.Path);
                    Listbox2Item inFolder = new Listbox2Item(Gui, path, item);
                    inFolder.Height = ITEM_HEIGHT;
                    inFolder.SetExpandedTexture(Gui.FileManager.LoadTexture2("Images/Icons/albumexp_folder.png"));
                    inFolder.SetCollapsedTexture(Gui.FileManager.LoadTexture2("Images/Icons/albumexp_folder.png"));
                    inFolder.SetItemColor(s_itemColor);
                    inFolder.OnSelectedListboxItem += FolderItem_OnSelectedListboxItem;
                    inItem.AddItem(inFolder);
                    // Recurses before collapsing, so each subfolder row is fully filled but starts
                    // closed.
                    FixItem(inFolder, item, deep);
                    inFolder.Collapse();
                }
                else
                {
                    path = item.Path;
                    // Files whose type the sound engine does not support get no row, so they can
                    // never be picked as samples.
                    if (BaseDsp.SoundEngineContext.FileTypeSupported(path))
                    {
                        var filename = StringUtils.GetFilenameOrFolderNameFromFullPath(path);
                        Listbox2Item itemAdd = new Listbox2Item(Gui, filename, item);
                        itemAdd.SetExpandedTexture(Gui.FileManager.LoadTexture2("Images/Icons/albumexp_sample.png"));
                        itemAdd.SetCollapsedTexture(Gui.FileManager.LoadTexture2("Images/Icons/albumexp_sample.png"));
                        itemAdd.SetItemColor(Color.Transparent);
                        itemAdd.Height = ITEM_HEIGHT;
                        // Sample rows go to the sample handler, which loads the file into the
                        // selected key, while folder rows use FolderItem_OnSelectedListboxItem.
                        itemAdd.OnSelectedListboxItem += m_listOfSamples_OnSelectedListboxItem;
                        inItem.AddItem(itemAdd);
                        itemAdd.Collapse();
                    }
                }
            }
        }
	}
}
