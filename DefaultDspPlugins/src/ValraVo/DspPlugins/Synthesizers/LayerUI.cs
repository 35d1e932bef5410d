/*
 * Editor for a Layer plugin that maps sequencer tracks to a note range with an octave offset. Each
 * mapping lives in the layer's LayerMaps, keyed by track. LayerUIDescription pairs Layer with
 * LayerUI. OnSetDspPlugin hooks the layer's parse event and the sequencer's track add and remove
 * events. InitializeGuiComponents builds a track list and a side panel, loads the existing tracks,
 * then selects the first one. Text edits write into a mapping only when the selected track already
 * has one. Otherwise the Map button reads the boxes to create the mapping, or removes it, and
 * tints mapped list items orange.
 */
using System.Collections.Generic;
using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using RaltaTo.DspPlugins;
using ValraVo.Graphics.Components;
using Textbox = ValraVo.Graphics.Components.Textbox;
using ListboxItem = ValraVo.Graphics.Components.ListboxItem;
using Panel = ValraVo.Graphics.Components.Panel;
using Label = ValraVo.Graphics.Components.Label;
using Button = ValraVo.Graphics.Components.Button;
using SoundEngine3.SequenceContent;
using SoundEngine3.DspPlugins;
using static SharpDepend.Manager;
using SharpDepend;
using SharpDepend.Datatypes;
using ValraVo.Touch.Events;

namespace ValraVo.DspPlugins.Synthesizers
{
    public class LayerUIDescription : IDspUIPlugin
    {
        public IDspUIPluginInfo GetDspUIPluginInfo()
        {
            return new DspUIPluginInfo<Layer, LayerUI>();
        }

        /// <summary>
        /// Returns a new LayerUI without using the context or DSP instance passed in.
        /// </summary>
        public BaseDspUIPluginAdapter CreateDspUI(RaltaToContext context, BaseDspPluginInstance dsp)
        {
            return new LayerUI();
        }
    }

	public class LayerUI : GuiDspPlugin
	{
        Layer mLayer;

        Listbox availableSynthesizers;

        /// <summary>
        /// Track selected in the list. It stays null until a selection is made and is reset when
        /// its track is removed, so every text handler and the Map button check it first.
        /// </summary>
        Track mSelectedItem;

        Textbox noteStart;
        Textbox noteEnd;
        Textbox ocaveOffset;

        Button buttonMap;

        /// <summary>
        /// Finds the list item for a track when removing it or changing its highlight. It holds one
        /// entry per track added while the GUI existed, except tracks whose synthesizer is this
        /// layer.
        /// </summary>
        Dictionary<Track, ListboxItem> mItems = new Dictionary<Track, ListboxItem>();

        protected override void OnSetDspPlugin(BaseDspPluginInstance dsp)
        {
            mLayer = (Layer)dsp;
            mLayer.OnParsedData += Layer_OnParsedData;
            mLayer.CoreContext.SoundEngine.Sequencer.OnTrackAdded += ZSController_OnTrackAdded;
            mLayer.CoreContext.SoundEngine.Sequencer.OnTrackRemoved += ZSController_OnTrackRemoved;

            base.OnSetDspPlugin(dsp);
        }

        private void Layer_OnParsedData()
        {
            SelectFirstAndUpdate();
        }

        public override void Dispose()
        {
            // Only the two sequencer events are unsubscribed here.
            mLayer.CoreContext.SoundEngine.Sequencer.OnTrackAdded -= ZSController_OnTrackAdded;
            mLayer.CoreContext.SoundEngine.Sequencer.OnTrackRemoved -= ZSController_OnTrackRemoved;
            base.Dispose();
        }

        public override bool EditorGetRect(out Vector4 wndRect)
        {
            // Fixed 500 by 300 window. EditorResizeable returns false, so this size is kept.
            wndRect = new Vector4(0, 0, 500, 300);
            return true;
        }

        public override bool EditorResizeable
        {
            get { return false; }
        }

