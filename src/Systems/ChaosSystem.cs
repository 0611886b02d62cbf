/*
 * Builds a menu of chaos events that act on the world around the player character, and reports
 * each outcome through the session's Notify. Some events change vehicles or peds already nearby.
 * Others spawn new ones from models loaded through ModelLoader, pin their tasks with SpawnHelper,
 * and hand each spawned vehicle and ped to ChaosEntityTracker so its Tick can delete them once
 * their lifetime runs out. Spawning events release their models with MarkAsNoLongerNeeded after
 * the last creation call that needs them. The Random Event entry runs one of the seven events,
 * drawn with a shared Random.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;
using LSNetwork.Core;
using LSNetwork.UI;

namespace LSNetwork.Systems
{
    public sealed class ChaosSystem
    {
        /// <summary>
        /// One instance is shared by every ChaosSystem and is read only by RandomEvent.
        /// </summary>
        private static readonly Random Rnd = new Random();

        /// <summary>
        /// Each lambda captures the session passed in here, so an event always notifies the session
        /// that built this menu.
        /// </summary>
        public CustomMenu BuildMenu(HackSession session)
        {
            var menu = new CustomMenu { Title = "CHAOS EVENTS" };

            menu.Items.Add(new MenuItem("Vehicle Pileup", () => VehiclePileup(session)));
            menu.Items.Add(new MenuItem("Massive Police Chase", () => MassivePoliceChase(session)));
            menu.Items.Add(new MenuItem("Bank Panic", () => BankPanic(session)));
            menu.Items.Add(new MenuItem("Train Disaster", () => TrainDisaster(session)));
            menu.Items.Add(new MenuItem("City Blackout", () => CityBlackout(session)));
            menu.Items.Add(new MenuItem("EMP Blast", () => EmpBlast(session)));
            menu.Items.Add(new MenuItem("Riot Mode", () => RiotMode(session)));
            menu.Items.Add(new MenuItem("Random Event", () => RandomEvent(session)));
            menu.Items.Add(new MenuItem("< Back", session.ReturnToScan));

            return menu;
        }

        /// <summary>
        /// Targets moving AI traffic within 55 m. A vehicle counts only if its speed is at least 3,
        /// it is not the player's current vehicle, and it has a driver that is not the player. Each
        /// such driver gets the native task call with argument 1500, and the count goes into the
        /// notification.
        /// </summary>
        private static void VehiclePileup(HackSession session)
        {
            Vector3 origin = Game.Player.Character.Position;
            Vehicle playerVehicle = Game.Player.Character.CurrentVehicle;
            int braked = 0;

            foreach (Vehicle v in World.GetNearbyVehicles(origin, 55f))
            {
                if (!v.Exists() || v.Speed < 3f || v == playerVehicle)
                    continue;

                Ped driver = v.Driver;
                if (driver == null || !driver.Exists() || driver.IsPlayer)
                    continue;

                Function.Call((Hash)0xC429DCEEB339E129, driver, v, 1, 1500);
                braked++;
            }

            session.Notify(braked > 0
                ? $"~r~Vehicle pileup~w~ triggered - {braked} vehicles forced to brake."
                : "No moving traffic nearby to pile up.");
        }

        /// <summary>
        /// Spawns one suspect car on a street near a point about 40 m from the player, up to five
        /// police cars in a 90–140 m street ring, and one police helicopter 60 m above the player.
        /// The RequestAndWait results are not checked, so a model that failed to load shows up only
        /// as a null or non-existent entity in the checks below.
        /// </summary>
        private static void MassivePoliceChase(HackSession session)
        {
            Vector3 playerPos = Game.Player.Character.Position;

            const PedHash suspectPedHash = (PedHash)0x9B810FA2;
            const VehicleHash chaseCarHash = VehicleHash.Sultan;
            const PedHash copPedHash = PedHash.Cop01SMY;
            const VehicleHash copCarHash = VehicleHash.Police;
            const VehicleHash heliHash = VehicleHash.Polmav;

            var suspectModel = new Model(suspectPedHash);
            var chaseModel = new Model(chaseCarHash);
            var copModel = new Model(copPedHash);
            var copCarModel = new Model(copCarHash);
            var heliModel = new Model(heliHash);

            ModelLoader.RequestAndWait(suspectModel, 1500);
            ModelLoader.RequestAndWait(chaseModel, 1500);
            ModelLoader.RequestAndWait(copModel, 1500);
            ModelLoader.RequestAndWait(copCarModel, 1500);
            ModelLoader.RequestAndWait(heliModel, 1500);

            Vector3 suspectSpawn = World.GetNextPositionOnStreet(playerPos.Around(40f), false);

            Vehicle suspectCar = World.CreateVehicle(chaseModel, suspectSpawn, 0f);
            Ped suspect = null;
            // If the suspect car fails to spawn, suspect stays null, and every unit and the
            // helicopter take their fallback tasks instead of chasing.
            if (suspectCar != null && suspectCar.Exists())
            {
                suspect = suspectCar.CreatePedOnSeat(VehicleSeat.Driver, suspectModel);
                if (suspect != null && suspect.Exists())
                {
                    Function.Call((Hash)0x480142959D337D00, suspect, suspectCar, 30f, 1074528293);
                    // Persistence keeps the suspect alive until ChaosEntityTracker clears the flag
                    // and deletes it after its lifetime.
                    suspect.IsPersistent = true;
                    SpawnHelper.PinTask(suspect);
                    ChaosEntityTracker.Track(suspectCar, suspect);
                }
                else
                {
                    // A driverless car is still tracked, so cleanup removes it as well.
                    ChaosEntityTracker.Track(suspectCar);
                }
            }

            const int squadSize = 5;
            for (int i = 0; i < squadSize; i++)
            {
                const int PoliceCarSpawnAttempts = 5;
                Vector3 policeSpawn = SpawnHelper.SafeStreetSpawn(playerPos, 90f, 140f, PoliceCarSpawnAttempts);
                // Vector3.Zero is the no-spot result of SafeStreetSpawn. A unit that misses is
                // skipped, so fewer than five police cars may appear.
                if (policeSpawn == Vector3.Zero)
                    continue;

                Vehicle policeCar = World.CreateVehicle(copCarModel, policeSpawn, 0f);
                if (policeCar == null || !policeCar.Exists()) continue;

                Ped cop = policeCar.CreatePedOnSeat(VehicleSeat.Driver, copModel);
                if (cop == null || !cop.Exists())
                {
                    ChaosEntityTracker.Track(policeCar);
                    continue;
                }

                policeCar.IsSirenActive = true;

                // With a live suspect, cops use TASK_VEHICLE_CHASE. Otherwise they get the native
                // drive call aimed at the player position captured when the event started.
                if (suspect != null && suspect.Exists())
                    Function.Call(Hash.TASK_VEHICLE_CHASE, cop, suspect);
                else
                    Function.Call((Hash)0x158BB33F920D360C, cop, policeCar, playerPos.X, playerPos.Y, playerPos.Z, 32f, 1074528293, 8f);

                SpawnHelper.PinTask(cop);
                ChaosEntityTracker.Track(policeCar, cop);

                // The passenger is tracked separately, and backup may still be null when it is
                // passed to PursuitTracker.Register.
                Ped backup = policeCar.CreatePedOnSeat(VehicleSeat.Passenger, copModel);
                if (backup != null && backup.Exists())
                    ChaosEntityTracker.Track(backup);

                // Only units that have a live suspect are registered as pursuits.
                if (suspect != null && suspect.Exists())
                    PursuitTracker.Register(policeCar, cop, backup, suspect);
            }

            // The helicopter spawns straight above where the player stood, not on a street.
            Vector3 heliSpawn = playerPos + new Vector3(0f, 0f, 60f);
            Vehicle heliVehicle = World.CreateVehicle(heliModel, heliSpawn, 0f);
            if (heliVehicle != null && heliVehicle.Exists())
            {
                Ped heliPilot = heliVehicle.CreatePedOnSeat(VehicleSeat.Driver, copModel);
                if (heliPilot != null && heliPilot.Exists())
                {
                    // The chase offset is relative to the suspect: the heli follows 60 m above it.
                    if (suspect != null && suspect.Exists())
                        Function.Call(Hash.TASK_HELI_CHASE, heliPilot, suspect, 0f, 0f, 60f);
                    else
                        Function.Call((Hash)0x480142959D337D00, heliPilot, heliVehicle, 40f, 0);

                    SpawnHelper.PinTask(heliPilot);
                    ChaosEntityTracker.Track(heliVehicle, heliPilot);
                }
                else
                {
                    ChaosEntityTracker.Track(heliVehicle);
                }
            }

            // Models are released only after every CreateVehicle and CreatePedOnSeat call that
            // uses them.
            suspectModel.MarkAsNoLongerNeeded();
            chaseModel.MarkAsNoLongerNeeded();
            copModel.MarkAsNoLongerNeeded();
            copCarModel.MarkAsNoLongerNeeded();
            heliModel.MarkAsNoLongerNeeded();

            session.Notify("~r~MASSIVE POLICE CHASE~w~ initiated: 1 suspect, 5 units, 1 heli.");
        }

        /// <summary>
        /// Every living, non-player ped within 35 m gets the native call with the player as the
        /// second argument, and each one adds to the fleeing count. The alarm then plays at the
        /// player's position, whether or not anyone was found.
        /// </summary>
        private static void BankPanic(HackSession session)
        {
            Vector3 center = Game.Player.Character.Position;
            Ped player = Game.Player.Character;
            int fleeing = 0;

            foreach (Ped npc in World.GetNearbyPeds(center, 35f))
            {
                if (!npc.Exists() || npc.IsPlayer || npc.IsDead) continue;
                Function.Call((Hash)0x22B0D0E37CCB840D, npc, player, 100f, -1, false, false);
                fleeing++;
            }

            AlarmSoundTracker.Play(center);

            session.Notify(fleeing > 0
                ? $"~y~Bank panic~w~ triggered - {fleeing} NPCs fleeing."
                : "No one nearby to panic.");
        }

        /// <summary>
        /// Picks the nearest matching train within 150 m. For example, with a tram at 80 m and a
        /// freight at 40 m, closest drops to 80 and then to 40, so the freight is chosen. That
        /// train then gets both a cruise speed and a current speed of 65.
        /// </summary>
        private static void TrainDisaster(HackSession session)
        {
            Vector3 playerPos = Game.Player.Character.Position;
            Vehicle trainVehicle = null;
            float closest = float.MaxValue;

            foreach (Vehicle v in World.GetNearbyVehicles(playerPos, 150f))
            {
                if (!v.Exists()) continue;
                float d = v.Position.DistanceTo(playerPos);
                if (d < closest && IsLikelyTrain(v))
                {
                    closest = d;
                    trainVehicle = v;
                }
            }

            if (trainVehicle == null)
            {
                session.Notify("No train within range for a disaster event.");
                return;
            }

            Function.Call(Hash.SET_TRAIN_CRUISE_SPEED, trainVehicle, 65f);
            Function.Call(Hash.SET_TRAIN_SPEED, trainVehicle, 65f);

            session.Notify("~r~TRAIN DISASTER~w~ - runaway train triggered.");
        }

        /// <summary>
        /// Only these three model names count as trains; any other rail model is never chosen.
        /// </summary>
        private static bool IsLikelyTrain(Vehicle v)
        {
            return v.Model == "freight"
                || v.Model == "metrotrain"
                || v.Model == "tram";
        }

        /// <summary>
        /// SET_ARTIFICIAL_LIGHTS_STATE is global. The per-prop native call, however, reaches only
        /// the traffic-light props that TargetDetector finds within 120 m of the player.
        /// </summary>
        private static void CityBlackout(HackSession session)
        {
            Function.Call(Hash.SET_ARTIFICIAL_LIGHTS_STATE, true);

            foreach (Prop prop in TargetDetector.GetNearbyTrafficLightProps(Game.Player.Character.Position, 120f))
                Function.Call((Hash)0x57C5DB656185EAC4, prop, 1);

            session.Notify("~r~CITY BLACKOUT~w~ - grid and signals down.");
        }

        /// <summary>
        /// Unlike the pileup, this covers every vehicle within 60 m, parked or driverless alike.
        /// The player's current vehicle is the only one skipped. Each vehicle has its engine
        /// stopped, is made undriveable, and gets lights state 1.
        /// </summary>
        private static void EmpBlast(HackSession session)
        {
            Vector3 playerPos = Game.Player.Character.Position;
            Vehicle playerVehicle = Game.Player.Character.CurrentVehicle;
            int disabled = 0;

            foreach (Vehicle v in World.GetNearbyVehicles(playerPos, 60f))
            {
                if (!v.Exists() || v == playerVehicle) continue;
                v.IsEngineRunning = false;
                Function.Call(Hash.SET_VEHICLE_UNDRIVEABLE, v, true);
                Function.Call(Hash.SET_VEHICLE_LIGHTS, v, 1);
                disabled++;
            }

            session.Notify(disabled > 0
                ? $"~b~EMP BLAST~w~ triggered - {disabled} vehicles disabled."
                : "No vehicles nearby to disable.");
        }

        /// <summary>
        /// Peds are scanned within 50 m, but vehicles within 60 m. The first ped that panics is
        /// made persistent and tracked, so ChaosEntityTracker will later delete that ambient ped
        /// too.
        /// </summary>
        private static void RiotMode(HackSession session)
        {
            Vector3 center = Game.Player.Character.Position;

            // 1) Scare everything within 50m; the first panicker is kept as
            //    the target for the responding units.
            int fleeing = 0;
            Ped flagged = null;
            foreach (Ped npc in World.GetNearbyPeds(center, 50f))
            {
                if (!npc.Exists() || npc.IsPlayer || npc.IsDead) continue;
                Function.Call((Hash)0x22B0D0E37CCB840D, npc, Game.Player.Character, 120f, -1, false, false);
                if (flagged == null)
                {
                    flagged = npc;
                    flagged.IsPersistent = true;
                    ChaosEntityTracker.Track(flagged);
                }
                fleeing++;
            }

            // 2) Trip every nearby car alarm.
            int alarms = 0;
            foreach (Vehicle v in World.GetNearbyVehicles(center, 60f))
            {
                if (!v.Exists()) continue;
                Function.Call(Hash.SET_VEHICLE_ALARM, v, true);
                Function.Call(Hash.START_VEHICLE_ALARM, v);
                alarms++;
            }

            // 3) Send four police units, each with its own spawn-attempt budget.
            //    They chase the flagged panicker, or drive to the riot if there
            //    is none.
            const VehicleHash policeCarHash = VehicleHash.Police;
            const PedHash copPedHash = PedHash.Cop01SMY;
            var policeCarModel = new Model(policeCarHash);
            var copModel = new Model(copPedHash);
            int chases = 0;

            // Because && short-circuits, the cop model is not requested if the car model fails to
            // load. In that case no unit spawns, chases stays 0, and both models are still
            // released below.
            if (ModelLoader.RequestAndWait(policeCarModel, 1500) && ModelLoader.RequestAndWait(copModel, 1500))
            {
                const int unitCount = 4;
                for (int i = 0; i < unitCount; i++)
                {
                    const int PoliceCarSpawnAttempts = 5;
                    Vector3 spawn = SpawnHelper.SafeStreetSpawn(center, 100f, 160f, PoliceCarSpawnAttempts);
                    if (spawn == Vector3.Zero) continue; // this unit missed; others may still land

                    Vehicle car = World.CreateVehicle(policeCarModel, spawn, 0f);
                    if (car == null || !car.Exists()) continue;

                    Ped cop = car.CreatePedOnSeat(VehicleSeat.Driver, copModel);
                    if (cop == null || !cop.Exists())
                    {
                        ChaosEntityTracker.Track(car);
                        continue;
                    }

                    car.IsSirenActive = true;

                    // The unit pursues the flagged ped through the native call while that ped
                    // exists. Otherwise it drives to the riot centre.
                    if (flagged != null && flagged.Exists())
                        Function.Call((Hash)0xFC545A9F0626E3B6, cop, car, flagged, 25f, 1074528293, 5);
                    else
                        Function.Call((Hash)0x158BB33F920D360C, cop, car, center.X, center.Y, center.Z, 30f, 1074528293, 6f);

                    SpawnHelper.PinTask(cop);
                    ChaosEntityTracker.Track(car, cop);
                    chases++;
                }
            }

            policeCarModel.MarkAsNoLongerNeeded();
            copModel.MarkAsNoLongerNeeded();

            AlarmSoundTracker.Play(center);

            session.Notify($"~r~RIOT MODE~w~ - {fleeing} fleeing, {alarms} alarms tripped, {chases} units responding.");
        }

        private static void RandomEvent(HackSession session)
        {
            Action<HackSession>[] events = new Action<HackSession>[]
            {
                VehiclePileup,
                MassivePoliceChase,
                BankPanic,
                TrainDisaster,
                CityBlackout,
                EmpBlast,
                RiotMode
            };

            // Rnd.Next(7) returns an index from 0 to 6, so each of the seven events has an equal
            // chance.
            events[Rnd.Next(events.Length)](session);
        }
    }
}
