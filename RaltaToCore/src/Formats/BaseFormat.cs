using System;
using System.Collections.Generic;
using System.IO;
using SoundEngine3.DspPlugins.Meta;

namespace RaltaTo.Core.Formats
{
    /// <summary>
    /// What import and export formats share: their names and file types, the settings shown before
    /// an export, named properties that tune one run, and the problems met on the way. A format
    /// works only after the context has initialized it when it was added.
    /// </summary>
    public abstract class BaseFormat
    {
        List<ParameterProperties> mSettings = new List<ParameterProperties>();
        Dictionary<string, string> mProperties = new Dictionary<string, string>();

        public abstract string AlbumFormatName { get; }
        public abstract string SongFormatName { get; }
        /// <summary>
        /// File endings with the dot, for example ".zssln".
        /// </summary>
        public abstract string[] AlbumFilenameType { get; }
        public abstract string[] SongFilenameType { get; }
        public abstract Version FormatVersion { get; }

        protected RaltaToContext Context { get; private set; }

        /// <summary>
        /// Problems met while reading or writing; the context reports and clears them after each
        /// run.
        /// </summary>
        public ProblemHandler Problems { get; private set; }

        /// <summary>
        /// User settings of the format; the export dialog shows them before saving.
        /// </summary>
        public IEnumerable<ParameterProperties> Settings
        {
            get { return mSettings; }
        }

        public void Initialize(RaltaToContext context)
        {
            Context = context;
            Problems = new ProblemHandler(context);
        }

        /// <summary>
        /// A format that can not tell its files by their content accepts every stream.
        /// </summary>
        public virtual bool FileSupported(Stream stream)
        {
            return true;
        }

        protected void AddSetting(ParameterProperties setting)
        {
            mSettings.Add(setting);
        }

        /// <summary>
        /// Null when the property was never set.
        /// </summary>
        public string GetProperty(string name)
        {
            string value;
            return mProperties.TryGetValue(name, out value) ? value : null;
        }

        public void SetProperty(string name, string value)
        {
            mProperties[name] = value;
        }
    }
}
