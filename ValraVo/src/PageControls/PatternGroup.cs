/*
 * A named list of PatternInfo entries, shown as the name followed by the entry count, for example
 * "Drums (3)".
 */
using System.Collections.Generic;

namespace ValraVo.PageControls
{
    public class PatternGroup
    {
        public string Name { get; set; }
        public List<PatternInfo> PatternInfos { get; private set; }
        public override string ToString()
        {
            return Name + " (" + PatternInfos.Count + ")";
        }
        public PatternGroup()
        {
            PatternInfos = new List<PatternInfo>();
        }
    }
}
