/*
 * Supplies the hack menu for PoliceVehicle targets by adding police-specific entries after the
 * shared vehicle actions. The entries toggle sirens, mark the patrol on the map, change the
 * player's wanted level, frame a nearby civilian, or open a fake-dispatch submenu. Dispatch spawns
 * two police units that drive to the target's position and are handed to ChaosEntityTracker for
 * later deletion. The submenu is pushed onto the session, its Back entry pops it, and the top
 * menu's Back returns to the scan.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using LSNetwork.Core;
using LSNetwork.UI;

namespace LSNetwork.Systems
{
    public sealed class PoliceSystem : IHackableSystem
    {
        public TargetType HandlesType => TargetType.PoliceVehicle;
        public string MenuTitle => "POLICE SYSTEM";

        public CustomMenu BuildMenu(Target target, HackSession session)
        {
            // The cast relies on targets of type PoliceVehicle carrying a Vehicle entity.
            Vehicle vehicle = (Vehicle)target.Entity;
            CustomMenu menu = new CustomMenu { Title = MenuTitle };

            VehicleActions.AddCommonActions(menu, vehicle, session);

            menu.Items.Add(new MenuItem("Disable Sirens", () =>
            {
                // Existence is checked at press time because the patrol may be gone by then.
                if (vehicle.Exists()) vehicle.IsSirenActive = false;
                session.Notify("Sirens ~r~disabled~w~.");
            }));

            menu.Items.Add(new MenuItem("Enable Sirens", () =>
            {
                if (vehicle.Exists()) vehicle.IsSirenActive = true;
                session.Notify("Sirens ~g~enabled~w~.");
            }));

            menu.Items.Add(new MenuItem("Fake Dispatch", () =>
            {
                // target.Position is read when the entry is pressed, and every submenu entry then
                // reuses that one position.
                session.PushMenu(BuildDispatchSubmenu(target.Position, session));
            }));

            menu.Items.Add(new MenuItem("Police Tracker", () =>
            {
                if (!vehicle.Exists()) return;
                // A second press restyles the blip already on the patrol instead of adding another.
                Blip blip = vehicle.AttachedBlip ?? vehicle.AddBlip();
                blip.Sprite = BlipSprite.PoliceCar;
                blip.Color = BlipColor.Blue;
                blip.IsFlashing = true;
                blip.Name = target.DisplayName;
                session.Notify("Patrol ~b~tracked~w~ - check the map.");
            }));

            menu.Items.Add(new MenuItem("Clear Wanted", () =>
            {
                // This changes the player's wanted level, not anything about the hacked vehicle.
                Game.Player.WantedLevel = 0;
                session.Notify("Wanted level ~g~cleared~w~.");
            }));

            menu.Items.Add(new MenuItem("False Wanted", () =>
            {
                FalseWanted(vehicle, session);
            }));

            menu.Items.Add(new MenuItem("< Back", session.ReturnToScan));

            return menu;
        }

        private static CustomMenu BuildDispatchSubmenu(Vector3 location, HackSession session)
        {
            CustomMenu menu = new CustomMenu { Title = "FAKE DISPATCH" };

            menu.Items.Add(new MenuItem("Robbery", () => Dispatch(location, "ROBBERY IN PROGRESS", session)));
            menu.Items.Add(new MenuItem("Fight", () => Dispatch(location, "PUBLIC DISTURBANCE", session)));
            menu.Items.Add(new MenuItem("Explosion", () =>
            {
                // The explosion native is called at the dispatch location before the units are
                // sent.
                Function.Call((Hash)0xE3AD2BDBAEE269AC,
                    location.X, location.Y, location.Z, 12, 0f, true, false, 0f);
                Dispatch(location, "EXPLOSION REPORTED", session);
            }));
            menu.Items.Add(new MenuItem("Gunfire", () =>
            {
                Function.Call((Hash)0x67C540AA08E4A6F5, -1, "Explosion_Distant", "GTAO_FM_Events_Soundset", true);
                Dispatch(location, "SHOTS FIRED", session);
            }));
            menu.Items.Add(new MenuItem("< Back", session.PopMenu));

            return menu;
        }

        private static void Dispatch(Vector3 location, string label, HackSession session)
        {
            const VehicleHash copCarHash = VehicleHash.Police;
            const PedHash copPedHash = PedHash.Cop01SMY;

            var copCarModel = new Model(copCarHash);
            var copModel = new Model(copPedHash);
            // The non-short-circuit & makes both model requests run even if the first one fails.
            // loaded is true only when both succeed.
            bool loaded = ModelLoader.RequestAndWait(copCarModel, 1500) & ModelLoader.RequestAndWait(copModel, 1500);

            int arrived = 0;
            if (loaded)
            {
                const int DispatchUnitSpawnAttempts = 5;
                int unitCount = 2;
                for (int i = 0; i < unitCount; i++)
                {
                    // Each of the two units searches the 60–90 m street ring around the location.
                    // A unit that finds no spot is skipped.
                    Vector3 spawnPos = SpawnHelper.SafeStreetSpawn(location, 60f, 90f, DispatchUnitSpawnAttempts);
                    if (spawnPos == Vector3.Zero)
                        continue;

                    Vehicle unit = World.CreateVehicle(copCarModel, spawnPos, 0f);
                    if (unit == null || !unit.Exists()) continue;

                    Ped cop = unit.CreatePedOnSeat(VehicleSeat.Driver, copModel);
                    if (cop == null || !cop.Exists())
                    {
                        ChaosEntityTracker.Track(unit);
                        continue;
                    }

                    unit.IsSirenActive = true;
                    Function.Call((Hash)0x158BB33F920D360C, cop, unit, location.X, location.Y, location.Z, 30f, 1074528293, 6f);
                    // These flags are set on each driver right after the drive task is given.
                    cop.AlwaysKeepTask = true;
                    cop.BlockPermanentEvents = true;
                    ChaosEntityTracker.Track(unit, cop);

                    arrived++;
                }
            }

            copCarModel.MarkAsNoLongerNeeded();
            copModel.MarkAsNoLongerNeeded();

            // Success is reported if at least one of the two units spawned with a driver.
            session.Notify(arrived > 0
                ? $"~b~Fake dispatch~w~ sent: {label}."
                : "Dispatch failed - no valid road nearby.");
        }

        private static void FalseWanted(Vehicle policeVehicle, HackSession session)
        {
            // Pick a nearby civilian to frame, then have the nearby police
            // units engage them.
            Ped innocent = null;
            // The first qualifying ped in the returned order is framed, which is not necessarily
            // the nearest one. Both searches here are centred on the player, not on the hacked
            // patrol.
            foreach (Ped p in World.GetNearbyPeds(Game.Player.Character.Position, 40f))
            {
                if (!p.Exists() || p.IsPlayer || p.IsDead || p.PedType == PedType.Cop)
                    continue;
                innocent = p;
                break;
            }

            if (innocent == null)
            {
                session.Notify("No civilian nearby to frame.");
                return;
            }

            int engaged = 0;
            foreach (Vehicle v in World.GetNearbyVehicles(Game.Player.Character.Position, 60f))
            {
                // Any Emergency-class vehicle with a driver within 60 m is sent, not just the
                // hacked one. Each driver is given TASK_COMBAT_PED against the framed ped.
                if (!v.Exists() || v.ClassType != VehicleClass.Emergency)
                    continue;
                Ped cop = v.Driver;
                if (cop == null || !cop.Exists())
                    continue;

                Function.Call(Hash.TASK_COMBAT_PED, cop, innocent, 0, 16);
                engaged++;
            }

            session.Notify(engaged > 0
                ? "~y~False wanted~w~ planted - police are pursuing an innocent."
                : "No patrol nearby picked up the false report.");
        }
    }
}