        protected override void InitializeGuiComponents(Panel gui)
        {
            // One dark colour shared by the list, the three text boxes and the button.
            Color col = new Color(40, 40, 40);

            gui.BackgroundColor = new Color(65,65,65);

            availableSynthesizers = new Listbox(Gui);
            // Sizes are percentages of the parent. The list takes the left 60% and linkPanel
            // starts at X = 60 to fill the remaining 40%.
            availableSynthesizers.DimensionInProcent = true;
            availableSynthesizers.Width = 60;
            availableSynthesizers.Height = 100;
            availableSynthesizers.BackgroundColor = col;
            availableSynthesizers.OnSelectedListboxItem += AvailableSynthesizers_OnSelectedListboxItem;
            gui.AddComponent(availableSynthesizers);

            Panel linkPanel = new Panel(Gui);
            linkPanel.BackgroundColor = Color.Transparent;
            linkPanel.DimensionInProcent = true;
            linkPanel.X = 60;
            linkPanel.Width = 40;
            linkPanel.Height = 100;
            gui.AddComponent(linkPanel);

            Label lbl = new Label(Gui);
            lbl.DimensionInProcent = true;
            lbl.Text = "Note start:";
            lbl.Width = 100;
            lbl.Height = 7;
            lbl.Y = 0;
            lbl.AutoSize = true;
            linkPanel.AddComponent(lbl);

            noteStart = new Textbox(Gui);
            noteStart.DimensionInProcent = true;
            noteStart.Width = 100;
            noteStart.Height = 10;
            // These defaults of 0, 120 and 0 match what a selection of an unmapped track resets
            // the boxes to.
            noteStart.Text = "0";
            noteStart.OnTextChanged += NoteStart_OnTextChanged;
            noteStart.BackgroundColor = col;
            NextY(lbl, noteStart);
            linkPanel.AddComponent(noteStart);

            lbl = new Label(Gui);
            lbl.DimensionInProcent = true;
            lbl.Text = "Note end:";
            lbl.Width = 100;
            lbl.Height = 7;
            lbl.AutoSize = true;
            NextY(noteStart, lbl);
            linkPanel.AddComponent(lbl);

            noteEnd = new Textbox(Gui);
            noteEnd.DimensionInProcent = true;
            noteEnd.Width = 100;
            noteEnd.Height = 10;
            noteEnd.Text = "120";
            noteEnd.OnTextChanged += NoteEnd_OnTextChanged;
            noteEnd.BackgroundColor = col;
            NextY(lbl, noteEnd);
            linkPanel.AddComponent(noteEnd);

            lbl = new Label(Gui);
            lbl.DimensionInProcent = true;
            lbl.Text = "Octave offset:";
            lbl.Width = 100;
            lbl.Height = 7;
            lbl.AutoSize = true;
            NextY(noteEnd, lbl);
            linkPanel.AddComponent(lbl);

            ocaveOffset = new Textbox(Gui);
            ocaveOffset.DimensionInProcent = true;
            ocaveOffset.Width = 100;
            ocaveOffset.Height = 10;
            ocaveOffset.Text = "0";
            ocaveOffset.OnTextChanged += OcaveOffset_OnTextChanged;
            ocaveOffset.BackgroundColor = col;
            NextY(lbl, ocaveOffset);
            linkPanel.AddComponent(ocaveOffset);

            buttonMap = new Button(Gui);
            buttonMap.SetButtonColor(col);
            buttonMap.DimensionInProcent = true;
            buttonMap.Width = 100;
            buttonMap.Height = 10;
            buttonMap.OnClick += Map_OnClick;
            buttonMap.Label.Text = "Map";
            NextY(ocaveOffset, buttonMap);
            linkPanel.AddComponent(buttonMap);

            // Existing tracks go through the same handler as the add event, so the same
            // layer-exclusion filter applies to them.
            foreach (Track obj in Application.Application.Core.SoundEngine.Sequencer.Tracks)
            {
                ZSController_OnTrackAdded(obj);
            }
            SelectFirstAndUpdate();
        }

