using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GTA;
using GTA.Math;
using GTA.Native;
using LSNetwork.Audio;
using LSNetwork.Core;
using LSNetwork.Systems;
using LSNetwork.UI;
using Xunit;

namespace LSNetwork.Tests
{
    /// <summary>The rules the jobs rest on, grouped by part.</summary>
    public class CustomMenuRules
    {
        [Fact]
        public void UpFromTheFirstRowWrapsToTheLastAndDownFromTheLastToTheFirst()
        {
            var menu = new CustomMenu();
            int ran = -1;
            for (int i = 0; i < 3; i++)
            {
                // Each lambda needs its own copy; all of them would otherwise share the loop
                // variable and set 3.
                int row = i;
                menu.Items.Add(new MenuItem("row " + i, () => ran = row));
            }

            // Up from row 0 wraps to row 2, and down from row 2 back to row 0.
            menu.MoveUp();
            menu.Select();
            Assert.Equal(2, ran);
            menu.MoveDown();
            menu.Select();
            Assert.Equal(0, ran);
        }

        [Fact]
        public void SelectOnAnEmptyMenuDoesNothing()
        {
            var menu = new CustomMenu();
            // With no rows, wrapping by the row count would divide by zero; the index has to stay
            // 0.
            menu.MoveDown();
            menu.Select();
            Assert.Equal(0, menu.SelectedIndex);
        }
    }

    public class TargetDetectorRules
    {
        private static readonly Vector3 Ahead = new Vector3(0f, 1f, 0f);

        private static Target Find() => TargetDetector.FindBestTarget(Vector3.Zero, Ahead);

        [Fact]
        public void ATargetOutsideHalfTheFieldOfViewIsNotPicked()
        {
            new Rig();
            // 15 degrees off axis at 10 m is (2.59, 9.66). With a 28-degree field, half is 14
            // degrees, so this car is outside.
            double off = 15.0 * Math.PI / 180.0;
            Rig.Car(new Vector3((float)Math.Sin(off) * 10f, (float)Math.Cos(off) * 10f, 0f));
            Assert.Null(Find());
        }

        [Fact]
        public void OfTwoInViewTheNearerAndMoreCentredWins()
        {
            new Rig();
            // This car is 15.07 m away at 5.7 degrees off axis; the other is 10 m away dead ahead.
            Rig.Car(new Vector3(1.5f, 15f, 0f));
            Vehicle near = Rig.Car(new Vector3(0f, 10f, 0f));
            Assert.Same(near, Find().Entity);
        }

        [Fact]
        public void VehiclesAreClassifiedByClassAndTrainsByModel()
        {
            new Rig();
            Vehicle patrol = Rig.Car(new Vector3(0f, 10f, 0f), "police", VehicleClass.Emergency);
            // Each Find call searches again; nothing is cached between the two.
            Assert.Equal((TargetType.PoliceVehicle, "HIGH"), (Find().Type, Find().SecurityLabel));
            patrol.Delete();

            Vehicle sports = Rig.Car(new Vector3(0f, 10f, 0f), "comet2", VehicleClass.Sports);
            Assert.Equal((TargetType.Vehicle, "MEDIUM"), (Find().Type, Find().SecurityLabel));
            sports.Delete();

            // Freight is a train even in the emergency class, so the model is checked before the
            // class.
            Rig.Car(new Vector3(0f, 10f, 0f), "freight", VehicleClass.Emergency);
            Assert.Equal(TargetType.Train, Find().Type);
        }

        [Fact]
        public void ThePlayersOwnVehicleIsSkipped()
        {
            var rig = new Rig();
            // The car is 3 m straight ahead and in view; it is left out only because the player
            // sits in it.
            rig.Player.SetIntoVehicle(Rig.Car(new Vector3(0f, 3f, 0f)), VehicleSeat.Driver);
            Assert.Null(Find());
        }
    }

