// Stand-in for the game's script host (GTA.Script, GTA.Game and the camera of ScriptHookVDotNet API v3),
// not the real one. Game time moves only when the host runs a frame or a script waits.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public enum Control
    {
        Aim,
        Attack,
        Attack2,
        Enter,
        LeaveVehicle,
        Phone,
        SelectWeapon,
        WeaponWheelNext,
        WeaponWheelPrev,
    }

    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event EventHandler Aborted;

        /// <summary>Lets that much game time pass.</summary>
        public static void Wait(int ms)
        {
            Game.Pass(ms);
        }

        /// <summary>For the host: raises Tick, as the script host does every frame.</summary>
        public void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);

        /// <summary>For the host: raises KeyDown for one key press.</summary>
        public void RaiseKeyDown(Keys key) => KeyDown?.Invoke(this, new KeyEventArgs(key));

        /// <summary>For the host: raises Aborted, as when scripts unload.</summary>
        public void RaiseAborted() => Aborted?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Player
    {
        public Ped Character { get; set; }
        public int WantedLevel { get; set; }
        public int Money { get; set; }

        public override string ToString() => "Player";
    }

    public static class Game
    {
        private static double _clockMs;

        public static Player Player { get; } = new Player();
        public static int GameTime => (int)_clockMs;
        public static float LastFrameTime { get; private set; }
        /// <summary>The controls disabled since the host's last frame.</summary>
        public static List<Control> DisabledControls { get; } = new List<Control>();

        public static void DisableControlThisFrame(Control control)
        {
            DisabledControls.Add(control);
        }

        /// <summary>For the host: starts a frame of the given length in seconds.</summary>
        public static void NextFrame(float seconds)
        {
            LastFrameTime = seconds;
            _clockMs += seconds * 1000.0;
            DisabledControls.Clear();
        }

        internal static void Pass(int ms)
        {
            _clockMs += ms;
        }
    }

    /// <summary>Set by the host.</summary>
    public static class GameplayCamera
    {
        public static Vector3 Position { get; set; }
        public static Vector3 Direction { get; set; }
    }
}
