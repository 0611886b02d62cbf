// Stand-in for the game's script host (GTA entities of ScriptHookVDotNet API v3), not the real one.
// A plain in-memory world: entities keep what was set on them; there is no physics, AI or rendering.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public enum VehicleClass
    {
        Sedans,
        Sports,
        Super,
        Motorcycles,
        Cycles,
        Boats,
        Emergency,
    }

    public enum VehicleSeat
    {
        Driver,
        Passenger,
    }

    public enum VehicleLockStatus
    {
        Unlocked,
        Locked,
    }

    public enum PedType
    {
        Civilian,
        Cop,
    }

    public enum Bone
    {
        SkelRightFinger20,
    }

    public enum BlipSprite
    {
        Standard,
        PoliceCar,
        Friend,
    }

    public enum BlipColor
    {
        Blue,
        Yellow,
    }

    public sealed class Blip
    {
        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public bool IsFlashing { get; set; }
        public string Name { get; set; }
        public float Scale { get; set; } = 1f;
    }

    public abstract class Entity
    {
        private static int _lastHandle;
        private Vector3 _position;
        private bool _deleted;

        internal Entity(Model model, Vector3 position)
        {
            Handle = ++_lastHandle;
            Model = model;
            _position = position;
        }

        public int Handle { get; }
        public Model Model { get; }
        public bool IsPersistent { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsPositionFrozen { get; set; }
        public bool IsInvincible { get; set; }
        /// <summary>The ped bone this entity is attached to, or null.</summary>
        public PedBone AttachedBone { get; private set; }
        public List<Blip> Blips { get; } = new List<Blip>();
        public Blip AttachedBlip => Blips.Count > 0 ? Blips[0] : null;
        public float Heading { get; set; }

        /// <summary>An attached entity stands at its bone.</summary>
        public virtual Vector3 Position
        {
            get => AttachedBone != null ? AttachedBone.Position : _position;
            set => _position = value;
        }

        public bool Exists() => !_deleted;

        public virtual void Delete()
        {
            _deleted = true;
            World.Remove(this);
        }

        public void MarkAsNoLongerNeeded()
        {
            IsPersistent = false;
        }

        /// <summary>
        /// The offset and rotation are ignored. The attached entity stands exactly where the bone
        /// is, and every bone here stands at its ped's position. In the game the entity is placed
        /// at the given offset and rotation from that bone's own position.
        /// </summary>
        public void AttachTo(PedBone bone, Vector3 offset, Vector3 rotation)
        {
            AttachedBone = bone;
        }

        public void Detach()
        {
            AttachedBone = null;
        }

        public bool IsAttached() => AttachedBone != null;

        public Blip AddBlip()
        {
            var blip = new Blip();
            Blips.Add(blip);
            return blip;
        }

        public override string ToString() => GetType().Name + "#" + Handle;
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model, Vector3 position) : base(model, position)
        {
        }
    }

    public sealed class Ped : Entity
    {
        /// <summary>Animations started on this ped, as "dictionary/clip".</summary>
        internal readonly HashSet<string> Anims = new HashSet<string>();

        internal Ped(Model model, Vector3 position) : base(model, position)
        {
            Task = new TaskInvoker(this);
            Bones = new PedBoneCollection(this);
        }

        public Vehicle CurrentVehicle { get; internal set; }
        public bool IsPlayer => Game.Player.Character == this;
        public bool IsDead { get; set; }
        public bool IsHuman { get; set; } = true;
        public PedType PedType { get; set; }
        public bool AlwaysKeepTask { get; set; }
        public bool BlockPermanentEvents { get; set; }
        public TaskInvoker Task { get; }
        public PedBoneCollection Bones { get; }

        /// <summary>A seated ped stands where its vehicle is.</summary>
        public override Vector3 Position
        {
            get => CurrentVehicle != null ? CurrentVehicle.Position : base.Position;
            set => base.Position = value;
        }

        public bool IsInVehicle() => CurrentVehicle != null;

        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            vehicle.Seat(this, seat);
        }

        public override void Delete()
        {
            CurrentVehicle?.Unseat(this);
            base.Delete();
        }
    }

    public sealed class TaskInvoker
    {
        private readonly Ped _ped;

        internal TaskInvoker(Ped ped) { _ped = ped; }

        public void ClearAllImmediately()
        {
            _ped.Anims.Clear();
        }
    }

    public sealed class PedBone
    {
        internal PedBone(Ped owner, Bone bone) { Owner = owner; Bone = bone; }

        public Ped Owner { get; }
        public Bone Bone { get; }
        public bool IsValid => Owner.Exists();
        public Vector3 Position => Owner.Position;
    }

    public sealed class PedBoneCollection
    {
        private readonly Ped _owner;

        internal PedBoneCollection(Ped owner) { _owner = owner; }

        public PedBone this[Bone bone] => new PedBone(_owner, bone);
    }

    public sealed class Vehicle : Entity
    {
        private readonly Dictionary<VehicleSeat, Ped> _seats = new Dictionary<VehicleSeat, Ped>();

        internal Vehicle(Model model, Vector3 position) : base(model, position)
        {
            Doors = new VehicleDoorCollection();
            Wheels = new VehicleWheelCollection();
        }

        public Ped Driver => _seats.TryGetValue(VehicleSeat.Driver, out Ped ped) ? ped : null;
        public float Speed { get; set; }
        public bool IsEngineRunning { get; set; }
        public float EngineHealth { get; set; } = 1000f;
        public VehicleLockStatus LockStatus { get; set; }
        public bool IsSirenActive { get; set; }
        public VehicleClass ClassType { get; set; }
        public VehicleDoorCollection Doors { get; }
        public VehicleWheelCollection Wheels { get; }
        public VehicleModCollection Mods { get; } = new VehicleModCollection();

        public Ped CreatePedOnSeat(VehicleSeat seat, Model model)
        {
            Ped ped = World.CreatePed(model, Position);
            Seat(ped, seat);
            return ped;
        }

        /// <summary>
        /// Only sets engine health to -4000 and switches the engine off. Nothing explodes, unlike
        /// the game, which blows the vehicle up.
        /// </summary>
        public void Explode()
        {
            EngineHealth = -4000f;
            IsEngineRunning = false;
        }

        /// <summary>
        /// Restores engine health only. Doors broken by Break and wheels burst by Burst stay that
        /// way, unlike the game, which repairs the vehicle as a whole.
        /// </summary>
        public void Repair()
        {
            EngineHealth = 1000f;
        }

        internal void Seat(Ped ped, VehicleSeat seat)
        {
            ped.CurrentVehicle?.Unseat(ped);
            if (_seats.TryGetValue(seat, out Ped sitting)) Unseat(sitting);
            _seats[seat] = ped;
            ped.CurrentVehicle = this;
        }

        internal void Unseat(Ped ped)
        {
            foreach (VehicleSeat seat in _seats.Where(s => s.Value == ped).Select(s => s.Key).ToList())
                _seats.Remove(seat);
            ped.CurrentVehicle = null;
        }

        public override void Delete()
        {
            foreach (Ped ped in _seats.Values.ToList()) Unseat(ped);
            base.Delete();
        }
    }

    public sealed class VehicleDoor
    {
        public bool IsOpen { get; private set; }
        public bool IsBroken { get; private set; }

        public void Open(bool loose, bool instantly)
        {
            if (!IsBroken) IsOpen = true;
        }

        public void Close(bool instantly)
        {
            IsOpen = false;
        }

        public void Break(bool stayInTheWorld)
        {
            IsBroken = true;
            IsOpen = false;
        }
    }

    /// <summary>Four doors on every vehicle.</summary>
    public sealed class VehicleDoorCollection : IEnumerable<VehicleDoor>
    {
        private readonly VehicleDoor[] _doors = Enumerable.Range(0, 4).Select(i => new VehicleDoor()).ToArray();

        public VehicleDoor[] ToArray() => (VehicleDoor[])_doors.Clone();
        public IEnumerator<VehicleDoor> GetEnumerator() => ((IEnumerable<VehicleDoor>)_doors).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class VehicleWheel
    {
        public bool IsBursted { get; private set; }

        public void Burst()
        {
            IsBursted = true;
        }

        public void Fix()
        {
            IsBursted = false;
        }
    }

    /// <summary>Four wheels on every vehicle.</summary>
    public sealed class VehicleWheelCollection : IEnumerable<VehicleWheel>
    {
        private readonly VehicleWheel[] _wheels = Enumerable.Range(0, 4).Select(i => new VehicleWheel()).ToArray();

        public IEnumerator<VehicleWheel> GetEnumerator() => ((IEnumerable<VehicleWheel>)_wheels).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class VehicleModCollection
    {
        public string LicensePlate { get; set; }
    }
}
