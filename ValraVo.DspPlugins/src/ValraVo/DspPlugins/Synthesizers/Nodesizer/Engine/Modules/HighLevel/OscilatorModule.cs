/*
 * Generates audio by reading a connected waveform buffer at a rate set by MIDI pitch, a tune input
 * and the Frequency parameter, with a gate and amplitude applied per sample. Each Process first
 * builds two per-sample arrays. One is a gate (mRunAndIdleAmp) built from note on and off values
 * on the RunAndIdle input. The other is a note-key track (mToneNext) built from the notes that
 * mMidiToWave extracts from the Pitch input. These arrays and the phase-restart flags then go to
 * the native or managed oscillator routine, together with a phase value that persists between
 * blocks. Without a waveform connection the output is cleared.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using SharpDepend.Classes;

using RaltaTo.Core;
using SoundEngine3.Internal;

using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    [ModuleDisplay("Oscilator")]
    public class OscilatorModule : BaseModule
    {
        /// <summary>
        /// Turns the Pitch input's MIDI buffer into the note list walked by
        /// ProcessFrequencyForward. Each note carries a state and on and off frame offsets within
        /// the block.
        /// </summary>
        MidiMessageToWave mMidiToWave; /*нотки после преобразования*/

        public readonly ModuleInput InTuneController;
        public readonly ModuleInput InPitch;
        public readonly ModuleInput InRunAndIdle;
        public readonly ModuleInput InWaveform;
        public readonly InputModuleParameter ParameterVolyme;
        public readonly InputModuleParameter ParameterFrequency;
        public readonly ModuleOutput Output;

        /// <summary>
        /// Oscillator phase passed by reference to the processing routine, so it continues across
        /// blocks.
        /// </summary>
        double n_currentSample;

        /// <summary>
        /// Number of note-ons on the RunAndIdle input not yet matched by note-offs. The gate is
        /// open while it is above zero.
        /// </summary>
        int mProcessRunning;
        /// <summary>
        /// Per-sample gate, 1 while a note is held and 0 otherwise, filled by ProcessRunAndIdle.
        /// </summary>
        double[] mRunAndIdleAmp;
        /// <summary>
        /// Per-sample note key for the current block, filled by ProcessFrequencyForward.
        /// </summary>
        double[] mToneNext;
        /// <summary>
        /// Sample index of the latest gate opening, relative to the current block. It turns
        /// negative once that opening lies in an earlier block.
        /// </summary>
        int mLaststart;
        int mLaststop;
        /// <summary>
        /// Per-sample flags, set to 1 where a lone note starts, passed to the processing routine as
        /// restart points.
        /// </summary>
        double[] mCurrentSampleRestartAt;
        double[] mDefaultRunAndIndle;
        /// <summary>
        /// All-zero tune used when the Tune input is unconnected.
        /// </summary>
        double[] mDefaultTune;

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Common_Modulizer_Oscilator_Process")]
        public extern static void Common_Modulizer_Oscilator_Process(
            [In]int length,
            [In]int waveformBufferLength,               
            ref double currentSample,
            [In]double[] pitch,
            [In]double[] frequency,
            [In]double[] volyme,
            [In]double[] tune,
            [In]double[] waveformBuffer,
            [Out]double[] outputBuffer,
            [In]double[] runAndIdleAmp,
            [In]double[] mCurrentSampleRestartAt,
            [In]double sampleRate);

        public OscilatorModule(ModuleManager manager)
            : base(manager)
        {
            mMidiToWave = new MidiMessageToWave(manager.SoundEngineContext);

            // All per-sample arrays match the engine buffer size. ChangeBufferSize reallocates
            // them and discards their contents.
            var bufferSize = SoundEngineContext.BufferSize;

            mRunAndIdleAmp = new double[bufferSize];
            mToneNext = new double[bufferSize];
            mCurrentSampleRestartAt = new double[bufferSize];
            mDefaultRunAndIndle = new double[bufferSize];
            mDefaultTune = new double[bufferSize];

            AddInput(InTuneController = new ModuleInput("Tun", "Tune", IOType.Audio, this));
            AddInput(InPitch = new ModuleInput("Pch", "Pitch", IOType.Midi, this));
            AddInput(InRunAndIdle = new ModuleInput("RaI", "RunAndIdle", IOType.Midi, this));
            AddInput(InWaveform = new ModuleInput("Wav", "Waveform", IOType.Waveform, this));

            AddOutput(Output = new ModuleOutput("Out", "Output", IOType.Audio, this));

            ParameterVolyme = new InputModuleParameter(this, "Amp", 0.4, IOType.Audio)
            {
                Label = "Amplitude",
                MinValue = 0,
                MaxValue = 1
            };
            AddModuleParameter(ParameterVolyme);

            ParameterFrequency = new InputModuleParameter(this, "Frq", 3000, IOType.Audio)
            {
                Label = "Frequency",
                MinValue = 1,
                MaxValue = 18000
            };
            AddModuleParameter(ParameterFrequency);
        }

        public override void ChangeBufferSize(int bufferSize)
        {
            mRunAndIdleAmp = new double[bufferSize];
            mToneNext = new double[bufferSize];
            mCurrentSampleRestartAt = new double[bufferSize];
            mDefaultRunAndIndle = new double[bufferSize];
            mDefaultTune = new double[bufferSize];
        }

        public override void Process()
        {
            // The gate and note-key arrays must be filled before the oscillator routine reads
            // them, so these calls come first.
            ProcessRunAndIdle();
            ProcessFrequency();

            if (InWaveform.IsConnected)
            {
                var Output = this.Output;
                var input = InWaveform.FromOutput.AudioBuffer;

                var output = Output.AudioBuffer.Buffer;
                var runAndIdle = mRunAndIdleAmp;
                var pitchTune = InTuneController.IsConnected ? InTuneController.FromOutput.AudioBuffer.Buffer : mDefaultTune;
                var volyme = this.ParameterVolyme.Values;
                var frequency = ParameterFrequency.Values;
                // With Pitch unconnected, null is passed as the tone array.
                var tone = InPitch.IsConnected ? mToneNext : null;
                double sampleRate = SoundEngineContext.SampleRatePitch(44100);
                int length = Output.AudioBuffer.Length;
                var waveFormBase = input.Buffer;

                // Both branches take the same arguments; the native one runs when native
                // processing is enabled.
                if (DefaultDspPluginsLib.NativeSoundEngineDllImport.UseNativeProcessing)
                {
                    Common_Modulizer_Oscilator_Process(length, waveFormBase.Length, ref n_currentSample,
                        tone, frequency, volyme, pitchTune, waveFormBase, output,
                        runAndIdle, mCurrentSampleRestartAt, sampleRate);
                }
                else
                {
                    DefaultDspPluginsLib.Depricated.Common_Modulizer_Oscilator.Process(length, waveFormBase.Length, ref n_currentSample,
                        tone, frequency, volyme, pitchTune, waveFormBase, output,
                        runAndIdle, mCurrentSampleRestartAt, sampleRate);
                }
            }
            else
            {
                Output.AudioBuffer.Clear();
            }
        }

        /// <summary>
        /// Last nonzero note key written to mToneNext. It is held across blocks and used to fill
        /// gaps.
        /// </summary>
        double latestFrequency;
        void ProcessFrequency()
        {
            if (InPitch.IsConnected)
            {
                // ProcessBegin and ProcessEnd bracket the pass that reads the extracted notes.
                // With Pitch unconnected, mToneNext is left unchanged.
                mMidiToWave.ProcessBegin(InPitch.FromOutput.MidiBuffer);
                ProcessFrequencyForward();
                mMidiToWave.ProcessEnd();
            }
        }

        void ProcessFrequencyForward()
        {
            // A block with notes starts from a zeroed track. The ranges each note covers are
            // filled first, then the remaining zeros are replaced with the last known key.
            if (mMidiToWave.Count > 0)
            {
                SharpDepend.Classes.PeformanceHelper.MemSet(mToneNext, 0, mToneNext.Length, 0);

                for (int i = 0; i < mMidiToWave.Count; i++)
                {
                    var note = mMidiToWave[i];

                    // A note held through the whole block fills every sample with its key.
                    if (note.State == MidiMessageToWave.NoteState.Running)
                    {
                        SharpDepend.Classes.PeformanceHelper.MemSet(mToneNext, 0, mToneNext.Length, note.NoteKey);
                    }
                    else if (note.State == MidiMessageToWave.NoteState.Start)
                    {
                        // A note starting in this block is treated as lasting to the block's last
                        // frame. It fills from its onset to the end and marks a phase restart only
                        // when it is the sole note.
                        if ((int)note.DeltaFrameOff != mToneNext.Length - 1)
                        {
                            note.DeltaFrameOff = mToneNext.Length - 1;
                        }

                        int delta = (int)note.DeltaFrameOn;
                        if (mMidiToWave.Count == 1)
                        {
                            mCurrentSampleRestartAt[delta] = 1;
                        }

                        int i2 = mToneNext.Length - delta;
                        SharpDepend.Classes.PeformanceHelper.MemSet(mToneNext, delta, i2, (double)note.NoteKey);
                    }
                    else if (note.State == MidiMessageToWave.NoteState.Stop)
                    {
                        // A note ending in this block is treated as on from frame 0. Frames before
                        // its off offset get the previous key, latestFrequency.
                        if ((int)note.DeltaFrameOn != 0)
                        {
                            note.DeltaFrameOn = 0;
                        }

                        int delta = (int)note.DeltaFrameOff;
                        SharpDepend.Classes.PeformanceHelper.MemSet(mToneNext, 0, delta, latestFrequency);
                    }
                    else if (note.State == MidiMessageToWave.NoteState.Middle)
                    {
                        // A note that both starts and ends in this block fills only from its on
                        // offset up to its off offset.
                        int on = (int)note.DeltaFrameOn;
                        int off = (int)note.DeltaFrameOff;
                        if (mMidiToWave.Count == 1)
                        {
                            mCurrentSampleRestartAt[on] = 1;
                        }
                        int i2 = off - on;
                        SharpDepend.Classes.PeformanceHelper.MemSet(mToneNext, on, i2, (double)note.NoteKey);
                    }
                }

                //анализ стопов, чтоб убрать проблему
                for (int i = 0; i < mToneNext.Length; i++)
                {
                    // Example: an 8-sample block with one note starting at frame 3 with key 60,
                    // and latestFrequency 57, holds 0,0,0,60,60,60,60,60 after the fills. This
                    // pass turns it into 57,57,57,60,60,60,60,60 and leaves latestFrequency at 60.
                    // A key of 0 counts as a gap.
                    double get = mToneNext[i];
                    if (get == 0)
                    {
                        mToneNext[i] = latestFrequency;
                        continue;
                    }
                    latestFrequency = get;
                }
            }
            else
            {
                // With no notes, the whole block holds the last key.
                SharpDepend.Classes.PeformanceHelper.MemSet(mToneNext, 0, mToneNext.Length, latestFrequency);
            }
        }

        void ProcessFrequencyBackward()
        {
            int last_delta = mToneNext.Length - 1;

            if (mMidiToWave.Count > 0)
            {
                for (int i = mMidiToWave.Count - 1; i > -1; i--)
                {
                    var note = mMidiToWave[i];
                    if (note.State == MidiMessageToWave.NoteState.Running)
                    {
                        SharpDepend.Classes.PeformanceHelper.MemSet(mToneNext, 0, mToneNext.Length, note.NoteKey);
                    }
                    else if (note.State == MidiMessageToWave.NoteState.Start)
                    {
                        int delta = (int)note.DeltaFrameOn;
                        mCurrentSampleRestartAt[delta] = 1;
                        SharpDepend.Classes.PeformanceHelper.MemSet(mToneNext, delta, mToneNext.Length - delta, note.NoteKey);

                        last_delta = delta;
                    }
                    else if (note.State == MidiMessageToWave.NoteState.Stop)
                    {
                        int delta = (int)note.DeltaFrameOn;
                        int length = Math.Min(mToneNext.Length - delta, last_delta - delta);
                        SharpDepend.Classes.PeformanceHelper.MemSet(mToneNext, delta, length, note.NoteKey);

                        last_delta = delta;
                    }
                    else if (note.State == MidiMessageToWave.NoteState.Middle)
                    {
                        int delta = (int)note.DeltaFrameOn;
                        int deltaOff = (int)note.DeltaFrameOff;

                        mCurrentSampleRestartAt[delta] = 1;
                        SharpDepend.Classes.PeformanceHelper.MemSet(mToneNext, delta, deltaOff - delta, note.NoteKey);

                        last_delta = delta;
                    }
                }
            }
        }

        void ProcessRunAndIdle()
        {
            if (InRunAndIdle.IsConnected)
            {
                var runandidle = InRunAndIdle.FromOutput;

                // The gate is rebuilt from zero every block.
                SoundEngine3.SoundLib.ClearAudio(mRunAndIdleAmp, 0, SoundEngineContext.BufferSize);

                bool go = true;
                // Shifting the stored positions back by one block keeps them relative to the new
                // block, so an opening from an earlier block becomes negative.
                mLaststart -= SoundEngineContext.BufferSize;
                mLaststop -= SoundEngineContext.BufferSize;
                // A value of 1 on the source buffer counts as a note-on and NOTE_OFF as a
                // note-off. The go flag records whether any gate edge happened in this block.
                if (runandidle.HasGotMidiMessage())
                {
                    for (int i = 0; i < runandidle.AudioBuffer.Length; i++)
                    {
                        var v = runandidle.AudioBuffer[i];

                        if (v == 1)
                        {
                            // Only the first of overlapping note-ons opens the gate, from this
                            // sample to the end of the block.
                            if (mProcessRunning == 0)
                            {
                                mLaststart = i;
                                SharpDepend.Classes.PeformanceHelper.MemSet(mRunAndIdleAmp, i, mRunAndIdleAmp.Length - i, 1);
                                go = false;
                            }
                            mProcessRunning++;
                        }
                        else if (v == ModuleIO.NOTE_OFF)
                        {
                            mProcessRunning--;
                            // Extra note-offs are ignored and the count stays at zero.
                            if (mProcessRunning < 0)
                            {
                                mProcessRunning = 0;
                                continue;
                            }
                            else if (mProcessRunning == 0)
                            {
                                // If the gate opened in an earlier block, samples before the close
                                // are set to 1. Example with an 8-sample block: opened last block
                                // and closed at 5 gives 1,1,1,1,1,0,0,0. Opened at 2 and closed at
                                // 6 in the same block gives 0,0,1,1,1,1,0,0.
                                if (mLaststart < 0)
                                {
                                    SharpDepend.Classes.PeformanceHelper.MemSet(mRunAndIdleAmp, 0, i, 1);
                                }
                                mLaststop = i;
                                int splen = SoundEngineContext.BufferSize - i;
                                if (splen < 0)
                                {
                                    splen = 0;
                                }
                                SoundEngine3.SoundLib.ClearAudio(mRunAndIdleAmp, i, splen);
                                go = false;
                            }
                        }
                    }
                }
                // With no edge in this block the gate is flat: open if any note is still held,
                // closed otherwise.
                if (go)
                {
                    if (mProcessRunning == 0)
                    {
                        SharpDepend.Classes.PeformanceHelper.MemSet(mRunAndIdleAmp, 0, mRunAndIdleAmp.Length, (float)0.0);
                    }
                    else if (mProcessRunning >= 1)
                    {
                        SharpDepend.Classes.PeformanceHelper.MemSet(mRunAndIdleAmp, 0, mRunAndIdleAmp.Length, 1.0);
                    }
                }
            }
            else
            {
                // An unconnected RunAndIdle input leaves the gate fully open and resets the
                // held-note count.
                mProcessRunning = 0;
                SharpDepend.Classes.PeformanceHelper.MemSet(mRunAndIdleAmp, 0, mRunAndIdleAmp.Length, 1.0);
            }
        }
    }
}
