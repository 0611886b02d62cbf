using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LSNetwork.Config;
using LSNetwork.Core;
using Xunit;

namespace LSNetwork.Tests
{
    /// <summary>One short test for each job, through LSNetworkMain as the script host drives it.</summary>
    public class JobTests
    {
        [Fact]
        public void ToggleKeyOpensThePhoneBootsAndClosesAgain()
        {
            var rig = new Rig();
            rig.Press(Rig.Config.ToggleKey);

            // Single fails if the app spawns no phone or more than one prop within 2 metres.
            Prop phone = World.GetNearbyProps(rig.Player.Position, 2f).Single();
            Assert.Same(rig.Player, phone.AttachedBone.Owner);
            Assert.Equal(Bone.SkelRightFinger20, phone.AttachedBone.Bone);

            rig.Frames(2f);
            // Keeps only the boot lines, and Distinct collapses frames that redraw the same line,
            // so the check is on the order each line first appears.
            var boot = rig.Drawn.Where(t => t.EndsWith("...") || t == "ACCESS GRANTED").Distinct();
            Assert.Equal(new[] { "CONNECTING...", "AUTHENTICATING...", "ACCESS GRANTED" }, boot);
            Assert.Contains("NO SIGNAL IN RANGE  -  [ENTER] CHAOS EVENTS", rig.Screen);

            rig.Press(Rig.Config.ToggleKey);
            Assert.False(phone.Exists());
            Assert.Empty(rig.Screen);
        }

        [Fact]
        public void ScanLocksOnACarConnectsRunsTheSecondRowAndGoesBack()
        {
            var rig = new Rig();
            Vehicle car = Rig.Car(new Vector3(12f, 0f, 0f), "comet2", VehicleClass.Sports);
            rig.Press(Rig.Config.ToggleKey);
            rig.Frames(2f);
            rig.Press(Rig.Config.InteractKey);
            // Interact with nothing aimed at must leave the idle screen as it was.
            Assert.Equal(new[] { "NO SIGNAL IN RANGE  -  [ENTER] CHAOS EVENTS" }, rig.Screen);

            rig.Aim(car);
            // The lock is still scanning after 0.2 s and solid after 0.4 s, so it takes more than
            // 0.2 s and no more than 0.4 s.
            rig.Frames(0.2f);
            Assert.Equal(new[] { "COMET2", "SECURITY", "MEDIUM" }, rig.Screen.Take(3));
            Assert.Equal("SCANNING...", rig.Screen.Last());
            rig.Frames(0.2f);
            Assert.Equal("PRESS [E] TO CONNECT", rig.Screen.Last());

            rig.Press(Rig.Config.InteractKey);
            Assert.Equal("VEHICLE SYSTEM", rig.Screen[0]);
            // The engine switch is the second row of the vehicle menu.
            rig.Press(Rig.Config.NavigateDownKey);
            rig.Press(Rig.Config.SelectKey);
            Assert.Equal("Engine ~r~disabled~w~.", Notification.Shown.Last());
            Assert.False(car.IsEngineRunning);

            rig.Press(Rig.Config.BackKey);
            Assert.Equal("PRESS [E] TO CONNECT", rig.Screen.Last());
        }

        [Fact]
        public void VehicleSystemThrottlesLocksTheDoorsAndFalseFlagSendsPoliceAfterTheDriver()
        {
            var rig = new Rig();
            Vehicle car = Rig.Car(new Vector3(0f, 12f, 0f));
            Ped driver = car.Driver;
            rig.Connect(car);

            rig.Choose("Full Throttle");
            // The call must carry the car's original driver, not a new ped.
            Assert.Equal(new object[] { driver, car, 23, 4000 }, Rig.Calls(Hash.TASK_VEHICLE_TEMP_ACTION).Single().Arguments);

            rig.Choose("Lock Doors");
            Assert.Equal(VehicleLockStatus.Locked, car.LockStatus);

            rig.Choose("False Flag");
            Vehicle[] units = World.GetNearbyVehicles(car.Position, 200f).Where(v => v.Model == "police").ToArray();
            Assert.Equal(2, units.Length);
            Assert.All(units, unit => Assert.True(unit.IsSirenActive));
            NativeCall[] chases = Rig.Calls(Hash.TASK_VEHICLE_CHASE).ToArray();
            // Each dispatched unit's own driver chases, in the order the units are found.
            Assert.Equal(units.Select(unit => unit.Driver), chases.Select(c => c.Arguments[0]));
            Assert.All(chases, c => Assert.Same(driver, c.Arguments[1]));
        }

