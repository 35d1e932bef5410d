/*
 * Runs a pattern-based MIDI sequencer from the audio engine's buffer callback and holds the song
 * structure: tracks bound to DSP instances, patterns made of note sequences and events, and
 * references that place patterns on the timeline. On each buffer, soundengine_OnBuffer moves the
 * tick position forward by one buffer's length and wraps it at the cycle end. It then has
 * FeedEventsFromSequencer and FeedEventsFromSequencerPermanentPatterns turn the notes and events
 * in that window into timed messages on one shared MidiEventQueue, and ProcessMidiEvents passes
 * each instance its queued messages. Permanent patterns loop on a clock of their own beside the
 * transport. Methods that take both locks take SoundLocker before RenderLocker. Numeric ids for
 * tracks, patterns, references, notes and events come from separate UniqueIdentityManager
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SoundEngine3.AudioFile;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DataTypes;
using SoundEngine3.DspPlugins;
using SoundEngine3.Internal;
using SoundEngine3.MIDI;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.SequenceContent;

namespace SoundEngine3
{
	public class SequenceEngine : InternalManager, IDisposable
	{
		private SoundEngine mSoundengine;
		/// <summary>
		/// Maps each DSP instance to the track that uses it. SetNewDspToTrack fills it,
		/// ReplaceTrack and RemoveTrack prune it, and GetTrack(dsp) reads it.
		/// </summary>
		private Dictionary<AudioContent.ParameterizedAudioInstance, Track> mAllTracksMap;
		/// <summary>
		/// Ordered track list, exposed read-only as Tracks and reordered by SetTrackIndex.
		/// </summary>
		private List<Track> mAllTracks;
		/// <summary>
		/// Patterns added with AddPattern, exposed as Patterns. RemoveTrack and
		/// GetAudioPatternFromDsp search only this list.
		/// </summary>
		private List<Pattern> mPatterns;
		/// <summary>
		/// Every pattern made by CreatePattern, including invisible ones, exposed as AllPatterns
		/// and searched by GetPattern.
		/// </summary>
		private List<Pattern> mAllPatterns;
		/// <summary>
		/// References placed on the timeline by AddReference. Every buffer scans them in list
		/// order, and SortReferences sorts them.
		/// </summary>
		private List<Reference> mAllReferences;
		private ITimeInfo mTime;
		/// <summary>
		/// Collects timed messages per DSP instance between the feeding step and ProcessMidiEvents
		/// or ProcessAllMidiEvents.
		/// </summary>
		private MidiEventQueue mMidiEventQueue;
		private Random mVideoStarWars = new Random();
		/// <summary>
		/// The transport is stopped when neither flag is set. Stop uses that state to do a deeper
		/// second reset.
		/// </summary>
		private bool mIsPlaying;
		private bool mIsPaused;
		/// <summary>
		/// Cache from track to its audio pattern for GetAudioPatternFromDsp. mAudioPatternsInv
		/// holds the reverse, so RemovePattern can drop an entry starting from the pattern.
		/// </summary>
		Dictionary<Track, Pattern> mAudioPatterns;
		Dictionary<Pattern, Track> mAudioPatternsInv;
		/// <summary>
		/// Scratch set reused by the track-index helpers. Each helper fills it and clears it before
		/// returning.
		/// </summary>
		private HashSet<short> mTrackIndexMap;
		/// <summary>
		/// Muted permanent patterns. This stays a subset of m_permanentPatternToPlayHasSet: a
		/// pattern can only be marked idle while it is permanent, and removing or clearing drops it
		/// from both sets.
		/// </summary>
		private HashSet<Pattern> m_permanentPatternToPlayHasSetIdle;
		/// <summary>
		/// Patterns that loop on the permanent clock whatever the transport is doing.
		/// </summary>
		private HashSet<Pattern> m_permanentPatternToPlayHasSet;
		private ReadOnlyHashSet<Pattern> m_permanentPatternToPlayHasSetReadOnly;
		/// <summary>
		/// Tick position of the permanent clock. It copies the transport position while playing and
		/// advances by one buffer on its own otherwise.
		/// </summary>
		private double mPermanentPpqPosition;
		/// <summary>
		/// Scratch list that DSP instances fill with outgoing messages in ProcessMidiEvents.
		/// </summary>
		private List<MidiMessage> mOutputMidiMessages = new List<MidiMessage>();
		/// <summary>
		/// Scratch list used by AudioManager_OnSampleRateChanged and emptied after use.
		/// </summary>
		List<Reference> mTemp = new List<Reference>();

		bool mAutoCycle;
		UniqueIdentityManager<Track> mAllTrackIDs;
		UniqueIdentityManager<Pattern> mAllPatternIDs;
		UniqueIdentityManager<Reference> mAllReferenceIDs;
		UniqueIdentityManager<Note> mAllNoteIDs;
		UniqueIdentityManager<Event> mAllEventIDs;		


		/// <summary>
		/// When true and no sequence drew into the frame in ProcessVideo, the cleared back buffer
		/// is filled with random values.
		/// </summary>
		public bool ShowStarwarsImageWhenNoVideoIsCurrentlyAvailable { get; set; }

		/// <summary>
		/// Reads and writes the same field as PermanentPatternTimeline, so writing either one moves
		/// the permanent clock.
		/// </summary>
		public double PermanentPpqPosition
		{
			get
			{
				return mPermanentPpqPosition;
			}
			set
			{
				mPermanentPpqPosition = value;
			}
		}

		/// <summary>
		/// Gets whether or not sequence player has reached to the bar end.
		/// </summary>
		internal bool ReachedTheEnd { get; set; }

		/// <summary>
		/// Handlers receive the queue's own list, which is cleared as soon as the call returns. A
		/// handler that keeps messages must copy them.
		/// </summary>
		public event Action<List<MidiMessage>> OnMidiMessageProcessed;

		public event Action<Track> OnTrackAdded;

		public event Action<Track> OnTrackRemoved;

		/// <summary>
		/// Tracks, References, Patterns and AllPatterns are read-only views over the internal
		/// lists. They show later changes but allow no edits.
		/// </summary>
		public ReadOnlyCollection<Track> Tracks { get; private set; }

		public ReadOnlyCollection<Reference> References { get; private set; }

		public ReadOnlyCollection<Pattern> Patterns { get; private set; }

		public ReadOnlyCollection<Pattern> AllPatterns { get; private set; }

		public ITimeInfo Time
		{
			get
			{
				return mTime;
			}
		}

        public double PermanentPatternTimeline
        {
            get
            {
                return mPermanentPpqPosition;
            }
            set
            {
                mPermanentPpqPosition = value;
            }
        }

		/// <summary>
		/// Counts PpqResolution ticks for each numerator beat and ignores the denominator. Example:
		/// 960 ticks per beat in 4/4 gives 3840.
		/// </summary>
		public double BarLength
		{
			get
			{
				return this.Time.PpqResolution * this.Time.TimeSignatureNumerator;
			}
		}

		/// <summary>
		/// Example: 44100 Hz at 120 BPM with 960 ticks per beat gives 22050 / 960 = 22.96875
		/// samples per tick.
		/// </summary>
		public double SamplesPerPPQ
		{
			get
			{
				return mTime.SampleRate * (60.0 / mTime.Tempo) / mTime.PpqResolution;
			}
		}

		public double SamplesPerBeat
		{
			get
			{
				return mTime.SampleRate * (60.0 / mTime.Tempo);
			}
		}

		/// <summary>
		/// Only a real change recomputes the cycle. Turning it off leaves the cycle positions where
		/// they were.
		/// </summary>
		public bool AutoCycle
		{
			get
			{
				return this.mAutoCycle;
			}
			set
			{
				if (mAutoCycle != value)
				{
					this.mAutoCycle = value;
					this.RefreshAutoCyclePositions();
				}
			}
		}

		/// <summary>
		/// With auto cycle on, the cycle runs from 0 to the furthest reference end, rounded down to
		/// a whole beat and then extended by one beat. Example: with 960 ticks per beat and a
		/// furthest end of 2500, (int)(2500/960) = 2, so the end is 1920 + 960 = 2880. With no
		/// references the cycle is one beat long.
		/// </summary>
		void RefreshAutoCyclePositions()
		{
			if (mAutoCycle)
			{
				Time.CycleStartPosition = 0;
				double best = double.MinValue;
				if (mAllReferences.Count > 0)
				{
					for (var i = mAllReferences.Count - 1; i >= 0; i--)
					{
						var current = mAllReferences[i];
						if (current.Start + current.DisplayLength > best)
							best = current.Start + current.DisplayLength;
					}
					Time.CycleEndPosition = ((int)(best / Time.PpqResolution)) * Time.PpqResolution + Time.PpqResolution;
				}
				else
				{
					Time.CycleEndPosition = Time.PpqResolution;
				}
			}
		}

		public SequenceEngine(SoundEngine soundengine, ITimeInfo timeInfo) :
			base(soundengine.SoundEngineContext)
		{
			this.mSoundengine = soundengine;			
            this.mTrackIndexMap = new HashSet<short>();
            this.mAudioPatterns = new Dictionary<Track, Pattern>();
			this.mAudioPatternsInv = new Dictionary<Pattern, Track>();
			m_permanentPatternToPlayHasSetIdle = new HashSet<Pattern>();
			m_permanentPatternToPlayHasSet = new HashSet<Pattern>();
			m_permanentPatternToPlayHasSetReadOnly = new ReadOnlyHashSet<Pattern>(m_permanentPatternToPlayHasSet);
			this.mAllTracksMap = new Dictionary<AudioContent.ParameterizedAudioInstance, Track>();
            this.mAllTracks = new List<Track>();
            this.Tracks = new ReadOnlyCollection<Track>(this.mAllTracks);
            this.mPatterns = new List<Pattern>();
            this.mAllPatterns = new List<Pattern>();
            this.Patterns = new ReadOnlyCollection<Pattern>(this.mPatterns);
            this.AllPatterns = new ReadOnlyCollection<Pattern>(this.mAllPatterns);
            this.mAllReferences = new List<Reference>();
            this.References = new ReadOnlyCollection<Reference>(this.mAllReferences);
			this.mAllTrackIDs = new UniqueIdentityManager<Track>();
			this.mAllPatternIDs = new UniqueIdentityManager<Pattern>();
			this.mAllReferenceIDs = new UniqueIdentityManager<Reference>();
			this.mAllEventIDs = new UniqueIdentityManager<Event>();
			this.mAllNoteIDs = new UniqueIdentityManager<Note>();
			this.mMidiEventQueue = new MidiEventQueue();
			mSoundengine.OnBuffer += soundengine_OnBuffer;
			mSoundengine.AudioManager.OnSampleRateChanged += AudioManager_OnSampleRateChanged;
			mTime = timeInfo;
		}

		/// <summary>
		/// Calls Update on every reference under both locks after the rate changes. The loop runs
		/// over a copy in mTemp, so it walks the references as they stood.
		/// </summary>
		void AudioManager_OnSampleRateChanged(double sampleRate)
		{
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					this.mTemp.AddRange(this.mAllReferences);
					for (int i = 0; i < this.mTemp.Count; i++)
					{
						this.mTemp[i].Update();
					}
					this.mTemp.Clear();
				}
			}
		}

		/// <summary>
		/// Only sets the flags and leaves the position alone, so playback resumes from where Pause
		/// or Stop left it.
		/// </summary>
		internal void Play()
		{
			mIsPlaying = true;
			mIsPaused = false;
		}

		/// <summary>
		/// Flushes the queued messages to their DSP instances before clearing the play flag, so
		/// notes already queued are still delivered.
		/// </summary>
		internal void Pause()
		{
            lock (this.SoundEngineContext.SoundLocker)
			{
				this.ProcessAllMidiEvents();
			}
			mIsPlaying = false;
			mIsPaused = true;
		}

		internal void Stop()
		{
			lock (this.SoundEngineContext.SoundLocker)
			{
				//Process the remaining unprocessed midi events
				//before stopping
				this.ProcessAllMidiEvents();
				//
				if (!mIsPlaying && !mIsPaused)
				{
					mTime.PpqPosition = mTime.BarStartPosition;
					this.ClearPermanentPlayingPatterns();
				}
				else
				{
					mIsPlaying = false;
					mIsPaused = false;
					//
					mTime.PpqPosition = mTime.CycleStartPosition;
				}
			}
		}

		public event Action OnBufferBegin;

		void soundengine_OnBuffer(BaseAudioBuffer output)
		{
			// Raised once per buffer before any position change, whether the transport plays or
			// not.
			var action = this.OnBufferBegin;
			if (action != null)
				action();
			//==========
			//progress player position
			if (mIsPlaying)
			{
				// One buffer's length in ticks. Example: 512 samples at 44100 Hz, 120 BPM and 960
				// ticks per beat is about 22.29 ticks.
				var increment = this.Samples_To_PPQ(mSoundengine.AudioManager.PreferredBufferSize);
				var nextPosition = mTime.PpqPosition + increment;
				var last = mTime.PpqPosition;
				// Wrap example with cycle 0 to 3840: last = 3830 and next = 3852.29. First the 10
				// ticks up to 3840 are fed, then the window 0 to 12.29 with a 10-tick offset, and
				// the position becomes 12.29.
				if (nextPosition >= mTime.CycleEndPosition)
				{
					#region Handle the CYCLE at the end of the bar
					this.ReachedTheEnd = true;
					var a = mTime.CycleEndPosition - last;
					FeedEventsFromSequencer(last, last + a, mTime.PpqPosition, 0);
					// Returning here skips the permanent patterns, the sample-counter advance and
					// the time-info update for this buffer.
					if (mSoundengine.StopOnCycleEnd)
					{
						//what this will do is to stop play and reset cycle end position
						//to the beginning.
						mSoundengine.Stop();
						ProcessMidiEvents();
						mTime.PpqPosition = mTime.CycleStartPosition;
						return;
					}
					else
					{
						nextPosition = mTime.CycleStartPosition + (nextPosition - last - a);
						last = mTime.CycleStartPosition;
						// Passing a as ppqOffset delays the wrapped notes by the ticks already
						// played before the wrap, so a note at tick 5 lands 15 ticks into the
						// buffer.
						FeedEventsFromSequencer(mTime.CycleStartPosition, nextPosition, last, a);
					}
					#endregion
				}
				else
				{
					FeedEventsFromSequencer(last, nextPosition, mTime.PpqPosition, 0);
				}
				mTime.PpqPosition = nextPosition;
			}
			//
			//I want to play permanent patterns independently, from absolute zero,
			//with conjunction to any selected project time.
			if (this.m_permanentPatternToPlayHasSet.Count > 0)
			{
				// When the only permanent pattern is also the only idle one, the permanent clock
				// does not advance.
				if (!(this.m_permanentPatternToPlayHasSetIdle.Count == 1 && this.m_permanentPatternToPlayHasSet.Count == 1))
				{
					if (this.mIsPlaying)
					{
						// While the transport plays, permanent patterns follow its position.
						// Otherwise they keep their own clock.
						this.mPermanentPpqPosition = this.mTime.PpqPosition;
					}
					var increment = this.Samples_To_PPQ(mSoundengine.AudioManager.PreferredBufferSize);
					var last = this.mPermanentPpqPosition;
					var nextPosition = last + increment;
					//
					this.FeedEventsFromSequencerPermanentPatterns(last, nextPosition, this.mPermanentPpqPosition);
					//
					this.mPermanentPpqPosition = nextPosition;
				}
			}
			//
			ProcessMidiEvents();
			// The sample counter advances by one buffer even while stopped.
			this.mTime.SamplePosition += this.mSoundengine.AudioManager.PreferredBufferSize;
			//
			this.mTime.TimeFlags =
				TimeInfoFlags.TransportPlaying |
				TimeInfoFlags.NanoSecondsValid |
				TimeInfoFlags.PpqPositionValid |
				TimeInfoFlags.TempoValid |
				TimeInfoFlags.CyclePositionValid;
			// Converts ticks to samples, then seconds, then nanoseconds. Example: 1920 ticks at
			// 120 BPM and 960 ticks per beat is 1 s, or 1e9 ns.
			this.mTime.NanoSeconds = PPQ_To_Samples(this.mTime.PpqPosition) / this.mTime.SampleRate * 1e+9;
		}

		/// <summary>
		/// Sorts with Reference's own ordering, then recomputes the auto-cycle end, which depends
		/// on the references.
		/// </summary>
		internal void SortReferences()
		{
			this.mAllReferences.Sort();
			this.RefreshAutoCyclePositions();
		}

		/// <summary>
		/// Sends every queued message without regard to timing. Unlike ProcessMidiEvents, it does
		/// no output routing, no note on/off signalling and no null-key check.
		/// </summary>
		void ProcessAllMidiEvents()
		{
			foreach (KeyValuePair<AudioContent.ParameterizedAudioInstance, List<MidiMessage>> current in mMidiEventQueue.GetAllMidiEvents())
			{
				current.Key.ProcessEvents(current.Value);
				if (OnMidiMessageProcessed != null)
				{
					OnMidiMessageProcessed(current.Value);
				}
				current.Value.Clear();
			}
		}

		void ProcessMidiEvents()
		{
			// Takes from the queue the messages for one buffer. Each list is cleared after
			// delivery, and lists with a null key are cleared without being delivered.
			foreach (KeyValuePair<AudioContent.ParameterizedAudioInstance, List<MidiMessage>> current in mMidiEventQueue.GetMidiEvents(mSoundengine.AudioManager.PreferredBufferSize))
			{
				if (current.Key != null)
				{
					current.Key.ProcessEvents(current.Value);
					//
					var outs = this.mOutputMidiMessages;
					int outPortIndex;
					current.Key.ProcessOutputEvents(outs, out outPortIndex);
					// Messages are sent, and the shared list cleared, only when the instance
					// reports a port index of 0 or more.
					if (outPortIndex > -1)
					{
						mSoundengine.MidiHandler.SendMidiMessages(outs, outPortIndex);
						outs.Clear();
					}
					//
					for (int i = 0; i < current.Value.Count; i++)
					{
						var msg = current.Value[i];
						if (msg.MidiData.Status == MidiStatus.NoteOn) //note on
							current.Key.SignalNoteOn();
						else if (msg.MidiData.Status == MidiStatus.NoteOff) //note off
							current.Key.SignalNoteOff();
					}
					if (OnMidiMessageProcessed != null)
					{
						OnMidiMessageProcessed(current.Value);
					}
				}
				current.Value.Clear();
			}
		}

		/// <summary>
		/// Inverse of Samples_To_PPQ. Example: 960 ticks at 120 BPM and 44100 Hz gives 22050
		/// samples.
		/// </summary>
		public double PPQ_To_Samples(double ppq)
		{
			return ppq / mTime.PpqResolution / (mTime.Tempo / 60.0) * mTime.SampleRate;
		}

		public double Samples_To_PPQ(double samples)
		{
			return mTime.PpqResolution * (mTime.Tempo / 60.0) * (samples / mTime.SampleRate);
		}

		/// <summary>
		/// Example: 10 ms at 48000 Hz is 480 samples.
		/// </summary>
		public double MS_To_Samples(double millis)
		{
			return (millis / 1000.0) * mTime.SampleRate;
		}

		public double Samples_To_MS(double samples)
		{
			return samples / mTime.SampleRate * 1000.0;
		}

		public double NanoSeconds_To_PPQ(double nanoSecond)
		{
			//---h * sec * ppq ---- sample
			//---sec sample* h *ppq
			double sec = (nanoSecond) * mTime.SampleRate / 1000000000.0;
			// The local named sec holds samples, and dividing by the rate again gives seconds.
			// Example: 1e9 ns at 120 BPM and 960 ticks per beat gives 1920 ticks.
			return mTime.PpqResolution * (mTime.Tempo / 60.0) * (sec / mTime.SampleRate);
		}

		/// <summary>
		/// Feeds every enabled reference that overlaps the window from startPPQ up to endPPQ. The
		/// test includes the start and excludes the end, so a reference ending exactly at startPPQ
		/// is skipped.
		/// </summary>
		void FeedEventsFromSequencer(double startPPQ, double endPPQ, double currentPPQ, double ppqOffset)
		{
			var noteStart = MidiMessage.Default; //hint:  noteStart.Data.Status = MidiStatus.NoteOn;
			for (int k = 0; k < mAllReferences.Count; k++)
			{
				var ppr = mAllReferences[k];
				if (ppr.Enabled && (startPPQ < ppr.Stop) && (endPPQ > ppr.Start))
				{
					var pattern = ppr.ReferencedToPattern;
					//EVENTS SECTION: events are not sequences. They are usually not notes.
					//No need to check if an event is played before or no.
					for (int i = 0; i < pattern.Events.Count; i++)
					{
						var ev = pattern.Events[i];
						// Events get the transport position relative to the reference start. The
						// sample delta also adds ppqOffset for wrapped buffers.
						double tPPQ = (currentPPQ - ppr.Start) + ppqOffset;
						double samples = PPQ_To_Samples(tPPQ);
						ev.ProcessEvent(currentPPQ - ppr.Start, samples, mMidiEventQueue);
					}
					//SEQUENCE SECTION: sequences are notes usually.
					this.ProcessSequences(startPPQ, endPPQ, currentPPQ, ppqOffset, ref noteStart, ppr.Start, pattern);
				}
			}
		}

		/// <summary>
		/// For each non-idle permanent pattern, GetPositions supplies the loop length, and the
		/// current tick is placed inside that loop.
		/// </summary>
		void FeedEventsFromSequencerPermanentPatterns(double startPPQ, double endPPQ, double currentPPQ)
		{
			var noteStart = MidiMessage.Default; //hint:  noteStart.Data.Status = MidiStatus.NoteOn;
			if (this.m_permanentPatternToPlayHasSet.Count > 0)
			{
				foreach (var pattern in this.m_permanentPatternToPlayHasSet)
				{
					if (!this.m_permanentPatternToPlayHasSetIdle.Contains(pattern))
					{
						//Note: only one event should be process at a one time/buffer per permanent patterns.
						//Handle first permanent play event.
						{
							//get positions
							double startPosition = 0;
							double endPosition = 0;
							double lengthPosition = 0;
							pattern.GetPositions(ref startPosition, ref endPosition, ref lengthPosition);

							//fix cycling
							double fixedPosition = (int)(currentPPQ / lengthPosition) * lengthPosition;
							double fixedEndPosition = fixedPosition + lengthPosition;

							//process pattern events.
							for (int i = 0; i < pattern.Events.Count; i++)
							{
								var ev = pattern.Events[i];
								//Handle first permanent play event.
								{
									// Offset into the current loop. In the example above this is
									// 1160 ticks.
									double tPPQ = (currentPPQ - fixedPosition);
									double samples = PPQ_To_Samples(tPPQ);
									ev.ProcessEvent(currentPPQ - fixedPosition, samples, mMidiEventQueue);
								}
								//Note: only one event should be process at a one time/buffer per permanent patterns.
								//
								//----handle end second permanent play event
								{
									// Offset relative to the next loop's start. This is negative
									// before that start (-2680 in the example).
									double tPPQ = currentPPQ - fixedEndPosition;
									double samples = this.PPQ_To_Samples(tPPQ);
									ev.ProcessEvent(currentPPQ - fixedEndPosition, samples, mMidiEventQueue);
								}

							}//end pattern events foreach
							//process the Pattern Sequences.
							//
							//----handle end first permanent play sequence
							this.ProcessSequences(startPPQ, endPPQ, currentPPQ, 0, ref noteStart, fixedPosition, pattern);
							//----handle end second permanent play sequence
							this.ProcessSequences(startPPQ, endPPQ, currentPPQ, 0, ref noteStart, fixedEndPosition, pattern);
						}
					}
				}
			}
		}

		/// <summary>
		/// Queues a note-on and note-off pair for every note whose absolute tick falls in the
		/// window, with sample deltas measured from currentPPQ plus ppqOffset.
		/// </summary>
		private void ProcessSequences(double startPPQ, double endPPQ, double currentPPQ, double ppqOffset, ref MidiMessage noteStart, double referenceStart, Pattern pattern)
		{
			for (int j = 0; j < pattern.Sequences.Count; j++)
			{
				var seq = pattern.Sequences[j];
				for (int m = seq.Notes.Count, l = 0; l < m; l++)
				{
					var note = seq.Notes[l];
					// Absolute tick of the note: the pattern's placement plus the note's start
					// within the pattern.
					double ppq = referenceStart + note.Start;
					// The window includes its start and excludes its end.
					if (ppq >= startPPQ && ppq < endPPQ)
					{
						//
						double tPPQ = ppq - currentPPQ + ppqOffset;
						// Notes that would land before the buffer start are dropped.
						if (!(tPPQ < 0))
						{
							double samples = PPQ_To_Samples(tPPQ);
							//
							noteStart.FromPattern = pattern;
							noteStart.DeltaFrame = samples;
							noteStart.Detune = note.Detune;
							noteStart.MidiData.Status = MidiStatus.NoteOn;
							noteStart.MidiData.Parameter1 = note.NoteKey;
							noteStart.MidiData.Parameter2 = note.Velocity;
							noteStart.Pan = note.Pan;
							noteStart.SendToTrack = seq.ReferencedToTrack.DspSynthesizer;
							//
							mMidiEventQueue.AddEvents(ref noteStart);
							//
							tPPQ = ppq - currentPPQ + note.Length + ppqOffset - 0.1;
							//
							if (tPPQ < 0)
							{
								tPPQ = 0;
							}
							var noteEnd = noteStart;
							noteEnd.DeltaFrame = PPQ_To_Samples(tPPQ);
							//
							if (noteEnd.DeltaFrame <= noteStart.DeltaFrame + 1)
							{
								noteEnd.DeltaFrame = noteStart.DeltaFrame + 1;
							}
							noteEnd.Detune = note.Detune;
							noteEnd.MidiData.Status = MidiStatus.NoteOff;
							noteEnd.MidiData.Parameter1 = note.NoteKey;
							noteEnd.MidiData.Parameter2 = note.Velocity;
							noteEnd.SendToTrack = seq.ReferencedToTrack.DspSynthesizer;
							mMidiEventQueue.AddEvents(ref noteEnd);
						}
					}
				}
			}
		}

		public void ProcessVideo(VideoBuffer videoBuffer, double nanoSecond)
		{
			double ppq = this.NanoSeconds_To_PPQ(nanoSecond);

			var videoDrawn = false;
			//---try process video from visible time line
			Array.Clear(videoBuffer.BackBuffer, 0, videoBuffer.BackBuffer.Length);
			// Draws every enabled reference whose span strictly contains the current tick, so a
			// reference is not drawn at exactly its start. Each video-capable sequence draws into
			// the same buffer in turn.
			for (int k = 0; k < mAllReferences.Count; k++)
			{
				var ppr = mAllReferences[k];
				if (ppr.Enabled && (ppq < ppr.Start + ppr.DisplayLength) && (ppq > ppr.Start))
				{
					//Get actual pattern to play
					var pattern = ppr.ReferencedToPattern;
					for (int j = 0; j < pattern.Sequences.Count; j++)
					{
						var seq = pattern.Sequences[j];
						if (seq.ReferencedToTrack.DspSynthesizer.SupportVideoProcessing)
						{
							videoDrawn = true;
							seq.ReferencedToTrack.DspSynthesizer.Process(videoBuffer);
						}
					}
				}
			}
			if (!videoDrawn && ShowStarwarsImageWhenNoVideoIsCurrentlyAvailable)
			{
				var backbuffer = videoBuffer.BackBuffer;
				var rnd = mVideoStarWars;
				var ln = videoBuffer.BackBuffer.Length - 1;
				for (var i = ln; i >= 0; i--)
				{
					backbuffer[i] = rnd.Next(int.MinValue, int.MaxValue);
				}
			}
		}

		public Track CreateTrack(string name)
		{
			// The new track gets an id and is appended. It is not put in mAllTracksMap here, and
			// OnTrackAdded runs while both locks are held.
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					//Track
					var track = new Track(name, this);
					//
					mAllTrackIDs.GetNewIdentity(track);
					//
					this.mAllTracks.Add(track);
					if (OnTrackAdded != null)
					{
						OnTrackAdded(track);
					}
					return track;
				}
			}
		}

		internal void SetNewDspToTrack(Track trackWithOldDsp, BaseDspPluginInstance newDsp)
		{
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					// Drops the old DSP's entry before adding the new one. Dictionary.Add throws
					// if newDsp is already mapped.
					if (trackWithOldDsp.DspSynthesizer != null && this.mAllTracksMap.ContainsKey(trackWithOldDsp.DspSynthesizer))
					{
						this.mAllTracksMap.Remove(trackWithOldDsp.DspSynthesizer);
					}
					this.mAllTracksMap.Add(newDsp, trackWithOldDsp);
				}
			}
		}

		public Track GetTrack(string byName)
		{
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					// Searches from the end, so with duplicate names the track nearest the end of
					// the list wins.
					for (var i = Tracks.Count - 1; i >= 0; i--)
					{
						if (Tracks[i].Name == byName)
						{
							return Tracks[i];
						}
					}
				}
			}
			return null;
		}

		public Track GetTrack(AudioContent.ParameterizedAudioInstance dsp)
		{
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					if (this.mAllTracksMap.ContainsKey(dsp))
					{
						return this.mAllTracksMap[dsp];
					}
				}
			}
			return null;
		}

		public void ReplaceTrack(Track track, BaseDspPluginInstance withDsp)
		{
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					// The new DSP takes over the old DSP's mixer channel, and the old DSP's map
					// entry is removed.
					var masterChannel = track.DspSynthesizer.MixerChannel;
					if (this.mAllTracksMap.ContainsKey(track.DspSynthesizer))
					{
						this.mAllTracksMap.Remove(track.DspSynthesizer);
					}
					withDsp.MixerChannel = masterChannel;
					//
					track.DspSynthesizer = withDsp;
				}
			}
		}

		public void RemoveTrack(Track track)
		{
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					if (this.mAllTracks.Contains(track))
					{
						//delete all sequences with this track.
						for (var i = 0; i < this.mPatterns.Count; i++)
						{
							var current = this.mPatterns[i];
							for (var j = current.Sequences.Count - 1; j >= 0; j--)
							{
								var currSequence = current.Sequences[j];
								if (currSequence.ReferencedToTrack == track)
								{
									current.InternalRemoveSequence(currSequence);
								}
							}
						}
						this.mAllTracks.Remove(track);
						//remove this track from the allTracksMap
						if (this.mAllTracksMap.ContainsKey(track.DspSynthesizer))
						{
							this.mAllTracksMap.Remove(track.DspSynthesizer);
						}
						//
						this.mAllTrackIDs.ReleaseIdentity(track);
						//
						if (OnTrackRemoved != null)
						{
							OnTrackRemoved(track);
						}
					}
					else
					{
						// Throws for a track that was never created or was already removed.
						throw new SoundEngine3InternalException("Can not remove track that not exist.");
					}
				}
			}
		}

		/// <summary>
		/// Creates and returns a SoundEngine3.Event instance.
		/// </summary>
		/// <returns></returns>
		public Event CreateEvent()
		{
			// The event gets an id but is not attached to any pattern here.
			var ev = new Event(mSoundengine);
			mAllEventIDs.GetNewIdentity(ev);
			return ev;
		}

		/// <summary>
		/// Permanently deletes a given SoundEngine3.Event instance.
		/// </summary>
		/// <param name="event"></param>
		public void DeleteEvent(Event @event)
		{
			mAllEventIDs.ReleaseIdentity(@event);
			@event.Removed();
		}

		/// <summary>
		/// Creates and returns a SoundEngine3.Pattern instance.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public Pattern CreatePattern(string name)
		{
			return this.CreatePattern(name, false);
		}

		public Pattern CreatePattern(string name, bool invisible)
		{
			// A null name throws. The pattern goes into AllPatterns only; AddPattern makes it
			// visible in Patterns.
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			var pattern = new Pattern(mSoundengine, name, invisible);
			mAllPatternIDs.GetNewIdentity(pattern);
			this.mAllPatterns.Add(pattern);
			return pattern;
		}

		public void AddPattern(Pattern pattern)
		{
			if (pattern == null)
			{
				throw new ArgumentNullException("pattern");
			}
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					// The same pattern can be added only once.
					if (this.mPatterns.Contains(pattern))
					{
						throw new SoundEngine3InternalException("Pattern already added.");
					}
					else
					{
						mPatterns.Add(pattern);
					}
				}
			}
		}

		public Pattern GetPattern(string byName)
		{
			// Searches from the end and includes invisible patterns.
			for (var i = mAllPatterns.Count - 1; i >= 0; i--)
			{
				if (mAllPatterns[i].Name == byName)
				{
					return mAllPatterns[i];
				}
			}
			return null;
		}

		public void RemovePattern(Pattern pattern)
		{
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					// An invisible pattern passes this check even though it was never in
					// mPatterns.
					if (!this.mPatterns.Contains(pattern) && !pattern.IsInvisible)
					{
						throw new SoundEngine3InternalException("Can not remove pattern that not exist.");
					}
					else
					{
						if (this.m_permanentPatternToPlayHasSet.Contains(pattern))
						{
							this.RemovePatternToPermanentPlay(pattern);
						}
						this.mAllPatternIDs.ReleaseIdentity(pattern);
						if (!pattern.IsInvisible)
						{
							mPatterns.Remove(pattern);
						}
						mAllPatterns.Remove(pattern);
						// Clears the audio-pattern cache on both sides so GetAudioPatternFromDsp
						// will not return the removed pattern.
						if (this.mAudioPatternsInv.ContainsKey(pattern))
						{
							var key = this.mAudioPatternsInv[pattern];
							this.mAudioPatterns.Remove(key);
							this.mAudioPatternsInv.Remove(pattern);
						}
					}
				}
			}
		}

		public Reference CreateReference(Pattern referencesToPattern)
		{
			if (referencesToPattern == null)
			{
				throw new ArgumentNullException("referencesToPattern");
			}
			// The reference gets an id but reaches the timeline only after AddReference.
			var reference = new Reference(this.mSoundengine, referencesToPattern);
			this.mAllReferenceIDs.GetNewIdentity(reference);
			return reference;
		}

		public void AddReference(Pattern inPattern, Reference reference)
		{
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					if (this.mAllReferences.Contains(reference))
					{
						throw new Exception("Reference instance already exist.");
					}
					// The reference is attached to the pattern before it joins the list. Neither
					// sorting nor an auto-cycle refresh happens here; SortReferences does both.
					reference.SetPattern(inPattern);
					this.mAllReferences.Add(reference);
				}
			}
		}

		public void RemoveReference(Pattern inPattern, Reference reference)
		{
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					if (this.mAllReferences.Contains(reference))
					{
						// Removes the reference from the timeline list and from the given
						// pattern's own list.
						this.mAllReferences.Remove(reference);
						inPattern.RemoveReference(reference);
					}
					else
					{
						throw new SoundEngine3InternalException("Can not remove a reference that not exist.");
					}
				}
			}
		}

		public void DeleteReference(Reference reference)
		{
			// Detaches the reference from its pattern only when it has one, then releases its id.
			if (reference.ReferencedToPattern != null)
			{
				this.RemoveReference(reference.ReferencedToPattern, reference);
			}
			this.mAllReferenceIDs.ReleaseIdentity(reference);
			reference.Removed();
		}

		public void Dispose()
		{
		}

		public Sequence CreateSequence(Track track, Pattern pattern)
		{
			if (track == null)
			{
				throw new ArgumentNullException("track");
			}
			if (pattern == null)
			{
				throw new ArgumentNullException("pattern");
			}
			// The sequence is bound to the track and added to the pattern, but gets no note.
			var seq = new Sequence(track);
			pattern.AddSequence(seq);
			return seq;
		}

		/// <summary>
		/// Permanent play are processed independently from the native audio clock of SoundEngine3.SequenceEngine.
		/// </summary>
		/// <param name="pattern"></param>
		public void AddPatternToPermanentPlay(Pattern pattern)
		{
			if (pattern == null)
			{
				throw new ArgumentNullException("pattern");
			}
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					// Adding the same pattern twice throws. Playback starts at the permanent
					// clock's current position within the pattern's loop.
					if (this.m_permanentPatternToPlayHasSet.Contains(pattern))
					{
						throw new Exception("This pattern already is permanent playing.");
					}
					this.m_permanentPatternToPlayHasSet.Add(pattern);
				}
			}
		}

		public void RemovePatternToPermanentPlay(Pattern pattern)
		{
			if (pattern == null)
			{
				throw new ArgumentNullException("pattern");
			}
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					// Removal also drops the idle mark, so the idle set stays a subset.
					if(this.m_permanentPatternToPlayHasSet.Contains(pattern))
					{
						this.m_permanentPatternToPlayHasSet.Remove(pattern);
						this.m_permanentPatternToPlayHasSetIdle.Remove(pattern);
					}
					else
					{
						throw new Exception("This pattern is not a permanent playing.");
					}
				}
			}
		}

		public void SetPermanentPatternIdle(Pattern pattern, bool idle)
		{
			// Marking or unmarking throws unless it changes the state. This method takes no locks.
			if(!m_permanentPatternToPlayHasSet.Contains(pattern))
			{
				throw new Exception("Can not set permanent pattern to idle/non-idle when it is not even a permanent pattern.");
			}
			else
			{
				if(idle)
				{
					if(this.m_permanentPatternToPlayHasSetIdle.Contains(pattern))
					{
						throw new Exception("Pattern is already set to idle.");
					}
					else
					{
						this.m_permanentPatternToPlayHasSetIdle.Add(pattern);
					}
				}
				else
				{
					if (!this.m_permanentPatternToPlayHasSetIdle.Contains(pattern))
					{
						throw new Exception("Pattern was not set to idle before.");
					}
					else
					{
						this.m_permanentPatternToPlayHasSetIdle.Remove(pattern);
					}
				}
			}
		}

		public void ClearPermanentPlayingPatterns()
		{
			lock (this.SoundEngineContext.SoundLocker)
			{
				lock (this.SoundEngineContext.RenderLocker)
				{
					// Both sets are cleared together so no idle mark is left behind.
					this.m_permanentPatternToPlayHasSet.Clear();
                    this.m_permanentPatternToPlayHasSetIdle.Clear();
				}
			}
		}

		public double GetPermanentPatternPlayPosition(Pattern byPattern)
		{
			if (byPattern == null)
			{
				throw new ArgumentNullException("byPattern");
			}
			// Returns the position inside the loop, for example 5000 % 3840 = 1160, or -1 when the
			// pattern is not permanent.
			if (this.m_permanentPatternToPlayHasSet.Contains(byPattern))
			{
				//get positions
				double startPosition = 0;
				double endPosition = 0;
				double lengthPosition = 0;
				byPattern.GetPositions(ref startPosition, ref endPosition, ref lengthPosition);
				if (this.mIsPlaying)
				{
					return (mTime.PpqPosition % lengthPosition);
				}
				else
				{
					return (mPermanentPpqPosition % lengthPosition);
				}
			}
			return -1;
		}

		public bool PermanentPatternContains(Pattern pattern)
		{
			return m_permanentPatternToPlayHasSet.Contains(pattern);
		}

		public bool IsPermanentPatternIdle(Pattern pattern)
		{
			return m_permanentPatternToPlayHasSetIdle.Contains(pattern);
		}

		/// <summary>
		/// From given dsp returns a pattern.
		/// If pattern does not exist it will be created and added automatically.
		/// Returns a flag about reuse to notify the caller.
		/// </summary>
		/// <param name="track"></param>
		/// <param name="reused"></param>
		/// <returns></returns>
		public Pattern GetAudioPatternFromDsp(Track track, out bool reused)
		{
			if (track == null)
			{
				throw new ArgumentNullException("track");
			}
			Pattern audioPattern = null;
			// A cache hit returns at once. Otherwise the first visible pattern with a sequence on
			// this track is cached in both maps.
			if (!mAudioPatterns.ContainsKey(track))
			{
				// The outer loop stops after a match because audioPattern is no longer null. The
				// break only leaves the inner loop.
				for (int j = 0; j < this.mPatterns.Count && audioPattern == null; j++)
				{
					var current = this.mPatterns[j];
					for (int k = 0; k < current.Sequences.Count; k++)
					{
						if (current.Sequences[k].ReferencedToTrack == track)
						{
							this.mAudioPatterns.Add(track, current);
							this.mAudioPatternsInv.Add(current, track);
							audioPattern = current;
							break;
						}
					}
				}
			}
			else
			{
				audioPattern = this.mAudioPatterns[track];
			}
			if (audioPattern == null)
			{
				// No match, so a new visible pattern named "#" plus the track name is created.
				var pattern = this.CreatePattern("#" + track.Name);
				this.AddPattern(pattern);
				if (track.DspSynthesizer.SupportAudioProcessing)
				{
					var seq = this.CreateSequence(track, pattern);
					// Audio DSPs get one sequence with a single note one beat long, key 48 and
					// velocity 127, tied to the DSP's audio notifier.
					byte noteKey = 48;
					double len = mTime.PpqResolution;
					AudioNotifier audNotfier = track.DspSynthesizer.GetAudioNotifier();
					seq.SetAudioToVisualization(audNotfier);
					//----
					var note = new Note();
					seq.AddNote(note);
					//
					note.EnableEvents = false;
					note.NoteKey = noteKey;
					note.Length = len;
					note.Velocity = 0x7F;
					note.EnableEvents = true;
					note.Update();
				}
				// Video DSPs get an empty sequence on the track.
				if (track.DspSynthesizer.SupportVideoProcessing)
				{
					var seq = this.CreateSequence(track, pattern);
				}
				this.mAudioPatterns.Add(track, pattern);
				this.mAudioPatternsInv.Add(pattern, track);
				reused = false;
				return pattern;
			}
			else
			{
				reused = true;
				return mAudioPatterns[track];
			}
		}
		/// <summary>
		/// This method provides a fast way to connect DSP to a pattern.
		/// But you could bypass this method and do your own connection to connect DSP to a pattern.
		/// </summary>
		/// <param name="toPattern"></param>
		/// <param name="track"></param>
		public void ConnectAudioPatternFromDsp(Pattern toPattern, Track track)
		{
			if (toPattern == null)
			{
				throw new ArgumentNullException("toPattern");
			}
			if (track == null)
			{
				throw new ArgumentNullException("track");
			}
			{
				var pattern = toPattern;
				// Unlike GetAudioPatternFromDsp, this adds a sequence to the given pattern even if
				// it already has one for the track.
				var seq = this.CreateSequence(track, pattern);
				byte noteKey = 48;
				double len = mTime.PpqResolution;
				AudioNotifier audNotfier = track.DspSynthesizer.GetAudioNotifier();
				seq.SetAudioToVisualization(audNotfier);
				//----
				var note = new Note();
				seq.AddNote(note);
				//
				note.EnableEvents = false;
				note.NoteKey = noteKey;
				note.Length = len;
				note.Velocity = 0x7F;
				note.EnableEvents = true;
				note.Update();
				// Both the forward map and the inverse map used by RemovePattern are filled here.
				this.mAudioPatterns.Add(track, pattern);
				this.mAudioPatternsInv[pattern] = track;
			}
		}

		public short GetFirstEmptyTrackIndex()
		{
			return this.GetFirstEmptyTrackIndex(0);
		}

		public short GetFirstEmptyTrackIndex(short startIndex)
		{
			// Returns the first station index from startIndex upward that no reference uses.
			// Example: used {0,1,3} from 0 checks 0, 1 and 2, leaves startIndex at 3, and returns
			// 2.
			var trackOpens = this.mTrackIndexMap;
			//
			for (int i = 0; i < this.mAllReferences.Count; i++)
			{
				trackOpens.Add(this.mAllReferences[i].TrackStationIndex);
			}
			do
			{

			} while (trackOpens.Contains(startIndex++));
			//
			trackOpens.Clear();
			return --startIndex;
		}

		public short GetLastEmptyTrackIndex()
		{
			// Returns one past the highest station index in use. With no references the result is
			// short.MinValue + 1.
			var trackOpens = this.mTrackIndexMap;
			//
			for (int i = 0; i < this.mAllReferences.Count; i++)
			{
				trackOpens.Add(this.mAllReferences[i].TrackStationIndex);
			}
			short last = 0;
			last = short.MinValue;
			foreach (var current in trackOpens)
			{
				if (current > last) last = current;
			}
			//
			trackOpens.Clear();
			return (short)(last + 1);
		}

		public short GetLastEmptyTrackIndexInsideCycled()
		{
			var trackOpens = this.mTrackIndexMap;
			//
			for (int i = 0; i < this.mAllReferences.Count; i++)
			{
				var r = this.mAllReferences[i];
				// Counts only references that overlap the cycle, using a test that excludes both
				// ends.
				if (r.Start < this.Time.CycleEndPosition && r.Start + r.DisplayLength > this.Time.CycleStartPosition)
				{
					trackOpens.Add(r.TrackStationIndex);
				}
			}
			short last = 0;
			last = short.MinValue;
			foreach (var current in trackOpens)
			{
				if (current > last) last = current;
			}
			//
			trackOpens.Clear();
			return (short)(last + 1);
		}

		/// <summary>
		/// Creates and returns a SoundEngine3.Note instance.
		/// Use CreatePattern or GetPattern to and then use CreateSequence
		/// to add a new sequence to the pattern and finaly in the given
		/// sequence the Note should be added.
		/// 
		/// Note that the notes with equal NoteKey, where the first is the master,
		/// can not be together in a one sequence instance.
		/// </summary>
		/// <returns></returns>
		public Note CreateNote()
		{
			// The note gets an id but joins no sequence here.
			var note = new Note();
			mAllNoteIDs.GetNewIdentity(note);
			return note;
		}

		/// <summary>
		/// Permanently delete the given SoundEngine3.Note instance.
		/// </summary>
		/// <param name="note"></param>
		public void DeleteNote(Note note)
		{
			// Releases the id and notifies the note that it was removed.
			mAllNoteIDs.ReleaseIdentity(note);
			note.Removed();
		}

		public Track FindTrack(int id)
		{
			// Looks the object up by the id its identity manager assigned.
			return this.mAllTrackIDs.Find(id);
		}

		public Pattern FindPattern(int id)
		{
			return this.mAllPatternIDs.Find(id);
		}

		public Reference FindReference(int id)
		{
			return this.mAllReferenceIDs.Find(id);
		}

		public Note FindNote(int id)
		{
			return this.mAllNoteIDs.Find(id);
		}

		public Event FindEvent(int id)
		{
			return this.mAllEventIDs.Find(id);
		}

		public void ConfigID(Track track, int id)
		{
			// Registers the object under a given id instead of a new one.
			this.mAllTrackIDs.AddExistedIndentity(id, track);
		}

		public void ConfigID(Pattern pattern, int id)
		{
			this.mAllPatternIDs.AddExistedIndentity(id, pattern);
		}

		public void ConfigID(Reference reference, int id)
		{
			this.mAllReferenceIDs.AddExistedIndentity(id, reference);
		}

		public void ConfigID(Note note, int id)
		{
			this.mAllNoteIDs.AddExistedIndentity(id, note);
		}

		public void ConfigID(Event @event, int id)
		{
			this.mAllEventIDs.AddExistedIndentity(id, @event);
		}

		public void SetPatternIndex(Pattern pattern, int patternIndex)
		{
			if (pattern == null)
			{
				throw new ArgumentNullException("pattern");
			}

			// The index counts positions after removal. A pattern not in the list is inserted
			// anyway, and an index past the end throws.
			this.mPatterns.Remove(pattern);
			this.mPatterns.Insert(patternIndex, pattern);
		}

		public void SetTrackIndex(Track track, int trackIndex)
		{
			if (track == null)
			{
				throw new ArgumentNullException("track");
			}

			// Same rule as SetPatternIndex: the index counts positions after removal, and this
			// method takes no locks.
			this.mAllTracks.Remove(track);
			this.mAllTracks.Insert(trackIndex, track);
		}
	}
}
