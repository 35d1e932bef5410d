using System;
using System.Collections.Generic;
using SharpDepend.Storage;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.SequenceContent;
using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;

namespace ValraVo.DspPlugins.Synthesizers
{
    /// <summary>
    /// Plays its notes on the synthesizers of other tracks: each mapped track gets the notes
    /// between its NoteStart and NoteEnd, moved by its octave offset. The layer makes no sound
    /// of its own.
    /// </summary>
    public class Layer : CoreDspSynthesizerPlugin
    {
        public class LayerMap
        {
            public Track Synthesizer;
            public int NoteStart;
            public int NoteEnd;
            public int OctaveOffset;
        }

        List<MidiMessage> mForward = new List<MidiMessage>();

        /// <summary>
        /// Raised when saved maps have been loaded.
        /// </summary>
        public event Action OnParsedData;

        public Dictionary<Track, LayerMap> LayerMaps { get; private set; }

        public Layer(RaltaToContext application, DspPluginInfo dspPlugin)
            : base(application, dspPlugin)
        {
            LayerMaps = new Dictionary<Track, LayerMap>();
            SupportAudioProcessing = false;
        }

        public override Version Version { get { return DspPluginInfo.DefaultVersion; } }

        public override string PluginInfo { get { return DspPluginInfo.DefaultPluginInfo; } }

        public override void OnProcess(BaseAudioBuffer output)
        {
        }

        /// <summary>
        /// Notes go to each map whose range holds them; other messages go to every map.
        /// </summary>
        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
            foreach (LayerMap map in LayerMaps.Values)
            {
                BaseDspPluginInstance synthesizer = map.Synthesizer.DspSynthesizer;
                if (synthesizer == null || synthesizer == this)
                    continue;

                mForward.Clear();
                for (int i = 0; i < midiMessages.Count; i++)
                {
                    MidiMessage message = midiMessages[i];
                    MidiStatus status = message.MidiData.Status;
                    if (status == MidiStatus.NoteOn || status == MidiStatus.NoteOff)
                    {
                        int key = message.MidiData.Parameter1;
                        if (key < map.NoteStart || key > map.NoteEnd)
                            continue;
                        key += map.OctaveOffset * 12;
                        if (key < 0 || key > 127)
                            continue;
                        message.MidiData.Parameter1 = (byte)key;
                    }
                    mForward.Add(message);
                }
                if (mForward.Count > 0)
                    synthesizer.ProcessEvents(mForward);
            }
        }

        protected override void PackData(CustomNode node)
        {
            CustomNode maps = new CustomNode(node);
            maps.Name = "Maps";
            foreach (LayerMap map in LayerMaps.Values)
            {
                CustomNode item = new CustomNode(maps);
                item.Name = "Map";
                item.AddProperty("Track", map.Synthesizer.Name);
                item.AddProperty("Start", map.NoteStart);
                item.AddProperty("End", map.NoteEnd);
                item.AddProperty("Octave", map.OctaveOffset);
            }
        }

        CustomNode mLoadedData;

        /// <summary>
        /// While a song loads, the tracks after this one's are not made yet, so the maps are
        /// restored at OnLoaded, once the song's tracks are all there.
        /// </summary>
        protected override void UnpackData(CustomNode node)
        {
            mLoadedData = node;
            if (CoreContext.LoadingState == LoadingState.Loaded)
                OnLoaded();
        }

        /// <summary>
        /// A map is restored onto the track of its name; a map of a track the song lacks is
        /// reported and dropped.
        /// </summary>
        public override void OnLoaded()
        {
            if (mLoadedData == null)
                return;
            LayerMaps.Clear();
            CustomNode maps = mLoadedData.Get("Maps");
            mLoadedData = null;
            if (maps != null)
            {
                foreach (CustomNode item in maps.Nodes)
                {
                    string name = item.GetPropertyValue("Track");
                    Track track = null;
                    foreach (Track t in CoreContext.SoundEngine.Sequencer.Tracks)
                    {
                        if (t.Name == name)
                        {
                            track = t;
                            break;
                        }
                    }
                    if (track == null || LayerMaps.ContainsKey(track))
                    {
                        AddError("Layered track '" + name + "' was not found.");
                        continue;
                    }
                    LayerMaps.Add(track, new LayerMap
                    {
                        Synthesizer = track,
                        NoteStart = item.GetPropertyValue<int>("Start"),
                        NoteEnd = item.GetPropertyValue<int>("End"),
                        OctaveOffset = item.GetPropertyValue<int>("Octave"),
                    });
                }
            }
            if (OnParsedData != null)
                OnParsedData();
        }
    }
}
