/*
 * Holds the notes that one track plays inside a pattern. It exposes them as a read-only view over
 * an internal list that outside code cannot change. AddNote and RemoveNote take SoundLocker and
 * then RenderLocker, in that order, so that audio threads never see a half-updated list. After
 * each change the sequence recomputes its min and max note keys, passes that up to its pattern,
 * and has the pattern refresh its reference lengths. It can also point at an audio notifier, which
 * it uses to show an audio file's range.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using SoundEngine3.AudioFile;
using SoundEngine3.DspPlugins;
using SoundEngine3.Debug;

namespace SoundEngine3.SequenceContent
{
    public class Sequence : ISequenceObject
    {
        InstanceCounter ICOUNTER;

        List<Note> mNotes;

        /// <summary>
        /// Checks only that a notifier is set; that notifier may still have no audio file.
        /// </summary>
        public bool IsAudioVisualable { get { return mAudioFile != null; } }
        public double AudioVisualableLength
        {
            get
            {
                if (mAudioFile == null || mAudioFile.AudioFile == null) return 0;
                return mAudioFile.AudioFile.Length;
            }
        }

        public ReadOnlyCollection<Note> Notes { get; private set; }

        public Track ReferencedToTrack { get; private set; }
        public Pattern PatternParent { get; private set; }

        public int MaxNoteKey { get; private set; }
        public int MinNoteKey { get; private set; }

        public void CopyNotes(Sequence destination)
        {
            for (int n = 0; n < this.Notes.Count; n++)
            {
                var note = Notes[n];
                // The copy is filled while still detached, so its setters touch no sequence.
                // AddNote then attaches it.
                Note newNote = new Note();
                note.CopyNote(newNote);
                destination.AddNote(newNote);
            }
        }

        internal Sequence(Track referencesToTrack)
        {
            if (referencesToTrack == null) throw new ArgumentNullException("referencesToTrack");

            mNotes = new List<Note>();
            Notes = new ReadOnlyCollection<Note>(mNotes);

            ReferencedToTrack = referencesToTrack;
        }

        internal void SetPattern(Pattern pattern)
        {
            // Detaching reads PatternParent, so a sequence must already have a pattern before null
            // is passed. It drops itself from that pattern's list when present.
            if (pattern == null)
            {
                if (PatternParent.Sequences.Contains(this))
                    PatternParent.InternalRemoveSequence(this);
                PatternParent = null;
                return;
            }
            else if (PatternParent != null)
                throw new Exception(
                    "Right now it support only one signment. You need to re-code this method so it will remove this sequence from the last pattern");

            // Registers with the pattern unless the pattern already lists it, so this method and
            // the pattern's InternalAddSequence can call each other without adding it twice.
            PatternParent = pattern;

            if (!pattern.Sequences.Contains(this))
                pattern.InternalAddSequence(this);
        }

        AudioNotifier mAudioFile;
        static int mAudioVisualizationInterpolationId;

        public void ForceUpdateAudioToVisualization()
        {
            SetAudioToVisualization(mAudioFile);
        }

        public void SetAudioToVisualization(AudioNotifier audioFile)
        {
            mAudioFile = audioFile;
            // Raises a change that covers the whole file, from 0 to its length cast to int.
            if (mAudioFile != null && mAudioFile.AudioFile != null)
                mAudioFile.RaiseAudioFileChanged(0, (int)mAudioFile.AudioFile.Length);
        }

        public void SortNotes()
        {
            lock (SoundEngine.RenderLocker)
            {
                // Sorts by Note.CompareTo, that is, by Start, under the render lock so that
                // playback does not iterate a list mid-sort.
                mNotes.Sort();
            }
        }

        public double GetLength()
        {
            double result = 0, current;
            // Gives the furthest note end. Notes (0, 4) and (2, 1) give 4, and an empty sequence
            // gives 0.
            for (int n = 0; n < Notes.Count; n++)
            {
                current = Notes[n].Start + Notes[n].Length;
                if (current > result)
                    result = current;
            }

            return result;
        }

        public double GetLength(int snapBeats)
        {
            // The division is done on doubles, so this equals GetLength() plus snapBeats: length
            // 10 with snapBeats 4 gives 14.
            return GetLength() / snapBeats * snapBeats + snapBeats;
        }

        public void AddNote(Note note)
        {
            if (note == null) throw new ArgumentNullException("note");

            // RemoveNote takes the same two locks in the same order.
            lock (SoundEngine.SoundLocker)
            {
                lock (SoundEngine.RenderLocker)
                {
                    if (mNotes.Contains(note))
                        throw new SoundEngine3InternalException("Note already added in sequence");

                    mNotes.Add(note);

                    if (note.mParentSequence != null)
                        if (note.mParentSequence != this)
                            throw new SoundEngine3InternalException("Note belongs already to another sequence.");

                    note.mParentSequence = this;

                    //update min and max keys
                    InternalCalculateMinMaxNotes();

                    // Lets the note's pattern recompute reference lengths now that the note counts
                    // toward the sequence length.
                    note.Update();
                }
            }
        }

        public void RemoveNote(Note note)
        {
            lock (SoundEngine.SoundLocker)
            {
                lock (SoundEngine.RenderLocker)
                {
                    if (!mNotes.Contains(note))
                        throw new Exception("Note doesn't belongs to this Sequence.");

                    // The note keeps its parent link here; Note.Removed clears it. That link is
                    // used below to reach the pattern.
                    Sequence oldSeqence = note.mParentSequence;

                    mNotes.Remove(note);
                    SortNotes();

                    if (note.mParentSequence == null)
                        throw new SoundEngine3InternalException("Note is not connected to a sequence.");

                    //update min and max keys
                    InternalCalculateMinMaxNotes();

                    if (oldSeqence.PatternParent != null)
                        oldSeqence.PatternParent.InternalUpdateReferencesLength();
                }
            }
        }

        internal void InternalCalculateMinMaxNotes()
        {
            MaxNoteKey = 0;
            MinNoteKey = 127;
            // Starts from max 0 and min 127, so an empty sequence reports Max 0 and Min 127. Keys
            // 60 and 72 give Min 60 and Max 72.
            for (int n = Notes.Count - 1; n >= 0; n--)
            {
                MaxNoteKey = Math.Max(Notes[n].NoteKey, MaxNoteKey);
                MinNoteKey = Math.Min(Notes[n].NoteKey, MinNoteKey);
            }
            // Passes the change up so that the pattern can rebuild its own key range.
            if (PatternParent != null)
                PatternParent.InternalCalculateMinMaxNotes();
        }



        public void Removed()
        {
            if (mNotes == null) throw new SoundEngine3InternalException("Sequence has already been removed.");
            // Removes notes from the end so that the remaining indices stay valid. Nulling the
            // list marks the sequence as removed, and a second call throws.
            for (int n = mNotes.Count - 1; n >= 0; n--) RemoveNote(mNotes[n]);
            mNotes = null;
        }

        public override string ToString()
        {
            return ReferencedToTrack.ToString();
        }
    }
}
