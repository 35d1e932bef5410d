using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RaltaTo.Core.Utils
{
    /// <summary>
    /// Keeps a set of names and hands out names not yet in it. A taken name gets the lowest free
    /// number: with "Bass" taken, "Bass" gives "Bass 2"; with "Bass 2" also taken, "Bass" and
    /// "Bass 2" both give "Bass 3".
    /// </summary>
    public class UniqueNameCorrector
    {
        static readonly Regex sNumbered = new Regex(@"^(.*) (\d+)$");
        HashSet<string> mNames = new HashSet<string>();

        /// <summary>
        /// Adds the name, or a unique form of it when taken, and returns what was added.
        /// </summary>
        public string AddName(string name)
        {
            string unique = GetUniqueName(name);
            mNames.Add(unique);
            return unique;
        }

        public void RemoveName(string name)
        {
            mNames.Remove(name);
        }

        public bool Contains(string name)
        {
            return mNames.Contains(name);
        }

        /// <summary>
        /// The name itself when free, else its base with the lowest free number from 2 up. Nothing
        /// is added.
        /// </summary>
        public string GetUniqueName(string name)
        {
            if (!mNames.Contains(name))
            {
                return name;
            }

            Match numbered = sNumbered.Match(name);
            string baseName = numbered.Success ? numbered.Groups[1].Value : name;
            for (int i = 2; ; i++)
            {
                string candidate = baseName + " " + i;
                if (!mNames.Contains(candidate))
                {
                    return candidate;
                }
            }
        }

        public void Clear()
        {
            mNames.Clear();
        }
    }
}
