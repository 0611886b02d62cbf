/*
 * Builds the hack menu for traffic-light targets. Every item captures the target position and the
 * session. OverrideJunction forces one override state on each traffic-light prop that
 * TargetDetector finds within JunctionRadius. ForEachNearbyDriver applies a task to every
 * non-player driver within AffectRadius. The items differ only in which state they set, which
 * driver task they apply and the text they send to session.Notify. All Green and Green Wave have
 * the same effect, and so do All Red and Red Wave.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;
using LSNetwork.Core;
using LSNetwork.UI;

namespace LSNetwork.Systems
{
    public sealed class TrafficSystem : IHackableSystem
    {
        public TargetType HandlesType { get { return TargetType.TrafficLight; } }
        public string MenuTitle { get { return "TRAFFIC SYSTEM"; } }

        /// <summary>
        /// Drivers are searched over a smaller radius than lights, so every affected driver lies
        /// inside the area whose signals changed.
        /// </summary>
        private const float AffectRadius = 40f;
        private const float JunctionRadius = 50f;

        // TRAFFIC_LIGHT_OVERRIDE: Green=0, Red=1, Amber=2, None=3 (normal cycling).
        private const int OverrideGreen = 0;
        private const int OverrideRed = 1;
        private const int OverrideAmber = 2;
        private const int OverrideNone = 3;

        public CustomMenu BuildMenu(Target target, HackSession session)
        {
            CustomMenu menu = new CustomMenu { Title = MenuTitle };
            // The position is read once when the menu is built. Items chosen later still act on
            // that spot.
            Vector3 pos = target.Position;

            // Forces the lights to green and makes the nearby drivers accelerate briefly.
            menu.Items.Add(new MenuItem("All Green", delegate
            {
                OverrideJunction(pos, OverrideGreen);
                ForEachNearbyDriver(pos, delegate(Ped driver) { AccelerateAction(driver); });
                session.Notify("Signals forced ~g~ALL GREEN~w~.");
            }, null));

            menu.Items.Add(new MenuItem("All Red", delegate
            {
                OverrideJunction(pos, OverrideRed);
                ForEachNearbyDriver(pos, delegate(Ped driver) { BrakeAction(driver); });
                session.Notify("Signals forced ~r~ALL RED~w~.");
            }, null));

            // Only the lights change here; no driver is given a task.
            menu.Items.Add(new MenuItem("Blinking Yellow", delegate
            {
                OverrideJunction(pos, OverrideAmber);
                session.Notify("Signals set to ~y~BLINKING YELLOW~w~.");
            }, null));

            menu.Items.Add(new MenuItem("Random Mode", delegate
            {
                // A new Random is created on each selection, so every press gives a fresh mix.
                Random rnd = new Random();
                Prop[] props = TargetDetector.GetNearbyTrafficLightProps(pos, JunctionRadius);
                foreach (Prop p in props)
                {
                    // Next(3) returns 0, 1 or 2, which match OverrideGreen, OverrideRed and
                    // OverrideAmber. It never returns OverrideNone, so no light goes back to
                    // normal cycling.
                    int state = rnd.Next(3); // Green, Red or Amber.
                    Function.Call(Hash.TRAFFIC_LIGHT_OVERRIDE, p, state);
                }
                ForEachNearbyDriver(pos, delegate(Ped driver)
                {
                    // A coin flip for each driver: 0 means accelerate, 1 means brake.
                    if (rnd.Next(2) == 0) AccelerateAction(driver); else BrakeAction(driver);
                });
                session.Notify("Signals set to ~p~RANDOM~w~.");
            }, null));

            menu.Items.Add(new MenuItem("Traffic Chaos", delegate
            {
                OverrideJunction(pos, OverrideGreen);
                ForEachNearbyDriver(pos, delegate(Ped driver)
                {
                    // CurrentVehicle is available because ForEachNearbyDriver only passes peds it
                    // took from a vehicle's Driver slot.
                    Function.Call(Hash.TASK_VEHICLE_DRIVE_WANDER, driver, driver.CurrentVehicle, 25f, 2883621);
                });
                session.Notify("~r~TRAFFIC CHAOS~w~ triggered - collision risk increased.");
            }, null));

            menu.Items.Add(new MenuItem("Green Wave", delegate
            {
                OverrideJunction(pos, OverrideGreen);
                ForEachNearbyDriver(pos, delegate(Ped driver) { AccelerateAction(driver); });
                session.Notify("~g~GREEN WAVE~w~ activated along the corridor.");
            }, null));

            menu.Items.Add(new MenuItem("Red Wave", delegate
            {
                OverrideJunction(pos, OverrideRed);
                ForEachNearbyDriver(pos, delegate(Ped driver) { BrakeAction(driver); });
                session.Notify("~r~RED WAVE~w~ activated along the corridor.");
            }, null));

            // Setting OverrideNone lets the lights cycle normally again. Drivers keep any task
            // they were already given.
            menu.Items.Add(new MenuItem("Restore Normal", delegate
            {
                OverrideJunction(pos, OverrideNone);
                session.Notify("Signal timing ~g~restored~w~.");
            }, null));

            // Returns to the scan view without changing anything.
            menu.Items.Add(new MenuItem("< Back", session.ReturnToScan, null));
            return menu;
        }

        private static void OverrideJunction(Vector3 pos, int state)
        {
            // If no lights are found the loop does nothing, and any driver actions the caller
            // applies afterwards still run.
            Prop[] props = TargetDetector.GetNearbyTrafficLightProps(pos, JunctionRadius);
            foreach (Prop p in props)
            {
                Function.Call(Hash.TRAFFIC_LIGHT_OVERRIDE, p, state);
            }
        }

        private static void AccelerateAction(Ped driver)
        {
            // Temporary action 23 (accelerate) for 3000 ms; AccelerateAction and BrakeAction differ
            // only in this code.
            Function.Call(Hash.TASK_VEHICLE_TEMP_ACTION, driver, driver.CurrentVehicle, 23, 3000);
        }

        private static void BrakeAction(Ped driver)
        {
            // Same 3000 ms temporary action as AccelerateAction, but using action code 1.
            Function.Call(Hash.TASK_VEHICLE_TEMP_ACTION, driver, driver.CurrentVehicle, 1, 3000);
        }

        private static void ForEachNearbyDriver(Vector3 pos, Action<Ped> action)
        {
            Vehicle[] vehicles = World.GetNearbyVehicles(pos, AffectRadius);
            foreach (Vehicle v in vehicles)
            {
                if (!v.Exists()) continue;
                Ped driver = v.Driver;
                // The player is excluded, so the player's own vehicle is never tasked even when it
                // is in range.
                if (driver != null && driver.Exists() && !driver.IsPlayer)
                {
                    action(driver);
                }
            }
        }
    }
}
