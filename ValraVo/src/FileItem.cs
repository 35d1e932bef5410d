/*
 * Represents a file or folder on disk as a tree node for the library view. A node's children are
 * listed from disk again every time they are read. Toggling Expand hands the node to its
 * LibraryManager, which tells the host GUI to add or remove the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SharpDepend.Manager;
using RaltaTo.Core.Utils;

namespace ValraVo
{
    /// <summary>
    /// Compares and equates against a plain path string, so a node can be matched to a path without
    /// building another node.
    /// </summary>
    public class FileItem : IComparable<string>, IEquatable<string>
    {
        List<FileItem> mChildren;
        LibraryManager mLibrary;
        bool mExpanded;

        public FileItem(string path, FileItem parent, LibraryManager library)
        {
            mChildren = new List<FileItem>();
            Path = path;
            mLibrary = library;
            Parent = parent;
        }

        public FileItem Parent { get; private set; }
        public string Path { get; internal set; }
        public string Filename { get { return Path.GetFilenameOrFolderNameFromFullPath(); } }
        public bool IsFile { get { return FileManager.PathExist(Path, false); } }
        public bool IsFolder { get { return FileManager.PathExist(Path, true); } }

        public bool Expand
        {
            get { return mExpanded; }
            set
            {
                // Only a real change reaches LibraryManager.ExpandItem; setting the same value
                // again sends nothing to the GUI.
                if (mExpanded != value)
                {
                    mExpanded = value;
                    mLibrary.ExpandItem(this, value);
                }
            }
        }
        public bool HasChildren { get { return Children.Count() != 0; } }

        public IEnumerable<FileItem> Children
        {
            get
            {
                // The list is cleared and refilled from disk on every read, folders first, then
                // files. The same list instance is returned each time, so a result held from an
                // earlier read is overwritten by the next.
                mChildren.Clear();
                if (FileManager.PathExist(Path, true))
                {
                    foreach (var folder in FileManager.ListFolders(Path))
                        mChildren.Add(new FileItem(folder, this, mLibrary));

                    foreach (var file in FileManager.ListFiles(Path))
                        mChildren.Add(new FileItem(file, this, mLibrary));
                }

                return mChildren;
            }
        }

        public int CompareTo(string other)
        {
            return Path.CompareTo(other);
        }

        public bool Equals(string other)
        {
            return Path.Equals(other);
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
