/*
 * Describes one pattern by its Path, its owning PatternGroup, and two Pattern references. It
 * compares and orders entries by Path, either against another PatternInfo or against a plain path
 * string, so a path string can be matched against an entry directly.
 */
using SoundEngine3.SequenceContent;
using System;

namespace ValraVo.PageControls
{
    public class PatternInfo : IEquatable<string>, IComparable<string>, IEquatable<PatternInfo>, IComparable<PatternInfo>
    {
        public PatternGroup Group { get; private set; }
        public Pattern DummyPattern { get; internal set; }
        public Pattern RealPattern { get; internal set; }
        public string Path { get; private set; }
        public bool FromSong { get; internal set; }

        public PatternInfo(string path, PatternGroup inGroup)
        {
            // A group is required; the path is stored without any check.
            if (inGroup == null)
                throw new ArgumentNullException("inGroup");

            Path = path;
            Group = inGroup; 
        }

        public override string ToString()
        {
            return DummyPattern.Name;
        }


        public bool Equals(string path)
        {
            // Uses string.Equals, which compares ordinally and is case-sensitive.
            return this.Path.Equals(path);
        }

        public int CompareTo(string path)
        {
            // Uses string.CompareTo, which orders by the current culture.
            return this.Path.CompareTo(path);
        }

        public bool Equals(PatternInfo other)
        {
            // The same instance is always equal, even with a null Path; two different instances
            // where either Path is null are never equal.
            if (this == other)
                return true;
            if (other.Path == null)
                return false;
            if (this.Path == null)
                return false;

            return this.Path.Equals(other.Path);
        }

        public int CompareTo(PatternInfo other)
        {
            return this.Path.CompareTo(other.Path);
        }
    }
}
