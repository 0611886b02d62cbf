/*
 * Drives the mod from console commands in an in-memory world. LayOutWorld places the player and
 * the named targets, and after that each input line aims the camera, lets time pass or presses a
 * key. Passing time runs fixed frames: each one advances the game clock and raises the mod's Tick.
 * After every frame or key press, Report reads and clears the shared native call log and prints
 * only what is new. End of input raises Aborted and prints the last calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;

namespace LSNetwork.Example
{
    /// <summary>
    /// Plays the game's script host for the mod in the stand-in world: lays out a small world around
    /// the player, creates LSNetworkMain, runs frames, forwards typed keys and prints what the mod did.
    /// The world and the stand-in are not the game.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Length of one simulated frame: a wait of 1 s runs 50 frames, and the 0.5 s after a key
        /// press runs 25.
        /// </summary>
        private const float FrameSeconds = 0.02f;
        /// <summary>
        /// The camera sits 0.6 m above the player at the origin, and aim directions are measured
        /// from here.
        /// </summary>
        private static readonly Vector3 CameraPosition = new Vector3(0f, 0f, 0.6f);
        /// <summary>
        /// Name prefixes of the natives that draw. Report leaves them out of the natives list
        /// because their text appears in the screen section instead.
        /// </summary>
        private static readonly string[] DrawingNatives = { "DRAW_", "SET_TEXT_", "BEGIN_TEXT_", "END_TEXT_", "ADD_TEXT_" };

        /// <summary>
        /// Matched without regard to case, so "aim Car" finds "car".
        /// </summary>
        private static readonly Dictionary<string, Entity> Named = new Dictionary<string, Entity>(StringComparer.OrdinalIgnoreCase);
        private static LSNetworkMain _main;
        /// <summary>
        /// What the previous frame report printed, kept so the next frame prints only the
        /// differences.
        /// </summary>
        private static List<string> _lastScreen = new List<string>();
        private static List<string> _lastNatives = new List<string>();
        /// <summary>
        /// Index of the first entry in Notification.Shown that has not been printed yet.
        /// </summary>
        private static int _notificationsShown;

        public static void Main()
        {
            LayOutWorld();
            _main = new LSNetworkMain();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                Console.WriteLine("> " + string.Join(" ", words));
                Run(words);
            }

            Console.WriteLine("> (end of input: scripts abort)");
            _main.RaiseAborted();
            Report(Function.Log.ToList(), true);
        }

        private static void Run(string[] words)
        {
            string command = words[0].ToLowerInvariant();
            // Points the camera from CameraPosition toward the named entity, as a unit vector.
            if (command == "aim" && words.Length == 2)
            {
                if (Named.TryGetValue(words[1], out Entity entity))
                    GameplayCamera.Direction = (entity.Position - CameraPosition).Normalized;
                else
                    Console.WriteLine("  nothing named " + words[1] + " in this world");
            }
            else if (command == "wait" && words.Length == 2)
            {
                // Invariant culture, so "1.5" parses the same whatever the machine's locale is.
                if (float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                    RunFrames(seconds);
                else
                    Console.WriteLine("  not a number of seconds: " + words[1]);
            }
            else if (words.Length == 1 && Enum.TryParse(words[0], true, out Keys key) && Enum.IsDefined(typeof(Keys), key))
            {
                _main.RaiseKeyDown(key);
                // Reported as a key press, so every native the handler called is listed, even ones
                // seen in the last frame, and the screen is left for the frames that follow.
                Report(Function.Log.ToList(), true);
                RunFrames(0.5f);
            }
            else
            {
                Console.WriteLine("  unknown command or key name: " + string.Join(" ", words));
            }
        }

        private static void RunFrames(float seconds)
        {
            // The 0.001 s margin absorbs float drift in t. For "wait 0.1", t runs 0, 0.02 … 0.08,
            // giving 5 frames. Without the margin the sum after five steps can land just under 0.1
            // and add a sixth frame. A wait of 0 or less runs no frame.
            for (float t = 0f; t < seconds - 0.001f; t += FrameSeconds)
            {
                // The clock moves and the disabled controls clear before Tick, so the mod sees
                // this frame's time.
                Game.NextFrame(FrameSeconds);
                _main.RaiseTick();
                Report(Function.Log.ToList(), false);
            }
        }

        /// <summary>
        /// Prints the new notifications, the screen when it differs from the last frame's (each line
        /// of text with its colour, so the selected menu row shows), and the other natives called; in
        /// a frame, only those not called in the frame before, so what the mod checks every frame is
        /// shown once.
        /// </summary>
        private static void Report(List<NativeCall> calls, bool keyPress)
        {
            // Clearing here means the next report sees only calls made after this one. The caller
            // passes a copy taken before the clear.
            Function.Log.Clear();
            var output = new List<string>();
            for (; _notificationsShown < Notification.Shown.Count; _notificationsShown++)
                output.Add("  notification: " + Notification.Shown[_notificationsShown].Replace("\n", " / "));

            var screen = new List<string>();
            string colour = "";
            foreach (NativeCall call in calls)
            {
                // Each text line takes the colour of the last SET_TEXT_COLOUR before it. For
                // example, arguments 255, 0, 0 give #FF0000.
                if (call.Hash == Hash.SET_TEXT_COLOUR)
                    colour = string.Format("#{0:X2}{1:X2}{2:X2}", call.Arguments[0], call.Arguments[1], call.Arguments[2]);
                else if (call.Hash == Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME)
                    screen.Add(string.Format("    | {0,-56} {1}", call.Arguments[0], colour));
            }
            // Only frame reports compare and store the screen, so a key press never resets what
            // counts as the last screen.
            if (!keyPress && !screen.SequenceEqual(_lastScreen))
            {
                output.Add(screen.Count == 0 ? "  screen: (nothing drawn)" : "  screen:");
                output.AddRange(screen);
                _lastScreen = screen;
            }

            List<string> natives = calls.Where(c => !DrawingNatives.Any(c.Name.StartsWith)).Select(c => "    " + c).ToList();
            // Except compares the printed text, so a call repeated every frame with the same
            // arguments prints once, and prints again only when an argument changes. Except also
            // drops duplicates within one frame.
            List<string> fresh = keyPress ? natives : natives.Except(_lastNatives).ToList();
            if (!keyPress) _lastNatives = natives;
            if (fresh.Count > 0)
            {
                output.Add("  natives:");
                output.AddRange(fresh);
            }

            // A frame with nothing new prints nothing, not even its timestamp.
            if (output.Count == 0) return;
            // Game time in seconds to two decimals: a GameTime of 1500 prints [1.50s].
            Console.WriteLine(FormattableString.Invariant($"[{Game.GameTime / 1000.0:0.00}s]"));
            output.ForEach(Console.WriteLine);
        }

        /// <summary>
        /// The player on foot at the origin; each target within 20 m at its own bearing, so that each
        /// can be aimed at alone; a few peds on foot nearby.
        /// </summary>
        private static void LayOutWorld()
        {
            Ped player = World.CreatePed(new Model("player_zero"), Vector3.Zero);
            Game.Player.Character = player;
            GameplayCamera.Position = CameraPosition;
            // Starts facing bearing 330, which none of the named targets uses.
            GameplayCamera.Direction = At(1f, 330f);

            Named["car"] = Driven(World.CreateVehicle(new Model("comet2"), At(12f, 0f)), VehicleClass.Sports, 12f);
            Named["traffic"] = Driven(World.CreateVehicle(new Model("sultan"), At(16f, 50f)), VehicleClass.Sedans, 8f);
            Named["light"] = World.CreateProp(new Model("prop_traffic_01a"), At(14f, 90f), false, false);
            // The police car is stopped and its driver is marked as a cop.
            Vehicle police = Driven(World.CreateVehicle(new Model(VehicleHash.Police), At(13f, 140f)), VehicleClass.Emergency, 0f);
            police.Driver.PedType = PedType.Cop;
            Named["police"] = police;
            Named["train"] = Driven(World.CreateVehicle(new Model("freight"), At(17f, 190f)), VehicleClass.Sedans, 10f);
            Named["atm"] = World.CreateProp(new Model("prop_atm_01"), At(8f, 240f), false, false);
            Named["power"] = World.CreateProp(new Model("prop_elecbox_01a"), At(10f, 300f), false, false);
            Named["ped1"] = World.CreatePed(new Model("a_m_y_business_01"), At(3f, 20f));
            Named["ped2"] = World.CreatePed(new Model("a_f_y_tourist_01"), At(4f, 160f));
            Named["ped3"] = World.CreatePed(new Model("a_m_m_skater_01"), At(5f, 270f));

            Console.WriteLine("World (the player on foot at " + player.Position + "):");
            foreach (var pair in Named)
                Console.WriteLine(string.Format("  {0,-8} {1,-18} {2}", pair.Key, pair.Value.Model, pair.Value.Position));
        }

        private static Vehicle Driven(Vehicle vehicle, VehicleClass type, float speed)
        {
            vehicle.ClassType = type;
            vehicle.Speed = speed;
            vehicle.IsEngineRunning = true;
            // The plate comes from the handle padded to three digits: handle 2 gives LS002.
            vehicle.Mods.LicensePlate = "LS" + vehicle.Handle.ToString("000");
            vehicle.CreatePedOnSeat(VehicleSeat.Driver, new Model("a_m_y_business_01"));
            return vehicle;
        }

        /// <summary>A point on the ground at that distance and bearing (degrees from +X) from the origin.</summary>
        private static Vector3 At(float distance, float bearing)
        {
            // Bearings turn from +X toward +Y. At(12, 0) is (12, 0, 0), and At(14, 90) is about
            // (0, 14, 0).
            double radians = bearing * Math.PI / 180.0;
            return new Vector3((float)Math.Cos(radians) * distance, (float)Math.Sin(radians) * distance, 0f);
        }
    }
}
