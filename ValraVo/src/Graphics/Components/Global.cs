namespace ValraVo.Graphics.Components
{
    /// <summary>
    /// Locker is shared by every GlobalLockedList, so Add, Remove and Clear on all of them
    /// serialize on one lock.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Für synchron Methoden und Objekte
        /// </summary>
        public static object Locker = new object();
    }
}
