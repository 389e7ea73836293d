// Stand-in for ScriptHookVDotNet's native calls. The natives whose value the script reads, or
// whose effect it reads back, act on the stand-in world; every other hash is only remembered.
using System;
using System.Linq;
using GTA.Math;

namespace GTA.Native
{
    public class InputArgument
    {
        internal readonly object Value;

        internal InputArgument(object value)
        {
            Value = value;
        }

        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(uint value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(double value) => new InputArgument((float)value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Entity value) => new InputArgument(value);
        public static implicit operator InputArgument(Player value) => new InputArgument(value);
        public static implicit operator InputArgument(WeaponHash value) => new InputArgument((uint)value);
    }

    public sealed class OutputArgument : InputArgument
    {
        internal object Result;

        public OutputArgument() : base(null)
        {
        }

        public T GetResult<T>() => (T)Result;
    }

    public static class Function
    {
        public static void Call(Hash hash, params InputArgument[] arguments) => Invoke(hash, arguments);

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object result = Invoke(hash, arguments);
            return result == null ? default : result is T value ? value : (T)Convert.ChangeType(result, typeof(T));
        }

        static object Invoke(Hash hash, InputArgument[] a)
        {
            switch (hash)
            {
                case Hash.GET_RANDOM_FLOAT_IN_RANGE:
                    return F(a[0]) + (float)Host.Random.NextDouble() * (F(a[1]) - F(a[0]));
                case Hash.GET_RANDOM_INT_IN_RANGE:
                    return Host.Random.Next(I(a[0]), I(a[1]));
                case Hash.IS_POINT_ON_ROAD:
                    return Host.IsOnRoad(new Vector3(F(a[0]), F(a[1]), F(a[2])));
                // Gives the flat ground height whatever the coordinates and always reports
                // success, where the game looks up the real ground below the point.
                case Hash.GET_GROUND_Z_FOR_3D_COORD:
                    ((OutputArgument)a[3]).Result = Host.GroundZ;
                    return true;
                // True at once here, so a dictionary never waits to load and line of sight is
                // never blocked.
                case Hash.HAS_ANIM_DICT_LOADED:
                case Hash.HAS_ANIM_SET_LOADED:
                case Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY:
                    return true;
                case Hash.IS_CAM_INTERPOLATING:
                    return false;
                case Hash.GET_IS_TASK_ACTIVE:
                    // No task runs on here: entering a vehicle (task 160) seats the ped at once.
                    return false;
                // Ignores its arguments and starts the camera at the origin.
                case Hash.CREATE_CAM:
                    return Host.CreateCamera(Vector3.Zero);
                case Hash.SET_CAM_ACTIVE:
                    if (B(a[1])) Host.ActiveCamera = I(a[0]);
                    else if (Host.ActiveCamera == I(a[0])) Host.ActiveCamera = 0;
                    return null;
                case Hash.RENDER_SCRIPT_CAMS:
                    if (!B(a[0])) Host.SetRenderingCamera(0);
                    else if (Host.Cameras.ContainsKey(Host.ActiveCamera)) Host.SetRenderingCamera(Host.ActiveCamera);
                    return null;
                case Hash.SET_TIME_SCALE:
                    Host.SetTimeScale(F(a[0]));
                    return null;
                case Hash.PLAY_SOUND_FRONTEND:
                    Host.Print("frontend sound: " + a[1].Value + " (" + a[2].Value + ")");
                    return null;
                case Hash.ADD_EXPLOSION:
                    Host.Print("explosion at " + new Vector3(F(a[0]), F(a[1]), F(a[2])));
                    return null;
                // A fixed 4 for every ped and slot, where the game's count depends on the model.
                case Hash.GET_NUMBER_OF_PED_DRAWABLE_VARIATIONS:
                case Hash.GET_NUMBER_OF_PED_PROP_DRAWABLE_VARIATIONS:
                    return 4;
                case Hash.GET_PED_BONE_COORDS:
                    return P(a[0]).BonePosition + new Vector3(F(a[2]), F(a[3]), F(a[4]));
                case Hash.SET_ENTITY_VISIBLE:
                    E(a[0]).visible = B(a[1]);
                    return null;
                case Hash.SET_PED_ARMOUR:
                    P(a[0]).Armor = I(a[1]);
                    return null;
                case Hash.APPLY_DAMAGE_TO_PED:
                    P(a[0]).Damage(null, I(a[1]));
                    return null;
                case Hash.HAS_PED_GOT_WEAPON:
                    return P(a[0]).Weapons.HasWeapon(W(a[1]));
                case Hash.GIVE_WEAPON_TO_PED:
                    P(a[0]).Weapons.Give(W(a[1]), I(a[2]), B(a[4]), true);
                    return null;
                case Hash.SET_CURRENT_PED_WEAPON:
                    P(a[0]).Weapons.Select(W(a[1]));
                    return null;
                case Hash.SET_PED_AMMO:
                    Weapon weapon = P(a[0]).Weapons[W(a[1])];
                    if (weapon != null) weapon.Ammo = System.Math.Min(I(a[2]), weapon.MaxAmmo);
                    return null;
                case Hash.CLEAR_PED_TASKS:
                    P(a[0]).ClearTasks();
                    return null;
                case Hash.TASK_LEAVE_VEHICLE:
                    P(a[0]).Task.LeaveVehicle();
                    return null;
                case Hash.TASK_HELI_MISSION:
                    // With no target vehicle or ped, the mission flies to its coordinates.
                    if (I(a[2]) == 0 && I(a[3]) == 0)
                    {
                        Vehicle heli = (Vehicle)E(a[1]);
                        heli.Position = new Vector3(F(a[4]), F(a[5]), System.Math.Max(F(a[6]), Host.GroundZ));
                        heli.Speed = F(a[8]);
                    }
                    P(a[0]).SetTask("TASK_HELI_MISSION " + I(a[7]) + " to " + new Vector3(F(a[4]), F(a[5]), F(a[6])));
                    return null;
                case Hash.TASK_VEHICLE_SHOOT_AT_PED:
                    P(a[0]).SetTask("TASK_VEHICLE_SHOOT_AT_PED " + P(a[1]) + " with " + P(a[0]).Weapons.Current.Hash, P(a[1]), shoot: true);
                    return null;
                case Hash.TASK_THROW_PROJECTILE:
                    P(a[0]).SetTask("TASK_THROW_PROJECTILE " + P(a[0]).Weapons.Current.Hash + " at " + new Vector3(F(a[1]), F(a[2]), F(a[3])));
                    return null;
                case Hash.TASK_PLAY_ANIM:
                    P(a[0]).SetTask("TASK_PLAY_ANIM " + a[1].Value + "/" + a[2].Value);
                    return null;
                case Hash.TASK_AIM_GUN_AT_ENTITY:
                case Hash.TASK_HANDS_UP:
                case Hash.TASK_SWAP_WEAPON:
                case Hash.TASK_VEHICLE_MISSION:
                    P(a[0]).SetTask(hash.ToString());
                    return null;
            }
            // Any other hash only stores its arguments and returns null, so Call<T> gives
            // default(T), unlike ScriptHookVDotNet, which runs the native in the game.
            Host.Natives[hash] = a.Select(argument => argument?.Value).ToArray();
            return null;
        }

        static float F(InputArgument argument) => Convert.ToSingle(argument.Value);

        static bool B(InputArgument argument) => Convert.ToBoolean(argument.Value);

        static int I(InputArgument argument)
        {
            switch (argument.Value)
            {
                case Entity entity: return entity.Handle;
                case Player player: return player.Handle;
                case uint value: return unchecked((int)value);
                case float value: return (int)value;
                default: return Convert.ToInt32(argument.Value);
            }
        }

        static WeaponHash W(InputArgument argument) => unchecked((WeaponHash)(uint)I(argument));

        static Entity E(InputArgument argument) => argument.Value as Entity ?? Host.Find(I(argument));

        static Ped P(InputArgument argument) => (Ped)E(argument);
    }
}
