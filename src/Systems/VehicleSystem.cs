/*
 * Shared vehicle actions and the hack menu for vehicle targets. AddCommonActions adds the generic
 * items (remote drive, engine, speed, damage, repair, doors and locks) to any menu it is given.
 * VehicleSystem calls it first and then appends its own items. FalseFlag spawns up to two police
 * cruisers near the target vehicle. It registers each cruiser and its crew with ChaosEntityTracker
 * and PursuitTracker, so they chase the vehicle's driver and are released when that driver is
 * gone.
 */
using System.Drawing;
using GTA;
using GTA.Math;
using GTA.Native;
using LSNetwork.Core;
using LSNetwork.UI;

namespace LSNetwork.Systems
{
    /// <summary>Vehicle actions shared between hackable systems.</summary>
    public static class VehicleActions
    {
        /// <summary>
        /// Motorcycles, cycles and boats count as having no doors without checking. Any other class
        /// counts as having doors if it has at least one.
        /// </summary>
        public static bool HasDoors(Vehicle vehicle)
        {
            VehicleClass cls = vehicle.ClassType;
            if (cls == VehicleClass.Motorcycles || cls == VehicleClass.Cycles ||
                cls == VehicleClass.Boats) return false;
            return vehicle.Doors.ToArray().Length > 0;
        }

        public static void AddCommonActions(CustomMenu menu, Vehicle vehicle, HackSession session)
        {
            // Remote Drive does not check Exists here; the vehicle is passed straight to the
            // session.
            menu.Items.Add(new MenuItem("Remote Drive", delegate
            {
                session.Notify("~b~Remote Drive~w~ engaged.");
                session.EnterRemoteDrive(vehicle);
            }, null));

            menu.Items.Add(new MenuItem("Engine Off", delegate
            {
                // The message is shown even if the vehicle no longer exists.
                if (vehicle.Exists()) vehicle.IsEngineRunning = false;
                session.Notify("Engine ~r~disabled~w~.");
            }, null));

            menu.Items.Add(new MenuItem("Engine On", delegate
            {
                if (vehicle.Exists()) vehicle.IsEngineRunning = true;
                session.Notify("Engine ~g~enabled~w~.");
            }, null));

            menu.Items.Add(new MenuItem("Full Throttle", delegate
            {
                if (!vehicle.Exists()) return;
                // The car is pushed to forward speed 40 straight away. A driver, if present, also
                // gets temporary action 23 for 4000 ms.
                Function.Call(Hash.SET_VEHICLE_FORWARD_SPEED, vehicle, 40f);
                Ped driver = vehicle.Driver;
                if (driver != null && driver.Exists())
                {
                    Function.Call(Hash.TASK_VEHICLE_TEMP_ACTION, driver, vehicle, 23, 4000);
                }
                session.Notify("~r~Full throttle~w~ forced.");
            }, null));

            menu.Items.Add(new MenuItem("Boost", delegate
            {
                if (!vehicle.Exists()) return;
                // Adds 25 to the current speed, so a car at 10 m/s jumps to 35.
                float current = vehicle.Speed;
                Function.Call(Hash.SET_VEHICLE_FORWARD_SPEED, vehicle, current + 25f);
                session.Notify("~b~Boost~w~ applied - instant speed injected.");
            }, null));

            menu.Items.Add(new MenuItem("Break", delegate
            {
                if (!vehicle.Exists()) return;
                // Break every door and burst every tire.
                foreach (VehicleDoor door in vehicle.Doors)
                {
                    // Every door the vehicle reports is broken off, followed by every wheel being
                    // burst.
                    door.Break(true);
                }
                foreach (VehicleWheel wheel in vehicle.Wheels)
                {
                    wheel.Burst();
                }
                session.Notify("~r~Structural failure~w~ - doors, hood/trunk and tires blown.");
            }, null));

            menu.Items.Add(new MenuItem("Repair", delegate
            {
                if (!vehicle.Exists()) return;
                // After the repair every wheel is fixed and the engine is forced on, which undoes
                // both Break and Engine Off.
                vehicle.Repair();
                foreach (VehicleWheel wheel in vehicle.Wheels)
                {
                    wheel.Fix();
                }
                vehicle.IsEngineRunning = true;
                session.Notify("Vehicle ~g~fully repaired~w~.");
            }, null));

            // Checked once when the menu is built, so door items are missing for doorless vehicles
            // even if the vehicle changes later.
            if (HasDoors(vehicle))
            {
                menu.Items.Add(new MenuItem("Open Doors", delegate
                {
                    if (!vehicle.Exists()) return;
                    foreach (VehicleDoor door in vehicle.Doors)
                    {
                        door.Open(false, false);
                    }
                    session.Notify("Doors ~g~opened~w~.");
                }, null));

                menu.Items.Add(new MenuItem("Close Doors", delegate
                {
                    if (!vehicle.Exists()) return;
                    foreach (VehicleDoor door in vehicle.Doors)
                    {
                        door.Close(false);
                    }
                    session.Notify("Doors ~g~closed~w~.");
                }, null));
            }

            menu.Items.Add(new MenuItem("Lock Doors", delegate
            {
                // Lock and Unlock are offered for every vehicle, including those without doors.
                if (vehicle.Exists()) vehicle.LockStatus = VehicleLockStatus.Locked;
                session.Notify("Doors ~b~locked~w~.");
            }, null));

            menu.Items.Add(new MenuItem("Unlock Doors", delegate
            {
                if (vehicle.Exists()) vehicle.LockStatus = VehicleLockStatus.Unlocked;
                session.Notify("Doors ~g~unlocked~w~.");
            }, null));
        }
    }

