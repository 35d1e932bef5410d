/*
 * Strips one DSP parameter from every Event in every pattern of the sequencer. The command reports
 * the parameter as its touched object. It cannot be undone, because UnExecute throws
 * NotSupportedException.
 */
using System;
using System.Linq;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Album;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core;


namespace ValraVo.Commands.BuiltInCommands
{
     public class RemoveParameterEventCommand : BaseCommand
     {

         SoundEngine3.SequenceEngine mSequenceEngine;
         ParameterProperties mParameter;

         public override object[] ReferenceObjects
         {
             get { return RefereceObject(mParameter); }
         }


         public RemoveParameterEventCommand(InterfaceController interfaceController, SoundEngine3.SequenceEngine sequenceEngine, ParameterProperties parameter)
         {
             mSequenceEngine = sequenceEngine;
             this.mParameter = parameter;
         }

         protected override void Execute()
         {
             ParameterProperties parameter = mParameter;

             // Every pattern and event is scanned, so the cost grows with the total number of
             // events. The Contains check leaves events without the parameter untouched.
             foreach(Pattern pattern in mSequenceEngine.Patterns)
             {
                 foreach(Event ev in pattern.Events)
                 {
                     if (ev.Parameters.Contains(parameter))
                         ev.RemoveParameter(parameter);
                 }
             }
         }

         protected override void UnExecute()
         {
             throw new NotSupportedException();
         }


         public override string ToString()
         {
             return "Removed parameter event.";
         }
     }
}
