// Stand-in for the game's script host (GTA.Model of ScriptHookVDotNet API v3), not the real one.
// Every model is known and loads on Request; a model's hash is the game's hash of its lower-case name.
using System;
using System.Collections.Generic;

namespace GTA
{
    /// <summary>Vehicle models the mod names; each value is the hash of the lower-case member name.</summary>
    public enum VehicleHash : uint
    {
        Police = 0x79FBB0C5,
        Polmav = 0x1517D4D9,
        Sultan = 0x39DA2754,
    }

    /// <summary>Ped models the mod names (Cop01SMY is s_m_y_cop_01).</summary>
    public enum PedHash : uint
    {
        Cop01SMY = 0x5E3DA4A4,
    }

    public struct Model : IEquatable<Model>
    {
        private static readonly HashSet<int> Loaded = new HashSet<int>();
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>();

        public Model(string name)
        {
            Hash = HashOf(name);
            Names[Hash] = name.ToLowerInvariant();
        }

        private Model(int hash)
        {
            Hash = hash;
        }

        public Model(VehicleHash hash) : this((int)hash)
        {
            string name = Enum.GetName(typeof(VehicleHash), hash);
            if (name != null) Names[Hash] = name.ToLowerInvariant();
        }

        public Model(PedHash hash) : this((int)hash)
        {
        }

        public int Hash { get; }
        public bool IsInCdImage => true;
        public bool IsLoaded => Loaded.Contains(Hash);

        public bool Request(int timeout)
        {
            Loaded.Add(Hash);
            return true;
        }

        public void MarkAsNoLongerNeeded()
        {
            Loaded.Remove(Hash);
        }

        /// <summary>The game's hash of a text (Jenkins one-at-a-time over its lower-case bytes).</summary>
        internal static int HashOf(string text)
        {
            uint h = 0;
            foreach (char c in text.ToLowerInvariant())
            {
                h += (byte)c;
                h += h << 10;
                h ^= h >> 6;
            }
            h += h << 3;
            h ^= h >> 11;
            h += h << 15;
            return unchecked((int)h);
        }

        /// <summary>The name a model was made from, or null where only its hash is known.</summary>
        internal static string NameOf(int hash) => Names.TryGetValue(hash, out string name) ? name : null;

        public static implicit operator Model(string name) => new Model(name);
        public static bool operator ==(Model left, Model right) => left.Hash == right.Hash;
        public static bool operator !=(Model left, Model right) => left.Hash != right.Hash;
        public bool Equals(Model other) => Hash == other.Hash;
        public override bool Equals(object obj) => obj is Model other && Equals(other);
        public override int GetHashCode() => Hash;
        public override string ToString() => NameOf(Hash) ?? "0x" + ((uint)Hash).ToString("X8");
    }
}
