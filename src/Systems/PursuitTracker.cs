/*
 * Keeps a shared list of spawned police units that are each chasing one target ped, and moves
 * every unit through a fixed sequence on each Tick call. Register adds a unit if its car and
 * target exist. Tick first drops units whose car is gone. If a unit's target has vanished or died,
 * Tick calls SendHome and removes the unit. Otherwise the passenger starts combat once the car is
 * within range, and a fixed time later the driver's aggressiveness and ability are raised to
 * maximum.
 */
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.Native;
using LSNetwork.Core;
using LSNetwork.UI;

namespace LSNetwork.Systems
{
    /// <summary>
    /// Tracks spawned police units chasing a target: at close range the passenger
    /// engages, then the driver turns aggressive; units are sent off once the target is gone.
    /// </summary>
    public static class PursuitTracker
    {
        /// <summary>
        /// One unit's state. Engaging and then Aggressive only ever switch from false to true, so
        /// each step fires once per unit.
        /// </summary>
        private sealed class Pursuit
        {
            public Vehicle Car;
            public Ped Driver;
            public Ped Passenger;
            public Ped Target;
            public bool Engaging;
            public int EngageStartTime;
            public bool Aggressive;
        }

        /// <summary>
        /// Shared by every caller. Register appends to it and Tick removes from it.
        /// </summary>
        private static readonly List<Pursuit> Active = new List<Pursuit>();
        private const float EngageRange = 20f;
        /// <summary>
        /// Milliseconds counted from EngageStartTime against Game.GameTime.
        /// </summary>
        private const int AggressiveAfterMs = 7000;

        public static void Register(Vehicle car, Ped driver, Ped passenger, Ped target)
        {
            // Driver and passenger are not checked here and may be null; Tick and SendHome check
            // them before every use.
            if (car == null || !car.Exists() || target == null || !target.Exists()) return;
            Active.Add(new Pursuit { Car = car, Driver = driver, Passenger = passenger, Target = target });
        }

        public static void Tick()
        {
            if (Active.Count == 0) return;
            // Walks backwards so RemoveAt(i) never shifts an entry that has not yet been visited.
            for (int i = Active.Count - 1; i >= 0; i--)
            {
                Pursuit p = Active[i];
                // A unit whose car has disappeared is dropped without SendHome, so its peds are
                // not passed to ChaosEntityTracker from here.
                if (p.Car == null || !p.Car.Exists()) { Active.RemoveAt(i); continue; }

                bool done = p.Target == null || !p.Target.Exists() || p.Target.IsDead;
                if (done)
                {
                    SendHome(p);
                    Active.RemoveAt(i);
                    continue;
                }

                float dist = p.Car.Position.DistanceTo(p.Target.Position);

                // At close range, the passenger engages the target.
                if (!p.Engaging && dist <= EngageRange && p.Passenger != null && p.Passenger.Exists())
                {
                    Function.Call(Hash.TASK_COMBAT_PED, p.Passenger, p.Target, 0, 16);
                    SpawnHelper.PinTask(p.Passenger);
                    p.Engaging = true;
                    p.EngageStartTime = Game.GameTime;
                }

                // After short engagement, driver goes aggressive as a final ram.
                if (p.Engaging && !p.Aggressive && Game.GameTime - p.EngageStartTime >= AggressiveAfterMs)
                {
                    // If the driver is gone, Aggressive stays false and this check simply repeats
                    // on later ticks.
                    if (p.Driver != null && p.Driver.Exists())
                    {
                        Function.Call(Hash.SET_DRIVER_AGGRESSIVENESS, p.Driver, 1f);
                        Function.Call(Hash.SET_DRIVER_ABILITY, p.Driver, 1f);
                        p.Aggressive = true;
                    }
                }
            }
        }

        private static void SendHome(Pursuit p)
        {
            if (p.Driver != null && p.Driver.Exists() && p.Car.Exists())
            {
                // The driver gets a wander task so the cruiser drives off instead of stopping
                // where the chase ended.
                Function.Call(Hash.TASK_VEHICLE_DRIVE_WANDER, p.Driver, p.Car, 25f, 1074528293);
                SpawnHelper.PinTask(p.Driver);
            }
            // The car and both peds are expired together, so the whole unit is released at once.
            ChaosEntityTracker.ExpireNow(p.Car);
            if (p.Driver != null) ChaosEntityTracker.ExpireNow(p.Driver);
            if (p.Passenger != null) ChaosEntityTracker.ExpireNow(p.Passenger);
        }
    }
}
