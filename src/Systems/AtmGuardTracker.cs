/*
 * Moves each registered police unit forward one step per Tick call, using a state machine keyed on
 * Phase. Register stores the car, the two cops, the ATM position and two points picked around the
 * ATM, and starts timing from the current Game.GameTime. Tick sends each entry to the handler for
 * its phase. When that handler's arrival or timeout test passes, it sets the next Phase and resets
 * PhaseStartTime. An entry leaves the shared list only inside Tick: either because its car no
 * longer exists, or because phase 2 ended and both cops were set guarding. Phases advance only as
 * often as Tick is called.
 */
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.Native;
using LSNetwork.Core;

namespace LSNetwork.Systems
{
    /// <summary>
    /// Drives a dispatched ATM guard unit through its phases: drive to the ATM, then (on arrival or a 20s fallback)
    /// siren off and both cops leave the car; after a short delay they walk to points around the machine, and on
    /// arrival or a 15s fallback they turn to the ATM and guard their position.
    /// </summary>
    public static class AtmGuardTracker
    {
        /// <summary>
        /// Milliseconds from the exit order to the walk order. They are counted from the
        /// PhaseStartTime reset in TickDriving, not from registration.
        /// </summary>
        private const int ExitDelayMs = 2500;
        /// <summary>
        /// Compared with &lt;= against the car's distance to AtmPos. A car 14 units away counts as
        /// arrived.
        /// </summary>
        private const float DriveArriveRadius = 14f;
        private const int DriveTimeoutMs = 20000;
        private const float WalkArriveRadius = 2f;
        private const int WalkTimeoutMs = 15000;

        /// <summary>
        /// Phase is 0 while driving, 1 while exiting and 2 while walking. PhaseStartTime is the
        /// Game.GameTime at which the current phase began, and every timeout is measured from it.
        /// </summary>
        private sealed class Guard
        {
            public Vehicle Car;
            public Ped Cop1;
            public Ped Cop2;
            public Vector3 AtmPos;
            /// <summary>
            /// Both targets are picked once, at registration, by separate RingAround calls with the
            /// same 1.0 and 3.0 arguments. They are not recomputed if a cop fails to reach one.
            /// </summary>
            public Vector3 Cop1Target;
            public Vector3 Cop2Target;
            public int Phase;
            public int PhaseStartTime;
        }

        /// <summary>
        /// Shared by Register and Tick. Entries are removed only from within Tick, either directly
        /// or through TickWalking.
        /// </summary>
        private static readonly List<Guard> Active = new List<Guard>();

        public static void Register(Vehicle car, Ped cop1, Ped cop2, Vector3 atmPos)
        {
            // A missing car is refused here. Null or missing cops are accepted and skipped by
            // every step that touches them.
            if (car == null || !car.Exists()) return;
            Active.Add(new Guard
            {
                Car = car, Cop1 = cop1, Cop2 = cop2, AtmPos = atmPos,
                Cop1Target = SpawnHelper.RingAround(atmPos, 1.0f, 3.0f),
                Cop2Target = SpawnHelper.RingAround(atmPos, 1.0f, 3.0f),
                PhaseStartTime = Game.GameTime,
            });
        }

        public static void Tick()
        {
            if (Active.Count == 0) return;
            // Iterates backwards so that RemoveAt, here or in TickWalking with index i, never
            // shifts entries that have not been visited yet.
            for (int i = Active.Count - 1; i >= 0; i--)
            {
                Guard g = Active[i];
                // A despawned car drops the whole entry in any phase, and its cops are given no
                // further tasks.
                if (g.Car == null || !g.Car.Exists()) { Active.RemoveAt(i); continue; }
                switch (g.Phase)
                {
                    case 0: TickDriving(g); break;
                    case 1: TickExiting(g); break;
                    case 2: TickWalking(g, i); break;
                }
            }
        }