    public class SessionRules
    {
        [Fact]
        public void InteractBeforeTheLockIsSolidConnectsToNothing()
        {
            var rig = new Rig();
            Vehicle car = Rig.Car(new Vector3(12f, 0f, 0f));
            rig.Press(Rig.Config.ToggleKey);
            rig.Frames(2f);
            rig.Aim(car);
            // 0.1 s is too short for a lock.
            rig.Frames(0.1f);
            rig.Press(Rig.Config.InteractKey);
            Assert.Equal("SCANNING...", rig.Screen.Last());
        }

        [Fact]
        public void SwitchingTargetsRestartsTheLock()
        {
            var rig = new Rig();
            Vehicle first = Rig.Car(new Vector3(0f, 12f, 0f));
            Vehicle second = Rig.Car(new Vector3(12f, 0f, 0f));
            rig.Press(Rig.Config.ToggleKey);
            rig.Frames(2f);
            rig.Aim(first);
            rig.Frames(0.3f);
            rig.Aim(second);
            // Had the 0.3 s on the first car carried over, 0.4 s in total would have been enough
            // for a lock.
            rig.Frames(0.1f);
            Assert.Equal("SCANNING...", rig.Screen.Last());
        }

        [Fact]
        public void BackPopsASubmenuAndClosesTheAppWhileBooting()
        {
            var rig = new Rig();
            rig.Connect(Rig.Car(new Vector3(0f, 12f, 0f), "police", VehicleClass.Emergency));
            rig.Choose("Fake Dispatch");
            rig.Press(Rig.Config.BackKey);
            Assert.Equal("POLICE SYSTEM", rig.Screen[0]);

            rig.Press(Rig.Config.ToggleKey);
            // Closing and reopening brings the app back to booting.
            rig.Press(Rig.Config.ToggleKey);
            Assert.Contains("CONNECTING...", rig.Screen);
            rig.Press(Rig.Config.BackKey);
            Assert.Empty(rig.Screen);
        }
    }

    public class WavVolumeRules
    {
        private static byte[] Wav(params (string Id, byte[] Body)[] chunks)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // The RIFF size stays as four filler bytes; the expected files carry the same bytes,
            // so Scale must leave them as they are.
            writer.Write("RIFFxxxxWAVE".ToCharArray());
            foreach (var (id, body) in chunks)
            {
                writer.Write(id.ToCharArray());
                // BinaryWriter writes the int as four little-endian bytes.
                writer.Write(body.Length);
                writer.Write(body);
                // Odd-sized bodies get a pad byte that the chunk size does not count.
                if (body.Length % 2 == 1) writer.Write((byte)0);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Each short becomes two little-endian bytes, one 16-bit sample.
        /// </summary>
        private static byte[] Samples(params short[] samples) => samples.SelectMany(BitConverter.GetBytes).ToArray();

        private static byte[] Scale(byte[] file, float volume)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, file);
            var result = new MemoryStream();
            WavVolume.Scale(path, volume).CopyTo(result);
            // The whole stream is copied out before the file is deleted.
            File.Delete(path);
            return result.ToArray();
        }

        [Fact]
        public void HalfVolumeHalvesEachSampleTruncatingTowardZero()
        {
            byte[] file = Wav(("fmt ", new byte[16]), ("data", Samples(1000, -3, 32767, -32768)));
            // 1000 gives 500, -1.5 gives -1, 16383.5 gives 16383, and -32768 gives -16384 exactly.
            byte[] expected = Wav(("fmt ", new byte[16]), ("data", Samples(500, -1, 16383, -16384)));
            Assert.Equal(expected, Scale(file, 0.5f));
        }

        [Fact]
        public void AVolumeAboveOneLeavesTheFileAsItIs()
        {
            byte[] file = Wav(("data", Samples(1000, -3)));
            // A volume above one does not amplify; the bytes come back as they went in.
            Assert.Equal(file, Scale(file, 2f));
        }

        [Fact]
        public void AChunkOfOddSizeBeforeDataIsSkippedWithItsPadByte()
        {
            byte[] file = Wav(("LIST", new byte[5]), ("data", Samples(1000)));
            Assert.Equal(Wav(("LIST", new byte[5]), ("data", Samples(500))), Scale(file, 0.5f));
        }

