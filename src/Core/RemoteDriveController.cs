using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;

namespace LSNetwork.Core
{
    /// <summary>
    /// RC-car mode: removes the vehicle's driver, seats an invisible copy of the
    /// player ped and switches player control to it. The original ped is frozen,
    /// made invincible and has its collision off until control is handed back.
    /// </summary>
    public sealed class RemoteDriveController
    {
        private Vehicle _vehicle;
        private Ped _originalPed;
        private Ped _driverPed;

        public bool IsActive { get; private set; }
        public Vehicle Vehicle { get { return _vehicle; } }

        public void Start(Vehicle vehicle)
        {
            // Repeated Start calls while active, or with a missing vehicle, do nothing.
            if (IsActive || vehicle == null || !vehicle.Exists()) return;

            _originalPed = Game.Player.Character;
            _vehicle = vehicle;

            // Remove the current driver so the surrogate can take the seat.
            Ped existingDriver = vehicle.Driver;
            if (existingDriver != null && existingDriver.Exists())
            {
                existingDriver.Task.ClearAllImmediately();
                existingDriver.MarkAsNoLongerNeeded();
                existingDriver.Delete();
            }

            // The surrogate uses the player's model so the switched player ped matches the current
            // character.
            _driverPed = World.CreatePed(_originalPed.Model, vehicle.Position, 0f);
            if (_driverPed == null || !_driverPed.Exists())
            {
                _driverPed = null;
                _vehicle = null;
                _originalPed = null;
                return;
            }

            // Seating is checked below because SetIntoVehicle can fail silently, and freezing the
            // player before that would strand them.
            _driverPed.SetIntoVehicle(vehicle, VehicleSeat.Driver);

            // Verify the seat actually took before we commit to freezing the real
            // player ped and transferring control.
            if (_driverPed.CurrentVehicle != vehicle)
            {
                _driverPed.Delete();
                _driverPed = null;
                _vehicle = null;
                _originalPed = null;
                Notification.Show("~r~[LSNET]~w~ couldn't seat the driver, aborting remote drive.");
                return;
            }

            _driverPed.IsVisible = false;
            _driverPed.IsPersistent = true;
            Function.Call(Hash.SET_ENTITY_COLLISION, _driverPed, false, false);
            Function.Call(Hash.SET_ENTITY_INVINCIBLE, _driverPed, true);
            Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, _driverPed, true);

            Function.Call(Hash.SET_VEHICLE_ENGINE_ON, vehicle, true, true, false);
            Function.Call(Hash.SET_VEHICLE_UNDRIVEABLE, vehicle, false);

            // Freeze the real player ped and take it out of physics and harm's way.
            _originalPed.IsPositionFrozen = true;
            _originalPed.IsPersistent = true;
            Function.Call(Hash.SET_ENTITY_INVINCIBLE, _originalPed, true);
            Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, _originalPed, true);
            // Collision is turned off on the frozen ped so the world cannot push or hit it while
            // control is elsewhere.
            Function.Call(Hash.SET_ENTITY_COLLISION, _originalPed, false, false);

            // Switch player control to the surrogate driver.
            Function.Call(Hash.CHANGE_PLAYER_PED, Game.Player, _driverPed, true, true);
            IsActive = true;
        }

        public void Update()
        {
            if (!IsActive) return;

            // If the car or surrogate disappears, Stop hands control back instead of leaving the
            // player in a deleted ped.
            if (_vehicle == null || !_vehicle.Exists() || _driverPed == null || !_driverPed.Exists())
            {
                Stop();
                return;
            }

            // Keep the player from leaving the car or using weapons while driving remotely.
            Game.DisableControlThisFrame(GTA.Control.LeaveVehicle);
            Game.DisableControlThisFrame(GTA.Control.Attack);
            Game.DisableControlThisFrame(GTA.Control.Aim);
        }

        public void Stop()
        {
            if (!IsActive) return;

            // Captured before switching back, because the surrogate may only be deleted when there
            // is an original ped to return control to.
            bool hadOriginal = _originalPed != null && _originalPed.Exists();

            if (hadOriginal)
            {
                // Control returns before the surrogate is deleted so the player is never left
                // without a ped.
                Function.Call(Hash.CHANGE_PLAYER_PED, Game.Player, _originalPed, true, true);
                _originalPed.IsPositionFrozen = false;
                Function.Call(Hash.SET_ENTITY_INVINCIBLE, _originalPed, false);
                Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, _originalPed, false);
                Function.Call(Hash.SET_ENTITY_COLLISION, _originalPed, true, true);
            }

            if (_driverPed != null && _driverPed.Exists())
            {
                if (hadOriginal)
                {
                    _driverPed.MarkAsNoLongerNeeded();
                    _driverPed.Delete();
                }
                else
                {
                    // Without an original ped the surrogate stays as the player, so it is made
                    // visible, solid and vulnerable again instead of deleted.
                    _driverPed.IsVisible = true;
                    Function.Call(Hash.SET_ENTITY_COLLISION, _driverPed, true, true);
                    Function.Call(Hash.SET_ENTITY_INVINCIBLE, _driverPed, false);
                    Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, _driverPed, false);
                }
            }

            _driverPed = null;
            _vehicle = null;
            _originalPed = null;
            IsActive = false;
        }
    }
}
