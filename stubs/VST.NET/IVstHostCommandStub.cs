// Stand-in for VST.NET's command stubs (not served): the calls between host and plug-in.
using System.Collections.Generic;

namespace Jacobi.Vst.Core.Host
{
    /// <summary>
    /// The host as the plug-in calls it.
    /// </summary>
    public interface IVstHostCommandStub
    {
        /// <summary>
        /// The plug-in changed a parameter itself (its own editor or automation).
        /// </summary>
        void SetParameterAutomated(int index, float value);
    }
}
