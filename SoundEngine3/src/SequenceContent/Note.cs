/*
 * Represents a note placed in a Sequence by start tick, length and key. Its setters clamp bad
 * values and then keep the owner in step: a change to Start re-sorts the sequence's notes, and a
 * change to NoteKey recomputes its min and max keys. While events are enabled and the note has a
 * parent, Update asks the parent's pattern to recompute its reference lengths. Sequence.AddNote
 * and RemoveNote set and use mParentSequence, and Removed clears it.
 */
using System.Xml.Serialization;
using SoundEngine3.Debug;
using SoundEngine3.Internal;

namespace SoundEngine3.SequenceContent
{
    public class Note : UniqueIdentity, ITransformableSequenceObject<Note>
    {
        public static Note Dummy = new Note();

        InstanceCounter ICOUNTER;

        public Sequence BelongsToSequence { get { return mParentSequence; } }
        /// <summary>
        /// Goes through mParentSequence, so it throws a NullReferenceException unless the note is
        /// attached to a sequence.
        /// </summary>
        public Pattern BelongsToPattern { get { return mParentSequence.PatternParent; } }

        public bool EnableEvents { get; set; }

        byte mNoteKey;
        double mTickStart;
        double mTickLength;

        /// <summary>
        /// Builds a note with events off and velocity 0, so its Update never reaches a pattern.
        /// </summary>
        internal Note(bool dummy)
        {
            ICOUNTER = new InstanceCounter(this);

            EnableEvents = false;
            Velocity = 0;
            Pan = 0;
        }

        public double Start
        {
            get
            {
                return mTickStart;
            }
            set
            {
                //error control
                if (value < 0.0) value = 0.0;

                //set the end variables
                mTickStart = value;

                //internal update
                Update();

                //update to the sequence
                if (mParentSequence != null) mParentSequence.SortNotes();
            }
        }
        public double Length
        {
            get
            {
                return mTickLength;
            }
            set
            {
                //error control
                if (value < 0.0) value = 0.0;

                //set the end variables
                mTickLength = value;

                //internal update
                Update();
            }
        }

        /// <summary>
        /// Mirrors Length, so writing DisplayLength also runs Length's clamping and Update.
        /// </summary>
        public double DisplayLength { get { return Length; } set { Length = value; } }

        public byte Velocity { get; set; }
        public sbyte Pan { get; set; }
        public short Detune { get; set; }

        public byte NoteKey
        {
            get { return mNoteKey; }
            set
            {
                mNoteKey = value;

                // While the note is detached, only the key is stored; no min/max pass or update
                // happens.
                if (mParentSequence != null)
                {
                    mParentSequence.InternalCalculateMinMaxNotes();

                    // internal update
                    Update();
                }
            }
        }



        public double HeightPosition
        {
            get { return NoteKey; }
            set
            {
                // Clamps to the byte range before casting, and the cast truncates: -3 becomes 0,
                // 300 becomes 255 and 60.7 becomes 60.
                if (value < 0)
                {
                    NoteKey = 0;
                    return;
                }
                if (value > 255)
                {
                    NoteKey = 255;
                    return;
                }

                NoteKey = (byte)value;
            }
        }

        public double DisplayHeight { get { return 1; } set { } }

        /// <summary>
        /// Set and checked by Sequence.AddNote, and cleared by Removed.
        /// </summary>
        internal Sequence mParentSequence = null;

        internal Note()
        {
            ICOUNTER = new InstanceCounter(this);

            EnableEvents = true;
            Velocity = 127;
            Pan = 0;
        }

        public void CopyNote(Note destination)
        {
            // Writes through the destination's setters, so if the destination sits in a sequence,
            // each write triggers its own updates and re-sorts.
            destination.Detune = Detune;
            destination.Length = Length;
            destination.NoteKey = NoteKey;
            destination.Pan = Pan;
            destination.Start = Start;
            destination.Velocity = Velocity;
        }

        public int CompareTo(Note other)
        {
            // Orders notes by Start alone, and notes with equal starts compare as 0.
            // Sequence.SortNotes relies on this ordering.
            if (other.Start < Start)
                return 1;
            else if (other.Start > Start)
                return -1;
            else
                return 0;
        }

        public void Update()
        {
            //update the pattern that "holds" the sequence that "holds" this note.
            if (EnableEvents && mParentSequence != null)
                mParentSequence.PatternParent.InternalUpdateReferencesLength();
        }

        public void Removed()
        {
            // A second call throws, because the first call already cleared the parent link.
            if (mParentSequence == null)
                throw new SoundEngine3InternalException("Note has already been removed.");

            mParentSequence = null;
        }

        public override string ToString()
        {
            return "Start = " + Start + ", Length = " + Length;
        }
    }
}