        /// <summary>
        /// Places next 2 units below the bottom edge of previous, using the heights as they are at
        /// call time. Example: a label at Y 0 with height 7 puts the note start box at Y 9, and
        /// that box's height of 10 puts the next label at Y 21.
        /// </summary>
        private void NextY( Panel previous, Panel next)
        {
            if (previous != null)
            {
                next.Y = previous.Y + previous.Height + 2;
            }
        }

        private void OcaveOffset_OnTextChanged(string text)
        {
            // The value is written straight into the mapping only when the selected track is
            // already mapped. Otherwise just the validity flag is updated, and Map_OnClick relies
            // on that flag before parsing the text.
            if ((mSelectedItem != null) && (mLayer.LayerMaps.ContainsKey(mSelectedItem)))
            {
                int n;
                if (int.TryParse(text, out n))
                {
                    mLayer.LayerMaps[mSelectedItem].OctaveOffset = n;
                    ocaveOffset.IsValid = true;
                }
                else
                {
                    ocaveOffset.IsValid = false;
                }
            }
            else
            {
                int n;
                ocaveOffset.IsValid = int.TryParse(text, out n);
            }
        }

        private void NoteStart_OnTextChanged(string text)
        {
            // Same pattern as the octave handler: the mapping is updated live only for an
            // already-mapped track, and the flag is updated in every case.
            if ((mSelectedItem != null) && (mLayer.LayerMaps.ContainsKey(mSelectedItem)))
            {
                int n;
                if (int.TryParse(text, out n))
                {
                    mLayer.LayerMaps[mSelectedItem].NoteStart = n;
                    noteStart.IsValid = true;
                }
                else
                {
                    noteStart.IsValid = false;
                }
            }
            else
            {
                int n;
                noteStart.IsValid = int.TryParse(text, out n);
            }
        }

        private void NoteEnd_OnTextChanged(string text)
        {
            // Same pattern again, for the upper note bound.
            if ((mSelectedItem != null) && (mLayer.LayerMaps.ContainsKey(mSelectedItem)))
            {
                int n;
                if (int.TryParse(text, out n))
                {
                    mLayer.LayerMaps[mSelectedItem].NoteEnd = n;
                    noteEnd.IsValid = true;
                }
                else
                {
                    noteEnd.IsValid = false;
                }
            }
            else
            {
                int n;
                noteEnd.IsValid = int.TryParse(text, out n);
            }
        }

        void ZSController_OnTrackAdded(Track obj)
        {
            // Events that arrive before the GUI exists are ignored, and InitializeGuiComponents
            // picks those tracks up later. The layer's own track is skipped so the layer cannot
            // map itself. Adding the same track twice throws from the dictionary.
            if ((Gui != null)&&(obj.DspSynthesizer != mLayer))
            {
                ListboxItem item = new ListboxItem(Gui, obj.ToString(), obj);
                item.ItemPanel.Height = 23;
                mItems.Add(obj, item);
                availableSynthesizers.AddItem(item);
            }

        }

        private void ZSController_OnTrackRemoved(Track obj)
        {
            // Uses the same filter as the add handler, so the lookup below expects the track to
            // have been added through it. The layer's mapping for the removed track is left as it
            // is here.
            if ((Gui != null)&&(obj.DspSynthesizer != mLayer))
            {
                var item = mItems[obj];
                mItems.Remove(obj);
                if (mSelectedItem == obj)
                {
                    // Cleared so later text edits and Map clicks cannot refer to a track that is
                    // gone.
                    mSelectedItem = null;
                }
                availableSynthesizers.RemoveItem(item);
            }
        }

        void AvailableSynthesizers_OnSelectedListboxItem(object sender, ListboxItem selectedItem)
        {
            mSelectedItem = (Track)selectedItem.ItemObject;
            // An unmapped track gets the default values and has all three flags set valid, so Map
            // can proceed straight away.
            if (!UpdateSelected())
            {
                noteStart.Text = "0";
                noteEnd.Text = "120";
                ocaveOffset.Text = "0";
                noteStart.IsValid = true;
                noteEnd.IsValid = true;
                ocaveOffset.IsValid = true;
            }
        }

