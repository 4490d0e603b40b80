namespace CallaDex.Core
{
    /// <summary>Shared parts of the names the mod registers its items under.</summary>
    public static class Naming
    {
        /// <summary>The prefix that every registered item name starts with.</summary>
        public const string ItemPrefix = "GalvoNix_";
    }
}