        [Fact]
        public void PoliceSystemClearsWantedSendsAFakeDispatchAndItsBackRowReturns()
        {
            var rig = new Rig();
            Vehicle patrol = Rig.Car(new Vector3(0f, 12f, 0f), "police", VehicleClass.Emergency);
            Game.Player.WantedLevel = 3;
            rig.Connect(patrol);
            Assert.Equal("POLICE SYSTEM", rig.Screen[0]);

            rig.Choose("Clear Wanted");
            Assert.Equal(0, Game.Player.WantedLevel);

            rig.Choose("Fake Dispatch");
            Assert.Equal("FAKE DISPATCH", rig.Screen[0]);
            rig.Choose("Robbery");
            Assert.Equal("~b~Fake dispatch~w~ sent: ROBBERY IN PROGRESS.", Notification.Shown.Last());
            Assert.Equal(2, World.GetNearbyVehicles(patrol.Position, 100f).Count(v => v != patrol && v.Driver != null));

            rig.Choose("< Back");
            Assert.Equal("POLICE SYSTEM", rig.Screen[0]);
            rig.Press(Rig.Config.BackKey);
            Assert.Equal("PRESS [E] TO CONNECT", rig.Screen.Last());
        }

        [Fact]
        public void AtmSystemCreditsAFakeWithdrawalAndShutdownSendsTwoArmedOfficers()
        {
            var rig = new Rig();
            Prop atm = Rig.Prop("prop_atm_01", new Vector3(0f, 8f, 0f));
            rig.Connect(atm);
            Assert.Equal("ATM SYSTEM", rig.Screen[0]);

            rig.Choose("Fake Withdrawal");
            // One withdrawal must leave the player holding exactly 500.
            Assert.Equal(500, Game.Player.Money);

            rig.Choose("ATM Shutdown");
            Vector3 nearest = AtmLocations.FindNearest(atm.Position);
            // The unit heads for the listed ATM nearest the prop, not for the prop itself; Single
            // also rules out a second vehicle near that point.
            Vehicle unit = World.GetNearbyVehicles(nearest, 80f).Single();
            Ped[] officers = World.GetNearbyPeds(nearest, 80f).Where(p => p.CurrentVehicle == unit).ToArray();
            Assert.Equal(2, officers.Length);
            Assert.Equal(officers, Rig.Calls(Hash.GIVE_WEAPON_TO_PED).Select(c => c.Arguments[0]));
            NativeCall drive = Rig.Calls(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE).Single();
            Assert.Same(unit.Driver, drive.Arguments[0]);
            // The destination is passed as three separate floats in arguments 2 to 4.
            Assert.Equal(nearest, new Vector3((float)drive.Arguments[2], (float)drive.Arguments[3], (float)drive.Arguments[4]));
        }

        [Fact]
        public void TrafficSystemAllRedOverridesTheLightsAndBrakesTheDriverAndAllGreenAccelerates()
        {
            var rig = new Rig();
            Prop light = Rig.Prop("prop_traffic_01a", new Vector3(0f, 14f, 0f));
            Vehicle car = Rig.Car(new Vector3(6f, 14f, 0f));
            rig.Connect(light);
            Assert.Equal("TRAFFIC SYSTEM", rig.Screen[0]);

            rig.Choose("All Red");
            NativeCall red = Rig.Calls(Hash.TRAFFIC_LIGHT_OVERRIDE).Single();
            Assert.Equal(new object[] { light, 1 }, red.Arguments);
            NativeCall brake = Rig.Calls(Hash.TASK_VEHICLE_TEMP_ACTION).Single();
            // The car 6 m from the light is the one braked.
            Assert.Equal(new object[] { car.Driver, car, 1, 3000 }, brake.Arguments);

            rig.Choose("All Green");
            Assert.Equal(new object[] { car.Driver, car, 23, 3000 }, Rig.Calls(Hash.TASK_VEHICLE_TEMP_ACTION).Last().Arguments);
        }

        [Fact]
        public void TrainSystemStopTrainSetsItsSpeedToZero()
        {
            var rig = new Rig();
            Vehicle train = Rig.Car(new Vector3(0f, 15f, 0f), "freight");
            rig.Connect(train);
            Assert.Equal("TRAIN SYSTEM", rig.Screen[0]);

            rig.Choose("Stop Train");
            Assert.Equal(new object[] { train, 0f }, Rig.Calls(Hash.SET_TRAIN_CRUISE_SPEED).Single().Arguments);
            Assert.Equal(new object[] { train, 0f }, Rig.Calls(Hash.SET_TRAIN_SPEED).Single().Arguments);
        }

        [Fact]
        public void UtilitySystemAlarmNetworkStartsEveryAlarmWithin60Metres()
        {
            var rig = new Rig();
            Prop box = Rig.Prop("prop_elecbox_01a", new Vector3(0f, 10f, 0f));
            Vehicle near = Rig.Car(new Vector3(0f, 40f, 0f));
            // From the box these cars are 30, 55 and 70 m away, and from the origin 40, 45 and 80
            // m, so the third is beyond 60 m either way.
            Vehicle edge = Rig.Car(new Vector3(0f, -45f, 0f));
            Rig.Car(new Vector3(0f, 80f, 0f));
            rig.Connect(box);
            Assert.Equal("UTILITIES SYSTEM", rig.Screen[0]);

            rig.Choose("Alarm Network");
            // The alarms start in the order the cars were created.
            Assert.Equal(new object[] { near, edge }, Rig.Calls(Hash.START_VEHICLE_ALARM).Select(c => c.Arguments[0]));
            Assert.Equal("Alarm network triggered on ~r~2~w~ nearby vehicles.", Notification.Shown.Last());
        }