        /// <summary>
        /// For a mapped track, copies its values into the boxes, labels the button Unmap and
        /// returns true. For an unmapped track it only relabels the button Map, leaves the boxes
        /// untouched and returns false.
        /// </summary>
        private bool UpdateSelected()
        {
            if (mLayer.LayerMaps.ContainsKey(mSelectedItem))
            {
                var map = mLayer.LayerMaps[mSelectedItem];
                noteStart.Text = map.NoteStart.ToString();
                noteEnd.Text = map.NoteEnd.ToString();
                ocaveOffset.Text = map.OctaveOffset.ToString();
                buttonMap.Label.Text = "Unmap";

                return true;
            }
            else
            {
                buttonMap.Label.Text = "Map";
            }
            return false;
        }


        /// <summary>
        /// Toggles the mapping of the selected track. Removing a mapping clears its highlight.
        /// Adding one checks the three flags in order (start, end, octave) and shows a dialog for
        /// the first invalid one. The int.Parse calls rely on each flag having been set by TryParse
        /// on that box's current text.
        /// </summary>
        void Map_OnClick(object sender, double x, double y, int id)
        {
            if (mSelectedItem != null)
            {
                if (mLayer.LayerMaps.ContainsKey(mSelectedItem))
                {
                    mLayer.LayerMaps.Remove(mSelectedItem);
                    buttonMap.Label.Text = "Map";
                    UnselectListItem(mItems[mSelectedItem].ItemPanel);
                }
                else
                {
                    if (!noteStart.IsValid)
                    {
                        DialogManager.Show("Note start has not valid input.", "Map layer", DialogIcon.Information);
                    }
                    else if (!noteEnd.IsValid)
                    {
                        DialogManager.Show("Note end has not valid input.", "Map layer", DialogIcon.Information);
                    }
                    else if (!ocaveOffset.IsValid)
                    {
                        DialogManager.Show("Octave offset has not valid input.", "Map layer", DialogIcon.Information);
                    }
                    else
                    {
                        Layer.LayerMap map = new Layer.LayerMap();
                        map.Synthesizer = mSelectedItem;
                        map.NoteStart = int.Parse(noteStart.Text);
                        map.NoteEnd = int.Parse(noteEnd.Text);
                        map.OctaveOffset = int.Parse(ocaveOffset.Text);
                        mLayer.LayerMaps.Add(mSelectedItem, map);
                        SelectListItem(mItems[mSelectedItem].ItemPanel);
                        buttonMap.Label.Text = "Unmap";
                    }
                }
            }
            else
            {
                DialogManager.Show("You must select a synthesizer to map.", "Map layer", DialogIcon.Information);
            }
        }

        static void SelectListItem(Panel panel)
        {
            // Alpha 90 gives a translucent orange that marks mapped tracks, separate from the
            // list's own selection.
            Color col = Color.Orange;
            col.A = 90;
            panel.BackgroundColor = col;
        }

        static void UnselectListItem(Panel panel)
        {
            panel.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// Runs both after GUI setup and when the layer reports parsed data. The null and count
        /// check covers a parse that arrives before the list exists. The nested loop tints every
        /// item whose track is a key in LayerMaps, then index 0 is selected and the controls are
        /// refreshed from its mapping.
        /// </summary>
        private void SelectFirstAndUpdate()
        {
            if ((availableSynthesizers != null)&&(availableSynthesizers.Count>0))
            {
                foreach (var item in availableSynthesizers.Items)
                {
                    foreach (var layerMap in mLayer.LayerMaps)
                    {
                        if (item.ItemObject == layerMap.Key)
                        {
                            SelectListItem(item.ItemPanel);
                        }
                    }
                }
                availableSynthesizers.SelectIndex(0);
                UpdateSelected();
            }
        }
	}

}
