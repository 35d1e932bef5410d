/*
 * Implements a sample-based synthesizer that maps MIDI note numbers to decoded audio samples and
 * plays them back pitched to the incoming notes. Incoming note-on and note-off messages are queued
 * by OnProcessEvents and consumed by OnProcess. OnProcess turns each note-on into an
 * OngoingAudioSample voice, choosing the nearest mapped sample at or below the note. It then
 * renders every live voice into the output buffer, carrying the last pitch, volume and pan between
 * buffers so changes can be interpolated. The note-to-sample map is filled through
 * LoadAudioFromFile and _LoadAudioFromContent, kept in step with the plugin's content files and UI
 * labels, and saved or restored either as embedded hex data or as file references.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SoundEngine3.MIDI.Meta;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins;
using RaltaTo.Core;
using RaltaTo.Core.Album;
using RaltaTo.Core.DspPlugins;
using RaltaTo.Core.DspPlugins.Attributes;
using SoundEngine3.DspPlugins.Attributes;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioProcessing.Algorithms;
using RaltaTo.DspPlugins;
using SharpDepend.Storage;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.AudioFile;
using static SharpDepend.Manager;
using SoundEngine3.AudioProcessing;
using RaltaTo.Core.Utils;
using InterpolationState = SoundEngine3.AudioProcessing.Algorithms.SampleInterpolations.InterpolationState;

namespace ValraVo.DspPlugins.Synthesizers
{
   /// <summary>
   /// Factory that registers the sampler under the name "SamplerSynth" as a synthesizer and builds
   /// new instances for a context.
   /// </summary>
   public class SamplerSynthDescription : IDspPlugin
   {
      public DspPluginInfo GetDspPluginInfo()
      {
         return new DspPluginInfo("SamplerSynth", DspType.Synthesizer);
      }

      public BaseDspPluginInstance CreateDsp(RaltaTo.Core.RaltaToContext context, DspPluginInfo info)
      {
         return new SamplerSynth(context, info);
      }
   }

   public class SamplerSynth : CoreDspSynthesizerPlugin
   {
      const int ITEM_HEIGHT = 30; static Color s_itemColor = new SharpDepend.Datatypes.Color(64, 66, 68, 80);

      /// <summary>
      /// Must be called before any sample is loaded or unloaded, because loading and unloading call
      /// the UI without a null check.
      /// </summary>
      internal void SetUI(ISamplerSynthUI ui)
      {
         mSamplerSynthUI = ui;
      }

      /// <summary>
      /// Gain multiplied into a voice's velocity volume once, at note-on, so changes only affect
      /// notes started afterwards.
      /// </summary>
      public double Volyme { get; set; }
      public double Pitch { get; private set; }
      public double Tune { get; private set; }
      public bool Loop { get; private set; }

      /// <summary>
      /// Key: Note
      /// </summary>
      Dictionary<int, AudioBaseWithPath> m_audios = new Dictionary<int, AudioBaseWithPath>();

      List<MidiMessage> mMidiMessages;
      List<OngoingAudioSample> mOngoingSamples;

      internal ParameterPropertiesDirect volyme, pitch, note, looping;

      /// <summary>
      /// Sets up the four host parameters. Each one reads and writes a property through the direct
      /// get and set delegates below.
      /// </summary>
      public SamplerSynth(RaltaToContext application, DspPluginInfo dspInfo) : base(application, dspInfo)
      {
         mMidiMessages = new List<MidiMessage>();
         mOngoingSamples = new List<OngoingAudioSample>();
         Volyme = 1;
         SupportAudioProcessing = true;

         AddAttribute(new EmbeddedContentAttribute());

         #region Params
         #region Volyme
         volyme = new ParameterPropertiesDirect(this);
         volyme.Label = "Volyme";
         volyme.DirectGet += this.VolymeDirectGet;
         volyme.DirectSet += this.VolymeDirectSet;
         volyme.MinValue = 0;
         volyme.MaxValue = 2;
         AddParameter(volyme);
         #endregion

         #region Pitch
         pitch = new ParameterPropertiesDirect(this);
         pitch.Label = "Pitch";
         pitch.DirectGet += this.PitchDirectGet;
         pitch.DirectSet += this.PitchDirectSet;
         // Pitch is in semitones and is added to Tune when the shared pitch factor is computed in
         // OnProcess.
         pitch.MinValue = -1.0;
         pitch.MaxValue = 1.0;
         AddParameter(pitch);
         #endregion

         #region Note
         note = new ParameterPropertiesDirect(this);
         note.Label = "Tune";
         note.DirectGet += this.NoteDirectGet;
         note.DirectSet += this.NoteDirectSet;
         note.MinValue = -12;
         note.MaxValue = 12;
         AddParameter(note);
         #endregion

         #region Loop
         looping = new ParameterPropertiesDirect(this);
         looping.Label = "Loop";
         looping.DirectGet += this.LoopingDirectGet;
         // The loop flag is stored as a bool, so any value of 0.5 or more counts as on.
         looping.DirectSet += this.LoopingDirectSet;
         looping.MinValue = 0;
         looping.MaxValue = 1;
         AddParameter(looping);
         #endregion
         #endregion
      }

      /// <summary>
      /// Linear search by file name, so several notes that use one file share the first
      /// AudioBaseWithPath found.
      /// </summary>
      internal AudioBaseWithPath GetAudioBase(String filenameWithExtension)
      {
         foreach (KeyValuePair<int, AudioBaseWithPath> pair in m_audios)
         {
            if (pair.Value.File.FilenameWithExtension.Equals(filenameWithExtension))
            {
               return pair.Value;
            }
         }

         return null;
      }

      /// <summary>
      /// Drops the folder part of the path and matches only the file name against this plugin's own
      /// content files.
      /// </summary>
      internal ContentFile GetContentFileByFilename(string path)
      {
         string filename = StringUtils.GetFilenameOrFolderNameFromFullPath(path);

         foreach (ContentFile file in ContentFiles)
         {
            if (file.FilenameWithExtension.Equals(filename))
            {
               return file;
            }
         }

         return null;
      }

      #region Packing
      /// <summary>
      /// Writes one child node per mapped note under "Notes". Embedded mode stores the note (K),
      /// the relative path (P) and the file bytes as hex (S). Otherwise it stores only the note and
      /// the album file name (F).
      /// </summary>
      protected override void PackData(CustomNode node)
      {
         CustomNode notes = new CustomNode(node);
         notes.Name = "Notes";

         if (GetAttribute<EmbeddedContentAttribute>().Value)
         {
            foreach (KeyValuePair<int, AudioBaseWithPath> pair in this.m_audios)
            {
               CustomNode item = new CustomNode(notes);

               string from = pair.Value.File.RelativeFilePath;
               string path = pair.Value.File.FromAlbumFilePath;

               // The whole file is read into the hex property, so the saved size grows with the
               // sample size.
               using (Stream stream = FileManager.OpenFile(path))
               {
                  item.AddProperty("IsEmbedded", true);
                  item.AddProperty("K", pair.Key);
                  item.AddProperty("P", from);
                  item.AddProperty("S", HexConverter.ToHex(stream));
               }
            }
         }
         else
         {
            foreach (KeyValuePair<int, AudioBaseWithPath> audio in this.m_audios)
            {
               CustomNode item = new CustomNode(notes);

               string from = audio.Value.File.RelativeFilePath;

               ContentFile file = CoreContext.GetContentFileByFileItem(from);

               item.AddProperty("K", audio.Key);
               item.AddProperty("F", file.FilenameWithExtension);
            }
         }
      }

      /// <summary>
      /// Reverses PackData, and an item without "IsEmbedded" is treated as a reference. For
      /// embedded items it first looks for the file in the album. Next it tries the album folder on
      /// disk, and only then recreates a content file from the hex bytes.
      /// </summary>
      protected override void UnpackData(CustomNode node)
      {
         foreach (CustomNode item in node.Get("Notes").Nodes)
         {
            bool isEmbedded = item.GetPropertyValue<Boolean>("IsEmbedded", false);

            if (isEmbedded)
            {
               int note = item.GetPropertyValue<int>("K");
               String filePath = item.GetPropertyValue("P");

               ContentFile file = null;

               file = CoreContext.GetContentFileByFileItem(filePath);

               if (file == null)
               {
                  // The relative path is placed under the album's folder, and that path is placed
                  // under the solution folder to test whether the file is still on disk.
                  string path = CoreContext.CurrentAlbum.Filename + "/" + filePath;
                  string absolutePath = CoreContext.CurrentAlbum.SolutionFolder + "/" + path;

                  if (FileManager.PathExist(absolutePath, false))
                  {
                     file = CoreContext.IncludeRelativeFileAsContentFile(path);
                  }
               }

               Stream stream = null;

               if (file == null)
               {
                  // A new uniquely named content file is created, and its write stream is filled
                  // from the hex data below.
                  file = CoreContext.CreateUniqueContentFile(filePath, out stream);

                  var hex = item.GetPropertyValue<string>("S", null);

                  if (hex != null)
                  {
                     using (MemoryStream s = HexConverter.FromHex<MemoryStream>(hex))
                     {
                        // Disposing the write stream after copying finishes writing the recreated
                        // file before the bytes are decoded from memory.
                        using (Stream ws = stream)
                        {
                           s.CopyTo(stream);
                        }

                        // The memory stream passed on has been read to its end by CopyTo;
                        // its position is reset before loading.
                        s.Position = 0;
                        LoadAudioFromFile(file.FromAlbumFilePath, note, s);
                     }
                  }
               }
               else
               {
                  // The file is already known, so the sample is decoded from its own stream rather
                  // than from saved bytes.
                  using (Stream s = file.GetStream()) { LoadAudioFromFile(file.FromAlbumFilePath, note, s); }
               }
            }
            else
            {
               int note = item.GetPropertyValue<int>("K");
               String filename = item.GetPropertyValue("F");

               ContentFile file = CoreContext.GetContentFileByFileItem(filename);

               if (file != null)
               {
                  // Reference items load directly from the album's content, without registering a
                  // new file.
                  _LoadAudioFromContent(note, null, file);
               }
               else
               {
                  AddError("'" + filename + "' was not found included in album.");
               }
            }
         }
      }

      public override Version Version { get { return DspPluginInfo.DefaultVersion; } }

      public override String PluginInfo
      {
         get
         {
            return DspPluginInfo.DefaultPluginInfo;
         }
      }
      #endregion

      #region Event/Process
      /// <summary>
      /// Keeps only note-on and note-off messages. They are queued until the next OnProcess so that
      /// voices start and stop inside the render call.
      /// </summary>
      protected override void OnProcessEvents(List<MidiMessage> midiMessages)
      {
         for (int i = 0; i < midiMessages.Count; i++)
         {
            MidiMessage midi = midiMessages[i];

            if (midi.MidiData.Status == MidiStatus.NoteOn || midi.MidiData.Status == MidiStatus.NoteOff)
            {
               this.mMidiMessages.Add(midi);
            }
         }
      }

      /// <summary>
      /// Static, so the ids are unique across all sampler instances; every note-on takes the next
      /// value.
      /// </summary>
      static private int UniqueIdNext;

      public override void OnProcess(BaseAudioBuffer output)
      {
         // With no mapped samples the output buffer is left untouched, including not being
         // cleared.
         if (m_audios.Count > 0)
         {
            output.Clear();

            if (this.mMidiMessages.Count > 0)
            {
               for (int i = 0; i < this.mMidiMessages.Count; i++)
               {
                  MidiMessage midi = this.mMidiMessages[i];

                  if (midi.MidiData.Status == MidiStatus.NoteOn)
                  {
                     // OngoingAudioSample is a struct, so the voice is built as a local copy and
                     // only takes effect when added to the list.
                     OngoingAudioSample action = OngoingAudioSample.Default;
                     action.UniqueId = ++UniqueIdNext;
                     bool loop = this.Loop;

                     action.SetMidi(ref midi);
                     // SetMidi has already set volume from velocity; for example, velocity 127
                     // with Volyme 0.5 gives 1.0 * 0.5 = 0.5.
                     action.Volyme *= this.Volyme;
                     action.Loop = loop;
                     action.ID = midi.MidiData.Parameter1;
                     // The note's frame offset within the current buffer; OnProcess lowers it by
                     // the buffer size after each buffer.
                     action.StartSample = midi.DeltaFrame;
                     action.Running = true;
                     // Pitch holds the MIDI note number for now because GetNearestAudio reads it
                     // as the note; it is replaced by a playback ratio just below.
                     action.Pitch = midi.MidiData.Parameter1;

                     int audioNote = 0;

                     AudioBase audio = GetNearestAudio(ref action, ref audioNote);

                     // Semitone distance between the played note and the chosen sample's root
                     // note.
                     int key = midi.MidiData.Parameter1 - audioNote;
                     if (key == 0)
                     {
                        action.LastPitch = action.Pitch = 1 * 1;
                     }
                     else
                     {
                        // exp(0.69314718 * x) equals 2 to the power x, so each 12 semitones
                        // doubles the rate; for example, key 7 gives about 1.498, and key -8 gives
                        // about 0.630.
                        action.LastPitch = action.Pitch = 1 * Math.Exp(0.69314718 * (key / 12.0));
                     }
                     action.Audio = audio;
                     // A looping voice has no natural end until a note-off sets its stop frame; a
                     // one-shot voice stops at the sample's length.
                     action.StopSample = loop ? double.MaxValue : audio.Length;

                     mOngoingSamples.Add(action);
                  }
                  else if (midi.MidiData.Status == MidiStatus.NoteOff)
                  {
                     // Every live voice on that note is released, not just the newest one. Each
                     // changed struct must be written back into the list.
                     for (int i2 = 0; i2 < mOngoingSamples.Count; i2++)
                     {
                        OngoingAudioSample action = mOngoingSamples[i2];

                        if (action.ID == midi.MidiData.Parameter1 && !action.Disposed)
                        {
                           if (action.Loop)
                           {
                              // Only looping voices are cut at the note-off frame; one-shot voices
                              // are marked released but play on until their sample ends.
                              action.StopSample = midi.DeltaFrame;
                           }

                           action.Disposed = true;

                           mOngoingSamples[i2] = action;
                        }
                     }
                  }
               }

               this.mMidiMessages.Clear();
            }

            if (this.mOngoingSamples.Count > 0)
            {
               // Same semitone-to-ratio formula as above, applied to Pitch plus Tune; for example,
               // Tune 12 with Pitch 0 gives a factor of 2.
               double commonPitch = Math.Exp(0.69314718 * ((this.Pitch + this.Tune) / 12));

               // Iterates backwards so that RemoveAt on finished voices does not shift voices that
               // have not been visited yet.
               for (int i = mOngoingSamples.Count - 1; i >= 0; i--)
               {
                  OngoingAudioSample action = mOngoingSamples[i];

                  double actionPitch = action.Pitch;
                  double pitch = actionPitch * commonPitch;

                  // Scales the rate by a factor that SoundEngineContext gives for the sample's
                  // source rate, so samples at other rates play back at their proper speed.
                  pitch *= SoundEngineContext.SampleRatePitch(action.Audio.SourceSampleRate);

                  InterpolationState state;
                  double nextStartSample = 0;

                  // A voice that has rendered nothing yet starts interpolation fresh, with its
                  // previous values equal to its current ones so no ramp is applied.
                  if (action.ProcessedSamples == 0)
                  {
                     state = InterpolationState.Begin;
                     action.LastVolyme = action.Volyme;
                     action.LastPan = action.Pan;
                     action.LastPitch = pitch;
                  }
                  else
                  {
                     state = InterpolationState.Continue;
                  }

                  int uniqueId = action.UniqueId;

                  // The voice is finished in this buffer when its stop frame falls within the
                  // buffer size; its render then uses the End state.
                  bool disposed = action.StopSample <= SoundEngineContext.BufferSize;

                  if (disposed)
                  {
                     state = InterpolationState.End;
                  }

                  if (output.Channels.Length == 1)
                  {
                     Channel channel = output.Channels[0];
                     int stopAt = channel.BufferSize;

                     // A looping voice is clamped to its stop frame so that it does not play past
                     // the note-off.
                     if (action.Loop)
                     {
                        stopAt = (int)Math.Min(stopAt, action.StopSample);
                     }

                     nextStartSample = action.Audio.Process(channel,
                        null,
                        state, uniqueId, action.ProcessedSamples, Math.Max(0, action.StartSample),
                        stopAt, action.Loop,
                        action.LastPitch, pitch,
                        action.LastVolyme, action.Volyme,
                        action.LastPan, action.Pan);
                  }
                  else if (output.Channels.Length > 1)
                  {
                     Channel channel1 = output.Channels[0];
                     Channel channel2 = output.Channels[1];

                     int stopAt = channel1.BufferSize;

                     if (action.Loop)
                     {
                        stopAt = (int)Math.Min(stopAt, action.StopSample);
                     }

                     nextStartSample = action.Audio.Process(
                        channel1, channel2,
                        state, uniqueId, action.ProcessedSamples, Math.Max(0, action.StartSample),
                        stopAt, action.Loop,
                        action.LastPitch, pitch,
                        action.LastVolyme, action.Volyme,
                        action.LastPan, action.Pan);
                  }

                  action.StartSample -= SoundEngineContext.BufferSize;

                  // The value returned by Process adds up as the voice's position in its sample; a
                  // return of 0 is taken as the sample having ended.
                  action.ProcessedSamples += nextStartSample;

                  if (disposed || nextStartSample == 0)
                  {
                     Channel channel1 = output.Channels[0];
                     Channel channel2 = output.Channels.Length > 1 ? output.Channels[1] : null;

                     // A last End-state call with a stop frame of 0 closes the voice's
                     // interpolation before the voice is dropped.
                     action.Audio.Process(channel1, channel2,
                        InterpolationState.End, uniqueId, action.ProcessedSamples,
                        Math.Max(0, action.StartSample),
                        0, action.Loop,
                        action.LastPitch, pitch,
                        action.LastVolyme, action.Volyme,
                        action.LastPan, action.Pan);

                     mOngoingSamples.RemoveAt(i);
                  }
                  else
                  {
                     // The values used in this buffer become the starting point for the next
                     // buffer's ramp; the struct is then stored back.
                     action.LastPitch = pitch;
                     action.LastPan = action.Pan;
                     action.LastVolyme = action.Volyme;
                     mOngoingSamples[i] = action;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Picks the mapped note with the highest key at or below the voice's note. For example, with
      /// keys 48 and 60, note 55 picks 48. If every key is above the note, it uses the lowest key,
      /// so note 40 picks 48.
      /// </summary>
      private AudioBase GetNearestAudio(ref OngoingAudioSample actionNote, ref int audioNote)
      {
         if (m_audios.Count == 0)
         {
            throw new Exception("No audio is not mappen. Can not get nearest audio.");
         }

         audioNote = -1;

         foreach (KeyValuePair<int, AudioBaseWithPath> pair in m_audios)
         {
            if ((actionNote.Pitch >= pair.Key) && (pair.Key > audioNote))
            {
               audioNote = pair.Key;
            }
         }

         if (audioNote == -1)
         {
            // Starting value for the minimum search, so keys of 999 or more are never chosen here.
            int min = 999;

            foreach (KeyValuePair<int, AudioBaseWithPath> pair in m_audios)
            {
               if (pair.Key < min)
               {
                  min = pair.Key;
               }
            }

            audioNote = min;
         }

         return m_audios[audioNote].Audio;
      }

      private AudioBase GetExistedAudio(int note)
      {
         if (m_audios.ContainsKey(note))
         {
            return m_audios[note].Audio;
         }

         return null;
      }

      internal Boolean AudioExist(int note)
      {
         return m_audios.ContainsKey(note);
      }

      /// <summary>
      /// Adds, replaces or, when audio is null, removes the sample for a note. After a replace or
      /// remove, the old file's content entry is released only when no other note still uses a file
      /// with that name.
      /// </summary>
      internal void LoadAudio(AudioBaseWithPath audio, int note)
      {
         Boolean exist = m_audios.ContainsKey(note);

         if (exist)
         {
            var file = m_audios[note].File;

            if (audio == null)
            {
               m_audios.Remove(note);
            }
            else
            {
               m_audios[note] = audio;
            }

            if (GetAudioBase(file.FilenameWithExtension) == null)
            {
               if (ContentFiles.Contains(file))
               {
                  RemoveContentFile(file);
               }
            }
         }
         else
         {
            if (audio != null)
            {
               m_audios.Add(note, audio);
            }
         }
      }

      /// <summary>
      /// The keys are copied first, because UnloadAudio removes entries from m_audios while the
      /// loop is running.
      /// </summary>
      internal void ClearAudioSamples()
      {
         foreach (int note in new List<int>(m_audios.Keys))
         {
            UnloadAudio(note);
         }
      }

      /// <summary>
      /// Reloads every note that uses the changed file. It unloads all of them first, then loads
      /// each from the file's album path.
      /// </summary>
      protected override void OnContentFileHasUpdated(ContentFile contentFile)
      {
         List<int> notes = new List<int>();
         foreach (KeyValuePair<int, AudioBaseWithPath> pair in m_audios)
         {
            if (pair.Value.File == contentFile)
            {
               // Notes are collected first: reloading changes m_audios, so enumeration cannot
               // continue.
               notes.Add(pair.Key);
            }
         }

         foreach (int n in notes)
         {
            UnloadAudio(n);
         }

         foreach (int n in notes)
         {
            LoadAudioFromFile(contentFile.FromAlbumFilePath, n, null);
         }
      }

      /// <summary>
      /// Removes the UI label before the mapping, so the UI and m_audios stay in step.
      /// </summary>
      internal void UnloadAudio(int note)
      {
         mSamplerSynthUI.RemoveLabelInNote(note);
         LoadAudio(null, note);
      }

      /// <summary>
      /// Resolves the file among this plugin's content files first, then among the album's files.
      /// As a last step it copies it into the album marked for automatic removal. Only then does it
      /// register it with the plugin and decode it.
      /// </summary>
      private void LoadAudioFromFile(string filePath, int note, Stream customStream)
      {
         ContentFile file = GetContentFileByFilename(filePath);

         if (file == null)
         {
            string filename = StringUtils.GetFilenameOrFolderNameFromFullPath(filePath);

            ContentFile file2 = CoreContext.GetContentFileByFileItem(filename);

            if (file2 == null)
            {
               file = CoreContext.CopyFileItemToAlbum(filePath);
               file.AllowAutomaticRemoveWhenNotUsed = true;
            }
            else
            {
               file = file2;
            }

            AddContentFile(file);
         }

         _LoadAudioFromContent(note, customStream, file);
      }

      /// <summary>
      /// Decodes from the given stream if there is one, otherwise from the content on disk; a
      /// missing file is reported with AddError and nothing is mapped.
      /// </summary>
      private void _LoadAudioFromContent(int note, Stream customStream, ContentFile content)
      {
         AudioBase audioSample = null;

         if (customStream == null)
         {
            if (CoreContext.ContentFileExistOnDisk(content))
            {
               using (Stream stream = CoreContext.OpenContentFile(content))
               {
                  audioSample = SoundEngineContext.CreateAudioSampleByStream(stream);
               }
            }
            else
            {
               AddError("'" + content.FromAlbumFilePath + "' was not found on disk.");
            }
         }
         else
         {
            audioSample = SoundEngineContext.CreateAudioSampleByStream(customStream);
         }

         if (audioSample != null)
         {
            // A UI label is added only for a note that had no sample before; replacing a sample
            // keeps the existing label.
            if (!AudioExist(note))
            {
               mSamplerSynthUI.InsertLabelInNote(note);
            }

            // If a sample from a file with the same name is already mapped, that entry is reused
            // and the newly decoded sample is not kept.
            AudioBaseWithPath content1 = GetAudioBase(content.FilenameWithExtension);

            if (content1 == null)
            {
               content1 = new AudioBaseWithPath() { Audio = audioSample, File = content };
            }

            LoadAudio(content1, note);
         }
      }

      /// <summary>
      /// Pairs a decoded sample with the content file it came from, so that file names and cleanup
      /// can be traced back from a note.
      /// </summary>
      internal class AudioBaseWithPath
      {
         public AudioBase Audio { get; set; }
         public ContentFile File { get; set; }
      }
      #endregion

      #region Disposing
      /// <summary>
      /// Runs the base disposal first, then releases every content file still held by a mapped
      /// sample, and finally empties the map.
      /// </summary>
      public override void Dispose()
      {
         base.Dispose();

         foreach (var audio in m_audios)
         {
            if (ContentFiles.Contains(audio.Value.File))
            {
               RemoveContentFile(audio.Value.File);
            }
         }

         m_audios.Clear();
      }
      #endregion

      List<int> mReadyLabels = new List<int>();

      /// <summary>
      /// Returns the file name of the sample mapped to the key, or an empty string when the key has
      /// none.
      /// </summary>
      public override string GetNoteKeyLabel(int noteKey)
      {
         if (m_audios.ContainsKey(noteKey))
         {
            return StringUtils.GetFilenameFromFullPath(m_audios[noteKey].File.FromAlbumFilePath);
         }
         else
         {
            return String.Empty;
         }
      }

      private double VolymeDirectGet()
      {
         return this.Volyme;
      }
      private void VolymeDirectSet(double value)
      {
         this.Volyme = value;
      }
      private double PitchDirectGet()
      {
         return this.Pitch;
      }
      private void PitchDirectSet(double value)
      {
         this.Pitch = value;
      }
      private double NoteDirectGet()
      {
         return this.Tune;
      }
      private void NoteDirectSet(double value)
      {
         this.Tune = value;
      }
      private double LoopingDirectGet()
      {
         return this.Loop ? 1d: 0d;
      }
      private void LoopingDirectSet(double value)
      {
         this.Loop = value >= 0.5;
      }

      private ISamplerSynthUI mSamplerSynthUI;

      /// <summary>
      /// Per-voice playback state. As a struct, any change made through a local copy must be
      /// written back into mOngoingSamples.
      /// </summary>
      private struct OngoingAudioSample : IOngoingSample
      {
         public double StartSample { get; set; }
         public double Pitch { get; set; }
         public bool Running { get; set; }
         public double ProcessedSamples { get; set; }
         public AudioBase Audio { get; set; }
         public double StopSample { get; set; }
         /// <summary>
         /// The MIDI note that started the voice, used to match note-offs.
         /// </summary>
         public byte ID { get; internal set; }
         public int UniqueId { get; internal set; }
         public bool Loop { get; set; }
         public bool Disposed { get; set; }
         /// <summary>
         /// The span between start and stop frames; for a looping voice before note-off this is
         /// close to double.MaxValue.
         /// </summary>
         public double Total { get { return StopSample - StartSample; } }
         public double Volyme { get; set; }
         public double Pan { get; set; }
         public double LastPitch { get; set; }
         public double LastPan { get; set; }

         public double LastVolyme { get; internal set; }

         /// <summary>
         /// All fields are zero or null; OnProcess fills in each voice from this value.
         /// </summary>
         public static readonly OngoingAudioSample Default;

         /// <summary>
         /// Sets volume and pan and their previous values alike, so the first buffer has no ramp.
         /// Velocity 64 gives a volume of about 0.504, and pan is divided by 128.
         /// </summary>
         public void SetMidi(ref MidiMessage message)
         {
            Volyme = LastVolyme = (message.MidiData.Parameter2 / 127.0);
            Pan = LastPan = (message.Pan / 128.0);
         }
      }
   }
}
