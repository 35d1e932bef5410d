// Stand-in for VST.NET's command stubs (not served): the calls between host and plug-in.
using System.Collections.Generic;

namespace Jacobi.Vst.Core.Host
{
    /// <summary>
    /// The plug-in as the host calls it.
    /// </summary>
    public interface IVstPluginCommandStub
    {
        void Open();
        void MainsChanged(bool onoff);
        void StartProcess();
        void StopProcess();
        string GetProgramNameIndexed(int index);
        void SetProgram(int programNumber);
        float GetParameter(int index);
        void SetParameter(int index, float value);
        string GetParameterDisplay(int index);
        string GetParameterLabel(int index);
        string GetParameterName(int index);
        VstParameterProperties GetParameterProperties(int index);
        int GetVendorVersion();
        string GetVendorString();
        void SetBlockSize(int blockSize);
        void SetSampleRate(float sampleRate);
        bool SetProcessPrecision(VstProcessPrecision precision);
        bool SetBypass(bool bypass);
        void ProcessEvents(VstEvent[] events);
        void ProcessReplacing(VstAudioBuffer[] inputs, VstAudioBuffer[] outputs);
        void ProcessReplacing(VstAudioPrecisionBuffer[] inputs, VstAudioPrecisionBuffer[] outputs);
    }
}
