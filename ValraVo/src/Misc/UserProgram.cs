/*
 * A plugin program backed by a user program file: selecting it reloads the plugin's data and
 * parameters from that file. Before loading, it records which pattern events animate the plugin's
 * parameters, so those animations can be linked again afterwards. Any load error or import problem
 * is shown to the user in a dialog.
 */
using SoundEngine3.DspPlugins;
using System;
using System.Collections.Generic;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.SequenceContent;
using SoundEngine3.AudioContent;
using SharpDepend;
using SharpDepend.Storage;
using SharpDepend.Storage.DataFormats;
using System.Text;
using System.IO;
using RaltaTo.Core.Utils;
using RaltaTo.Core.Formats;
using RaltaTo.Core.Album.ProjectFormats;
using RaltaTo.Core;

namespace ValraVo.Misc
{
	public class UserProgram : SoundEngine3.DspPlugins.Meta.Program
	{
		IValraVoApplication mApplication;
		
		
		BaseDspPluginInstance mDsp;
		string mFilePath;
		
		/// <summary>
		/// Leaves the plugin and the file path unset, unlike the full constructor.
		/// </summary>
		public UserProgram(IValraVoApplication application)
		{
			mApplication = application;
		}
		
		public UserProgram(IValraVoApplication application, BaseDspPluginInstance dsp, string filePath)
		{
			if(application == null)
				throw new ArgumentNullException("application");
			if(dsp == null)
				throw new ArgumentNullException("dsp");
			if(filePath == null)
				throw new ArgumentNullException("filePath");
			
			mApplication = application;
			
			mDsp = dsp;
			mFilePath = filePath;
			
			Name = StringUtils.GetFilenameFromFullPath(filePath);

			Index = -1;
		}
		
		public override void UseProgram()
		{
			CustomNodeFile userProgramFile = new CustomNodeFile(new SimpleC2());
			ProblemHandler problemHandler = new ProblemHandler(mApplication.Core);
			
			// A plugin may make its parameters anew for the program; an animation of one of them
			// follows it to the new parameter of its ID.
			List<KeyValuePair<Event, int>> animations = new List<KeyValuePair<Event, int>>();
			// This runs before loading, since Contains compares against the plugin's parameters as
			// they are now. For example, an event animating parameter ID 3 is stored as (event,
			// 3).
			foreach(Pattern pattern in mApplication.Core.SoundEngine.Sequencer.Patterns)
				foreach(Event animation in pattern.Events)
					foreach(ParameterProperties parameter in animation.Parameters)
						if(mDsp.Parameters.Contains(parameter))
							animations.Add(new KeyValuePair<Event, int>(animation, parameter.ID));
			
			try
			{
				using(Stream stream = Manager.FileManager.OpenFile(mFilePath))
				{
					userProgramFile.Load(stream);

					PrireNexImportFormat.LoadDspDataAndParameters(mApplication.Core.CurrentSong, mDsp, userProgramFile, mApplication.Core, problemHandler, null);
					// Each stored event gets the plugin's current parameter with the same ID
					// unless it already has it, so (event, 3) is linked to whichever parameter now
					// has ID 3.
					foreach(KeyValuePair<Event, int> animation in animations)
						foreach(ParameterProperties parameter in mDsp.Parameters)
							if(parameter.ID == animation.Value && !animation.Key.Parameters.Contains(parameter))
								animation.Key.AddParameter(parameter);
				}
			}
			catch(Exception e)
			{
				UserError.Error(e, "Unable to load program file.");
			}
			
			// This check runs even after an error, so import problems found before the failure are
			// still shown.
			if(problemHandler.HasProblems == true)
			{
				StringBuilder str = new StringBuilder();
				
				foreach(string problem in problemHandler)
				{
					str.AppendLine(problem);
				}
				
				Manager.DialogManager.Show("Loaded program with some problems:\n" + str.ToString(), "Warning", DialogIcon.Warning);
				problemHandler.ClearProblems();
			}
		}
	}
}