        [Fact]
        public void ChaosMenuEmpBlastDisablesEveryVehicleWithin60MetresButThePlayersAndTheChaseHeliFollowsTheSuspect()
        {
            var rig = new Rig();
            Vehicle own = Rig.Car(Vector3.Zero);
            rig.Player.SetIntoVehicle(own, VehicleSeat.Driver);
            // Near is about 22.4 m away and far 70 m, either side of 60.
            Vehicle near = Rig.Car(new Vector3(10f, 20f, 0f));
            Vehicle far = Rig.Car(new Vector3(0f, 70f, 0f));
            rig.Press(Rig.Config.ToggleKey);
            rig.Frames(2f);

            rig.Press(Rig.Config.SelectKey);
            Assert.Equal("CHAOS EVENTS", rig.Screen[0]);
            rig.Choose("EMP Blast");
            Assert.False(near.IsEngineRunning);
            Assert.True(own.IsEngineRunning);
            Assert.True(far.IsEngineRunning);
            Assert.Equal(new object[] { near, true }, Rig.Calls(Hash.SET_VEHICLE_UNDRIVEABLE).Single().Arguments);

            rig.Choose("Massive Police Chase");
            NativeCall heli = Rig.Calls(Hash.TASK_HELI_CHASE).Single();
            Assert.Equal(new object[] { 0f, 0f, 60f }, heli.Arguments.Skip(2));
        }

        [Fact]
        public void RemoteDriveMovesControlToASurrogateAndBackHandsItBack()
        {
            var rig = new Rig();
            Vehicle car = Rig.Car(new Vector3(0f, 12f, 0f));
            Ped driver = car.Driver;
            rig.Connect(car);

            rig.Choose("Remote Drive");
            Ped surrogate = Game.Player.Character;
            Assert.NotSame(rig.Player, surrogate);
            Assert.Same(car, surrogate.CurrentVehicle);
            // The original driver is deleted, not just moved out of the seat.
            Assert.False(driver.Exists());
            Assert.Equal(new[] { "REMOTE DRIVE - [BACKSPACE] TO DISCONNECT" }, rig.Screen);

            rig.Press(Rig.Config.BackKey);
            Assert.Same(rig.Player, Game.Player.Character);
            Assert.False(surrogate.Exists());
            Assert.Equal("VEHICLE SYSTEM", rig.Screen[0]);
        }

        [Fact]
        public void TrackersDeleteWhatAnEventSpawnedAfterThreeMinutesNotBefore()
        {
            var rig = new Rig();
            rig.Press(Rig.Config.ToggleKey);
            rig.Frames(2f);
            rig.Press(Rig.Config.SelectKey);
            rig.Choose("Massive Police Chase");
            Vehicle getaway = World.GetNearbyVehicles(rig.Player.Position, 100f).Single(v => v.Model == "sultan");
            // Closing the app must not stop the tracker.
            rig.Press(Rig.Config.ToggleKey);

            // Still there at 179 s and gone by 181 s, so the lifetime falls between the two.
            rig.Frames(179f, 1f);
            Assert.True(getaway.Exists());
            rig.Frames(2f, 1f);
            Assert.False(getaway.Exists());
        }

        [Fact]
        public void SettingsComeFromTheIniAndAnUnparseableValueFallsBack()
        {
            // The tests' own ini sets ToggleKey = F6 and ScanFieldOfView = wide.
            var rig = new Rig();
            rig.Press(Keys.F5);
            // F5 must open nothing.
            Assert.Empty(rig.Screen);
            rig.Press(Keys.F6);
            Assert.Contains("CONNECTING...", rig.Screen);
            // "wide" does not parse, so the field of view falls back to 28.
            Assert.Equal(28f, ModConfig.Instance.ScanFieldOfView);
        }

        [Fact]
        public void AbortClosesTheAppAndDeletesTrackedChaosEntities()
        {
            var rig = new Rig();
            Ped bystander = World.CreatePed(new Model("a_m_y_business_01"), new Vector3(3f, 3f, 0f));
            rig.Press(Rig.Config.ToggleKey);
            rig.Frames(2f);
            rig.Press(Rig.Config.SelectKey);
            rig.Choose("Riot Mode");
            Prop phone = World.GetNearbyProps(rig.Player.Position, 2f).Single();
            Assert.NotEmpty(World.GetNearbyVehicles(rig.Player.Position, 500f));

            rig.Main.RaiseAborted();
            // The clean-up has to happen within one frame of the abort.
            rig.Frames(Rig.FrameSeconds);
            Assert.Empty(rig.Screen);
            Assert.False(phone.Exists());
            // A ped that existed before Riot Mode is gone after the abort as well.
            Assert.False(bystander.Exists());
            Assert.Empty(World.GetNearbyVehicles(rig.Player.Position, 500f));
        }
    }
}
