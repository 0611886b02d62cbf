/*
 * Builds the hack menu for power-grid targets, with every item acting around the target position
 * captured when the menu is built. Blackout and Restore switch artificial lights through
 * SetLights. That native takes no position, so its effect is not tied to the target. Overload
 * chains an explosion, a particle effect, bystander tasks and AlarmSoundTracker, then reports how
 * many peds it tasked. Alarm Network and Camera Network each loop over nearby entities and report
 * a count.
 */
using System.Drawing;
using GTA;
using GTA.Math;
using GTA.Native;
using LSNetwork.Core;
using LSNetwork.UI;

namespace LSNetwork.Systems
{
    public sealed class UtilitySystem : IHackableSystem
    {
        public TargetType HandlesType { get { return TargetType.PowerGrid; } }
        public string MenuTitle { get { return "UTILITIES SYSTEM"; } }

        public CustomMenu BuildMenu(Target target, HackSession session)
        {
            CustomMenu menu = new CustomMenu { Title = MenuTitle };
            Vector3 pos = target.Position;

            menu.Items.Add(new MenuItem("Blackout District", delegate
            {
                // Passing true switches artificial lights off. Restore Power below passes false.
                SetLights(true);
                session.Notify("~r~District-wide blackout~w~ triggered.");
            }, null));

            menu.Items.Add(new MenuItem("Restore Power", delegate
            {
                SetLights(false);
                session.Notify("Power ~g~restored~w~.");
            }, null));

            menu.Items.Add(new MenuItem("Overload", delegate
            {
                // 1) Small explosion at the local junction box.
                Function.Call(Hash.ADD_EXPLOSION, pos.X, pos.Y, pos.Z,
                    11, 0.1f, true, false, 0.2f);

                // 2) Electrical fire effect at the transformer so the blast is visual.
                if (PtfxHelper.RequestAndWait("core", 1000))
                {
                    Function.Call(Hash.USE_PARTICLE_FX_ASSET, "core");
                    Function.Call(Hash.START_PARTICLE_FX_NON_LOOPED_AT_COORD, "ent_dst_elec_fire_sp",
                        pos.X, pos.Y, pos.Z + 0.9f, 0f, 0f, 0f, 1.5f, false, false, false);
                }

                // 3) Send nearby drivers wandering and pedestrians fleeing.
                int scattered = 0;
                // Only peds within 40 of the junction box are considered.
                Ped[] peds = World.GetNearbyPeds(pos, 40f);
                foreach (Ped p in peds)
                {
                    // The player, dead peds and peds that no longer exist are neither tasked nor
                    // counted.
                    if (!p.Exists() || p.IsPlayer || p.IsDead) continue;
                    if (p.IsInVehicle())
                    {
                        // Only the driver of each vehicle is tasked. Passengers are skipped and do
                        // not add to the count.
                        if (p.CurrentVehicle != null && p.CurrentVehicle.Driver == p)
                        {
                            Function.Call(Hash.TASK_VEHICLE_DRIVE_WANDER, p, p.CurrentVehicle,
                                25f, 1074528293);
                            scattered++;
                        }
                    }
                    else
                    {
                        // On-foot peds flee the blast point out to 80, with -1 passed for the time
                        // argument.
                        Function.Call(Hash.TASK_SMART_FLEE_POINT, p, pos.X, pos.Y, pos.Z,
                            80f, -1, false, false);
                        scattered++;
                    }
                }

                AlarmSoundTracker.Play(pos);
                session.Notify(string.Format("~r~OVERLOAD~w~ - junction box blown, {0} bystanders scattered, alarm tripped.",
                    scattered));
            }, null));

            menu.Items.Add(new MenuItem("Alarm Network", delegate
            {
                // Counts every existing vehicle within 60 whose alarm was started.
                int count = 0;
                Vehicle[] vehicles = World.GetNearbyVehicles(pos, 60f);
                foreach (Vehicle v in vehicles)
                {
                    if (!v.Exists()) continue;
                    Function.Call(Hash.SET_VEHICLE_ALARM, v, true);
                    Function.Call(Hash.START_VEHICLE_ALARM, v);
                    count++;
                }
                session.Notify(string.Format("Alarm network triggered on ~r~{0}~w~ nearby vehicles.", count));
            }, null));

            menu.Items.Add(new MenuItem("Camera Network", delegate
            {
                int hits = 0;
                Ped[] peds = World.GetNearbyPeds(pos, 50f);
                foreach (Ped p in peds)
                {
                    // Once six peds are marked the loop keeps running but adds no more blips, so
                    // one selection marks at most six peds.
                    if (!p.Exists() || p.IsPlayer || hits >= 6) continue;
                    Blip blip = p.AddBlip();
                    blip.Sprite = BlipSprite.Friend;
                    blip.Color = (BlipColor)51;
                    blip.Scale = 0.6f;
                    hits++;
                }
                session.Notify(string.Format("Camera network accessed - ~o~{0}~w~ signatures nearby.", hits));
            }, null));

            menu.Items.Add(new MenuItem("< Back", session.ReturnToScan, null));
            return menu;
        }

        /// <summary>
        /// forceOff true turns artificial lights off and false turns them back on, as the Blackout
        /// and Restore items use it.
        /// </summary>
        private static void SetLights(bool forceOff)
        {
            Function.Call(Hash.SET_ARTIFICIAL_LIGHTS_STATE, forceOff);
        }
    }
}
