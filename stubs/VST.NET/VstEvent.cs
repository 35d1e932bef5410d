// Stand-in for VST.NET's plug-in description types (not served).
using System;

namespace Jacobi.Vst.Core
{
    public abstract class VstEvent
    {
        protected VstEvent(int deltaFrames)
        {
            DeltaFrames = deltaFrames;
        }

        public int DeltaFrames { get; private set; }
    }
}
