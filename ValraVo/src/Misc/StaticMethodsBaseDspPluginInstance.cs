/*
 * Extension methods that save a plugin's state as a user program file, register such files as
 * programs on the plugin, and check whether a file belongs to a plugin. Registered paths are kept
 * per plugin instance in a static map that AddUserProgram fills and UserProgramExist reads.
 */
using System;
using SoundEngine3.DspPlugins;
using System.Collections.Generic;
using SharpDepend;
using SharpDepend.Storage;
using SharpDepend.Storage.DataFormats;
using System.IO;
using RaltaTo.Core.Album.ProjectFormats;
using SoundEngine3.AudioContent;

namespace ValraVo.Misc
{
	public static class StaticMethodsBaseDspPluginInstance
	{
		static Dictionary<BaseDspPluginInstance, List<string>> mUserProgramPathMap = new Dictionary<BaseDspPluginInstance, List<string>>();
		
		public static void SaveUserProgram(this BaseDspPluginInstance dsp, string filePath)
		{
			if(filePath == null)
				throw new ArgumentNullException("filePath");
			
			// Writes a root node named UserProgram with the plugin's Name and Version, followed by
			// its data and parameters. IsUserProgramFileForDsp matches on those same two
			// properties.
			using(Stream stream = Manager.FileManager.CreateFile(filePath))
			{
				CustomNodeFile userProgramFile = new CustomNodeFile(new SimpleC2());
				userProgramFile.Name = "UserProgram";
				userProgramFile.AddProperty("Name", dsp.Name);
				userProgramFile.AddProperty("Version", dsp.Version);
				PrireNexExportFormat.SaveDspDataAndParameters(dsp, userProgramFile);
				userProgramFile.Save(stream);
			}
		}
		
		public static void AddUserProgram(this BaseDspPluginInstance dsp, IValraVoApplication application, string filePath)
		{
			if(filePath == null)
				throw new ArgumentNullException("filePath");
			
			if(mUserProgramPathMap.ContainsKey(dsp) == false)
			{
				mUserProgramPathMap.Add(dsp, new List<string>());
			}
			
			// There is no duplicate check here, so the same path can be listed twice;
			// UserProgramExist reports whether it is already present.
			mUserProgramPathMap[dsp].Add(filePath);
			
			UserProgram userProgram = new UserProgram(application, dsp, filePath);
			
			dsp.AddProgram(userProgram);
		}
		
		public static bool UserProgramExist(this BaseDspPluginInstance dsp, string filePath)
		{
			if(filePath == null)
				throw new ArgumentNullException("filePath");
			
			if(mUserProgramPathMap.ContainsKey(dsp) == false)
			{
				return false;
			}
			
			return mUserProgramPathMap[dsp].Contains(filePath);
		}
		
		/// <summary>
		/// Matches only files ending in .zsprogram, in any letter case, whose Name equals the
		/// plugin's and whose Version parses and equals the plugin's. A Version that fails to parse
		/// gives false.
		/// </summary>
		public static bool IsUserProgramFileForDsp(this BaseDspPluginInstance dsp, string filePath)
		{
			// Is not even a user program file
			if(filePath.ToLower().EndsWith(".zsprogram") == false)
			{
				return false;
			}
			
			using(Stream stream = Manager.FileManager.OpenFile(filePath))
			{
				CustomNodeFile userProgramFile = new CustomNodeFile(new SimpleC2());
				userProgramFile.Load(stream);
				
				Version version;
				
				if(userProgramFile.GetPropertyValue("Name").Equals(dsp.Name) &&
					Version.TryParse(userProgramFile.GetPropertyValue("Version"), out version) &&
					version == dsp.Version)
				{
					return true;
				}
			}
			
			return false;
		}
	}
}
