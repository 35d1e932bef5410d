namespace SoundEngine3.DspPlugins.Meta
{
    public abstract class Program
    {
        public string Name { get; protected set; }
        public int Index { get; protected set; }
        public override string ToString()
        {
            // A negative index hides the number prefix.
            if (Index >= 0) return Index + ": " + Name;
            return Name;
        }

        protected Program() { }

        /// <summary> Use this program make immideatly sound effect. </summary>
        public abstract void UseProgram();
    }
}
