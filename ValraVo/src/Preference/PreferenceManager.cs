using System.Collections.ObjectModel;
using SharpDepend.Storage;
using System.Collections.Generic;
using System.IO;
using SoundEngine3.Debug;
using System;
using static SharpDepend.Manager;

namespace ValraVo.Preference
{
    /// <summary>
    /// Preference manager.
    /// </summary>
    public class PreferenceManager
    {
        /// <summary>
        /// The mapping m_all preferences.
        /// </summary>
        private Dictionary<string, BasePreferenceObject> mAllPreferences;
        /// <summary>
        /// The mapping m_all preferences list.
        /// </summary>
        private List<BasePreferenceObject> mAllPreferencesList;
        /// <summary>
        /// The object application.
        /// </summary>
        private IValraVoApplication mApplication;

        /// <summary>
        /// A read-only view over mAllPreferencesList, so preferences added later show up here
        /// without rebuilding it.
        /// </summary>
        public ReadOnlyCollection<BasePreferenceObject> Preferences
        {
            get;
            private set;
        }

        public PreferenceManager(IValraVoApplication application)
        {
            mApplication = application;
            mAllPreferences = new Dictionary<string, BasePreferenceObject>();
            mAllPreferencesList = new List<BasePreferenceObject>(256);
            Preferences = new ReadOnlyCollection<BasePreferenceObject>(mAllPreferencesList);
        }

        public void AddPreference(BasePreferenceObject preference)
        {
            // Dictionary.Add throws on a duplicate name before the list is touched, so the
            // dictionary and the list stay in step.
            mAllPreferences.Add(preference.Name, preference);
            mAllPreferencesList.Add(preference);
        }

        public void Save()
        {
            Stream file = WritePreferencesFile();

            if (file == null || !file.CanWrite)
            {
                throw new InvalidOperationException("Preference file stream unavailable to write.");
            }

            // Save builds the file from scratch. Each preference writes its own child node, in the
            // order the preferences were added.
            CustomNodeFile format = new CustomNodeFile(new SharpDepend.Storage.DataFormats.SimpleC2());
            format.Name = "Preferences";

            foreach (BasePreferenceObject preferenceObject in mAllPreferencesList)
            {
                preferenceObject.SavePreference(format);
            }

            format.Save(file);

            file.Dispose();
        }

        public void Load()
        {
            Stream file = ReadPreferencesFile();

            if (file == null || !file.CanRead)
            {
                throw new InvalidOperationException("Preference file stream unavailable to read.");
            }

            CustomNodeFile format = new CustomNodeFile(new SharpDepend.Storage.DataFormats.SimpleC2());

            // An empty or unreadable file leaves the format node empty. Every preference still
            // runs LoadPreference and gets a fresh node, so all of them fall back to defaults
            // instead of the load failing.
            if (file.Length > 0)
            {
                try
                {
                    format.Load(file);
                }
                catch (Exception)
                {
                    Log.Error(this, "Error while reading the preference file. The default preferences will be loaded instead.");
                }
            }
            else
            {
                Log.Warning(this, "Preference file was empty. The default preferences will be loaded instead.");
            }

            foreach (BasePreferenceObject preferenceObject in mAllPreferencesList)
            {
                preferenceObject.LoadPreference(format);
            }

            file.Dispose();
        }

        public Stream ReadPreferencesFile()
        {
            // Read and write reach the same "Preferences.prefs" file, and the stream's CanRead and
            // CanWrite checks decide whether Load or Save may go on.
            return FileManager.OpenFile(mApplication.GetNativePath("Preferences.prefs"));
        }

        /// <summary>
        /// Save writes the whole file anew, so the file is created empty rather than opened: an
        /// older, longer file would otherwise keep its tail after the new content.
        /// </summary>
        public Stream WritePreferencesFile()
        {
            return FileManager.CreateFile(mApplication.GetNativePath("Preferences.prefs"));
        }
    }
}
