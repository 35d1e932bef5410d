using System;
using System.Collections.Generic;
using System.IO;

using SoundEngine3.MIDI.Meta;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.AudioFile;
using SoundEngine3.AudioProcessing;
using RaltaTo.Core;
using RaltaTo.Core.Album;
using RaltaTo.Core.DspPlugins;
using InterpolationState = SoundEngine3.AudioProcessing.Algorithms.SampleInterpolations.InterpolationState;

namespace ValraVo.DspPlugins.Synthesizers
{
   /// <summary>
   /// Plays one audio file, the content file in FilePath (the "Filename" parameter): a note starts
   /// it from the beginning at its own pitch and it plays to its end, the way a non-looping
   /// SamplerSynth voice ignores the note-off (an audio pattern's one note is a beat long, its
   /// reference as long as the file); a new note or the sequencer's stop ends it. Audio tracks,
   /// recorded takes and the core's preview player are AudioSamples.
   /// </summary>
   public class AudioSample : CoreDspSynthesizerPlugin, IAudioSample
   {
      static int UniqueIdNext;

      ContentFile mFilePath;
      AudioBase mAudio;
      AudioNotifier mNotifier;
      List<MidiMessage> mMidiMessages = new List<MidiMessage>();
      ParameterPropertiesDirect mFilename;

      // The voice: where it starts in this buffer, how far into the file it is.
      bool mPlaying, mBegun, mStop;
      int mVoiceId, mStartFrame;
      double mPosition, mVolyme;

      public AudioSample(RaltaToContext context, DspPluginInfo dspPlugin) : base(context, dspPlugin)
      {
         SupportAudioProcessing = true;
         mNotifier = new AudioNotifier(null, this);

         mFilename = new ParameterPropertiesDirect(this);
         mFilename.Label = "Filename";
         mFilename.Flags = ParameterPropertiesFlags.ContentFileType;
         mFilename.DirectGetObject += () => FilePath;
         mFilename.DirectSetObject += value => FilePath = (ContentFile)value;
         AddParameter(mFilename);
      }

      /// <summary>
      /// The file played; setting it loads it, and a file that can't be read is reported as the
      /// DSP's error as SamplerSynth reports a missing one.
      /// </summary>
      public ContentFile FilePath
      {
         get { return mFilePath; }
         set
         {
            if (value == null)
            {
               UnloadSample();
               return;
            }
            try
            {
               LoadSample(value);
            }
            catch (IOException)
            {
               AddError("'" + value.FromAlbumFilePath + "' was not found on disk.");
            }
         }
      }

      /// <summary>
      /// Set on the preview player: its files are not attached to it as content it uses.
      /// </summary>
      public bool IgnoreContentAttachement { get; set; }

      public override Version Version { get { return DspPluginInfo.DefaultVersion; } }

      public override AudioNotifier GetAudioNotifier()
      {
         return mNotifier;
      }

      /// <summary>
      /// Reads the content file through the sound engine's sample formats; throws
      /// NotSupportedException when none reads it.
      /// </summary>
      public void LoadSample(ContentFile fileItem)
      {
         AudioBase audio;
         using (Stream stream = CoreContext.OpenContentFile(fileItem))
         {
            audio = SoundEngineContext.CreateAudioSampleByStream(stream);
         }

         if (audio == null)
         {
            throw new NotSupportedException("'" + fileItem.FilenameWithExtension + "' is no supported audio file.");
         }

         LoadSampleUsed(audio, fileItem);
      }

      /// <summary>
      /// Plays the audio already in memory (a take being recorded) as the content file's.
      /// </summary>
      public void LoadSampleUsed(AudioBase audio, ContentFile contentFile)
      {
         lock (SoundEngineContext.SoundLocker)
         {
            if (mFilePath != null)
            {
               RemoveContentFile(mFilePath);
            }
            mAudio = audio;
            mFilePath = contentFile;
            mPlaying = false;
            if (!IgnoreContentAttachement)
            {
               AddContentFile(contentFile);
            }
         }
         mNotifier.AudioFile = audio;
         mFilename.Display = contentFile.FilenameWithExtension;
      }

      /// <summary>
      /// Stops the sound and lets the file go.
      /// </summary>
      public void UnloadSample()
      {
         lock (SoundEngineContext.SoundLocker)
         {
            if (mFilePath != null)
            {
               RemoveContentFile(mFilePath);
            }
            mAudio = null;
            mFilePath = null;
            mPlaying = false;
         }
         mNotifier.AudioFile = null;
         mFilename.Display = null;
      }

      protected override void OnStoped()
      {
         mStop = true;
      }

      protected override void OnProcessEvents(List<MidiMessage> midiMessages)
      {
         for (int i = 0; i < midiMessages.Count; i++)
         {
            if (midiMessages[i].MidiData.Status == MidiStatus.NoteOn)
            {
               mMidiMessages.Add(midiMessages[i]);
            }
         }
      }

      public override void OnProcess(BaseAudioBuffer output)
      {
         output.Clear();
         Channel left = output.Channels[0];
         Channel right = output.Channels.Length > 1 ? output.Channels[1] : null;

         if (mStop)
         {
            mStop = false;
            Play(left, right, 0, true);
         }

         for (int i = 0; i < mMidiMessages.Count; i++)
         {
            MidiMessage midi = mMidiMessages[i];
            if (mAudio != null)
            {
               // A new note cuts the sounding one where it starts.
               int frame = (int)Math.Max(0, midi.DeltaFrame);
               Play(left, right, frame, true);

               mVoiceId = ++UniqueIdNext;
               mStartFrame = frame;
               mPosition = 0;
               mVolyme = midi.MidiData.Parameter2 / 127.0;
               mBegun = false;
               mPlaying = true;
            }
         }
         mMidiMessages.Clear();

         Play(left, right, left.BufferSize, false);
      }

      /// <summary>
      /// Renders the voice up to the frame; it ends there when end is set or the file has no more.
      /// </summary>
      void Play(Channel left, Channel right, int toFrame, bool end)
      {
         if (!mPlaying)
            return;

         // Only the file's own rate (and the global pitch) changes the speed.
         double pitch = SoundEngineContext.SampleRatePitch(mAudio.SourceSampleRate);

         double played = mAudio.Process(left, right, mBegun ? InterpolationState.Continue : InterpolationState.Begin,
            mVoiceId, mPosition, mStartFrame, toFrame, false, pitch, pitch, mVolyme, mVolyme, 0, 0);
         mBegun = true;
         mPosition += played;
         mStartFrame = 0;

         if (end || played == 0)
         {
            mAudio.Process(left, right, InterpolationState.End, mVoiceId, mPosition, 0, 0, false, pitch, pitch, mVolyme, mVolyme, 0, 0);
            mPlaying = false;
         }
      }
   }
}
