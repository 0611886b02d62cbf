/*
 * Builds the ATM hack menu and carries out each row's effect. Every row closure captures the
 * target position once, along with the session. Cash Spill creates four money pickups near the
 * position when the pile model loads, then sends up to five nearby on-foot peds toward it. ATM
 * Error starts a spark effect and passes the position to AlarmSoundTracker. ATM Shutdown loads the
 * police models, spawns a car with two armed cops, and hands the unit to ChaosEntityTracker and
 * AtmGuardTracker, which then runs its phases. Each action reports its outcome through
 * session.Notify.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;
using LSNetwork.Core;
using LSNetwork.UI;

namespace LSNetwork.Systems
{
    /// <summary>
    /// ATM System. "Cash Spill" scatters cash pickups that nearby NPCs scramble for, "ATM Error" sparks and sounds an
    /// alarm, "ATM Shutdown" dispatches an armed police car (driver + passenger) to guard the nearest ATM, and
    /// "Fake Withdrawal" credits the player.
    /// </summary>
    public sealed class AtmSystem : IHackableSystem
    {
        public TargetType HandlesType => TargetType.Atm;
        public string MenuTitle => "ATM SYSTEM";

        public CustomMenu BuildMenu(Target target, HackSession session)
        {
            // Vector3 is a struct, so the closures below keep the position as it was when the menu
            // was built.
            Vector3 pos = target.Position;
            CustomMenu menu = new CustomMenu { Title = MenuTitle };

            menu.Items.Add(new MenuItem("Cash Spill", () => SpillCash(pos, session)));
            menu.Items.Add(new MenuItem("ATM Error", () =>
            {
                PlaySparkFx(pos);
                AlarmSoundTracker.Play(pos);
                session.Notify("~r~ATM ERROR~w~ - alarm triggered, screen dead.");
            }));
            menu.Items.Add(new MenuItem("ATM Shutdown", () => DispatchGuard(pos, session)));
            menu.Items.Add(new MenuItem("Fake Withdrawal", () => { GivePlayerCash(500); session.Notify("Fake withdrawal complete: ~g~+$500~w~."); }));
            // The Back row uses session.ReturnToScan itself as its action.
            menu.Items.Add(new MenuItem("< Back", session.ReturnToScan));

            return menu;
        }

        private static void SpillCash(Vector3 pos, HackSession session)
        {
            int hash = Function.Call<int>(Hash.GET_HASH_KEY, "PICKUP_MONEY_VARIABLE");
            Model cash = new Model("prop_cash_pile_01");
            // If the model is not ready in time, no piles are made. Peds are still sent
            // scrambling, and the message takes its failed branch because piles stays 0.
            bool loaded = ModelLoader.RequestAndWait(cash, 1500);

            Random r = new Random();
            int piles = 0;
            if (loaded)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Each pile lands within ±1 unit of the position on X and Y, at the same Z.
                    // For example, NextDouble 0.75 gives 0.75*2-1 = 0.5.
                    Vector3 scatter = new Vector3((float)(r.NextDouble() * 2.0 - 1.0), (float)(r.NextDouble() * 2.0 - 1.0), 0f);
                    Vector3 p = pos + scatter;
                    Function.Call(Hash.CREATE_AMBIENT_PICKUP, hash, p.X, p.Y, p.Z, 0, 75, cash.Hash, false, true);
                    piles++;
                }
            }
            // Released after the loop whether or not the model loaded.
            cash.MarkAsNoLongerNeeded();

            int panicked = 0;
            foreach (Ped ped in World.GetNearbyPeds(pos, 20.0f))
            {
                // Checked before each ped is examined, so the loop stops once five have been
                // tasked.
                if (panicked >= 5) break;
                // Skipped peds do not count toward the cap of five.
                if (!ped.Exists() || ped.IsPlayer || ped.IsDead || !ped.IsHuman || ped.IsInVehicle()) continue;
                // Each ped gets its own point within ±1.5 units of the position, so they spread
                // around the piles.
                Vector3 offset = new Vector3((float)(r.NextDouble() * 3.0 - 1.5), (float)(r.NextDouble() * 3.0 - 1.5), 0f);
                Vector3 target = pos + offset;
                Function.Call(Hash.TASK_FOLLOW_NAV_MESH_TO_COORD, ped, target.X, target.Y, target.Z, 2.0f, -1, 0f, 0f);
                panicked++;
            }

            session.Notify(piles > 0 ? $"~g~Cash spill~w~ triggered - {piles} piles on the ground, {panicked} NPCs scrambling for it." : "~g~Cash spill~w~ failed - model didn't load in time.");
        }

        private static void PlaySparkFx(Vector3 pos)
        {
            // Gives up without a message if the core asset is not ready in time.
            // USE_PARTICLE_FX_ASSET has to come before the start call.
            if (!PtfxHelper.RequestAndWait("core", 1000)) return;
            Function.Call(Hash.USE_PARTICLE_FX_ASSET, "core");
            // The sparks start 0.9 units above the stored position.
            Function.Call(Hash.START_PARTICLE_FX_NON_LOOPED_AT_COORD, "ent_dst_elec_fire_sp", pos.X, pos.Y, pos.Z + 0.9f, 0f, 0f, 0f, 1f, false, false, false);
        }

        private static void DispatchGuard(Vector3 scannedPos, HackSession session)
        {
            // The guard heads for the nearest known ATM location, which may differ from the
            // scanned position.
            Vector3 atmPos = AtmLocations.FindNearest(scannedPos);
            Model copCarModel = new Model(VehicleHash.Police);
            Model copModel = new Model(PedHash.Cop01SMY);

            // If the car model fails, the cop model is not requested because of the short-circuit,
            // but both models are released on this path.
            if (!ModelLoader.RequestAndWait(copCarModel, 1500) || !ModelLoader.RequestAndWait(copModel, 1500))
            {
                copCarModel.MarkAsNoLongerNeeded();
                copModel.MarkAsNoLongerNeeded();
                session.Notify("ATM taken ~r~offline~w~ - dispatch failed to load.");
                return;
            }

            // Spawn the unit on a street some distance from the ATM so it has to drive in.
            Vector3 spawn = SpawnHelper.SafeStreetSpawn(atmPos, 40f, 70f, 5);

            // A zero vector from SafeStreetSpawn means no spot was found, and it takes the same
            // failure path as a failed CreateVehicle.
            Vehicle car = spawn != Vector3.Zero ? World.CreateVehicle(copCarModel, spawn, 0f) : null;
            if (car == null || !car.Exists())
            {
                copCarModel.MarkAsNoLongerNeeded();
                copModel.MarkAsNoLongerNeeded();
                session.Notify("ATM taken ~r~offline~w~ - no unit available.");
                return;
            }

            // Either cop may come back null, and every later use checks for that.
            Ped driver = car.CreatePedOnSeat(VehicleSeat.Driver, copModel);
            Ped passenger = car.CreatePedOnSeat(VehicleSeat.Passenger, copModel);
            GiveRifle(driver);
            GiveRifle(passenger);

            Vector3 roadTarget = World.GetNextPositionOnStreet(atmPos, false);
            // The drive target is snapped to a street point. Arrival is still judged by
            // AtmGuardTracker against atmPos within 14 units.
            if (roadTarget == Vector3.Zero) roadTarget = atmPos;

            // Without a driver, only the car is tracked and no drive task is given, so the unit
            // reaches phase 1 through AtmGuardTracker's 20000 ms timeout.
            if (driver != null && driver.Exists())
            {
                // Siren on for the drive; AtmGuardTracker turns it off on arrival.
                car.IsSirenActive = true;
                Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, driver, car, roadTarget.X, roadTarget.Y, roadTarget.Z, 20.0f, 1074528293, 8.0f);
                SpawnHelper.PinTask(driver);
                ChaosEntityTracker.Track(car, driver);
            }
            else
            {
                ChaosEntityTracker.Track(car);
            }
            if (passenger != null && passenger.Exists()) ChaosEntityTracker.Track(passenger);

            // Registered even if a cop is null; AtmGuardTracker skips missing cops at each phase.
            AtmGuardTracker.Register(car, driver, passenger, atmPos);

            // The models are released only after the car and cops have been created from them.
            copCarModel.MarkAsNoLongerNeeded();
            copModel.MarkAsNoLongerNeeded();
            session.Notify("ATM taken ~r~offline~w~ - security ~b~dispatched~w~.");
        }

        private static void GiveRifle(Ped cop)
        {
            if (cop == null || !cop.Exists()) return;
            // This is the same weapon hash that AtmGuardTracker later selects on each cop.
            Function.Call(Hash.GIVE_WEAPON_TO_PED, cop, 3220176749u, 250, false, true);
        }

        private static void GivePlayerCash(int amount)
        {
            Game.Player.Money += amount;
        }
    }
}
