namespace SharpDepend
{
    public interface IAESSecurity
    {
        void SetKey(byte[] key, int keySize);
        void GenerateInitializeVector(int size);

        /// <summary>
        /// The initialization vector as text, so it can be sent to the other side.
        /// </summary>
        string InitializeVector { get; set; }
        byte[] Encrypt(byte[] data);
        byte[] Decrypt(byte[] data);
    }
}
