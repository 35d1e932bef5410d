/*
 * Data holder pairing a font name with a list of 2D points for each character.
 */
using System.Collections.Generic;
using SharpDepend.Datatypes;

namespace SharpDepend.Classes
{
    public class Font
    {
        public string FontName { get; set; }

        public Dictionary<char, List<Vector2>> Chars { get; set; }
    }
}
