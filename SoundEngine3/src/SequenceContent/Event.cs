/*
 * Implements automation envelopes. An Event holds breakpoints with a tick and a value clamped to
 * -1..1, kept sorted by tick, plus the parameters it drives. Moving a point's tick, or adding or
 * removing points, re-sorts the list, sets AnimationLength to the last tick and tells the owning
 * pattern to refresh its length. GetValue interpolates linearly between neighbouring points and
 * caches the last segment for forward playback. ProcessEvent maps that result onto each attached
 * parameter's min..max range.
 */
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.Internal;
using SoundEngine3.MIDI.Meta;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SoundEngine3.SequenceContent
{
    /// <summary>
    /// In its sequence-object view, Start maps to Tick, HeightPosition maps to Value and the length
    /// is fixed at 1. Equality uses both tick and value, while ordering uses the tick alone.
    /// </summary>
    public class EventPoint : ITransformSequenceObject, IEquatable<EventPoint>, IComparable<EventPoint>
    {
        public Event Event { get; internal set; }

        double mTick;
        public double Tick
        {
            get { return mTick; }
            set
            {
                // Negative ticks clamp to 0. Once a point belongs to an event, each tick change
                // makes the event re-sort, so the list stays ordered while points are edited.
                if (value < 0)
                    value = 0;

                mTick = value;
                if (this.Event != null)
                    Event.InternalUpdate();
            }
        }
        double mValue;
        public double Value
        {
            get { return mValue; }
            // Values clamp to -1..1, so 1.7 becomes 1 and -3 becomes -1.
            set { mValue = value > 1 ? 1 : value < -1 ? -1 : value; }
        }

        public EventPoint(double tick, double value)
        {
            this.Tick = tick;
            this.Value = value;
        }

        public double Start
        {
            get { return Tick; }
            set { Tick = value; }
        }

        public double Length
        {
            get { return 1; }
            set { }
        }

        public double DisplayLength
        {
            get { return 1; }
            set { }
        }

        public double HeightPosition
        {
            get { return Value; }
            set { Value = value; }
        }

        public double DisplayHeight { get { return 0; } set { } }

        public bool Equals(EventPoint other)
        {
            return this.Tick == other.Tick && this.Value == other.Value;
        }

        public int CompareTo(EventPoint other)
        {
            if (Tick > other.Tick)
                return 1;

            if (Tick < other.Tick)
                return -1;

            return 0;
        }

        public void Removed()
        {
        }
    }
    public class Event : UniqueIdentity, ISequenceObject
    {
        public double AnimationLength { get; private set; }
        public Pattern OwnerPattern { get; internal set; }
        List<EventPoint> mPoints;
        List<ParameterProperties> mParameter;
        public ReadOnlyCollection<EventPoint> Points { get; private set; }
        public ReadOnlyCollection<ParameterProperties> Parameters { get; private set; }

        /// <summary>
        /// Copies the points as new objects, while the parameters are shared by reference. Points
        /// already in the destination remain, and copied ticks that collide with them are shifted.
        /// A parameter the destination already has makes AddParameter throw.
        /// </summary>
        public void CopyEvent(Event destination)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                EventPoint point = Points[i];
                EventPoint copy = new EventPoint(point.Tick, point.Value);
                destination.AddPoint(copy);
            }
            for (int i = 0; i < Parameters.Count; i++)
            {
                destination.AddParameter(Parameters[i]);
            }
        }

        internal Event(SoundEngine soundEngine)
        {
            mPoints = new List<EventPoint>();
            Points = new ReadOnlyCollection<EventPoint>(mPoints);

            mParameter = new List<ParameterProperties>(); ;
            Parameters = new ReadOnlyCollection<ParameterProperties>(mParameter);
        }

        /// <summary>
        /// Builds one cycle of 0, 1, 0, -1, 0 spread over 96 ticks.
        /// </summary>
        public void CreateTestAnimation()
        {
            AddPoint(new EventPoint(0, 0));

            AddPoint(new EventPoint(24, 1));

            AddPoint(new EventPoint(48, 0));

            AddPoint(new EventPoint(72, -1));

            AddPoint(new EventPoint(96, 0));
        }

        internal void InternalUpdate()
        {
            // Update the length of the object.
            if (mPoints.Count > 0)
            {
                // Sorting uses EventPoint.CompareTo, which orders by tick.
                mPoints.Sort();
                this.AnimationLength = mPoints[mPoints.Count - 1].Tick;
            }
            else
            {
                this.AnimationLength = 0;
            }

            if (OwnerPattern != null)
                OwnerPattern.InternalUpdateReferencesLength();
        }
        private bool HasEventPointTickConflict(EventPoint point)
        {
            for (int i = 0; i < mPoints.Count; i++)
            {
                if (mPoints[i].Tick == point.Tick)
                {
                    return true;
                }
            }
            return false;
        }
        public EventPoint AddPoint(EventPoint point)
        {
            point.Event = this;
            // The tick is bumped by 1 until it is free, so adding 24 when 24 and 25 are taken
            // lands on 26.
            while (HasEventPointTickConflict(point))
                point.Tick++;
            mPoints.Add(point);

            // Sort the list
            InternalUpdate();
            return point;
        }
        public void RemovePoint(EventPoint point)
        {
            point.Event = null;
            if (!mPoints.Contains(point))
            {
                throw new SoundEngine3InternalException("EventPoint do not exist.");
            }
            mPoints.Remove(point);
            InternalUpdate();
        }

        public void AddParameter(ParameterProperties parameter)
        {
            if (mParameter.Contains(parameter))
            {
                throw new SoundEngine3InternalException("Parameter already added.");
            }
            mParameter.Add(parameter);

            // Subscribing to the parameter's disposal lets the event drop the parameter itself.
            // AddAutomationEvent registers this event on the parameter side.
            parameter.OnDisposed += this.Parameter_OnDisposed;
            parameter.AddAutomationEvent(this);
        }

        public void RemoveParameter(ParameterProperties parameter)
        {
            if (!mParameter.Contains(parameter))
            {
                throw new SoundEngine3InternalException("Parameter do not exist.");
            }
            mParameter.Remove(parameter);

            parameter.OnDisposed -= this.Parameter_OnDisposed;
            parameter.RemoveAutomationEvent(this);
        }

        private void Parameter_OnDisposed(object sender, EventArgs e)
        {
            RemoveParameter(sender as ParameterProperties);
        }

        int mLastI = 0;
        double mLastQueryPpqTick = 0;

        /// <summary>
        /// The search starts at the cached segment when the tick is not lower than the last
        /// successful query, and at 0 otherwise. With points (0,0) and (24,1), tick 12 gives a
        /// ratio of 12/24 and a value of 0.5. Ticks that fall in no segment return the last point's
        /// value, and an empty list returns 0.
        /// </summary>
        public double GetValue(double ppqTick)
        {
            int i = 0;
            if (ppqTick >= mLastQueryPpqTick)
            {
                i = mLastI;
            }
            else
                mLastI = 0;

            while (i < mPoints.Count - 1)
            {
                EventPoint p1 = mPoints[i];
                EventPoint p2 = mPoints[i + 1];

                // Both ends of a segment count as inside, so at a shared tick the earlier segment
                // wins.
                if (ppqTick >= p1.Tick && ppqTick <= p2.Tick)
                {

                    // Linear interpolation:
                    double timeLenght = p2.Tick - p1.Tick;
                    double positionLenghtTiming = ppqTick - p1.Tick;
                    // A zero-length segment uses a ratio of 0, which yields p1's value.
                    double timingRatio = timeLenght == 0 ? 0 : 1.0d / timeLenght * positionLenghtTiming;

                    double valueRange = p2.Value - p1.Value;
                    double calculatedValue =
                        p1.Value + valueRange * timingRatio;

                    mLastI = i;
                    mLastQueryPpqTick = ppqTick;
                    return calculatedValue;
                }

                i++;
            }
            if (mPoints.Count == 0)
                return 0;
            return mPoints[mPoints.Count - 1].Value;
        }

        /// <summary>
        /// Detaches every parameter, starting from the end, then drops both lists. The event must
        /// not be used after this.
        /// </summary>
        public void Removed()
        {
            while (mParameter.Count > 0)
                RemoveParameter(mParameter[mParameter.Count - 1]);
            mPoints = null;
            mParameter = null;
        }

        /// <summary>
        /// The envelope value is mapped from -1..1 onto each parameter's range. With min 0 and max
        /// 100, -1 gives 0, 0 gives 50 and 1 gives 100. When there are no points, the parameters
        /// keep their values.
        /// </summary>
        internal void ProcessEvent(double ppqLocalPosition, double deltaFrame, MidiEventQueue queue)
        { 
            if (mPoints.Count == 0)
                return;
            var val = this.GetValue(ppqLocalPosition);

            for (int i = 0; i < mParameter.Count; i++)
            {
                var param = mParameter[i];
                double range = param.MaxValue - param.MinValue;
                double minVal = param.MinValue;

                param.RawValue = minVal + range * (val * 0.5 + 0.5);
            }
        }
    }
}
