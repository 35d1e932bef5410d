// Stand-in for AvalonEdit's highlighting definitions (not served): named definitions that carry no
// colouring, since the stand-in editor is a plain text box.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public class HighlightingManager
    {
        private static readonly HighlightingManager sInstance = new HighlightingManager();
        private readonly Dictionary<string, IHighlightingDefinition> mDefinitions = new Dictionary<string, IHighlightingDefinition>();

        public static HighlightingManager Instance { get { return sInstance; } }

        /// <summary>
        /// The definition of that name, made on first request.
        /// </summary>
        public IHighlightingDefinition GetDefinition(string name)
        {
            IHighlightingDefinition definition;
            if (!mDefinitions.TryGetValue(name, out definition))
            {
                definition = new Definition(name);
                mDefinitions.Add(name, definition);
            }
            return definition;
        }

        private class Definition : IHighlightingDefinition
        {
            public Definition(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }
        }
    }
}
