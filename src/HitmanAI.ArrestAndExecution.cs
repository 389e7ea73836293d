/*
 * Stages an arrest or an execution between the hitman and pedTarget peds, and blocks the script
 * with Wait while each step plays out. Each method first checks that the peds it uses exist and
 * are alive, and returns early if not. HitmanMoveBehindPed, HandsUp and PlayArrestAnimation stage
 * an arrest, and handcuffedByHitman is set once the paired animation ends. ShotgunExecution kills
 * the target instead. AddMarker places a labelled map blip.
 */
using System.Windows.Forms;
using System.Drawing;
using GTA;
using GTA.Math;
using GTA.UI;
using GTA.Native;
using WMPLib;
using System.Runtime.CompilerServices;

public partial class HitmanAI : Script
{
    private void ShotgunExecution()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead || pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[ShotgunExecution] Error: Invalid or dead entities.");
            return;
        }

        Log("[ShotgunExecution] Hitman preparing for execution...");

        // Give hitman a heavy shotgun with max ammo
        WeaponHash executionWeapon = WeaponHash.HeavyShotgun;
        hitman.Weapons.Give(executionWeapon, 9999, true, true);
        Function.Call(Hash.SET_PED_AMMO, hitman, executionWeapon, 9999);
        Function.Call(Hash.SET_PED_WEAPON_TINT_INDEX, hitman, executionWeapon, 2); // Weapon tint index 2

        // Aim at pedTarget's head
        Vector3 headPosition = pedTarget.Bones[Bone.SkelHead].Position;
        hitman.Task.AimAt(headPosition, 3000);
        // The hitman aims for 3 seconds, but firing begins after 1 second.
        Wait(1000); // Give hitman time to aim properly

        // Fire until pedTarget is dead, or the hitman is lost, which ends the execution
        while (pedTarget.Exists() && !pedTarget.IsDead && hitman.Exists() && !hitman.IsDead)
        {
            // A 2-second shoot task is reissued every 500 ms, so it is refreshed before it can run
            // out.
            hitman.Task.ShootAt(pedTarget, 2000, FiringPattern.FullAuto);
            Wait(500);
        }
        // Only the hitman is rechecked here, because the loop already ended with the target dead
        // or gone.
        if (!hitman.Exists() || hitman.IsDead) return;

        Log("[ShotgunExecution] Execution complete.");

        // Ensure pedTarget is dead
        Function.Call(Hash.APPLY_DAMAGE_TO_PED, pedTarget, 1000, true, 1, 1, true);
        Function.Call(Hash.SET_PED_SUFFERS_CRITICAL_HITS, pedTarget, true);
        Function.Call(Hash.EXPLODE_PED_HEAD, pedTarget, executionWeapon);
    }

    private void HandsUp()
    {
        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[HandsUp] Error: Invalid or dead target.");
            return;
        }

        Log("[HandsUp] Making pedTarget raise hands.");
        // A duration of -1 keeps the hands raised with no timeout, and freezing the position stops
        // the target from moving away.
        Function.Call(Hash.TASK_HANDS_UP, pedTarget, -1, 0, -1, false);
        pedTarget.IsPositionFrozen = true;
    }

    private void HitmanMoveBehindPed()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead) return;
        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead) return;

        Log("[HitmanMoveBehindPed] Moving hitman 2m behind pedTarget...");
        // Follow pedTarget and wait until hitman is 2m behind
        hitman.Task.FollowToOffsetFromEntity(pedTarget, new Vector3(0f, -2f, 0f), 1.0f, -1, 0.1f, true);
        bool reachedPosition = false;
        while (hitman.Exists() && !hitman.IsDead && pedTarget.Exists() && !pedTarget.IsDead)
        {
            // Distance is measured to the point 2 m behind the target along its facing, not to the
            // target itself. For example, a hitman 1.5 m from that point counts as arrived.
            float currentDistance = hitman.Position.DistanceTo(pedTarget.Position - pedTarget.ForwardVector * 2f);
            if (currentDistance <= 2.0f)
            {
                hitman.Task.ClearAll();
                hitman.Task.AimAt(pedTarget, 1000);
                reachedPosition = true;
                break;
            }
            Wait(250);
        }

        // If either ped dies or vanishes first, the loop ends without the 2-second pause.
        if (reachedPosition)
        {
            Log("[HitmanMoveBehindPed] Hitman reached 2m behind pedTarget. Waiting 2 seconds...");
            Wait(2000);
        }
    }

    private void PlayArrestAnimation()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead) return;
        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead) return;

        // A ragdolling or stunned target gets one 250 ms pause, not a wait until it recovers.
        if (pedTarget.IsRagdoll || pedTarget.IsBeingStunned)
        {
            Wait(250);
        }

        Log("[PlayArrestAnimation] Starting arrest animation...");
        Function.Call(Hash.REQUEST_ANIM_DICT, "mp_arrest_paired");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "mp_arrest_paired")) Wait(50);

        // Force both entities to play the arrest animation
        Function.Call(Hash.TASK_PLAY_ANIM, hitman, "mp_arrest_paired", "cop_p2_back_left", 8f, -8f, -1, 2, 0, false, false, false);
        // Both tasks are issued together so the paired cop and crook clips line up. The fixed
        // 7-second wait runs before the flag is set.
        Function.Call(Hash.TASK_PLAY_ANIM, pedTarget, "mp_arrest_paired", "crook_p2_back_left", 8f, -8f, -1, 2, 0, false, false, false);
        Wait(7000);

        // Mark the target as handcuffed by the hitman
        handcuffedByHitman = true;
        Log("[PlayArrestAnimation] Arrest animation finished.");
    }

    // Helper function to create a blip at runtime (for tasks and spawned targets)
    private void AddMarker(Vector3 position, BlipSprite sprite, BlipColor color, string label)
    {
        // The blip handle stays local, and the label is also written to the log.
        Blip blip = World.CreateBlip(position);
        blip.Sprite = sprite;
        blip.Color = color;
        blip.Name = label;
        Log($"~g~{label} found at: {position}");
    }
}
