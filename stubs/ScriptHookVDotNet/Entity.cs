// Stand-in for ScriptHookVDotNet's entities (Entity, Ped, Vehicle, Prop) and their models: plain
// state with the rules of STANDIN.md. No physics and no AI: a task or a command moves them.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public abstract class Entity
    {
        internal Vector3 position;
        internal float heading;
        internal int health;
        internal bool deleted, released, visible = true;
        internal readonly HashSet<int> damagedBy = new HashSet<int>();

        internal Entity(Model model, Vector3 position, float heading, int health)
        {
            Handle = Host.NewHandle();
            Model = model;
            this.position = position;
            this.heading = heading;
            this.health = MaxHealth = health;
            Host.Entities.Add(this);
            Host.Print(this + " created: " + model + " at " + position);
        }

        public int Handle { get; }
        public Model Model { get; }
        public int MaxHealth { get; set; }
        public Vector3 Velocity { get; set; }
        public bool IsPersistent { get; set; }
        public bool IsPositionFrozen { get; set; }
        public bool IsInvincible { get; set; }
        public bool IsFireProof { get; set; }
        public bool HasGravity { get; set; } = true;

        public virtual Vector3 Position
        {
            get => position;
            set => position = value;
        }

        public virtual float Heading
        {
            get => heading;
            set => heading = value;
        }

        public int Health
        {
            get => health;
            set => health = value;
        }

        public bool IsDead => health <= 0;
        public bool IsAlive => !IsDead;
        /// <summary>
        /// False for every entity but a vehicle in this stub, unlike ScriptHookVDotNet, which asks
        /// the game whether the entity is burning.
        /// </summary>
        public virtual bool IsOnFire => false;

        /// <summary>In the air: more than 2 m above the ground and not seated.</summary>
        public virtual bool IsInAir => Position.Z > Host.GroundZ + 2f;

        /// <summary>
        /// Heading alone sets it here, so pitch is ignored, unlike ScriptHookVDotNet, which takes
        /// it from the entity's full rotation.
        /// </summary>
        public Vector3 ForwardVector
        {
            get
            {
                double radians = Heading * System.Math.PI / 180.0;
                return new Vector3((float)-System.Math.Sin(radians), (float)System.Math.Cos(radians), 0f);
            }
        }

        public Vector3 RightVector
        {
            get
            {
                double radians = Heading * System.Math.PI / 180.0;
                return new Vector3((float)System.Math.Cos(radians), (float)System.Math.Sin(radians), 0f);
            }
        }

        /// <summary>
        /// Always straight up here, whatever the entity's pitch or roll, while ScriptHookVDotNet
        /// takes the up vector from the entity's rotation.
        /// </summary>
        public Vector3 UpVector => new Vector3(0f, 0f, 1f);

        public Blip AttachedBlip => Host.Blips.FirstOrDefault(b => b.entity == this);

        public bool Exists() => !deleted;

        public bool HasBeenDamagedBy(Entity entity) => entity != null && damagedBy.Contains(entity.Handle);

        public Blip AddBlip() => new Blip(this);

        /// <summary>
        /// Does nothing in this stub: position, velocity and heading stay as they were, where
        /// ScriptHookVDotNet has the game push the entity.
        /// </summary>
        public void ApplyForce(Vector3 direction, Vector3 rotation, ForceType forceType)
        {
        }

        public void MarkAsNoLongerNeeded()
        {
            IsPersistent = false;
            released = true;
        }

        public virtual void Delete()
        {
            if (deleted) return;
            AttachedBlip?.Delete();
            deleted = true;
            Host.Entities.Remove(this);
            Host.Print(this + " deleted");
        }

        /// <summary>Damage from the world: health falls, and the attacker is remembered.</summary>
        internal virtual void Damage(Entity attacker, int amount)
        {
            if (deleted || IsDead || IsInvincible) return;
            if (attacker != null) damagedBy.Add(attacker.Handle);
            health -= amount;
            if (IsDead) Host.Print(this + " dies");
        }

        public override string ToString() => GetType().Name.ToLowerInvariant() + " " + Handle;
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model, Vector3 position) : base(model, position, 0f, 1000)
        {
        }
    }

    public sealed class Vehicle : Entity
    {
        internal readonly Dictionary<VehicleSeat, Ped> seats = new Dictionary<VehicleSeat, Ped>();

        internal Vehicle(Model model, Vector3 position, float heading) : base(model, position, heading, 1000)
        {
        }

        public float EngineHealth { get; set; } = 1000f;
        public float BodyHealth { get; set; } = 1000f;
        public float PetrolTankHealth { get; set; } = 1000f;
        public float Speed { get; set; }
        public VehicleLandingGearState LandingGearState { get; set; }
        public VehicleModCollection Mods { get; } = new VehicleModCollection();

        public override bool IsOnFire => EngineHealth < 0f;
        public bool IsDriveable => !IsDead && EngineHealth >= 0f;
        public bool IsConsideredDestroyed => IsDead;
        public VehicleClass ClassType => Model.IsHelicopter ? VehicleClass.Helicopters : 0;
        public string DisplayName => Model.ToString().ToUpperInvariant();
        public Ped Driver => GetPedOnSeat(VehicleSeat.Driver);

        public Ped GetPedOnSeat(VehicleSeat seat) => seats.TryGetValue(seat, out Ped ped) ? ped : null;

        public Ped CreatePedOnSeat(VehicleSeat seat, Model model)
        {
            Ped ped = new Ped(model, Position, Heading);
            ped.Seat(this, seat);
            return ped;
        }

        public void Explode()
        {
            Host.Print("explosion at " + Position);
            EngineHealth = -1f;
            if (!IsDead) Damage(null, health);
        }

        public override void Delete()
        {
            foreach (Ped ped in seats.Values.ToArray()) ped.Unseat();
            base.Delete();
        }

        /// <summary>Damage lowers the engine and body health with the health.</summary>
        internal override void Damage(Entity attacker, int amount)
        {
            if (deleted || IsDead || IsInvincible) return;
            EngineHealth -= amount;
            BodyHealth -= amount;
            base.Damage(attacker, amount);
        }
    }

    public struct Model
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly HashSet<int> helicopters = new HashSet<int>(new[]
        {
            "maverick", "polmav", "buzzard", "buzzard2", "frogger", "annihilator", "cargobob", "valkyrie", "swift", "supervolito", "savage", "havok",
        }.Select(JenkinsHash));

        public Model(int hash)
        {
            Hash = hash;
        }

        public Model(string name) : this(JenkinsHash(name))
        {
            names[Hash] = name;
        }

        public int Hash { get; }
        public bool IsHelicopter => helicopters.Contains(Hash);
        /// <summary>Any model is valid, in the CD image, and loads at once.</summary>
        public bool IsInCdImage => true;
        public bool IsValid => true;
        public bool IsLoaded => true;

        /// <summary>
        /// True at once for any timeout, while ScriptHookVDotNet waits up to the timeout for the
        /// game to load the model and returns false if it has not.
        /// </summary>
        public bool Request(int timeout) => true;

        public void MarkAsNoLongerNeeded()
        {
        }

        public static implicit operator Model(VehicleHash hash) => new Model((int)hash);
        public static implicit operator Model(PedHash hash) => new Model((int)hash);

        public override string ToString()
        {
            if (names.TryGetValue(Hash, out string name)) return name;
            return Enum.IsDefined(typeof(VehicleHash), (uint)Hash) ? ((VehicleHash)(uint)Hash).ToString() : ((uint)Hash).ToString();
        }

        /// <summary>The game's model key: Jenkins' one-at-a-time hash of the lower-case name.</summary>
        static int JenkinsHash(string name)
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
            return (int)hash;
        }
    }

    public sealed class VehicleModCollection
    {
        public VehicleColor PrimaryColor { get; set; }
        public VehicleColor SecondaryColor { get; set; }
        public VehicleColor RimColor { get; set; }
        public VehicleWindowTint WindowTint { get; set; }
        public string LicensePlate { get; set; } = "";

        /// <summary>
        /// Empty here, unlike ScriptHookVDotNet, which has the game install the vehicle's mod kit.
        /// </summary>
        public void InstallModKit()
        {
        }
    }
}
