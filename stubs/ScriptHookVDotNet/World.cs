// Stand-in for ScriptHookVDotNet's World, blips, cameras and scaleforms. The ground is flat at
// height 30 and the roads are the lines x = 100k and y = 100k.
using System.Linq;
using GTA.Math;

namespace GTA
{
    public static class World
    {
        public static Camera RenderingCamera
        {
            get => Host.RenderingCamera == 0 ? null : new Camera(Host.RenderingCamera);
            set => Host.SetRenderingCamera(value?.Handle ?? 0);
        }

        public static Prop[] GetAllProps() => Host.Entities.OfType<Prop>().ToArray();

        public static Vehicle[] GetAllVehicles() => Host.Entities.OfType<Vehicle>().ToArray();

        public static Blip[] GetAllBlips() => Host.Blips.ToArray();

        public static Vehicle[] GetNearbyVehicles(Vector3 position, float radius) =>
            Host.Entities.OfType<Vehicle>().Where(v => v.Position.DistanceTo(position) <= radius).ToArray();

        public static Ped[] GetNearbyPeds(Ped ped, float radius) =>
            Host.Entities.OfType<Ped>().Where(p => p != ped && p.Position.DistanceTo(ped.Position) <= radius).ToArray();

        /// <summary>Thrown projectiles are not kept in this world, so none is ever found.</summary>
        public static Entity GetClosestThrownProjectile(Vector3 position, float radius) => null;

        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading) => new Vehicle(model, position, heading);

        public static Ped CreatePed(Model model, Vector3 position, float heading) => new Ped(model, position, heading);

        /// <summary>
        /// The position is ignored in this stub, and the blip has no entity; the game places the
        /// blip at the given position.
        /// </summary>
        public static Blip CreateBlip(Vector3 position) => new Blip(null);

        /// <summary>
        /// Rotation and field of view are ignored here; only the position is kept.
        /// </summary>
        public static Camera CreateCamera(Vector3 position, Vector3 rotation, float fov) => new Camera(Host.CreateCamera(position));

        public static float GetGroundHeight(Vector3 position) => Host.GroundZ;

        public static Vector3 GetNextPositionOnStreet(Vector3 position) => Host.NearRoad(position, 0f);

        public static Vector3 GetNextPositionOnSidewalk(Vector3 position) => Host.NearRoad(position, 7f);

        /// <summary>Only the ground is hit, where the segment goes below height 30.</summary>
        public static RaycastResult Raycast(Vector3 source, Vector3 target, IntersectFlags options, Entity ignoreEntity = null)
        {
            if (source.Z >= Host.GroundZ && target.Z >= Host.GroundZ) return default;
            float along = source.Z < Host.GroundZ ? 0f : (source.Z - Host.GroundZ) / (source.Z - target.Z);
            return new RaycastResult(Vector3.Lerp(source, target, along));
        }
    }

    public struct RaycastResult
    {
        internal RaycastResult(Vector3 hitPosition)
        {
            DidHit = true;
            HitPosition = hitPosition;
        }

        public bool DidHit { get; }
        public Vector3 HitPosition { get; }
        /// <summary>Only the ground is ever hit.</summary>
        public Entity HitEntity => null;
    }

    public sealed class Blip
    {
        internal readonly Entity entity;
        string name = "";
        bool deleted;

        internal Blip(Entity entity)
        {
            Handle = Host.NewHandle();
            this.entity = entity;
            Host.NewBlip(this);
        }

        public int Handle { get; }
        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public string Name
        {
            get => name;
            set
            {
                name = value;
                Host.AnnounceBlip(this);
            }
        }

        public float Scale { get; set; } = 1f;

        public bool Exists() => !deleted;

        public void Delete()
        {
            if (deleted) return;
            deleted = true;
            Host.Blips.Remove(this);
            Host.Print("blip " + Handle + " deleted");
        }
    }

    public sealed class Camera
    {
        public Camera(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }

        CameraState State => Host.Cameras.TryGetValue(Handle, out CameraState state) ? state : new CameraState();

        public Vector3 Position
        {
            get => State.Position;
            set => State.Position = value;
        }

        public bool Exists() => Host.Cameras.ContainsKey(Handle);

        /// <summary>
        /// Empty in this stub, so the camera keeps its aim, whereas the game turns it toward the
        /// target.
        /// </summary>
        public void PointAt(Vector3 target)
        {
        }

        public void Delete()
        {
            if (!Host.Cameras.Remove(Handle)) return;
            Host.Print("camera " + Handle + " deleted");
            if (Host.RenderingCamera == Handle) Host.SetRenderingCamera(0);
        }
    }

    public static class ScriptCameraDirector
    {
        public static void StopRendering(bool ease) => Host.SetRenderingCamera(0);
    }

    public sealed class Scaleform : System.IDisposable
    {
        readonly string name;

        public Scaleform(string scaleformID)
        {
            name = scaleformID;
        }

        public void CallFunction(string function, params object[] arguments) =>
            Host.Print("scaleform " + name + " " + function + "(" + string.Join(", ", arguments) + ")");

        /// <summary>
        /// Draws nothing in this stub; only the printed function calls record what the scaleform
        /// was told.
        /// </summary>
        public void Render2D()
        {
        }

        public void Dispose()
        {
        }
    }
}
