using System.Collections.Generic;
using GTA;
using GTA.Native;

namespace LSNetwork.Systems
{
    // Entities spawned by chaos events get parked here; after LifetimeMs the
    // next Tick deletes them, unless they are the player, the player's vehicle,
    // or still flagged by the game. Clear deletes everything still tracked.
    public static class ChaosEntityTracker
    {
        /// <summary>
        /// Game time is in milliseconds, so 180000 is 3 minutes; ExpireNow back-dates by exactly
        /// this amount so the expiry check passes at once.
        /// </summary>
        private const int LifetimeMs = 180000; // 3 minutes

        /// <summary>
        /// Stores the game time at tracking, not at creation, so an entity tracked twice gets two
        /// entries and each ages separately.
        /// </summary>
        private static readonly List<(Entity Entity, int SpawnedAt)> Tracked =
            new List<(Entity, int)>();

        public static void Track(Entity entity)
        {
            if (entity == null || !entity.Exists()) return;
            // Entities that are already gone are dropped here so Tick never has to age them.
            Tracked.Add((entity, Game.GameTime));
        }

        public static void Track(params Entity[] entities)
        {
            foreach (var e in entities) Track(e);
        }

        public static void Tick()
        {
            // Skips reading the player and vehicle on the many ticks when nothing is tracked.
            if (Tracked.Count == 0) return;

            Ped player = Game.Player.Character;
            Vehicle playerVehicle = (player != null && player.Exists()) ? player.CurrentVehicle : null;

            // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
            for (int i = Tracked.Count - 1; i >= 0; i--)
            {
                var t = Tracked[i];
                Entity e = t.Entity;

                // Entities the game already removed leave the list without being deleted again.
                if (e == null || !e.Exists())
                {
                    Tracked.RemoveAt(i);
                    continue;
                }

                bool expired = Game.GameTime - t.SpawnedAt >= LifetimeMs;
                // Protects a tracked car the player has since entered, so it is never deleted from
                // under them.
                bool isPlayer = e == player || e == playerVehicle;
                bool isFlagged = Function.Call<bool>((Hash)0xE659E47AF827484B, e);

                // Skipped entries stay tracked and are checked again on every later Tick, so a
                // protected entity is deleted once the protection ends.
                if (!expired || isPlayer || isFlagged)
                    continue;

                // Persistence is cleared before Delete because spawned units were pinned
                // persistent.
                e.IsPersistent = false;
                e.Delete();
                Tracked.RemoveAt(i);
            }
        }

        // Back-date an entity's spawn time past LifetimeMs so the very next
        // Tick deletes it.
        public static void ExpireNow(Entity entity)
        {
            if (entity == null) return;
            for (int i = 0; i < Tracked.Count; i++)
            {
                // Only the first match is back-dated; any duplicate entry for the same entity
                // keeps its own time.
                if (Tracked[i].Entity == entity)
                {
                    Tracked[i] = (entity, Game.GameTime - LifetimeMs);
                    return;
                }
            }
            // An untracked entity is added already expired, so ExpireNow also adopts entities it
            // never saw.
            Tracked.Add((entity, Game.GameTime - LifetimeMs));
        }

        public static void Clear()
        {
            // Unlike Tick, this deletes the player's vehicle and flagged entities too if they are
            // tracked.
            foreach (var t in Tracked)
            {
                Entity e = t.Entity;
                if (e == null || !e.Exists()) continue;
                e.IsPersistent = false;
                e.Delete();
            }
            Tracked.Clear();
        }
    }
}
