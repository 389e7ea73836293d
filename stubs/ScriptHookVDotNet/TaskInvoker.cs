// Stand-in for ScriptHookVDotNet's TaskInvoker. A task that says where the ped ends up takes
// effect at once; every other task is only remembered as the ped's task.
using GTA.Math;

namespace GTA
{
    public sealed class TaskInvoker
    {
        readonly Ped ped;

        internal TaskInvoker(Ped ped)
        {
            this.ped = ped;
        }

        static Vector3 OnOrAboveGround(Vector3 point) => new Vector3(point.X, point.Y, System.Math.Max(point.Z, Host.GroundZ));

        void MoveTo(string task, Vector3 point)
        {
            ped.MoveTo(OnOrAboveGround(point));
            ped.SetTask(task + " " + point);
        }

        /// <summary>A driving task puts the vehicle, with whoever sits in it, at the point, at the task's speed.</summary>
        static void Drive(Vehicle vehicle, Vector3 point, float speed)
        {
            vehicle.Position = OnOrAboveGround(point);
            vehicle.Speed = speed;
        }

        public void ClearAll() => ped.ClearTasks();

        public void ClearAllImmediately() => ped.ClearTasks();

        public void FightAgainst(Ped target) => ped.SetTask("FightAgainst " + target, target, fight: true);

        public void ShootAt(Ped target, int duration, FiringPattern pattern) =>
            ped.SetTask("ShootAt " + target + " with " + ped.Weapons.Current.Hash, target, shoot: true);

        public void AimAt(Vector3 target, int duration) => ped.SetTask("AimAt " + target);

        public void AimAt(Entity target, int duration) => ped.SetTask("AimAt " + target);

        public void FleeFrom(Ped target) => ped.SetTask("FleeFrom " + target, target);

        public void ReactAndFlee(Ped target) => ped.SetTask("ReactAndFlee " + target, target);

        public void StandStill(int duration) => ped.SetTask("StandStill");

        public void PlayAnimation(string animDict, string animName, float speed, int duration, AnimationFlags flags) =>
            ped.SetTask("PlayAnimation " + animDict + "/" + animName);

        public void RunTo(Vector3 position, bool ignorePaths) => MoveTo("RunTo", position);

        public void GoTo(Vector3 position) => MoveTo("GoTo", position);

        /// <summary>A negative timeout means no time limit; no blend ratio means the default walk.</summary>
        public void FollowNavMeshTo(Vector3 position, float? moveBlendRatio, int timeout, float distanceToSlide) => MoveTo("FollowNavMeshTo", position);

        public void ParachuteTo(Vector3 position) => MoveTo("ParachuteTo", position);

        /// <summary>The offset is in the entity's own frame: X to its right, Y ahead, Z up.</summary>
        public void FollowToOffsetFromEntity(Entity target, Vector3 offset, float movementSpeed, int timeout, float distanceToFollow, bool persistFollowing) =>
            MoveTo("FollowToOffsetFromEntity " + target, target.Position + target.RightVector * offset.X + target.ForwardVector * offset.Y + target.UpVector * offset.Z);

        public void EnterVehicle(Vehicle vehicle, VehicleSeat seat, int timeout, float speed)
        {
            ped.Seat(vehicle, seat);
            ped.SetTask("EnterVehicle " + vehicle);
        }

        public void WarpIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            ped.Seat(vehicle, seat);
            ped.SetTask("WarpIntoVehicle " + vehicle);
        }

        public void LeaveVehicle()
        {
            ped.Unseat();
            ped.SetTask("LeaveVehicle");
        }

        /// <summary>He lands on the ground below the helicopter, out of it.</summary>
        public void RappelFromHelicopter()
        {
            Vector3 below = ped.Position;
            ped.MoveTo(new Vector3(below.X, below.Y, Host.GroundZ));
            ped.SetTask("RappelFromHelicopter");
        }

        public void DriveTo(Vehicle vehicle, Vector3 target, float speed, VehicleDrivingFlags drivingFlags, float radius)
        {
            Drive(vehicle, target, speed);
            ped.SetTask("DriveTo " + target);
        }

        /// <summary>His vehicle ends up 10 m behind the target's position.</summary>
        public void VehicleChase(Ped target)
        {
            if (ped.vehicle != null) Drive(ped.vehicle, target.Position - target.ForwardVector * 10f, ped.vehicle.Speed);
            ped.SetTask("VehicleChase " + target, target);
        }

        public void ChaseWithHelicopter(Ped target, Vector3 offset)
        {
            if (ped.vehicle != null) Drive(ped.vehicle, target.Position + offset, ped.vehicle.Speed);
            ped.SetTask("ChaseWithHelicopter " + target, target);
        }

        public void StartHeliMission(Vehicle heli, Ped target, VehicleMissionType missionType, float cruiseSpeed, float radius, int orbitCount,
            int safeHeight, int destination, float presetHeight, HeliMissionFlags missionFlags) =>
            ped.SetTask("StartHeliMission " + missionType + " " + target, target);
    }
}
