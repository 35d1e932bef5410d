/*
 * Places a Pattern on the arrangement at a start position and a track-station row. Every setter
 * rejects infinite and NaN values. Start, Length and TrackStationIndex then call Update, which
 * re-sorts the engine's reference list, recomputes Stop and, when auto-justify is on, takes the
 * length from the pattern. Building a reference registers it with its pattern, and Removed
 * unregisters it again.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using SoundEngine3.Debug;
using SoundEngine3.Internal;

namespace SoundEngine3.SequenceContent
{
    public class Reference : UniqueIdentity, ITransformableSequenceObject<Reference>
    {
        InstanceCounter ICOUNTER;

        SoundEngine mSoundEngine;

        double mStart;
        double mStop;
        double mDisplayLength;
        double mLength;
        short mTrackStationIndex;
        bool mAutoJustifyLength;

        /// <summary>
        /// Rejects values that would poison position math. Negative values are clamped by the
        /// individual setters instead.
        /// </summary>
        static void Check(double value)
        {
            if (double.IsInfinity(value) || double.IsNaN(value))
                throw new ArgumentOutOfRangeException("Start");
        }

        public bool Enabled { get; set; }

        public double Start
        {
            get { return mStart; }
            set
            {
                Check(value);
                if (value < 0.0) value = 0.0;
                mStart = value;

                Update();
            }
        }
        public double Stop
        {
            get { return mStop; }
            private set
            {
                Check(value);
                mStop = value;
            }
        }
        public double Length
        {
            get { return mLength; }
            set
            {
                Check(value);
                // The equality check ends the Update–JustifyLength–Length loop. On the second pass
                // the justified length matches the stored one, so Update is not called again.
                if (mLength != value)
                {
                    mLength = value;

                    Update();
                }
            }
        }
        public double HeightPosition
        {
            get { return TrackStationIndex; }
            set
            {
                Check(value);
                // The cast truncates, so 2.9 becomes row 2. Negative rows are then clamped to 0 by
                // TrackStationIndex.
                TrackStationIndex = (short)value;
            }
        }
        public double DisplayLength
        {
            get { return mDisplayLength; }
            set
            {
                Check(value);

                mDisplayLength = value;
            }
        }

        public short TrackStationIndex
        {
            get { return mTrackStationIndex; }
            set
            {
                Check(value);
                if (value < 0) value = 0;
                mTrackStationIndex = value;

                Update();
            }
        }


        bool mRemoved = false;
        public void Removed()
        {
            // The flag makes removal a one-time step; a second call throws.
            if (mRemoved) throw new SoundEngine3InternalException("Reference has already been removed.");

            mRemoved = true;

            //well inform the reference that it has been removed from the pattern selected
            if (ReferencedToPattern != null)
            {
                // Removes this reference from the pattern's own list, then drops the link.
                ReferencedToPattern.RemoveReference(this);
                ReferencedToPattern = null;
            }
        }



        Pattern mReferencedToPattern;
        public Pattern ReferencedToPattern
        {
            get { return mReferencedToPattern; }
            private set { mReferencedToPattern = value; }
        }

        /// <summary>
        /// Registers with the pattern through SetPattern. Turning AutoJustifyLength on then runs
        /// JustifyLength straight away.
        /// </summary>
        internal Reference(SoundEngine soundEngine, Pattern referencedToPattern)
        {
            ICOUNTER = new InstanceCounter(this);

            if (soundEngine == null) throw new ArgumentNullException("soundEngine");
            if (referencedToPattern == null) throw new ArgumentNullException("referencedToPattern");

            mSoundEngine = soundEngine;

            SetPattern(referencedToPattern);

            Enabled = true;
            AutoJustifyLength = true;
        }

        /// <summary>
        /// Do not use this method.
        /// </summary>
        internal Reference(SoundEngine soundEngine, Pattern referencedToPattern, bool fake)
        {
            // Unlike the main constructor, this one assigns the pattern directly, so the pattern's
            // reference list never learns about this reference.
            if (!fake) throw new Exception("This ctor must be a fake one.");

            ICOUNTER = new InstanceCounter(this);

            if (soundEngine == null) throw new ArgumentNullException("soundEngine");
            if (referencedToPattern == null) throw new ArgumentNullException("referencedToPattern");

            mSoundEngine = soundEngine;

            ReferencedToPattern = referencedToPattern;

            Enabled = true;
            AutoJustifyLength = true;
        }

        internal void SetPattern(Pattern pattern)
        {
            if (ReferencedToPattern != pattern)
            {
                ReferencedToPattern = pattern;

                // The Contains check keeps the reference from being added to the same pattern
                // twice.
                if (pattern != null && !pattern.BelongsToReferences.Contains(this))
                    pattern.AddReference(this);
            }
        }

        public bool AutoJustifyLength
        {
            get { return mAutoJustifyLength; }
            set
            {
                mAutoJustifyLength = value;
                JustifyLength();
            }
        }

        public void JustifyLength()
        {
            if (mAutoJustifyLength)
            {
                // With a sample rate of 0 it returns early and leaves Length as it was.
                if (mSoundEngine.Sequencer.Time.SampleRate == 0) return;

                // The pattern gets mStart, mStop and mDisplayLength by ref and may rewrite them;
                // its return value becomes the new Length.
                double length = ReferencedToPattern.GetPositions(ref mStart, ref mStop, ref mDisplayLength);
                if (double.IsInfinity(length))
                    throw new InvalidOperationException("SampleRate is 0, can not use JustifyLength");
                this.Length = length;
            }
            else
                DisplayLength = mLength;
        }

        public void Update()
        {
            // A zero-width reference, such as a new one with Start and Stop both 0, is given a
            // width of 1 first.
            if (mStart - Stop == 0)
            {
                Stop = mStart + 1;
                Length = 1;
            }

            mSoundEngine.Sequencer.SortReferences();
            // With Start 4 and Length 8, Stop becomes 12. JustifyLength may then replace Length,
            // and through it run Update again.
            Stop = Start + Length;
            JustifyLength();
        }

        public bool ExistOnArea
        {
            get
            {
                // True only when the reference has a pattern and the engine's sequencer list
                // contains it.
                if (ReferencedToPattern == null)
                    return false;
                else
                    return ReferencedToPattern.SoundEngineContext.SoundEngine.Sequencer.References.
                        Contains(this);
            }
        }

        public int CompareTo(Reference other)
        {
            if (other.Start < Start)
                return 1;
            else if (other.Start > Start)
                return -1;
            else
                return 0;
        }

        public override string ToString()
        {
            return "Start = " + Start + ", Length = " + Length + ", Removed = " + mRemoved.ToString();
        }

        public double DisplayHeight { get { return 1; } set { } }

    }
}
