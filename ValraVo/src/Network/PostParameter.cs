/*
 * Holds one key and value pair, which Webbrowser.Post sends as a form field.
 */
namespace ValraVo.Network
{
    public struct PostParameter
    {
        public string Key;
        public string Value;

        public PostParameter(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
