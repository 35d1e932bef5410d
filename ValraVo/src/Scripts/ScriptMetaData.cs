/*
 * Holds a script's name, version and menu path in a SimpleC-format node file, stored next to the
 * script with the suffix .cs.zsmeta. The constructor creates that file with default values when it
 * is missing and loads it otherwise. An unreadable file is replaced with defaults after the user
 * is warned.
 */
using System;
using static SharpDepend.Manager;
using SharpDepend.Storage;
using SharpDepend;
using RaltaTo.Core.Utils;

namespace ValraVo.Scripts
{
    public class ScriptMetaData
    {
        public string FilePath { get; private set; }

        Script script;

        public string MenuItemPath { get; set; }
        public Version Version { get; set; }
        public string Name { get; set; }

        public ScriptMetaData(Script script)
        {
            this.script = script;
            FilePath = StringUtils.GetPathFromFullPath(script.FilePath) + "/" + StringUtils.GetFilenameFromFullPath(script.FilePath) + ".cs.zsmeta";

            // An empty file is created first because Save opens the path with OpenFile rather than
            // creating it.
            if(!FileManager.PathExist(FilePath, false))
            {
                InitDefaultProperties(script);
                using (FileManager.CreateFile(FilePath))
                {
                }

                this.Save();
            }
            else
            {
                try
                {
                    this.Load();
                }
                catch (Exception)
                {
                    // After a failed load the defaults are saved and then read back, so the
                    // properties come from the rewritten file.
                    DialogManager.Show("Script '" + Name + "' has an invalid meta file. A default file will be created.", "Script", DialogIcon.Warning);
                    
                    InitDefaultProperties(script);
                    Save();
                    Load();
                }
            }
        }

        void InitDefaultProperties(Script script)
        {
            string name = StringUtils.GetFilenameOrFolderNameFromFullPath(script.FilePath);
            this.Version = new Version(1, 0, 0, 0);
            this.MenuItemPath = name;
            this.Name = name;
        }

        public void Save()
        {
            CustomNodeFile file = new CustomNodeFile(new SharpDepend.Storage.DataFormats.SimpleC());

            Store(file);
            using (var stream = FileManager.OpenFile(FilePath))
                file.Save(stream);
        }

        public void Load()
        {
            CustomNodeFile file = new CustomNodeFile(new SharpDepend.Storage.DataFormats.SimpleC());
            using (var stream = FileManager.OpenFile(FilePath))
                file.Load(stream);
            Restore(file);
        }

        void Store(CustomNodeFile file)
        {
            file.Name = "ZSScript";
            file.AddProperty("Name", this.Name);
            file.AddProperty("Version", this.Version);
            file.AddProperty("MenuItemPath", this.MenuItemPath);
        }
        /// <summary>
        /// Reads back the three keys Store writes; Version comes from the typed getter.
        /// </summary>
        void Restore(CustomNodeFile file)
        {
            Name = file.GetPropertyValue("Name");
            Version = file.GetPropertyValue<Version>("Version");
            MenuItemPath = file.GetPropertyValue("MenuItemPath");
        }
    }
}
