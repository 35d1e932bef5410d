/*
 * Common mouse event data for the editing areas: a position, a delta position and the mouse button
 * involved.
 */
using System;
using SharpDepend.Datatypes;

namespace ValraVo.TrackArea.Events
{
    public abstract class BaseAreaArgs : EventArgs
    {
        public double DeltaPositionX { get; set; }

        public double DeltaPositionY { get; set; }

        public double PositionX { get; set; }

        public double PositionY { get; set; }

        public MouseButton MouseButton { get; set; }
    }
}
