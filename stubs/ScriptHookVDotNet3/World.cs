// Stand-in for the game's script host (GTA.World of ScriptHookVDotNet API v3), not the real one.
// One list holds every live entity; this world has streets everywhere.
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public static class World
    {
        private static readonly List<Entity> Entities = new List<Entity>();

        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading = 0f) => Add(new Vehicle(model, position));
        public static Ped CreatePed(Model model, Vector3 position, float heading = 0f) => Add(new Ped(model, position));
        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround) => Add(new Prop(model, position));

        public static Vehicle[] GetNearbyVehicles(Vector3 position, float radius) => Nearby<Vehicle>(position, radius);
        public static Prop[] GetNearbyProps(Vector3 position, float radius) => Nearby<Prop>(position, radius);
        public static Ped[] GetNearbyPeds(Vector3 position, float radius) => Nearby<Ped>(position, radius);

        /// <summary>Every point is on a street here, so the point itself is the answer.</summary>
        public static Vector3 GetNextPositionOnStreet(Vector3 position, bool unoccupied = false) => position;

        /// <summary>For the host: deletes every entity, leaving an empty world.</summary>
        public static void Clear()
        {
            foreach (Entity entity in Entities.ToList()) entity.Delete();
        }

        internal static void Remove(Entity entity)
        {
            Entities.Remove(entity);
        }

        private static T Add<T>(T entity) where T : Entity
        {
            Entities.Add(entity);
            return entity;
        }

        private static T[] Nearby<T>(Vector3 position, float radius) where T : Entity =>
            Entities.OfType<T>().Where(e => e.Position.DistanceTo(position) <= radius).ToArray();
    }
}
