// Stand-in for ScriptHookVDotNet's Ped, its weapons, bones and style: plain state. A ped sits in
// at most one seat and moves with his vehicle; his task is remembered and printed when it changes.
using System.Collections.Generic;
using GTA.Math;

namespace GTA
{
    public sealed class Ped : Entity
    {
        internal Vehicle vehicle;
        internal VehicleSeat seat;
        internal string task = "none";
        internal Ped taskTarget;
        internal bool fighting, shooting, parachuteOpening;
        internal ParachuteState parachute;
        internal int stunnedUntil = int.MinValue;

        internal Ped(Model model, Vector3 position, float heading) : base(model, position, heading, 200)
        {
            Task = new TaskInvoker(this);
        }

        public TaskInvoker Task { get; }
        public WeaponCollection Weapons { get; } = new WeaponCollection();
        public PedBoneCollection Bones => new PedBoneCollection(this);
        public Style Style { get; } = new Style();
        public RelationshipGroup RelationshipGroup { get; set; }
        public int Armor { get; set; }
        public int Accuracy { get; set; }
        public bool CanRagdoll { get; set; } = true;
        public bool CanWrithe { get; set; } = true;
        public bool BlockPermanentEvents { get; set; }
        public bool AlwaysKeepTask { get; set; }
        public bool CanBeTargetted { get; set; } = true;
        public FiringPattern FiringPattern { get; set; }

        public override Vector3 Position
        {
            get => vehicle != null ? vehicle.Position : position;
            set => MoveTo(value);
        }

        public override float Heading
        {
            get => vehicle != null ? vehicle.Heading : heading;
            set => heading = value;
        }

        public override bool IsInAir => vehicle == null && base.IsInAir;
        public bool IsPlayer => this == Host.PlayerPed;
        public Vehicle CurrentVehicle => vehicle;
        public VehicleSeat SeatIndex => vehicle != null ? seat : (VehicleSeat)(-3);
        public bool IsOnFoot => vehicle == null;
        public bool IsInCombat => fighting;
        public bool IsShooting => shooting;
        /// <summary>
        /// Always false in this stub, whereas the game reports whether the ped really is in cover.
        /// </summary>
        public bool IsInCover => false;
        public bool IsRagdoll => Host.GameTime < stunnedUntil;
        public bool IsBeingStunned => Host.GameTime < stunnedUntil;
        /// <summary>
        /// These four read fixed values in this stub: false, false, false and -1. Getting up,
        /// entering, exiting or jumping out never shows as under way, unlike in the game.
        /// </summary>
        public bool IsGettingUp => false;
        public bool IsEnteringVehicle => false;
        public bool IsExitingVehicle => false;
        public bool IsJumpingOutOfVehicle => false;
        public int TaskSequenceProgress => -1;
        public ParachuteState ParachuteState => parachute;
        public bool IsInParachuteFreeFall => IsInAir && parachute != ParachuteState.Deploying && parachute != ParachuteState.Gliding;

        public bool IsInVehicle() => vehicle != null;
        public bool IsInVehicle(Vehicle vehicle) => vehicle != null && this.vehicle == vehicle;
        public bool IsInCombatAgainst(Ped target) => fighting && taskTarget == target;

        /// <summary>
        /// Empty in this stub, so the flag is ignored; the game sets the ped's config flag.
        /// </summary>
        public void SetConfigFlag(int flag, bool value)
        {
        }

        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat) => Seat(vehicle, seat);

        /// <summary>The parachute opens on the next frame, as the game plays the deploy.</summary>
        public void OpenParachute()
        {
            if (IsInParachuteFreeFall) parachuteOpening = true;
        }

        internal override void Damage(Entity attacker, int amount)
        {
            if (IsPlayer && Host.Player.IsInvincible) return;
            base.Damage(attacker, amount);
        }

        public override void Delete()
        {
            Unseat();
            base.Delete();
        }

        /// <summary>Puts the ped at a point, out of any seat; on the ground his parachute is packed away.</summary>
        internal void MoveTo(Vector3 point)
        {
            if (vehicle != null) Unseat();
            position = point;
            if (!IsInAir) parachute = 0;
        }

