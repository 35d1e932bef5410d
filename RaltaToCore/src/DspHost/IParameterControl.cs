/*
 * Contract for a disposable control bound to one parameter, which can be told whether an insertion
 * is in progress.
 */
using System;
using SoundEngine3.DspPlugins.Meta;

namespace RaltaTo.Core.DspHost
{
    public interface IParameterControl : IDisposable
    {
        ParameterProperties Parameter { get; }
        void InsertParameterControlState(bool isInserting);
    }
}
