// Stand-in for the script host's models, entities, blips and tasks, over the simulated world of
// ScriptDomain. A helicopter whose driver has a heli mission flies it there frame by frame.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public readonly struct Model
    {
        private sealed record Info(string Name, string Kind, Vector3 Min, Vector3 Max, int Liveries = 0, bool Turret = false);

        /// <summary>
        /// The models of the simulated world: kind, bounding box, liveries and whether a
        /// searchlight turret with a "turret_1base" bone is fitted.
        /// </summary>
        private static readonly Dictionary<int, Info> catalogue = new Info[]
        {
            new Info("frogger", "heli", new Vector3(-1.6f, -6.7f, -1.7f), new Vector3(1.6f, 6.5f, 2.1f), 2),
            new Info("polmav", "heli", new Vector3(-1.6f, -7.2f, -1.8f), new Vector3(1.6f, 6.3f, 2.2f), 1, true),
            new Info("maverick", "heli", new Vector3(-1.6f, -7.2f, -1.8f), new Vector3(1.6f, 6.3f, 2.2f)),
            new Info("sultan", "car", new Vector3(-1f, -2.3f, -0.6f), new Vector3(1f, 2.3f, 0.8f)),
            new Info("police", "police", new Vector3(-1f, -2.6f, -0.7f), new Vector3(1f, 2.6f, 0.9f)),
            new Info("luxor", "plane", new Vector3(-10f, -11f, -1.5f), new Vector3(10f, 11f, 3.5f)),
            new Info("dinghy", "boat", new Vector3(-1.4f, -3.3f, -1f), new Vector3(1.4f, 3.3f, 1.1f)),
            new Info("s_m_m_pilot_01", "ped", new Vector3(-0.4f, -0.3f, -1f), new Vector3(0.4f, 0.3f, 0.9f)),
            new Info("s_m_m_gentransport", "ped", new Vector3(-0.4f, -0.3f, -1f), new Vector3(0.4f, 0.3f, 0.9f)),
            new Info("a_m_y_business_02", "ped", new Vector3(-0.4f, -0.3f, -1f), new Vector3(0.4f, 0.3f, 0.9f)),
            new Info("a_f_y_business_02", "ped", new Vector3(-0.4f, -0.3f, -1f), new Vector3(0.4f, 0.3f, 0.8f)),
            new Info("player_zero", "ped", new Vector3(-0.4f, -0.3f, -1f), new Vector3(0.4f, 0.3f, 0.9f)),
            new Info("player_one", "ped", new Vector3(-0.4f, -0.3f, -1f), new Vector3(0.4f, 0.3f, 0.9f)),
            new Info("player_two", "ped", new Vector3(-0.4f, -0.3f, -1f), new Vector3(0.4f, 0.3f, 0.9f)),
        }.ToDictionary(info => Joaat(info.Name));

        public Model(string name)
        {
            Hash = Joaat(name ?? "");
        }

        public int Hash { get; }

        private Info Entry => catalogue.GetValueOrDefault(Hash);

        /// <summary>
        /// True only for the catalogue's models here, whereas the game checks its own model files.
        /// </summary>
        public bool IsInCdImage => Entry != null;

        public bool IsHelicopter => Entry?.Kind == "heli";

        public bool IsPed => Entry?.Kind == "ped";

        internal string Kind => Entry?.Kind;

        internal bool HasTurret => Entry?.Turret == true;

        internal int LiveryCount => Entry?.Liveries ?? 0;

        /// <summary>
        /// The bounding box: rear bottom left, front top right.
        /// </summary>
        public (Vector3, Vector3) Dimensions => Entry == null ? default : (Entry.Min, Entry.Max);

        /// <summary>
        /// Empty here; the game's call releases its hold on the loaded model.
        /// </summary>
        public void MarkAsNoLongerNeeded()
        {
        }

        public static implicit operator Model(string name) => new Model(name);

        public static explicit operator PedHash(Model model) => (PedHash)model.Hash;

        public override string ToString() => Entry?.Name ?? Hash.ToString();

        /// <summary>
        /// The game's model hash: Jenkins one-at-a-time of the lower-case name.
        /// </summary>
        private static int Joaat(string name)
        {
            uint hash = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return unchecked((int)hash);
        }
    }

    public abstract class PoolObject
    {
        internal bool deleted;

        protected PoolObject()
        {
            Handle = ++ScriptDomain.nextHandle;
            ScriptDomain.objects.Add(this);
        }

        public int Handle { get; }

        public virtual bool Exists() => !deleted;

        public void Delete()
        {
            if (Exists())
            {
                deleted = true;
                ScriptDomain.Write(this + " deleted");
            }
        }
    }

    public abstract class Entity : PoolObject
    {
        internal Vector3 position;
        internal float heading;
        internal bool dead;
        internal bool hidden;
        private bool persistent;

        protected Entity(Model model)
        {
            Model = model;
        }

        public Model Model { get; }

        public virtual Vector3 Position
        {
            get => position;
            set => position = value;
        }

        public virtual float Heading => heading;

        public bool IsAlive => Exists() && !dead;

        /// <summary>
        /// Kept by a script; the game clears a vehicle that is not, far from the player.
        /// </summary>
        public bool IsPersistent
        {
            get => persistent;
            set
            {
                if (persistent != value)
                {
                    persistent = value;
                    ScriptDomain.Write(this + (value ? " kept by the script" : " released to the game"));
                }
            }
        }

        /// <summary>
        /// Hidden from every line of sight.
        /// </summary>
        public bool IsOccluded => hidden;

        public EntityBoneCollection Bones => new EntityBoneCollection(this);

        public void SetIsPersistentNoClearTask(bool value) => IsPersistent = value;

        public bool IsInRange(Vector3 point, float range) => Position.DistanceTo(point) < range;

        /// <summary>
        /// No geometry is tested here: sight is clear whenever this entity is alive and the target
        /// exists and is not hidden, unlike the game's ray test.
        /// </summary>
        public bool HasClearLineOfSightTo(Entity target) => IsAlive && target.Exists() && !target.hidden;

        /// <summary>
        /// The flags are ignored and cover is not considered.
        /// </summary>
        public bool HasClearLineOfSightToAdjustForCover(Entity target, IntersectFlags flags) => HasClearLineOfSightTo(target);

        /// <summary>
        /// A world position as an offset from this entity.
        /// </summary>
        public Vector3 GetPositionOffset(Vector3 worldPosition) => worldPosition - Position;

        public Blip AddBlip() => new Blip(this);

        public override string ToString() => GetType().Name.ToLowerInvariant() + "#" + Handle + " (" + Model + ")";
    }

    public sealed class EntityBoneCollection
    {
        private readonly Entity owner;

        internal EntityBoneCollection(Entity owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only the searchlight turret's base is modelled, 1.2 m below and 2.5 m ahead of the middle.
        /// </summary>
        public bool Contains(string name) => owner.Model.HasTurret && name == "turret_1base";

        /// <summary>
        /// Any name gives the turret base's offset, and the offset is not turned with the vehicle's
        /// heading.
        /// </summary>
        public EntityBone this[string name] => new EntityBone(owner, new Vector3(0f, 2.5f, -1.2f));
    }

    public sealed class EntityBone
    {
        private readonly Entity owner;
        private readonly Vector3 offset;

        internal EntityBone(Entity owner, Vector3 offset)
        {
            this.owner = owner;
            this.offset = offset;
        }

        /// <summary>
        /// The world position of an offset from this bone.
        /// </summary>
        public Vector3 GetOffsetPosition(Vector3 offsetFromBone) => owner.Position + offset + offsetFromBone;
    }

    public sealed class Ped : Entity
    {
        internal Vehicle vehicle;
        internal HeliMission mission;
        internal Queue<HeliMission> sequence = new Queue<HeliMission>();

        internal Ped(Model model) : base(model)
        {
        }

        public override Vector3 Position
        {
            get => vehicle != null ? vehicle.Position : position;
            set
            {
                if (vehicle != null)
                    vehicle.position = value;
                else
                    position = value;
            }
        }

        public override float Heading => vehicle != null ? vehicle.Heading : heading;

        public float Speed { get; internal set; }

        /// <summary>
        /// Here injured means only dead or gone, whereas in the game a ped counts as injured once
        /// its health falls below the injured threshold.
        /// </summary>
        public bool IsInjured => !IsAlive;

        public Vehicle CurrentVehicle => vehicle;

        public bool IsInHeli => vehicle?.Model.Kind == "heli";

        public bool IsInPlane => vehicle?.Model.Kind == "plane";

        public bool IsInBoat => vehicle?.Model.Kind == "boat";

        public bool IsInPoliceVehicle => vehicle?.Model.Kind == "police";

        public float SeeingRange { get; set; }

        public bool BlockPermanentEvents { get; set; }

        public bool KeepTaskWhenMarkedAsNoLongerNeeded { get; set; }

        public PedStyle Style { get; } = new PedStyle();

        public TaskInvoker Task => new TaskInvoker(this, null);

        public bool IsInVehicle() => vehicle != null && vehicle.Exists();

        /// <summary>
        /// Same as IsInVehicle here; the game's check is false while the ped is still getting in or
        /// out.
        /// </summary>
        public bool IsSittingInVehicle() => IsInVehicle();
    }

    public sealed class PedStyle
    {
        /// <summary>
        /// The component type is ignored here, and the returned component, SetVariation,
        /// RandomizeOutfit and RandomizeProps change nothing, unlike the game, where they change
        /// the ped's clothes and props.
        /// </summary>
        public PedComponent this[PedComponentType type] => new PedComponent();

        public void RandomizeOutfit()
        {
        }

        public void RandomizeProps()
        {
        }
    }

    public sealed class PedComponent
    {
        public void SetVariation(int drawableId, int textureId)
        {
        }
    }

    public sealed class Vehicle : Entity
    {
        internal readonly Dictionary<VehicleSeat, Ped> seats = new Dictionary<VehicleSeat, Ped>();

        internal Vehicle(Model model) : base(model)
        {
            Mods = new VehicleModCollection(this);
        }

        public Ped Driver => seats.GetValueOrDefault(VehicleSeat.Driver);

        public VehicleModCollection Mods { get; }

        public VehicleLandingGearState LandingGearState { get; set; }

        public bool IsEngineRunning { get; set; }

        public float HeliBladesSpeed { get; set; }

        public bool IsWanted { get; set; }

        /// <summary>
        /// The fire flag is ignored; only the vehicle being alive counts.
        /// </summary>
        public bool IsDriveable(bool checkFire) => IsAlive;

        public Ped CreatePedOnSeat(VehicleSeat seat, Model model)
        {
            var ped = new Ped(model) { vehicle = this };
            seats[seat] = ped;
            ScriptDomain.Write(ped + " created in " + this + " seat " + seat);
            return ped;
        }

        /// <summary>
        /// One frame of the driver's heli mission: toward the target until within the reached
        /// distance, or away from it when fleeing, at the target's height plus the minimum height.
        /// A reached task hands over to the next task of the driver's sequence.
        /// </summary>
        internal void Fly()
        {
            Ped pilot = Driver;
            HeliMission task = pilot?.mission;
            if (!Model.IsHelicopter || !IsAlive || task == null || !pilot.IsAlive)
            {
                return;
            }
            Vector3 target = task.TargetPed?.Position ?? task.Target;
            Vector3 flat = new Vector3(target.X - position.X, target.Y - position.Y, 0f);
            float distance = flat.Length();
            float step = task.Speed * ScriptDomain.FrameTime;
            float reached = System.Math.Max(task.Radius, 0f);
            Vector3 move = Vector3.Zero;
            if (task.Type == VehicleMissionType.Flee)
            {
                move = flat.Normalized * -step;
            }
            else if (distance > reached + 0.01f)
            {
                move = flat.Normalized * System.Math.Min(step, distance - reached);
            }
            else if (pilot.sequence.Count > 0)
            {
                pilot.mission = pilot.sequence.Dequeue();
                ScriptDomain.Write(pilot + " next task: " + pilot.mission);
            }
            else if (task.Heading >= 0f)
            {
                heading = task.Heading;
            }
            // The height jumps to the target's height plus the minimum height within one frame,
            // where the game's helicopter climbs and descends over time.
            position = new Vector3(position.X + move.X, position.Y + move.Y, target.Z + task.MinHeight);
            if (move.Length() > 0f)
            {
                heading = move.ToHeading();
            }
        }
    }

    public sealed class VehicleModCollection
    {
        private readonly Vehicle owner;
        private int livery = -1;

        internal VehicleModCollection(Vehicle owner)
        {
            this.owner = owner;
        }

        public int LiveryCount => owner.Model.LiveryCount;

        public int Livery
        {
            get => livery;
            set
            {
                livery = value;
                ScriptDomain.Write(owner + " livery " + value);
            }
        }
    }

    public sealed class Blip : PoolObject
    {
        internal readonly Entity entity;

        internal Blip(Entity entity)
        {
            this.entity = entity;
            ScriptDomain.Write(this + " added on " + entity);
        }

        public BlipSprite Sprite { get; set; }

        public BlipColor Color { get; set; }

        public string Name { get; set; }

        public float Scale { get; set; }

        public BlipDisplayType DisplayType { get; set; }

        /// <summary>
        /// A blip goes with its entity.
        /// </summary>
        public override bool Exists() => base.Exists() && entity.Exists();

        public override string ToString() => "blip#" + Handle;
    }

    internal sealed record HeliMission(VehicleMissionType Type, Ped TargetPed, Vector3 Target, float Speed, float Radius, int MinHeight, float Heading)
    {
        public override string ToString() => $"heli {Type} to {TargetPed?.ToString() ?? Target.ToString()} speed {Speed} reached {Radius} min height {MinHeight}" +
            (Heading >= 0f ? $" facing {Heading:0}" : "");
    }

    public sealed class TaskInvoker
    {
        private readonly Ped ped;
        private readonly List<HeliMission> sequence;

        internal TaskInvoker(Ped ped, List<HeliMission> sequence)
        {
            this.ped = ped;
            this.sequence = sequence;
        }

        /// <summary>
        /// The heli argument and the flight height are ignored; only the minimum height sets how
        /// high Fly holds the helicopter.
        /// </summary>
        public void StartHeliMission(Vehicle heli, Ped target, VehicleMissionType missionType, float cruiseSpeed, float targetReachedDist, int flightHeight, int minHeight, float heliOrientation = -1f) =>
            Start(new HeliMission(missionType, target, Vector3.Zero, cruiseSpeed, targetReachedDist, minHeight, heliOrientation));

        public void StartHeliMission(Vehicle heli, Vector3 target, VehicleMissionType missionType, float cruiseSpeed, float targetReachedDist, int flightHeight, int minHeight, float heliOrientation = -1f) =>
            Start(new HeliMission(missionType, null, target, cruiseSpeed, targetReachedDist, minHeight, heliOrientation));

        /// <summary>
        /// The ped's tasks become the sequence's, run in turn.
        /// </summary>
        public void PerformSequence(TaskSequence taskSequence)
        {
            var tasks = new Queue<HeliMission>(taskSequence.tasks);
            ped.mission = tasks.Dequeue();
            ped.sequence = tasks;
            ScriptDomain.Write(ped + " task sequence: " + string.Join("; then ", taskSequence.tasks));
        }

        private void Start(HeliMission mission)
        {
            if (sequence != null)
            {
                sequence.Add(mission);
                return;
            }
            ped.mission = mission;
            ped.sequence.Clear();
            ScriptDomain.Write(ped + " task: " + mission);
        }
    }

    public sealed class TaskSequence : IDisposable
    {
        internal readonly List<HeliMission> tasks = new List<HeliMission>();

        public TaskSequence()
        {
            AddTask = new TaskInvoker(null, tasks);
        }

        public TaskInvoker AddTask { get; }

        /// <summary>
        /// Empty here, unlike the game, where Close ends the sequence's task list and Dispose
        /// clears the sequence.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
