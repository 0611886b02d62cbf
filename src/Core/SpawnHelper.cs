/*
 * Picks random spawn points around a position and keeps a ped on its task. RingAround gives a
 * point at a random angle, at a distance between minDist and maxDist, level with the origin.
 * SafeStreetSpawn snaps such points to a street and retries, returning Vector3.Zero when every
 * attempt fails.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;

namespace LSNetwork.Core
{
    public static class SpawnHelper
    {
        /// <summary>
        /// Shared across calls so rapid calls do not repeat seeds.
        /// </summary>
        private static readonly Random Rnd = new Random();

        public static Vector3 RingAround(Vector3 origin, float minDist, float maxDist)
        {
            double angle = Rnd.NextDouble() * Math.PI * 2.0;
            float dist = minDist + (float)(Rnd.NextDouble() * (maxDist - minDist));
            return origin + new Vector3((float)Math.Cos(angle) * dist, (float)Math.Sin(angle) * dist, 0f);
        }

        public static Vector3 SafeStreetSpawn(Vector3 origin, float minDist, float maxDist, int maxAttempts = 5)
        {
            for (int i = 0; i < maxAttempts; i++)
            {
                Vector3 candidate = World.GetNextPositionOnStreet(RingAround(origin, minDist, maxDist));
                // A zero result is treated as a failed street lookup.
                if (candidate == Vector3.Zero) continue;
                // Snapping can pull the point inward. With minDist 40, anything under 20 from the
                // origin is rejected.
                if (Vector3.Distance(candidate, origin) < minDist * 0.5f) continue;
                return candidate;
            }
            return Vector3.Zero;
        }

        public static void PinTask(Ped ped)
        {
            ped.AlwaysKeepTask = true;
            ped.BlockPermanentEvents = true;
        }
    }
}
