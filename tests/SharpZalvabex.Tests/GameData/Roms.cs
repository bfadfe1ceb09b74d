/*
 * Shared helpers for the game-data tests: a fresh catalog made the shared instance, adding items
 * to it, an in-memory write-then-read stream and a tolerant float comparer.
 */
using System;
using System.IO;
using Mellero.Common;
using Mellero.Common.Rom;

namespace SharpZalvabex.Tests.GameData
{
    // Setup the game-data tests share.
    static class Roms
    {
        internal static Catalog NewCatalog()
        {
            Catalog.sInstance = new Catalog();
            Catalog.sInstance.getGameSettings(true);
            return Catalog.sInstance;
        }

        internal static T Add<T>(T rom) where T : RomItem
        {
            // NEVER is passed as the overwrite rule for every item these tests add.
            Catalog.sInstance.addItem(rom, Catalog.OVERWRITE_RULES.NEVER);
            return rom;
        }

        // A reader over what write wrote.
        internal static BinaryReader Stream(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            write(new BinaryWriter(stream));
            // Rewound so the reader starts at the first written byte.
            stream.Position = 0;
            return new BinaryReader(stream);
        }

        internal class Near : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b) => System.Math.Abs(a - b) < 1e-3f;
            /// <summary>
            /// A constant hash puts every value in one bucket, so only the 0.001 tolerance in
            /// Equals decides equality.
            /// </summary>
            public int GetHashCode(float f) => 0;
        }
    }
}