        private static void TickDriving(Guard g)
        {
            bool arrived = g.Car.Position.DistanceTo(g.AtmPos) <= DriveArriveRadius;
            bool timedOut = Game.GameTime - g.PhaseStartTime >= DriveTimeoutMs;
            // Either test ends the drive. For example, a car still 30 units out moves on once
            // 20000 ms have passed since registration.
            if (!arrived && !timedOut) return;

            g.Car.IsSirenActive = false;
            if (g.Cop1 != null && g.Cop1.Exists())
            {
                // The same weapon hash is selected here that AtmSystem.GiveRifle gives each cop.
                Function.Call(Hash.TASK_LEAVE_VEHICLE, g.Cop1, g.Car, 0);
                Function.Call(Hash.SET_CURRENT_PED_WEAPON, g.Cop1, 3220176749u, true);
            }
            if (g.Cop2 != null && g.Cop2.Exists())
            {
                Function.Call(Hash.TASK_LEAVE_VEHICLE, g.Cop2, g.Car, 0);
                Function.Call(Hash.SET_CURRENT_PED_WEAPON, g.Cop2, 3220176749u, true);
            }
            g.Phase = 1;
            // The reset makes ExitDelayMs count from this exit order.
            g.PhaseStartTime = Game.GameTime;
        }

        private static void TickExiting(Guard g)
        {
            // Nothing happens until 2500 ms after the exit order. Both walk tasks are then issued
            // together, once only.
            if (Game.GameTime - g.PhaseStartTime < ExitDelayMs) return;
            if (g.Cop1 != null && g.Cop1.Exists()) WalkTo(g.Cop1, g.Cop1Target);
            if (g.Cop2 != null && g.Cop2.Exists()) WalkTo(g.Cop2, g.Cop2Target);
            g.Phase = 2;
            g.PhaseStartTime = Game.GameTime;
        }

        private static void WalkTo(Ped cop, Vector3 target)
        {
            // Issued once per cop at the start of phase 2. Arrival is judged separately in
            // TickWalking against WalkArriveRadius.
            Function.Call(Hash.TASK_GO_TO_COORD_ANY_MEANS, cop, target.X, target.Y, target.Z, 1.5f, -1, 1.0f, false, 0f);
        }

        private static void TickWalking(Guard g, int index)
        {
            // A null or missing cop counts as done, so one lost cop does not hold up the other.
            bool c1Done = g.Cop1 == null || !g.Cop1.Exists() || g.Cop1.Position.DistanceTo(g.Cop1Target) <= WalkArriveRadius;
            bool c2Done = g.Cop2 == null || !g.Cop2.Exists() || g.Cop2.Position.DistanceTo(g.Cop2Target) <= WalkArriveRadius;
            bool timedOut = Game.GameTime - g.PhaseStartTime >= WalkTimeoutMs;
            // Ends when both cops are done or 15000 ms have passed since the walk order. For
            // example, a cop stuck 5 units from the target is still set guarding once the timeout
            // passes.
            if (!(c1Done && c2Done) && !timedOut) return;

            StandGuard(g.Cop1, g.AtmPos);
            StandGuard(g.Cop2, g.AtmPos);
            // Removing by index is valid because Tick walks the list from the end.
            Active.RemoveAt(index);
        }

        private static void StandGuard(Ped cop, Vector3 facePos)
        {
            if (cop == null || !cop.Exists()) return;
            // Selects the weapon again before the guard task, repeating the selection made on
            // leaving the car.
            Function.Call(Hash.SET_CURRENT_PED_WEAPON, cop, 3220176749u, true);
            // The guard task replaces the turn task at once, so the cop is also set facing the ATM.
            Function.Call(Hash.TASK_TURN_PED_TO_FACE_COORD, cop, facePos.X, facePos.Y, facePos.Z, 1500);
            cop.Heading = (facePos - cop.Position).ToHeading();
            Function.Call(Hash.TASK_GUARD_CURRENT_POSITION, cop, 3.0f, 15.0f, true);
            SpawnHelper.PinTask(cop);
        }
    }
}
