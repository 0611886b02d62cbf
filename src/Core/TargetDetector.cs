/*
 * Finds the vehicle or prop the camera is aimed at and wraps it in a Target carrying its name,
 * security tier, owner and network labels. FindBestTarget gathers vehicles and props within the
 * configured radius and drops those outside half the configured field of view. It classifies the
 * rest by model hash or vehicle class and returns the candidate with the lowest
 * distance-plus-angle score. Model names are hashed once on first use and shared with
 * GetNearbyTrafficLightProps. Props of unlisted models are never candidates, while every vehicle
 * in view yields a Target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using ModConfig = LSNetwork.Config.ModConfig;

namespace LSNetwork.Core
{
    public sealed class Target
    {
        public Entity Entity { get; }
        public TargetType Type { get; }
        public string DisplayName { get; }
        public SecurityLevel Security { get; }
        public string Owner { get; }
        public string Network { get; }

        /// <summary>
        /// Added to the entity position so the beam and panel aim at a point other than the entity
        /// origin, such as 3.2 units up for traffic signals.
        /// </summary>
        private readonly Vector3 _aimOffset;

        public Target(Entity entity, TargetType type, string displayName, SecurityLevel security,
                      string owner = "UNKNOWN", string network = "ONLINE", Vector3 aimOffset = default)
        {
            Entity = entity;
            Type = type;
            DisplayName = displayName;
            Security = security;
            Owner = owner;
            Network = network;
            _aimOffset = aimOffset;
        }

        /// <summary>
        /// Position dereferences Entity, so callers check IsAlive first, as ScannerSystem does
        /// through CurrentTarget.
        /// </summary>
        public bool IsAlive => Entity != null && Entity.Exists();
        public Vector3 Position => Entity.Position + _aimOffset;

        /// <summary>
        /// Any level other than Low or Medium reads as "HIGH".
        /// </summary>
        public string SecurityLabel => Security switch
        {
            SecurityLevel.Low    => "LOW",
            SecurityLevel.Medium => "MEDIUM",
            _                    => "HIGH",
        };
    }

    /// <summary>
    /// Scans for interesting vehicles/props around the player's gameplay camera and
    /// picks the best candidate based on distance + aim alignment.
    /// </summary>
    public static class TargetDetector
    {
        /// <summary>
        /// These names only take effect once EnsureHashesCached turns them into model hashes. A
        /// name that matches no model simply never matches an entity.
        /// </summary>
        private static readonly string[] AtmModels =
        {
            "prop_fleeca_atm", "prop_atm_01", "prop_atm_02", "prop_atm_03",
        };

        private static readonly string[] TrafficLightModels =
        {
            "prop_traffic_01a", "prop_traffic_01b", "prop_traffic_01d",
            "prop_traffic_02a", "prop_traffic_02b",
            "prop_traffic_03a", "prop_traffic_03b",
            "prop_traffic_04a",
            "prop_trafficlightsa", "prop_trafficlightsb",
            "prop_trafficlight_01",
        };

        private static readonly string[] PowerGridModels =
        {
            "prop_elecbox_01a", "prop_elecbox_01b", "prop_elecbox_02a", "prop_elecbox_02b",
            "prop_elecbox_03a", "prop_elecbox_04a", "prop_elecbox_05a", "prop_elecbox_06a",
            "prop_elecbox_07a", "prop_elecbox_08", "prop_elecbox_08b", "prop_elecbox_09",
            "prop_elecbox_10", "prop_elecbox_10_cr", "prop_elecbox_11", "prop_elecbox_12",
            "prop_elecbox_13", "prop_elecbox_14", "prop_elecbox_15", "prop_elecbox_15_cr",
            "prop_elecbox_16", "prop_elecbox_17", "prop_elecbox_17_cr", "prop_elecbox_18",
            "prop_elecbox_19", "prop_elecbox_20", "prop_elecbox_21", "prop_elecbox_22",
            "prop_elecbox_23", "prop_elecbox_24", "prop_elecbox_24b", "prop_elecbox_25",
            "prop_generator_01a", "prop_generator_02a", "prop_generator_03a",
            "prop_generator_03b", "prop_generator_04",
        };

        /// <summary>
        /// Checked against vehicles, not props, and ahead of the class checks in ClassifyVehicle.
        /// </summary>
        private static readonly string[] TrainModels =
        {
            "freight", "freightcar", "freightcar2", "freightgrain",
            "freightcont1", "freightcont2", "freighttrailer",
            "metrotrain", "tram",
            "cablecar", "cablecar2",
        };

        /// <summary>
        /// These stay null until the first EnsureHashesCached call. Every lookup below needs them
        /// filled first.
        /// </summary>
        private static int[] _atmHashes;
        private static int[] _trafficHashes;
        private static int[] _powerHashes;
        private static int[] _trainHashes;

        private static void EnsureHashesCached()
        {
            // All four arrays are assigned together, so checking one is enough to know the cache
            // is filled.
            if (_atmHashes != null) return;
            _atmHashes     = AtmModels.Select(n => new Model(n).Hash).ToArray();
            _trafficHashes = TrafficLightModels.Select(n => new Model(n).Hash).ToArray();
            _powerHashes   = PowerGridModels.Select(n => new Model(n).Hash).ToArray();
            _trainHashes   = TrainModels.Select(n => new Model(n).Hash).ToArray();
        }

        /// <summary>Returns the best target in the camera's field of view, or null.</summary>
        public static Target FindBestTarget(Vector3 camPos, Vector3 camDir)
        {
            EnsureHashesCached();
            var cfg = ModConfig.Instance;
            var candidates = new List<(Target target, float score)>();

            foreach (var v in World.GetNearbyVehicles(camPos, cfg.ScanRadius))
            {
                // The player's own vehicle is excluded. On foot, CurrentVehicle is null and no
                // vehicle is skipped.
                if (!v.Exists() || v == Game.Player.Character.CurrentVehicle) continue;
                // Scoring runs before classifying so that entities out of view never reach the
                // native calls made by GetVehicleLabel.
                if (!TryScore(camPos, camDir, v.Position, cfg.ScanFieldOfView, out float score)) continue;

                var target = ClassifyVehicle(v);
                if (target != null) candidates.Add((target, score));
            }

            foreach (var p in World.GetNearbyProps(camPos, cfg.ScanRadius))
            {
                if (!p.Exists()) continue;
                if (!TryScore(camPos, camDir, p.Position, cfg.ScanFieldOfView, out float score)) continue;

                var target = ClassifyProp(p);
                if (target != null) candidates.Add((target, score));

                // This fires for each in-view prop of an unlisted model on every call.
                if (cfg.ShowDebugTargetInfo && target == null)
                {
                    // Handy for spotting unknown prop models. Toggle in the ini.
                    GTA.UI.Notification.Show($"~y~[LSNET DEBUG]~w~ unclassified prop hash: {p.Model.Hash}");
                }
            }

            if (candidates.Count == 0) return null;
            // OrderBy is stable, so on a tied score the vehicle wins because vehicles are added
            // first. For example, a car at 10 m and 4° scores 10.2, while an ATM at 9 m and 12°
            // scores 9.6, so the ATM wins.
            return candidates.OrderBy(c => c.score).First().target;
        }

        private static bool TryScore(Vector3 camPos, Vector3 camDir, Vector3 targetPos, float fovDegrees, out float score)
        {
            Vector3 toTarget = targetPos - camPos;
            float distance = toTarget.Length();
            // A target at the camera position counts as in view with the best possible score of 0.
            if (distance < 0.01f) { score = 0f; return true; }

            Vector3 toTargetDir = toTarget / distance;
            float dot = Vector3.Dot(camDir.Normalized, toTargetDir);
            // Clamped because float rounding can push the dot product slightly past ±1, which
            // would make Acos return NaN.
            dot = Math.Max(-1f, Math.Min(1f, dot));
            float angleDeg = (float)(Math.Acos(dot) * 180.0 / Math.PI);

            // The field of view is the full cone width. With 28°, targets up to 14° off the aim
            // line pass.
            if (angleDeg > fovDegrees * 0.5f) { score = 0f; return false; }

            // Lower is better: favor closer AND more centered targets.
            score = distance + angleDeg * 0.05f;
            return true;
        }

        private static Target ClassifyVehicle(Vehicle v)
        {
            int modelHash = v.Model.Hash;

            // Train models are matched by hash first, so they get the Train type even if their
            // class would otherwise apply.
            if (_trainHashes.Contains(modelHash))
                return new Target(v, TargetType.Train, GetVehicleLabel(v), SecurityLevel.Medium, "LS TRANSIT AUTHORITY");

            // Any Emergency-class vehicle becomes a PoliceVehicle with High security.
            if (v.ClassType == VehicleClass.Emergency)
                return new Target(v, TargetType.PoliceVehicle, GetVehicleLabel(v), SecurityLevel.High, "LSPD");

            // Super and Sports vehicles get Medium security, and every other class gets Low.
            var security = v.ClassType == VehicleClass.Super || v.ClassType == VehicleClass.Sports
                ? SecurityLevel.Medium
                : SecurityLevel.Low;

            return new Target(v, TargetType.Vehicle, GetVehicleLabel(v), security, "PRIVATE CITIZEN");
        }

        private static Target ClassifyProp(Prop p)
        {
            int modelHash = p.Model.Hash;

            // The lists are checked in order, so a hash in more than one list takes the first
            // match.
            if (_atmHashes.Contains(modelHash))
                return new Target(p, TargetType.Atm, "FLEECA ATM", SecurityLevel.High, "FLEECA BANK");

            if (_trafficHashes.Contains(modelHash))
                return new Target(p, TargetType.TrafficLight, "TRAFFIC SIGNAL", SecurityLevel.Low,
                                  "LSDOT", "ONLINE", aimOffset: new Vector3(0f, 0f, 3.2f));

            if (_powerHashes.Contains(modelHash))
                return new Target(p, TargetType.PowerGrid, "POWER JUNCTION", SecurityLevel.High,
                                  "L.S. POWER & UTILITIES");

            return null;
        }

        private static string GetVehicleLabel(Vehicle v)
        {
            try
            {
                // This first gets the model's text label key, then looks up that key's localized
                // text.
                string labelKey = Function.Call<string>(Hash.GET_DISPLAY_NAME_FROM_VEHICLE_MODEL, v.Model.Hash);
                string label = Function.Call<string>(Hash.GET_FILENAME_FOR_AUDIO_CONVERSATION, labelKey);
                // A blank result or the literal "NULL" means the label lookup failed, so the raw
                // key is used in upper case, or a generic name when the key is blank too.
                if (string.IsNullOrWhiteSpace(label) || label == "NULL")
                    return string.IsNullOrWhiteSpace(labelKey) ? "UNKNOWN VEHICLE" : labelKey.ToUpperInvariant();
                return label.ToUpperInvariant();
            }
            catch
            {
                // Any exception from the natives falls back to the same generic name.
                return "UNKNOWN VEHICLE";
            }
        }

        /// <summary>
        /// Unlike FindBestTarget, this applies no field-of-view filter and returns every existing
        /// traffic signal prop within the radius.
        /// </summary>
        public static Prop[] GetNearbyTrafficLightProps(Vector3 pos, float radius)
        {
            // This must run before reading _trafficHashes, since this method can be called before
            // any scan has filled the cache.
            EnsureHashesCached();
            var list = new List<Prop>();
            foreach (var p in World.GetNearbyProps(pos, radius))
            {
                if (p.Exists() && _trafficHashes.Contains(p.Model.Hash)) list.Add(p);
            }
            return list.ToArray();
        }
    }
}