        internal void Seat(Vehicle target, VehicleSeat targetSeat)
        {
            if (vehicle == target && seat == targetSeat) return;
            if (vehicle != null && vehicle != target) Unseat();
            else vehicle?.seats.Remove(seat);
            target.GetPedOnSeat(targetSeat)?.Unseat();
            vehicle = target;
            seat = targetSeat;
            target.seats[targetSeat] = this;
            Host.Print(this + " seated in " + target + " (" + targetSeat + ")");
        }

        /// <summary>Takes the ped out of his seat and sets him beside the vehicle, in the air if it is.</summary>
        internal void Unseat()
        {
            if (vehicle == null) return;
            Vehicle left = vehicle;
            bool leftSide = seat == VehicleSeat.Driver || seat == VehicleSeat.LeftRear;
            left.seats.Remove(seat);
            vehicle = null;
            heading = left.Heading;
            position = left.Position + left.RightVector * (leftSide ? -2f : 2f);
            Host.Print(this + " left " + left);
        }

        internal void SetTask(string description, Ped target = null, bool fight = false, bool shoot = false)
        {
            if (description != task) Host.Print(this + " task: " + description);
            task = description;
            taskTarget = target;
            fighting = fight;
            shooting = shoot;
        }

        internal void ClearTasks()
        {
            SetTask("none");
            if (vehicle != null) vehicle.Speed = 0f;
        }

        /// <summary>A bone's position: the head stands 0.7 m above the ped's position.</summary>
        internal Vector3 BonePosition => Position + new Vector3(0f, 0f, 0.7f);
    }

    public struct RelationshipGroup
    {
    }

    public sealed class Style
    {
        /// <summary>
        /// Does nothing in this stub; in the game the ped's clothes go back to their default
        /// components.
        /// </summary>
        public void SetDefaultClothes()
        {
        }
    }

    public sealed class PedBoneCollection
    {
        readonly Ped ped;

        internal PedBoneCollection(Ped ped)
        {
            this.ped = ped;
        }

        /// <summary>
        /// Every bone gives the same point 0.7 m above the ped here, unlike the game, where each
        /// bone has its own position.
        /// </summary>
        public PedBone this[Bone bone] => new PedBone(ped.BonePosition);
    }

    public sealed class PedBone
    {
        internal PedBone(Vector3 position)
        {
            Position = position;
        }

        public Vector3 Position { get; }
    }

    public sealed class Weapon
    {
        internal Weapon(WeaponHash hash)
        {
            Hash = hash;
        }

        public WeaponHash Hash { get; }
        public int Ammo { get; set; }
        /// <summary>
        /// Fixed at 9999 for every weapon here; the game gives each weapon type its own maximum.
        /// </summary>
        public int MaxAmmo => 9999;
    }

    /// <summary>A ped's weapons: he always has his fists, and Current is Unarmed when he holds nothing.</summary>
    public sealed class WeaponCollection
    {
        readonly Dictionary<WeaponHash, Weapon> owned = new Dictionary<WeaponHash, Weapon> { [WeaponHash.Unarmed] = new Weapon(WeaponHash.Unarmed) };
        WeaponHash current = WeaponHash.Unarmed;

        public Weapon Current => owned[current];

        public Weapon this[WeaponHash hash] => owned.TryGetValue(hash, out Weapon weapon) ? weapon : null;

        public bool HasWeapon(WeaponHash hash) => owned.ContainsKey(hash);

        public Weapon Give(WeaponHash hash, int ammoCount, bool equipNow, bool isAmmoLoaded)
        {
            if (!owned.TryGetValue(hash, out Weapon weapon)) owned[hash] = weapon = new Weapon(hash);
            weapon.Ammo = System.Math.Min(weapon.Ammo + ammoCount, weapon.MaxAmmo);
            if (equipNow) current = hash;
            return weapon;
        }

        public bool Select(WeaponHash hash)
        {
            if (!HasWeapon(hash)) return false;
            current = hash;
            return true;
        }
    }
}
