/*
 * Value type that names an event input and is compared by that name.
 */
namespace ValraVo.Graphics.Events
{
    public struct EventOutput : System.IEquatable<EventOutput>
    {
        public string InputName;

        public EventOutput(string inputName)
        {
            InputName = inputName;
        }

        /// <summary>
        /// Throws when this instance's InputName is null, as it is in a default value.
        /// </summary>
        public bool Equals(EventOutput other)
        {
            return InputName.Equals(other.InputName);
        }
    }
}