    public sealed class VehicleSystem : IHackableSystem
    {
        public TargetType HandlesType { get { return TargetType.Vehicle; } }
        public string MenuTitle { get { return "VEHICLE SYSTEM"; } }

        public CustomMenu BuildMenu(Target target, HackSession session)
        {
            // The cast throws InvalidCastException if the entity is not a Vehicle.
            Vehicle vehicle = (Vehicle)target.Entity;
            CustomMenu menu = new CustomMenu { Title = MenuTitle };

            // The common items go first, so the vehicle-only items below always come after them in
            // the menu.
            VehicleActions.AddCommonActions(menu, vehicle, session);

            menu.Items.Add(new MenuItem("Alarm Spam", delegate
            {
                if (!vehicle.Exists()) return;
                Function.Call(Hash.SET_VEHICLE_ALARM, vehicle, true);
                Function.Call(Hash.START_VEHICLE_ALARM, vehicle);
                session.Notify("Alarm ~r~triggered~w~.");
            }, null));

            menu.Items.Add(new MenuItem("Track Vehicle", delegate
            {
                if (!vehicle.Exists()) return;
                // A second selection reuses the attached blip. Blue is used here, where trains use
                // yellow.
                Blip blip = vehicle.AttachedBlip ?? vehicle.AddBlip();
                blip.Sprite = BlipSprite.Standard;
                blip.Color = BlipColor.Blue;
                blip.IsFlashing = true;
                blip.Name = target.DisplayName;
                session.Notify("Vehicle ~b~tracked~w~ - check the map.");
            }, null));

            menu.Items.Add(new MenuItem("Explode Engine", delegate
            {
                // Unlike the other items, this sends no notification.
                if (vehicle.Exists()) vehicle.Explode();
            }, null));

            menu.Items.Add(new MenuItem("False Flag", delegate
            {
                FalseFlag(vehicle, target, session);
            }, null));

            menu.Items.Add(new MenuItem("Vehicle Data", delegate
            {
                if (!vehicle.Exists()) return;
                // A null plate or one that is only spaces becomes "N/A".
                string plate = vehicle.Mods.LicensePlate?.Trim();
                if (string.IsNullOrEmpty(plate)) plate = "N/A";
                // Speed is multiplied by 3.6 to give km/h and rounded by {3:0}, so 20 m/s shows as
                // 72 km/h. Engine health is cut to a whole number by the int cast.
                session.Notify(string.Format("PLATE: {0}\nCLASS: {1}\nHEALTH: {2}\nSPEED: {3:0} km/h",
                    plate, vehicle.ClassType, (int)vehicle.EngineHealth,
                    vehicle.Speed * 3.6f));
            }, null));

            menu.Items.Add(new MenuItem("< Back", session.ReturnToScan, null));
            return menu;
        }

