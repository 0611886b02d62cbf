using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LSNetwork.Config;
using LSNetwork.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LSNetwork.Tests
{
    /// <summary>
    /// Plays the script host's part for one test: an empty world with the player on foot at the
    /// origin, a new LSNetworkMain, keys and frames.
    /// </summary>
    internal sealed class Rig
    {
        public const float FrameSeconds = 0.02f;

        public readonly LSNetworkMain Main = new LSNetworkMain();
        public readonly Ped Player;
        /// <summary>The lines of text drawn in the last frame.</summary>
        public List<string> Screen { get; private set; } = new List<string>();
        /// <summary>The last line drawn in the highlight colour in the last frame: the selected menu row.</summary>
        public string Selected { get; private set; }
        /// <summary>Every line of text drawn since the rig was made, frame after frame.</summary>
        public readonly List<string> Drawn = new List<string>();

        public Rig()
        {
            World.Clear();
            Function.Log.Clear();
            Notification.Shown.Clear();
            Player = World.CreatePed(new Model("player_zero"), Vector3.Zero);
            Game.Player.Character = Player;
            Game.Player.WantedLevel = 0;
            Game.Player.Money = 0;
            GameplayCamera.Position = new Vector3(0f, 0f, 0.6f);
            GameplayCamera.Direction = new Vector3(0f, 1f, 0f);
        }

        public static ModConfig Config => ModConfig.Instance;

        public static Vehicle Car(Vector3 at, string model = "sultan", VehicleClass type = VehicleClass.Sedans)
        {
            Vehicle car = World.CreateVehicle(new Model(model), at);
            car.ClassType = type;
            car.IsEngineRunning = true;
            car.CreatePedOnSeat(VehicleSeat.Driver, new Model("a_m_y_business_01"));
            return car;
        }

        public static Prop Prop(string model, Vector3 at) => World.CreateProp(new Model(model), at, false, false);

        public static IEnumerable<NativeCall> Calls(Hash hash) => Function.Log.Where(c => c.Hash == hash);

        public void Frames(float seconds, float frame = FrameSeconds)
        {
            for (float t = 0f; t < seconds - 0.001f; t += frame)
            {
                Game.NextFrame(frame);
                int start = Function.Log.Count;
                Main.RaiseTick();
                Screen = new List<string>();
                bool highlight = false;
                foreach (NativeCall call in Function.Log.Skip(start))
                {
                    if (call.Hash == Hash.SET_TEXT_COLOUR)
                        highlight = call.Arguments.Take(3).SequenceEqual(new object[] { HudTheme.NeonGreen.R, HudTheme.NeonGreen.G, HudTheme.NeonGreen.B });
                    else if (call.Hash == Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME)
                    {
                        Screen.Add((string)call.Arguments[0]);
                        if (highlight) Selected = Screen.Last();
                    }
                }
                Drawn.AddRange(Screen);
            }
        }

        /// <summary>Raises KeyDown, then runs one frame so the screen shows the result.</summary>
        public void Press(Keys key)
        {
            Main.RaiseKeyDown(key);
            Frames(FrameSeconds);
        }

        public void Aim(Entity entity)
        {
            GameplayCamera.Direction = (entity.Position - GameplayCamera.Position).Normalized;
        }

        /// <summary>Opens the app, lets it boot and holds the aim on the target until it connects.</summary>
        public void Connect(Entity target)
        {
            Press(Config.ToggleKey);
            Frames(2f);
            Aim(target);
            Frames(0.5f);
            Press(Config.InteractKey);
        }

        /// <summary>Moves down the menu until the row with that label is selected, then selects it.</summary>
        public void Choose(string label)
        {
            for (int i = 0; i < 30 && Selected != label; i++) Press(Config.NavigateDownKey);
            Press(Config.SelectKey);
        }
    }
}