        [Fact]
        public async Task AChunkSizeOfMinusEightAsSignedEndsTheWalkInsteadOfLoopingForever()
        {
            byte[] file = Wav(("fmt ", new byte[16]), ("data", Samples(1000)));
            // Offset 16 is the first chunk's size field (12 header bytes plus the 4-byte id). If
            // the walk steps 8 + size bytes, -8 means it never moves.
            BitConverter.GetBytes(-8).CopyTo(file, 16);
            Task<byte[]> scaling = Task.Run(() => Scale(file, 0.5f));
            // The 5-second delay is the time limit for the walk to end.
            Assert.Same(scaling, await Task.WhenAny(scaling, Task.Delay(5000)));
            Assert.Equal(file, await scaling);
        }

        [Fact]
        public void AFileWithNoDataChunkComesBackUnchanged()
        {
            byte[] file = Wav(("fmt ", Samples(1000, 2000)));
            Assert.Equal(file, Scale(file, 0.5f));
        }
    }

    public class AtmLocationsRules
    {
        [Fact]
        public void FindNearestGivesTheNearestEntryAndTheEarlierOfTwoEquallyNear()
        {
            // 0.1 m off entry 40 still gives entry 40.
            Assert.Equal(AtmLocations.All[40], AtmLocations.FindNearest(AtmLocations.All[40] + new Vector3(0.1f, 0f, 0f)));
            // At the midpoint of entries 16 and 17 the tie goes to 16, the earlier one.
            Vector3 midway = (AtmLocations.All[16] + AtmLocations.All[17]) / 2f;
            Assert.Equal(AtmLocations.All[16], AtmLocations.FindNearest(midway));
        }
    }

    public class TrackerRules
    {
        [Fact]
        public void ChaosEntityTrackerKeepsThePlayersVehicleAfterTheLifetime()
        {
            var rig = new Rig();
            Vehicle car = Rig.Car(new Vector3(0f, 5f, 0f));
            ChaosEntityTracker.Track(car);
            // The player boards after Track, and the car must still outlive the lifetime.
            rig.Player.SetIntoVehicle(car, VehicleSeat.Passenger);
            rig.Frames(181f, 1f);
            Assert.True(car.Exists());
        }

        [Fact]
        public void ExpireNowDeletesOnTheNextTickAlsoAnEntityItNeverTracked()
        {
            var rig = new Rig();
            Vehicle tracked = Rig.Car(new Vector3(0f, 5f, 0f));
            Vehicle untracked = Rig.Car(new Vector3(0f, 10f, 0f));
            ChaosEntityTracker.Track(tracked);
            ChaosEntityTracker.ExpireNow(tracked);
            // ExpireNow deletes an entity even when Track never saw it.
            ChaosEntityTracker.ExpireNow(untracked);
            rig.Frames(Rig.FrameSeconds);
            Assert.False(tracked.Exists());
            Assert.False(untracked.Exists());
        }

        [Fact]
        public void ClearDeletesEverythingTracked()
        {
            new Rig();
            Vehicle car = Rig.Car(new Vector3(0f, 5f, 0f));
            ChaosEntityTracker.Track(car, car.Driver);
            // Clear deletes at once, with no tick in between.
            ChaosEntityTracker.Clear();
            Assert.False(car.Exists());
        }

        private static (Vehicle Car, Ped Target) Pursuit(Rig rig)
        {
            Vehicle car = Rig.Car(new Vector3(0f, 50f, 0f), "police", VehicleClass.Emergency);
            Ped passenger = car.CreatePedOnSeat(VehicleSeat.Passenger, new Model(PedHash.Cop01SMY));
            Ped target = World.CreatePed(new Model("a_m_y_business_01"), Vector3.Zero);
            PursuitTracker.Register(car, car.Driver, passenger, target);
            rig.Frames(1f);
            return (car, target);
        }

        [Fact]
        public void WithinTwentyMetresThePassengerEngagesAndSevenSecondsLaterTheDriverTurnsAggressive()
        {
            var rig = new Rig();
            var (car, target) = Pursuit(rig);
            Assert.Empty(Rig.Calls(Hash.TASK_COMBAT_PED));

            // 15 m from the target is inside the 20 m range; the start at 50 m was outside it.
            car.Position = new Vector3(0f, 15f, 0f);
            rig.Frames(Rig.FrameSeconds);
            // Pursuit does not return the passenger, so it is found again by its seat.
            Ped passenger = World.GetNearbyPeds(car.Position, 1f).Single(p => p.CurrentVehicle == car && p != car.Driver);
            Assert.Equal(new object[] { passenger, target, 0, 16 }, Rig.Calls(Hash.TASK_COMBAT_PED).Single().Arguments);

            // The driver turns aggressive between 6.9 and 7.1 s after the passenger engages.
            rig.Frames(6.9f);
            Assert.Empty(Rig.Calls(Hash.SET_DRIVER_AGGRESSIVENESS));
            rig.Frames(0.2f);
            Assert.Same(car.Driver, Rig.Calls(Hash.SET_DRIVER_AGGRESSIVENESS).Single().Arguments[0]);
        }

        [Fact]
        public void ADeadTargetSendsTheUnitHomeAndExpiresIt()
        {
            var rig = new Rig();
            var (car, target) = Pursuit(rig);
            Ped driver = car.Driver;
            target.IsDead = true;
            // One frame sends the unit to wander, and the next deletes the car and the driver.
            rig.Frames(Rig.FrameSeconds);
            Assert.Same(driver, Rig.Calls(Hash.TASK_VEHICLE_DRIVE_WANDER).Single().Arguments[0]);
            rig.Frames(Rig.FrameSeconds);
            Assert.False(car.Exists());
            Assert.False(driver.Exists());
        }

        [Fact]
        public void AtmGuardsDriveLeaveTheCarWalkAndGuardOnArrival()
        {
            var rig = new Rig();
            Vector3 atm = new Vector3(0f, 100f, 0f);
            Vehicle car = Rig.Car(new Vector3(0f, 200f, 0f), "police", VehicleClass.Emergency);
            car.IsSirenActive = true;
            Ped cop1 = World.CreatePed(new Model(PedHash.Cop01SMY), new Vector3(0f, 120f, 0f));
            Ped cop2 = World.CreatePed(new Model(PedHash.Cop01SMY), new Vector3(0f, 120f, 0f));
            AtmGuardTracker.Register(car, cop1, cop2, atm);
            rig.Frames(1f);
            Assert.Empty(Rig.Calls(Hash.TASK_LEAVE_VEHICLE));

            // This puts the car 10 m from the ATM, after 100 m at registration.
            car.Position = new Vector3(0f, 110f, 0f);
            rig.Frames(Rig.FrameSeconds);
            Assert.Equal(new object[] { cop1, cop2 }, Rig.Calls(Hash.TASK_LEAVE_VEHICLE).Select(c => c.Arguments[0]));
            // Arrival turns the siren off.
            Assert.False(car.IsSirenActive);

            // The walk starts between 2.4 and 2.6 s after the cops leave the car.
            rig.Frames(2.4f);
            Assert.Empty(Rig.Calls(Hash.TASK_GO_TO_COORD_ANY_MEANS));
            rig.Frames(0.2f);
            NativeCall[] walks = Rig.Calls(Hash.TASK_GO_TO_COORD_ANY_MEANS).ToArray();
            Assert.Equal(new object[] { cop1, cop2 }, walks.Select(c => c.Arguments[0]));

            // Putting each cop on its own walk target counts as arriving.
            foreach (NativeCall walk in walks)
                ((Ped)walk.Arguments[0]).Position = new Vector3((float)walk.Arguments[1], (float)walk.Arguments[2], (float)walk.Arguments[3]);
            rig.Frames(Rig.FrameSeconds);
            Assert.Equal(new object[] { cop1, cop2 }, Rig.Calls(Hash.TASK_GUARD_CURRENT_POSITION).Select(c => c.Arguments[0]));
        }

        [Fact]
        public void AtmGuardsMoveOnByTimeOutWhenTheyDoNotArrive()
        {
            var rig = new Rig();
            Vehicle car = Rig.Car(new Vector3(0f, 200f, 0f), "police", VehicleClass.Emergency);
            // The second cop may be null; only one leave call follows.
            AtmGuardTracker.Register(car, car.Driver, null, new Vector3(0f, 100f, 0f));
            // With no arrival, the time-out makes them leave between 19.9 and 20.1 s after
            // registration.
            rig.Frames(19.9f);
            Assert.Empty(Rig.Calls(Hash.TASK_LEAVE_VEHICLE));
            rig.Frames(0.2f);
            Assert.Single(Rig.Calls(Hash.TASK_LEAVE_VEHICLE));

            rig.Frames(2.6f);
            Assert.Single(Rig.Calls(Hash.TASK_GO_TO_COORD_ANY_MEANS));
            // The guard step comes by time-out about 15 s after the walk starts: none at 37.4 s in
            // total, one by 37.8 s.
            rig.Frames(14.7f);
            Assert.Empty(Rig.Calls(Hash.TASK_GUARD_CURRENT_POSITION));
            rig.Frames(0.4f);
            Assert.Single(Rig.Calls(Hash.TASK_GUARD_CURRENT_POSITION));
        }

        [Fact]
        public void TheNativeAlarmIsStoppedAndReleasedWhenItEnds()
        {
            var rig = new Rig();
            AlarmSoundTracker.Play(new Vector3(0f, 10f, 0f));
            object id = Rig.Calls(Hash.PLAY_SOUND_FROM_COORD).Single().Arguments[0];

            // The alarm ends between 9.9 and 15.1 s after it starts.
            rig.Frames(9.9f);
            Assert.DoesNotContain(Rig.Calls(Hash.STOP_SOUND), c => c.Arguments[0].Equals(id));
            rig.Frames(5.2f);
            Assert.Contains(Rig.Calls(Hash.STOP_SOUND), c => c.Arguments[0].Equals(id));
            Assert.Contains(Rig.Calls(Hash.RELEASE_SOUND_ID), c => c.Arguments[0].Equals(id));
        }

        [Fact]
        public void WithAudioDisabledInTheIniNothingPlays()
        {
            // The settings are read once a process, so this runs in its own application domain,
            // with a game folder whose ini turns audio off.
            string game = Path.Combine(Path.GetTempPath(), "ghostline-audio-off");
            Directory.CreateDirectory(Path.Combine(game, "scripts"));
            File.WriteAllText(Path.Combine(game, "scripts", "GHOSTLINE V.ini"), "[Audio]\nEnabled = false\n");
            string here = Directory.GetCurrentDirectory();
            AppDomain domain = AppDomain.CreateDomain("audio off", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The current directory belongs to the process, not the domain, so finally has to
                // restore it.
                Directory.SetCurrentDirectory(game);
                domain.DoCallBack(PlayAlarmAndBeep);
                Assert.Equal(0, domain.GetData("natives"));
            }
            finally
            {
                Directory.SetCurrentDirectory(here);
                AppDomain.Unload(domain);
            }
        }

        private static void PlayAlarmAndBeep()
        {
            new Rig();
            AlarmSoundTracker.Play(Vector3.Zero);
            AudioFx.Beep();
            // A count of zero means neither the alarm nor the beep called any native in this
            // domain.
            AppDomain.CurrentDomain.SetData("natives", Function.Log.Count);
        }
    }

    public class RemoteDriveRules
    {
        [Fact]
        public void WhenTheCarIsDeletedWhileDrivingControlGoesBackOnTheNextTick()
        {
            var rig = new Rig();
            Vehicle car = Rig.Car(new Vector3(0f, 12f, 0f));
            rig.Connect(car);
            rig.Choose("Remote Drive");
            Assert.NotSame(rig.Player, Game.Player.Character);

            // A car deleted from outside must still hand control back on the next tick.
            car.Delete();
            rig.Frames(Rig.FrameSeconds);
            Assert.Same(rig.Player, Game.Player.Character);
        }
    }
}
