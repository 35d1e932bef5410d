/*
 * Groups note sequences, one per track, with animation events, and acts as the shared content that
 * references place on the arrangement. Links are two-way: AddSequence works with
 * Sequence.SetPattern, and AddReference with Reference.SetPattern, and Contains checks plus the
 * Internal list methods stop the calls from looping. When a note changes, Note.Update and
 * Sequence.RemoveNote call InternalUpdateReferencesLength, and each reference re-justifies itself,
 * usually by calling GetPositions to measure the span of notes, events and audio. Key ranges flow
 * upward from Sequence.InternalCalculateMinMaxNotes into the cached MaxNoteKey and MinNoteKey.
 * Removed unlinks everything and then nulls the lists, which marks the pattern as removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using SoundEngine3.AudioFile;
using SoundEngine3.Debug;
using SoundEngine3.Internal;

namespace SoundEngine3.SequenceContent
{
    public class Pattern : UniqueIdentityInternalManager, ISequenceObject
    {
        static Dictionary<string, string> sAllNames = new Dictionary<string, string>();

        InstanceCounter ICOUNTER;
        List<Event> mEvents;

        public int Color { get; set; }

        public bool IsAudioVisualable
        {
            get
            {
                // Returns on the first sequence that has an audio file, so one audio sequence is
                // enough.
                for (int n = 0; n < mSequences.Count; n++)
                {
                    if (mSequences[n].IsAudioVisualable)
                        return true;
                }
                return false;
            }
        }
        public double AudioVisualableLength
        {
            get
            {
                // Takes the longest audio length among audio sequences, for example 100 and 250
                // give 250; with no audio the result stays 0.
                double result = 0;
                for (int n = 0; n < mSequences.Count; n++)
                {
                    var seq = mSequences[n];
                    if (seq.IsAudioVisualable)
                        result = Math.Max(result, seq.AudioVisualableLength);
                }
                return result;
            }
        }

        /// <summary>
        /// notes used from Track. The high the number, the more trash.
        /// </summary>
        public int GetUsedNotesFromInstrument(Track track)
        {
            // Adds the note counts of every sequence tied to the track, for example two such
            // sequences with 3 and 5 notes give 8.
            int result = 0;

            for (int n = 0; n < mSequences.Count; n++)
            {
                Sequence seq = mSequences[n];
                if (seq.ReferencedToTrack == track)
                    result += seq.Notes.Count;
            }

            return result;
        }

        /// <summary>
        /// animations used from Dsp plugin. The high the number, the more trash.
        /// </summary>
        public int GetUsedParametersFromInstrument(Track track)
        {
            int result = 0;

            for (int n = 0; n < mEvents.Count; n++)
            {
                Event eve = mEvents[n];
                for (int i = 0; i < eve.Parameters.Count; i++)
                {
                    // A parameter counts when its owner is the track's DspSynthesizer, so each
                    // matching parameter in each event adds one.
                    if (eve.Parameters[i].Owner == track.DspSynthesizer)
                        result++;
                }
            }

            return result;
        }



        /// <summary>
        /// These read-only collections wrap the private lists built in the constructor, so internal
        /// adds and removes show through while callers cannot edit them.
        /// </summary>
        public ReadOnlyCollection<Event> Events { get; private set; }
        public ReadOnlyCollection<Sequence> Sequences { get; private set; }
        public ReadOnlyCollection<Reference> BelongsToReferences { get; private set; }
        public int MaxNoteKey { get; private set; }
        /// <summary>
        /// Despite their names, startUsed tracks the latest note start and stopUsed the latest note
        /// end. Either one is replaced by an event's AnimationLength minus 1 when that is at least
        /// as large. Stop is set to start plus startUsed, and that span is returned.
        /// </summary>
        public double GetPositions(ref double start, ref double stop, ref double displayLength)
        {
            double startUsed = 0, stopUsed = 0;
            int tempCount = 0;

            // test sequences
            if (Sequences != null)
            {
                // Sequences is null once Removed has run, so a removed pattern skips the notes;
                // Removed never clears Events, so the event loop still runs.
                tempCount = Sequences.Count;
                for (int iSeq = 0; iSeq < tempCount; iSeq++)
                {
                    int iNot = Sequences[iSeq].Notes.Count;
                    Sequence _seq = Sequences[iSeq];
                    for (int iNot2 = 0; iNot2 < iNot; iNot2++)
                    {
                        // For notes at 2 with length 3 and at 6 with length 1, startUsed ends at 6
                        // and stopUsed at 7.
                        double currentStart = _seq.Notes[iNot2].Start;
                        double currentStop = _seq.Notes[iNot2].Start + _seq.Notes[iNot2].Length;
                        if (currentStart > startUsed) startUsed = currentStart;
                        if (currentStop > stopUsed) stopUsed = currentStop;
                    }
                }
            }
            // test events
            tempCount = Events.Count;
            for (int iEvents = 0; iEvents < tempCount; iEvents++)
            {
                // For example an event with AnimationLength 16 sets both values to 15 when they
                // were 6 and 7.
                if (Events[iEvents].AnimationLength >= startUsed)
                    startUsed = Events[iEvents].AnimationLength - 1;
                if (Events[iEvents].AnimationLength >= stopUsed)
                    stopUsed = Events[iEvents].AnimationLength - 1;
            }
            // Keeps the span at 1 or more, so an empty pattern still gives a reference of length
            // 1.
            if (startUsed == 0) startUsed = 1;

            // set return values
            if (IsAudioVisualable)
            {
                // When audio is present, the audio length in samples is converted to PPQ and
                // widens the span, and the display length covers at least that span.
                startUsed = Math.Max(startUsed,
                                     SoundEngineContext.SoundEngine.Sequencer.Samples_To_PPQ(
                                         AudioVisualableLength));
                // The display span must reach at least the playable span, so stopUsed is raised to
                // startUsed if smaller.
                stopUsed = Math.Max(stopUsed, startUsed);
                // start is read but not written, so the reference keeps its position and only its
                // end moves; the returned length equals startUsed.
                stop = start + startUsed;
                displayLength = stopUsed;
                return stop - start;
            }
            else
            {
                // Without audio, stop uses the note-start span and stopUsed only sets the display
                // length.
                stop = start + startUsed;
                // The display length is rounded up to the next bar, for example stopUsed 5 with
                // BarLength 4 gives 8.
                displayLength = SMath.SnapToNext(stopUsed,
                                                 SoundEngineContext.SoundEngine.Sequencer.BarLength);
                return stop - start;
            }
        }

        /// <summary>
        /// Cached by InternalCalculateMinMaxNotes; it is only as fresh as the last recalculation.
        /// </summary>
        public int MinNoteKey { get; private set; }

        public int NoteCount
        {
            get
            {
                int count = 0;
                // Sequences is null after Removed, so this getter works only on a live pattern.
                for (int n = 0; n < Sequences.Count; n++)
                    count += Sequences[n].Notes.Count;
                return count;
            }
        }

        public string Name { get; set; }
        public bool IsInvisible { get; private set; }

        public event Action OnNoteTransformChanged;

        /// <summary>
        /// Builds a visible pattern; the three-argument constructor does the work.
        /// </summary>
        internal Pattern(SoundEngine soundEngine, string name)
            : this(soundEngine, name, false)
        {

        }

        /// <summary>
        /// CheckNull runs before the base constructor, so a null engine or context throws before
        /// any field is set.
        /// </summary>
        internal Pattern(SoundEngine soundEngine, string name, bool invisible)
            : base(CheckNull(soundEngine))
        {
            ICOUNTER = new InstanceCounter(this);

            Name = name;
            IsInvisible = invisible;

            mEvents = new List<Event>();
            Events = new ReadOnlyCollection<Event>(mEvents);

            mSequences = new List<Sequence>();
            Sequences = new ReadOnlyCollection<Sequence>(mSequences);

            mBelongsToReferences = new List<Reference>();
            BelongsToReferences = new ReadOnlyCollection<Reference>(mBelongsToReferences);

            Color = 0x7D2B4398;
        }

        /// <summary>
        /// Static because it runs in the base-constructor call, before the instance exists.
        /// </summary>
        static SoundEngineContext CheckNull(SoundEngine soundEngine)
        {
            if (soundEngine == null)
                throw new ArgumentNullException("soundEngine");

            if (soundEngine.SoundEngineContext == null)
                throw new ArgumentNullException("SoundEngineContext");

            return soundEngine.SoundEngineContext;
        }

        internal void AddReference(Reference reference)
        {
            // The two-way link is kept by calling SetPattern only when the reference does not
            // point here yet, which ends the recursion between the two methods.
            if (BelongsToReferences.Contains(reference))
                throw new Exception("The reference already is added to the pattern.");

            mBelongsToReferences.Add(reference);

            if (reference.ReferencedToPattern != this)
                reference.SetPattern(this);
        }

        /// <summary>
        /// Reference.SetPattern(null) clears the reference's side without calling back, because the
        /// callback happens only for a non-null pattern.
        /// </summary>
        internal void RemoveReference(Reference reference)
        {
            if (!BelongsToReferences.Contains(reference))
                throw new Exception("The reference you wanted to remove doesn't exist.");

            mBelongsToReferences.Remove(reference);

            reference.SetPattern(null);
        }

        internal void AddSequence(Sequence sequence)
        {
            if (Sequences.Contains(sequence))
                throw new Exception("The sequence already is added to the pattern.");

            // This check runs before the add, so any sequence that already has a parent is
            // rejected, including one whose parent is this pattern.
            if (sequence.PatternParent != null)
                throw new Exception("The sequence already is added to another pattern.");

            // The sequence goes into the list first; since the earlier check ensured it had no
            // parent, the branch below is always taken.
            mSequences.Add(sequence);

            if (sequence.PatternParent != this)
            {
                // Sequence.SetPattern finds itself already in Sequences and does not add a second
                // time; the key range is then recomputed to include its notes.
                sequence.SetPattern(this);
                InternalCalculateMinMaxNotes();
            }
        }

        public void RemoveSequence(Sequence sequence)
        {
            if (!Sequences.Contains(sequence))
                throw new Exception("The sequence you wanted to remove doesn't exist.");

            // Unlinks first; SetPattern(null) already removes the sequence from mSequences, so the
            // Remove that follows finds nothing.
            sequence.SetPattern(null);
            mSequences.Remove(sequence);
        }

        List<Sequence> mSequences;
        List<Reference> mBelongsToReferences;

        void NoteTransformChanged()
        {
            if (OnNoteTransformChanged != null)
                OnNoteTransformChanged();
        }

        /// <summary>
        /// These two edit the list with no checks or callbacks; Sequence.SetPattern uses them to
        /// keep its side in step without looping back.
        /// </summary>
        internal void InternalRemoveSequence(Sequence sequence)
        {
            mSequences.Remove(sequence);
        }

        internal void InternalAddSequence(Sequence sequence)
        {
            mSequences.Add(sequence);
        }

        /// <summary>
        /// Each reference re-justifies its length, so a note edit reaches every place the pattern
        /// is used.
        /// </summary>
        internal void InternalUpdateReferencesLength()
        {
            for (int n = 0; n < BelongsToReferences.Count; n++)
                BelongsToReferences[n].JustifyLength();
        }

        /// <summary>
        /// Each sequence re-raises its audio-changed notice over the whole file, so views redraw.
        /// </summary>
        public void ForceUpdateAudioToVisualization()
        {
            for (int n = 0; n < mSequences.Count; n++)
                mSequences[n].ForceUpdateAudioToVisualization();
        }

        internal void InternalCalculateMinMaxNotes()
        {
            // An empty pattern reports max 0 and min 127, the same as an empty sequence.
            MaxNoteKey = 0;
            MinNoteKey = 127;

            // Relies on each sequence's cached range, for example sequences spanning 40 to 60 and
            // 50 to 72 give min 40 and max 72; an empty sequence adds 0 and 127, which change
            // nothing.
            for (int n = Sequences.Count - 1; n >= 0; n--)
            {
                MaxNoteKey = Math.Max(Sequences[n].MaxNoteKey, MaxNoteKey);
                MinNoteKey = Math.Min(Sequences[n].MinNoteKey, MinNoteKey);
            }
        }


        public int InstrumentsUsed
        {
            get
            {
                // Takes the same SoundLocker that AddNote and RemoveNote take, so note counts
                // cannot change mid-count.
                lock (SoundEngine.SoundLocker)
                {
                    int count = 0;
                    for (int n = Sequences.Count - 1; n >= 0; n--)
                    {
                        // Counts sequences with at least one note, not notes, so a sequence with
                        // 12 notes adds 1.
                        if (Sequences[n].Notes.Count > 0)
                            count++;
                    }
                    return count;
                }
            }
        }

        public int TotalAnimatedParameters
        {
            get
            {
                int count = 0;
                // Adds every event's parameter count, with no check of owner, unlike
                // GetUsedParametersFromInstrument.
                for (int n = 0; n < mEvents.Count; n++)
                    count += mEvents[n].Parameters.Count;
                return count;
            }
        }


        public override string ToString()
        {
            return Name;
        }

        public void Removed()
        {
            // A null Sequences list is the removed marker, so a second call throws.
            if (Sequences == null) throw new SoundEngine3InternalException("Pattern has already been removed.");
            // Sequences and references are removed walking backward because each removal shrinks
            // the list being walked.
            for (int n = Sequences.Count - 1; n >= 0; n--) RemoveSequence(Sequences[n]);
            // Each RemoveReference also clears that reference's pattern link.
            for (int n = BelongsToReferences.Count - 1; n >= 0; n--) RemoveReference(BelongsToReferences[n]);
            Sequences = null;
            BelongsToReferences = null;
        }

        public void AddEvent(Event eventObject)
        {
            if (eventObject == null) throw new ArgumentNullException("eventObject");
            if (mEvents.Contains(eventObject))
                throw new SoundEngine3InternalException("Event already exist in this pattern.");
            // Ownership is set before the event joins the list; duplicates throw, but an event
            // owned by another pattern is not checked.
            eventObject.OwnerPattern = this;
            mEvents.Add(eventObject);
        }

        public void RemoveEvent(Event eventObject)
        {
            if (eventObject == null) throw new ArgumentNullException("eventObject");
            if (!mEvents.Contains(eventObject))
                throw new SoundEngine3InternalException("Event did not exist in this pattern.");
            // Ownership is cleared before the event leaves the list.
            eventObject.OwnerPattern = null;
            mEvents.Remove(eventObject);
        }

        public Sequence FindSequence(Track byTrack)
        {
            if (byTrack == null) throw new ArgumentNullException("byTrack");

            // Returns the first sequence tied to the track, or null when no sequence matches.
            for (int n = 0; n < Sequences.Count; n++)
            {
                Sequence seq = Sequences[n];
                if (seq.ReferencedToTrack == byTrack)
                    return seq;
            }

            return null;
        }
    }
}