        /// <summary>
        /// Spawns up to two police units with sirens on that chase the target vehicle's
        /// driver until the driver is gone.
        /// </summary>
        private static void FalseFlag(Vehicle vehicle, Target target, HackSession session)
        {
            if (!vehicle.Exists()) return;
            // Emergency-class vehicles are refused before anything is spawned.
            if (vehicle.ClassType == VehicleClass.Emergency)
            {
                session.Notify("Can't false-flag an ~r~emergency vehicle~w~.");
                return;
            }

            Ped driver = vehicle.Driver;
            // The chase needs a live non-player driver to target, so player-driven and empty
            // vehicles are refused.
            if (driver == null || !driver.Exists() || driver.IsPlayer)
            {
                session.Notify("No civilian driver in this vehicle to false-flag.");
                return;
            }

            // Pin the driver first so they become the officers' chase target.
            Function.Call(Hash.TASK_VEHICLE_DRIVE_WANDER, driver, vehicle, 30f, 1074528293);
            // Marked persistent so the driver stays in the world while being chased.
            driver.IsPersistent = true;
            SpawnHelper.PinTask(driver);

            // The target vehicle and its driver are tracked here, and are expired later through
            // ChaosEntityTracker.
            ChaosEntityTracker.Track(vehicle, driver);

            Model policeModel = new Model(VehicleHash.Police);
            Model pedModel = new Model(PedHash.Cop01SMY);

            int spawned = 0;
            // Each model gets up to 1500 ms to load. If either fails, no unit spawns and spawned
            // stays 0, which leads to the failure message below.
            if (ModelLoader.RequestAndWait(policeModel, 1500) &&
                ModelLoader.RequestAndWait(pedModel, 1500))
            {
                Vector3 origin = vehicle.Position;
                // Up to two units, each spawned on a nearby street.
                for (int unit = 0; unit < 2; unit++)
                {
                    // Vector3.Zero is treated as meaning no street spot was found, and that unit
                    // is skipped.
                    Vector3 spawn = SpawnHelper.SafeStreetSpawn(origin, 90f, 140f, 5);
                    if (spawn == Vector3.Zero) continue;

                    Vehicle cruiser = World.CreateVehicle(policeModel, spawn);
                    if (cruiser == null || !cruiser.Exists()) continue;

                    Ped officer = cruiser.CreatePedOnSeat(VehicleSeat.Driver, pedModel);
                    if (officer == null || !officer.Exists())
                    {
                        // A cruiser whose officer failed to spawn is still tracked, so it is
                        // cleaned up like the rest.
                        ChaosEntityTracker.Track(cruiser);
                        continue;
                    }

                    cruiser.IsSirenActive = true;

                    // The officer chases the wanted driver.
                    Function.Call(Hash.TASK_VEHICLE_CHASE, officer, driver);
                    SpawnHelper.PinTask(officer);

                    ChaosEntityTracker.Track(cruiser, officer);

                    // Passenger officer.
                    Ped passenger = cruiser.CreatePedOnSeat(VehicleSeat.Passenger, pedModel);
                    if (passenger != null && passenger.Exists()) ChaosEntityTracker.Track(passenger);

                    // Register for the chase/engage/ram cycle + clean return home.
                    PursuitTracker.Register(cruiser, officer, passenger, driver);

                    spawned++;
                }
            }

            // The model requests are released only after every spawn attempt, including when
            // loading failed.
            policeModel.MarkAsNoLongerNeeded();
            pedModel.MarkAsNoLongerNeeded();

            // Only units that got as far as registration are counted in the message.
            if (spawned > 0)
            {
                session.Notify(string.Format("~r~FALSE FLAG~w~ - {0} units now chasing {1}.",
                    spawned, target.DisplayName));
            }
            else
            {
                session.Notify("False flag failed - no valid road nearby for units.");
            }
        }
    }
}
