namespace SharpDepend
{
    public interface IAESSecurityManager
    {
        IAESSecurity CreateAESSecurity();

        /// <summary>
        /// The first length bytes of the SHA-256 hash of the text.
        /// </summary>
        byte[] GetHashSha256(string text, int length);
    }
}
