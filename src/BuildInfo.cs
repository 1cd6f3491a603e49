using System;
using MelonLoader;

[assembly: MelonInfo(typeof(PhoneStuff.EmbeddedStuff), PhoneStuff.BuildInfo.Name, PhoneStuff.BuildInfo.Version, PhoneStuff.BuildInfo.Author, PhoneStuff.BuildInfo.DownloadLink)]

namespace PhoneStuff
{
    /// <summary>
    /// Mod metadata constants read by the mod loader attributes. Name and Version must be non-null;
    /// the other fields may be null.
    /// </summary>
    public static class BuildInfo
    {
        public const string Name = "Phone Stuff"; // Name of the Mod.  (MUST BE SET)
        public const string Author = "Jordan & Casey"; // Author of the Mod.  (Set as null if none)
        public const string Company = null; // Company that made the Mod.  (Set as null if none)
        public const string Version = "1.0.0"; // Version of the Mod.  (MUST BE SET)
        public const string DownloadLink = null; // Download Link for the Mod.  (Set as null if none)
    }
}
