/*
 * Runs the hacking app as a state machine driven by two calls from the host script: Tick draws and
 * advances the current state each frame, and OnKeyDown turns key presses into state changes. A
 * session goes Closed, Booting, Scanning, then SystemMenu after connecting to a locked target or
 * ChaosMenu from the scan screen. Menus live on a stack, and only the top one is drawn and
 * receives input. While remote driving is active it overrides both paths. Per-target systems build
 * the menus and call back into the session's public methods to push menus, return to scanning,
 * notify or close.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Native;
using GTA.UI;
using LSNetwork.Audio;
using LSNetwork.Config;
using LSNetwork.Systems;
using LSNetwork.UI;
using Windows = System.Windows.Forms;

namespace LSNetwork.Core
{
    /// <summary>
    /// Owns the whole user-facing state machine: open from phone, boot
    /// animation, scanning for targets, connect, navigate a system menu,
    /// open the chaos-event picker, etc.
    /// </summary>
    public sealed class HackSession
    {
        /// <summary>
        /// Maps each target type to the system that builds its menu. A target whose type has no
        /// entry sends the session back to scanning instead of opening a menu.
        /// </summary>
        private readonly Dictionary<TargetType, IHackableSystem> _systems;

        public HackAppState State { get; private set; } = HackAppState.Closed;
        public bool IsOpen { get { return State != HackAppState.Closed; } }

        private readonly PhoneController _phone = new PhoneController();
        private readonly ScannerSystem _scanner = new ScannerSystem();
        private readonly BootScreen _boot = new BootScreen();
        private readonly RemoteDriveController _remoteDrive = new RemoteDriveController();
        private readonly ChaosSystem _chaos = new ChaosSystem();
        /// <summary>
        /// The top of this stack is the visible, input-receiving menu. It is cleared every time a
        /// new root menu is opened.
        /// </summary>
        private readonly Stack<CustomMenu> _menuStack = new Stack<CustomMenu>();
        /// <summary>
        /// Set by TryConnect and cleared on close or whenever the session returns to scanning.
        /// </summary>
        private Target _activeTarget;

        public HackSession()
        {
            // One system instance per target type, shared by every target of that type for the
            // session's lifetime.
            _systems = new Dictionary<TargetType, IHackableSystem>
            {
                { TargetType.Vehicle,        new VehicleSystem() },
                { TargetType.PoliceVehicle,  new PoliceSystem() },
                { TargetType.Atm,            new AtmSystem() },
                { TargetType.TrafficLight,   new TrafficSystem() },
                { TargetType.Train,          new TrainSystem() },
                { TargetType.PowerGrid,      new UtilitySystem() },
            };
        }

        public void Toggle()
        {
            if (State == HackAppState.Closed) Open();
            else Close();
        }

        private void Open()
        {
            State = HackAppState.Booting;
            // Reset runs on every open, so boot progress from an earlier session is not carried
            // into this one.
            _boot.Reset();
            _phone.Show();
        }

        public void Close()
        {
            // Stop driving first so we don't leave a pilot ped alive in the car
            if (_remoteDrive.IsActive) _remoteDrive.Stop();

            // Stopping the drive before this point matters for the restore below: Stop hands
            // control back to the original ped, so Game.Player.Character refers to that ped again.
            _phone.Hide();
            _scanner.ClearLock();
            _activeTarget = null;
            _menuStack.Clear();
            State = HackAppState.Closed;

            // Runs however the session ended, so the player ped is left visible, unfrozen and
            // colliding.
            Ped ped = Game.Player.Character;
            if (ped != null && ped.Exists())
            {
                ped.IsVisible = true;
                ped.IsPositionFrozen = false;
                Function.Call(Hash.SET_ENTITY_COLLISION, ped, true, true);
            }
        }

        // ===== Per-tick =====

        public void Tick()
        {
            if (State == HackAppState.Closed) return;

            // Remote drive takes priority and returns early. The phone's control lock and the
            // menus are skipped while the player is driving the vehicle.
            if (_remoteDrive.IsActive)
            {
                _remoteDrive.Update();
                DrawRemoteDriveHud();
                return;
            }

            _phone.ApplyMovementLock();

            switch (State)
            {
                case HackAppState.Booting:
                    _boot.Update();
                    _boot.Draw();
                    // The switch to Scanning happens here, so the scanner first runs on the
                    // following tick.
                    if (_boot.IsDone) State = HackAppState.Scanning;
                    break;

                case HackAppState.Scanning:
                    _scanner.Update();
                    _scanner.Draw(_phone, null);
                    DrawScanHint();
                    break;

                case HackAppState.SystemMenu:
                    // Both menu states draw only the stack's top menu at the same position and
                    // size. A pushed submenu therefore replaces its parent on screen until it is
                    // popped.
                    _menuStack.Peek()?.Draw(0.655f, 0.33f, 0.27f, 0.032f);
                    break;

                case HackAppState.ChaosMenu:
                    _menuStack.Peek()?.Draw(0.655f, 0.33f, 0.27f, 0.032f);
                    break;
            }
        }

        private static void DrawRemoteDriveHud()
        {
            // Bottom-of-screen banner so the player always knows the mode is active
            RawUI.Text(
                "REMOTE DRIVE - [BACKSPACE] TO DISCONNECT",
                0.5f, 0.93f, 0.34f, HudTheme.NeonGreen,
                RawUI.TextAlign.Center, 4, drawBackdrop: true);
        }

        private void DrawScanHint()
        {
            // The hint appears only when there is no target; with a target present, only the
            // scanner's own drawing is shown.
            if (_scanner.CurrentTarget == null)
            {
                RawUI.Text(
                    "NO SIGNAL IN RANGE  -  [ENTER] CHAOS EVENTS",
                    0.655f, 0.615f, 0.26f, HudTheme.TextDim,
                    RawUI.TextAlign.Left, 4, drawBackdrop: true);
            }
        }

        // ===== Input =====

        public void OnKeyDown(Windows.Keys key)
        {
            ModConfig config = ModConfig.Instance;

            // While remote driving, only the toggle and back keys matter: both
            // hand control back and return to the system menu.
            if (_remoteDrive.IsActive)
            {
                if (key == config.ToggleKey || key == config.BackKey)
                {
                    _remoteDrive.Stop();
                    State = HackAppState.SystemMenu;   // back to system overview with controls
                }
                // Every other key is swallowed while driving.
                return;
            }

            // Toggle is checked before the IsOpen guard so it can open a closed app. Every key
            // below it needs the app open.
            if (key == config.ToggleKey) { Toggle(); return; }
            if (!IsOpen) return;

            // Back works in every open state. In Booting and Scanning it falls through to Close in
            // HandleBack.
            if (key == config.BackKey) { HandleBack(); return; }

            switch (State)
            {
                case HackAppState.Scanning:
                    if (key == config.InteractKey) TryConnect();
                    else if (key == config.SelectKey) OpenChaosMenu();
                    break;

                case HackAppState.SystemMenu:
                case HackAppState.ChaosMenu:
                    // Guards the Peek below, which would throw on an empty stack.
                    if (_menuStack.Count == 0) return;
                    CustomMenu top = _menuStack.Peek();

                    if (key == config.NavigateUpKey)      { top.MoveUp();   AudioFx.Beep(); }
                    else if (key == config.NavigateDownKey){ top.MoveDown(); AudioFx.Beep(); }
                    else if (key == config.SelectKey)
                    {
                        AudioFx.Select();
                        // Select runs the item's action, which may call PushMenu, ReturnToScan or
                        // CloseApp, so the state and stack can differ once it returns.
                        top.Select();
                    }
                    break;
            }
        }

        private void HandleBack()
        {
            AudioFx.Back();
            switch (State)
            {
                case HackAppState.SystemMenu:
                case HackAppState.ChaosMenu:
                    // A submenu is popped back to its parent. The root menu instead clears the
                    // stack, drops the target and returns to scanning.
                    if (_menuStack.Count > 1) _menuStack.Pop();
                    else
                    {
                        _menuStack.Clear();
                        _activeTarget = null;
                        State = HackAppState.Scanning;
                    }
                    break;
                default:
                    Close();
                    break;
            }
        }

        private void TryConnect()
        {
            // A solid lock is required, not just a current target, so a flickering scan cannot
            // connect.
            if (!_scanner.HasSolidLock) return;
            Target target = _scanner.CurrentTarget;
            if (target == null || !target.IsAlive) return;

            _activeTarget = target;
            AudioFx.AccessGranted();
            OpenSystemMenuForActiveTarget();
        }

        private void OpenSystemMenuForActiveTarget()
        {
            // An unknown target or unmapped type falls back to scanning without pushing a menu.
            if (_activeTarget == null || !_systems.TryGetValue(_activeTarget.Type, out IHackableSystem sys))
            {
                State = HackAppState.Scanning;
                return;
            }

            // Keep a targeted vehicle from being despawned while the hack is in progress.
            Vehicle veh = _activeTarget.Entity as Vehicle;
            if (veh != null && veh.Exists()) veh.IsPersistent = true;

            // Clearing first makes the system's menu the only entry on the stack.
            _menuStack.Clear();
            _menuStack.Push(sys.BuildMenu(_activeTarget, this));
            State = HackAppState.SystemMenu;
        }

        private void OpenChaosMenu()
        {
            AudioFx.Select();
            _menuStack.Clear();
            _menuStack.Push(_chaos.BuildMenu(this));
            State = HackAppState.ChaosMenu;
        }

        // ===== Callbacks for systems =====

        public void CloseApp() { Close(); }

        /// <summary>
        /// Has the same effect as pressing back on a root menu.
        /// </summary>
        public void ReturnToScan()
        {
            _menuStack.Clear();
            _activeTarget = null;
            State = HackAppState.Scanning;
        }

        public void PushMenu(CustomMenu menu) { _menuStack.Push(menu); }

        /// <summary>
        /// Stack.Pop throws on an empty stack, so callers should pop only a menu they pushed.
        /// </summary>
        public void PopMenu() { _menuStack.Pop(); }

        public void Notify(string message)
        {
            Notification.Show(message, false);
        }

        public void RaiseWanted(int stars)
        {
            // Clamped at 5 stars: with 4 stars, RaiseWanted(2) gives min(5, 6) = 5.
            Game.Player.WantedLevel = Math.Min(5, Game.Player.WantedLevel + stars);
        }

        /// <summary>
        /// State stays SystemMenu. Tick routes to the drive while it is active, and back or toggle
        /// returns to that menu.
        /// </summary>
        public void EnterRemoteDrive(Vehicle vehicle) => _remoteDrive.Start(vehicle);
    }
}
