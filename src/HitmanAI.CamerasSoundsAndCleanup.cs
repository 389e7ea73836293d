/*
 * Gives the hitman script class its helpers for arming and toughening the hitman, running the
 * scripted intro and death cameras, playing MP3 files, watching the player, pilot and hitman, and
 * resetting state. The intro runs the approach shot, then the side-view zoom, then CleanupCameras.
 * CleanupCameras calls RestoreDefaultCamera, which calls StopHitmanCombat, so ending the intro
 * also clears the hitman's tasks. Camera, ped, vehicle and blip fields are shared across the class
 * and are set to null as they are released. Sounds are kept in activePlayers keyed by file name,
 * and many methods block the script with Wait or Yield loops while they run.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using WMPLib;

public partial class HitmanAI : Script
{
    /// <summary>
    /// Logs and returns when the hitman field is null or no longer exists. Otherwise it sets
    /// accuracy and a health of 900 with a matching maximum, and turns off ragdoll through both the
    /// property and the native call.
    /// </summary>
    private void SetHitmanAttributes()
    {
        if (hitman == null || !hitman.Exists())
        {
            Log("[HITMAN] Cannot modify hitman – does not exist.");
            return;
        }

        Log("[HITMAN] Enhancing hitman to maximum aggression!");

        hitman.Accuracy = 100;  // Perfect aim
        hitman.Health = 900;
        hitman.MaxHealth = 900;
        hitman.CanRagdoll = false; // Prevent knockdown

        Function.Call(Hash.SET_PED_SUFFERS_CRITICAL_HITS, hitman, false); // No instant headshot kills
        Function.Call(Hash.SET_PED_CAN_RAGDOLL, hitman, false);
        // Config flags and combat or flee attributes below are passed as raw numeric IDs whose
        // meaning lies in the game's native tables.
        Function.Call(Hash.SET_PED_CONFIG_FLAG, hitman, 32, false);
        Function.Call(Hash.SET_PED_CONFIG_FLAG, hitman, 281, true);
        Function.Call(Hash.SET_PED_SUFFERS_CRITICAL_HITS, hitman, false);
        Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, hitman, 17, false);
        Function.Call(Hash.SET_PED_FLEE_ATTRIBUTES, hitman, 512, false);
        Function.Call(Hash.SET_PED_CONFIG_FLAG, hitman, 281, true);

        Log("[SetHitmanAttributes()] Hitman attributes set");
    }

    /// <summary>
    /// Blocks the script for 200 ms plus 50 ms per weapon before the firing pattern is set. With
    /// the nine weapons listed, that is about 650 ms in all.
    /// </summary>
    private void EquipHitman()
    {
        if (hitman == null || !hitman.Exists())
        {
            Log("[HITMAN] Cannot equip hitman – does not exist.");
            return;
        }

        Wait(200);
        hitman.Armor = 100;

        WeaponHash[] weaponsToGive = new WeaponHash[]
        {
        WeaponHash.HeavySniperMk2,
        WeaponHash.Minigun,
        WeaponHash.AssaultrifleMk2,
        WeaponHash.PumpShotgunMk2,
        WeaponHash.RPG,
        WeaponHash.GrenadeLauncher,
        WeaponHash.Grenade,
        WeaponHash.Molotov,
        WeaponHash.StickyBomb
        };

        foreach (var weapon in weaponsToGive)
        {
            // Each weapon is given with 9999 rounds, and the third argument asks for it to be
            // equipped as it is given, so the weapon in hand changes on every pass.
            hitman.Weapons.Give(weapon, 9999, true, true);
            Wait(50);
        }

        // Infinite ammo is turned on only after every weapon in the array has been given.
        Function.Call(Hash.SET_PED_INFINITE_AMMO, hitman, true, true);

        // Add a parachute without equipping it
        hitman.Weapons.Give(WeaponHash.Parachute, 1, false, true);

        hitman.FiringPattern = FiringPattern.FullAuto;
    }

    // Utility function to validate an entity exists and is valid
    private bool ValidateEntity(Entity entity, string failMessage)
    {
        // Returns false after logging the caller's message when the entity is null or gone from
        // the world, and returns true otherwise.
        if (entity == null || !entity.Exists())
        {
            Log(failMessage);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Blocks until both shots end. With the defaults, the approach takes about 0.5 s, then up to 1
    /// s, up to 3 s, 2 s and 0.5 s. The side view then adds about 0.7 s of weapon waits, 7 s of
    /// zoom and 0.5 s.
    /// </summary>
    public void LaunchIntroCam(Ped hitman, float height = 5f, int duration = 5000)
    {
        // This runs before the hitman check, so the player is made persistent even when the intro
        // is skipped.
        player.IsPersistent = true;
        if (hitman == null || !hitman.Exists()) return;

        // Order matters: the approach shot creates introCam, and the side view reuses that same
        // camera without creating one.
        SetCinematicCameraApproach(hitman, hitmanHeli);
        Wait(100);
        SetCinematicCameraSideViewWithZoom(hitman, 7000, leftSide: true);
        Wait(100);

        // Because CleanupCameras chains to RestoreDefaultCamera and StopHitmanCombat, the hitman
        // is left on a stand-still task once the intro ends.
        CleanupCameras();
    }

    /// <summary>
    /// Returns early, creating no camera, when the hitman or helicopter is missing. Otherwise it
    /// makes the player invincible, creates introCam at the player's position and renders it. It
    /// then hides the player, flies the camera toward the helicopter and circles it before a final
    /// half-second pause.
    /// </summary>
    private void SetCinematicCameraApproach(Ped hitman, Vehicle hitmanHeli, int duration = 3000, int panDuration = 2000)
    {
        if (hitman == null || !hitman.Exists() || hitmanHeli == null || !hitmanHeli.Exists()) return;

        // Invincibility is turned off again at the end of CleanupCameras.
        Game.Player.IsInvincible = true;

        Wait(500);
        // Get player position
        Vector3 playerPosition = Game.Player.Character.Position;

        // Create camera and start it at player position
        int camHandle = Function.Call<int>(Hash.CREATE_CAM, "DEFAULT_SCRIPTED_CAMERA", true);
        // Stored in the introCam field so the side-view shot and CleanupCameras can reach the same
        // camera.
        introCam = new Camera(camHandle);
        introCam.Position = playerPosition;

        // Activate and render the new camera
        Function.Call(Hash.SET_CAM_ACTIVE, introCam.Handle, true);
        // The ease argument is false, so the view cuts to the script camera at once instead of
        // blending.
        Function.Call(Hash.RENDER_SCRIPT_CAMS, true, false, 0, true, false, 0);

        // Initial view from player position for quick transition - don't make player invisible for a quicker cut
        int startTime = Game.GameTime;
        // Waits at most one second, and leaves early on the first frame the camera reports that it
        // is interpolating.
        while (Game.GameTime - startTime < 1000) {
            // Quick transition from player to helicopter
            if (Function.Call<bool>(Hash.IS_CAM_INTERPOLATING, introCam.Handle)) {
                break;
            }
            Script.Yield();
        }

        // Make player invisible after initial transition
        Function.Call(Hash.SET_ENTITY_VISIBLE, Game.Player.Character, false, 0);

        // --- Phase 1: Move from player position to helicopter (simple rapid transition) ---
        startTime = Game.GameTime;
        // Helicopter target position - slightly above the helicopter
        Vector3 straightPosition = hitmanHeli.Position + new Vector3(0f, 0f, 1.5f);
        // Moves the camera in a straight line from the player's spot to 1.5 m above the
        // helicopter. With the 3000 ms default, the camera is halfway there after 1500 ms. The
        // loop also stops once the camera is within 100 m of the helicopter, so a nearby
        // helicopter ends this phase on its first frame.
        while (Game.GameTime - startTime < duration) {
            // With a duration of 0 the loop body never runs, so this division is never reached
            // with a zero divisor.
            float progress = (float)(Game.GameTime - startTime) / duration;
            Vector3 camPosition = Vector3.Lerp(playerPosition, straightPosition, progress);
            introCam.Position = camPosition;
            introCam.PointAt(hitman.Position + new Vector3(0f, 0f, 1.5f));
            if (camPosition.DistanceTo(hitmanHeli.Position) < 100f) {
                break;
            }
            Script.Yield();
        }

        // --- Phase 2: Circle around helicopter ---
        float panAngle = 0f;      // Degrees around the helicopter
        float panRadius = 15f;    // Distance from the helicopter
        startTime = Game.GameTime;
        // Each frame advances 2 degrees around a circle 15 m from the helicopter and 2.5 m up. At
        // 60 frames a second a full circle takes 3 s, so the 2000 ms default covers about two
        // thirds of one.
        while (Game.GameTime - startTime < panDuration)
        {
            if (hitmanHeli == null || !hitmanHeli.Exists())
                break;
            Vector3 center = hitmanHeli.Position;
            // Converts degrees to radians by multiplying by pi over 180.
            float radians = panAngle * 0.017453292f;

            // Calculate offset from helicopter
            Vector3 offset = new Vector3(
                (float)Math.Cos(radians) * panRadius,
                (float)Math.Sin(radians) * panRadius,
                2.5f
            );
            
            Vector3 panCamPosition = center + offset;
            // Moves only 10% of the remaining distance each frame, so the camera eases from where
            // phase 1 left it onto the circle instead of jumping.
            introCam.Position = Vector3.Lerp(introCam.Position, panCamPosition, 0.1f);
            introCam.PointAt(hitman.Position + new Vector3(0f, 0f, 1.5f));
            panAngle += 2f;
            // Wraps the angle so it stays in the 0 to 360 range.
            if (panAngle >= 360f) panAngle = 0f;
            Script.Yield();
        }

        // Final wait before zoom-to-hitman
        Wait(500);
    }

   /// <summary>
   /// Needs introCam to exist already; it sets introCam.Position without creating a camera.
   /// </summary>
   private void SetCinematicCameraSideViewWithZoom(Ped hitman, int duration = 6000, bool leftSide = true)
{
    // Over duration ms, the camera slides from 3 m to 7 m beside the hitman at 2 m up, while the
    // field of view widens from 50 to 90. At 3500 ms of the 7000 ms intro call, the progress is
    // 0.5, giving a 5 m radius and a field of view of 70.
    if (hitman == null || !hitman.Exists()) return;

    // Give the hitman an assault rifle and bring it out
    Function.Call(Hash.GIVE_WEAPON_TO_PED, hitman, WeaponHash.AssaultrifleMk2, 9999, true, true);
    Wait(100);

    hitman.Weapons.Select(WeaponHash.AssaultrifleMk2);
    Wait(100);

    // The rifle is given, selected, set as current and swapped in with pauses between, about 700
    // ms in all, before the shot's timer starts.
    Function.Call(Hash.SET_CURRENT_PED_WEAPON, hitman, WeaponHash.AssaultrifleMk2, true);
    Function.Call(Hash.TASK_SWAP_WEAPON, hitman, true);
    Wait(500);

    float closeRadius = 3f;   
    float farRadius = 7f;    

    float closeFov = 50f;     // Lower FOV = more zoom
    float farFov = 90f;

    int startTime = Game.GameTime;

    // Select the Micro SMG when the hitman doesn't have it
    if (!Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON, hitman, WeaponHash.MicroSMG, false))
    {
        Function.Call(Hash.SET_CURRENT_PED_WEAPON, hitman, WeaponHash.MicroSMG, true);
    }

    if (!Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON, hitman, WeaponHash.MicroSMG, false))
    {
        Function.Call(Hash.SET_CURRENT_PED_WEAPON, hitman, WeaponHash.MicroSMG, true);
    }

    // The banner is drawn only during the first 3 s of the loop, but the scaleform stays loaded
    // until the loop ends.
    Scaleform scaleform = new Scaleform("mp_big_message_freemode");
    scaleform.CallFunction("SHOW_SHARD_CENTERED_MP_MESSAGE", "Helicopter Approaching", "");

    // Ends early if the hitman stops existing, leaving the camera where the last frame put it.
    while (Game.GameTime - startTime < duration)
    {
        if (hitman == null || !hitman.Exists())
        {
            break;
        }

        float progress = (float)(Game.GameTime - startTime) / duration;
        float currentRadius = closeRadius + (farRadius - closeRadius) * progress;
        float fov = closeFov + (farFov - closeFov) * progress;

        // Zoom relative to hitman, not the helicopter
        float zoomSide = leftSide ? -currentRadius : currentRadius;
        // RightVector follows the hitman's facing every frame, so the camera stays at his side as
        // he turns. leftSide negates the offset to put it on his left.
        Vector3 zoomPosition = hitman.Position + hitman.RightVector * zoomSide + new Vector3(0f, 0f, 2f);

        introCam.Position = zoomPosition;
        introCam.PointAt(hitman.Position + new Vector3(0f, 0f, 1f)); // aim at hitman chest
        Function.Call(Hash.SET_CAM_FOV, introCam.Handle, fov);
        if (Game.GameTime - startTime < 3000) {
            scaleform.Render2D();
        }

        Script.Yield();
    }
    // Released only after the loop, whether it ran its full duration or broke early.
    scaleform.Dispose();

    Script.Wait(500);
}

    /// <summary>
    /// Unlike the intro's instant cut, this blends into script-camera rendering over 1000 ms.
    /// </summary>
    private void ActivateCamera(Camera cam)
    {
        Function.Call(Hash.SET_CAM_ACTIVE, cam.Handle, true);
        Function.Call(Hash.RENDER_SCRIPT_CAMS, true, true, 1000, true, false, 0);
    }

    /// <summary>
    /// Each frame eases the camera 20% of the way toward a point 3 m to the target's left, 1 m up
    /// and 1.2 m behind, aimed 0.75 m above the target. It returns when the target is gone and does
    /// not activate the camera itself.
    /// </summary>
    private void TrackTargetDynamically(Camera cam, Ped target, int duration)
    {
        int startTime = Game.GameTime;

        while (Game.GameTime - startTime < duration)
        {
            if (target == null || !target.Exists()) return;

            Vector3 behindPosition = target.Position + target.RightVector * -3f + target.UpVector * 1f + target.ForwardVector * -1.2f;
            cam.Position = Vector3.Lerp(cam.Position, behindPosition, 0.2f);
            cam.PointAt(target.Position + new Vector3(0f, 0f, 0.75f));
            Script.Yield();
        }
    }

    /// <summary>
    /// Deactivates and deletes each of the three camera fields whose camera still exists, and sets
    /// each field to null even if its camera was already gone. It then makes the player visible,
    /// resets the time scale to 1, restores the default view and removes the player's
    /// invincibility. Every field is checked first, so the method can run when no cameras exist.
    /// </summary>
    private void CleanupCameras()
    {
        if (cinematicCam != null)
        {
            if (cinematicCam.Exists())
            {
                Function.Call(Hash.SET_CAM_ACTIVE, cinematicCam.Handle, false);
                cinematicCam.Delete();
            }
            cinematicCam = null;
        }

        if (bulletCam != null)
        {
            if (bulletCam.Exists())
            {
                Function.Call(Hash.SET_CAM_ACTIVE, bulletCam.Handle, false);
                bulletCam.Delete();
            }
            bulletCam = null;
        }

        if (introCam != null)
        {
            if (introCam.Exists())
            {
                Function.Call(Hash.SET_CAM_ACTIVE, introCam.Handle, false);
                introCam.Delete();
            }
            introCam = null;
        }

        Function.Call(Hash.SET_ENTITY_VISIBLE, Game.Player.Character, true, 0);
        Function.Call(Hash.SET_TIME_SCALE, 1f);

        // RestoreDefaultCamera ends in StopHitmanCombat, so every camera cleanup also clears the
        // hitman's tasks.
        RestoreDefaultCamera();

        Game.Player.IsInvincible = false;
    }


    /// <summary>
    /// Holds the calling script in this loop for duration ms, redrawing the banner every 10 ms.
    /// </summary>
    private void ShowCinematicText(string message, int duration = 3000)
    {
        Scaleform scaleform = new Scaleform("mp_big_message_freemode");
        scaleform.CallFunction("SHOW_SHARD_CENTERED_MP_MESSAGE", message, "");

        int startTime = Game.GameTime;
        while (Game.GameTime - startTime < duration)
        {
            scaleform.Render2D();
            Wait(10);
        }
        scaleform.Dispose();
    }

    private void RestoreDefaultCamera()
    {
        // Passing false switches back to the gameplay camera without a blend.
        ScriptCameraDirector.StopRendering(false);
        // When called from CleanupCameras, cinematicCam is already null there, so this delete does
        // nothing.
        cinematicCam?.Delete();

        Function.Call(Hash.SET_ENTITY_VISIBLE, Game.Player.Character, true, 0);
        if (cameraPed != null && cameraPed.Exists())
        {
            cameraPed.Delete();
            cameraPed = null;
        }
        // Restoring the camera therefore also halts the hitman wherever it is called from.
        StopHitmanCombat();
    }


    /// <summary>
    /// Logs and returns when the hitman is missing. Otherwise it turns on keep-task, clears every
    /// task, sets several combat attributes off and the movement, ability and range values to 0,
    /// and leaves him on an indefinite stand-still task.
    /// </summary>
    private void StopHitmanCombat()
    {
        if (hitman == null || !hitman.Exists())
        {
            Log("[HITMAN] Cannot stop combat: Hitman does not exist.");
            return;
        }

        Function.Call(Hash.SET_PED_KEEP_TASK, hitman, true);
        Log("[HITMAN] Stopping combat...");

        // Clear all combat-related behaviors
        hitman.Task.ClearAll();
        Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, hitman, 46, false);
        Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, hitman, 5, false);
        Function.Call(Hash.SET_PED_COMBAT_MOVEMENT, hitman, 0);
        Function.Call(Hash.SET_PED_COMBAT_ABILITY, hitman, 0);
        Function.Call(Hash.SET_PED_COMBAT_RANGE, hitman, 0);

        // Force the hitman to stop attacking and stand still
        hitman.Task.StandStill(-1); // Stand still indefinitely
    }

    /// <summary>
    /// Builds the path from the application base directory, then GTA5HitmanAI, sounds and the file
    /// name, and logs and returns if that file is missing. Playing a name that is already tracked
    /// stops and closes the earlier player first, so each name has one player while different names
    /// play side by side. Errors show as a ticker message instead of being thrown.
    /// </summary>
    public void PlayMP3(string fileName)
    {
        string fullPath = Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory,
            "GTA5HitmanAI",
            "sounds",
            fileName
        );

        Log("[DEBUG] Checking file path: " + fullPath);

        if (!File.Exists(fullPath))
        {
            Log("~r~ERROR: " + fileName + " NOT FOUND!");
            return;
        }

        try
        {
            // Stop the sound if it's already playing
            if (activePlayers.ContainsKey(fileName))
            {
                StopMP3(fileName);
            }

            // Create a new player instance for each sound
            WindowsMediaPlayer player = new WindowsMediaPlayer();

            player.URL = fullPath;
            player.settings.volume = 100; // Force 100% volume
            player.controls.play();

            // Stored only after play has been called, so an exception above leaves no dictionary
            // entry for this name.
            activePlayers[fileName] = player; // Track each sound separately
            Log("~g~Playing " + fileName);
        }
        catch (Exception ex)
        {
            Notification.PostTicker("~r~ERROR playing " + fileName + ":\n" + ex.Message, false);
        }
    }

    /// <summary>
    /// Does nothing for a name that is not in activePlayers.
    /// </summary>
    public void StopMP3(string fileName)
    {
        if (activePlayers.ContainsKey(fileName))
        {
            WindowsMediaPlayer player = activePlayers[fileName];
            player.controls.stop();
            player.close(); // Ensure full unload from memory
            activePlayers.Remove(fileName);
            Log("~y~Stopped " + fileName);
        }
    }

    /// <summary>
    /// The dictionary is cleared after the loop, because removing entries inside the foreach would
    /// break the enumeration.
    /// </summary>
    public void StopAllMP3s()
    {
        foreach (var player in activePlayers.Values)
        {
            player.controls.stop();
            player.close();
        }
        activePlayers.Clear();
        Log("~y~Stopped all music");
    }

    /// <summary>
    /// Each call reads the pause state once per player. It pauses every playing sound while the
    /// game is paused and resumes every paused sound otherwise, so it must be called repeatedly to
    /// follow the game.
    /// </summary>
    private void MonitorGamePause()
    {
        foreach (var pair in activePlayers)
        {
            WindowsMediaPlayer player = pair.Value;

            // If game is paused or alt-tabbed, stop the sound
            if (Game.IsPaused)
            {
                if (player.playState == WMPPlayState.wmppsPlaying)
                {
                    player.controls.pause();
                    Log("~y~Paused due to game pause or alt-tab");
                }
            }
            else
            {
                // Resume playback if paused
                if (player.playState == WMPPlayState.wmppsPaused)
                {
                    player.controls.play();
                    Log("~g~Resumed due to game focus");
                }
            }
        }
    }

    /// <summary>
    /// Acts only when the player character is not alive. It then shows a five-second subtitle and
    /// resets everything through CleanUpScript.
    /// </summary>
    private void CleanupAfterPlayerDeath()
    {
        if (!Game.Player.Character.IsAlive)
        {
            Log("[CLEANUP] Player has died. Resetting hitman AI...");

            Screen.ShowSubtitle("~r~You were taken out. The contract has been fulfilled.", 5000);

            // Remove hitman AI entities and reset script state
            CleanUpScript();
        }
    }

    /// <summary>
    /// Returns false when the player character is null, gone or dead, after the death cleanup,
    /// which repeats its own IsAlive check before resetting.
    /// </summary>
    private bool CheckPlayerStatus()
    {
        if (Game.Player.Character == null || !Game.Player.Character.Exists() || Game.Player.Character.IsDead)
        {
            Log("[CHECK] Player is dead.");
            CleanupAfterPlayerDeath();
            return false;
        }
        return true;
    }

    /// <summary>
    /// With all three references set, the retreat runs when the hitman is gone or dead and a living
    /// pilot sits in the helicopter's driver seat. Failing that, circling runs when both are alive
    /// and the hitman is out of the helicopter. If neither holds, nothing happens, and a null
    /// reference only logs.
    /// </summary>
    private void CheckPilotStatus()
    {
        if (hitman != null && pilot != null && hitmanHeli != null)
        {
            if ((!hitman.Exists() || hitman.IsDead) && pilot.Exists() && pilot.IsAlive && pilot.IsInVehicle(hitmanHeli) && pilot.SeatIndex == VehicleSeat.Driver)
            {
                Log("Hitman is dead. Pilot is retreating...");
                HelicopterRetreatSequence();
            }
            else if (pilot != null && pilot.Exists() && pilot.IsAlive && hitman.Exists() && hitman.IsAlive && !hitman.IsInVehicle(hitmanHeli))
            {
                Log("CheckPilotStatus() - Conditions met, executing CirclePlayerAfterHitmanExit().");
                CirclePlayerAfterHitmanExit();
            }
        }
        else
        {
            Log("CheckPilotStatus() - Missing references! (hitman, pilot, or helicopter is null)");
        }
    }

    /// <summary>
    /// The best distance starts at maxRange, so only peds strictly closer count. The hitman and any
    /// player are skipped, and a ped is accepted only with a clear line of sight from the hitman.
    /// With peds at 40 m in sight and 20 m out of sight, it returns the 40 m one, and it returns
    /// null when none qualify.
    /// </summary>
    private Ped GetClosestPedInShootingRange(Ped hitman, float maxRange = 100f)
    {
        if (hitman == null || !hitman.Exists()) return null;

        Ped closestPed = null;
        float closestDistance = maxRange;

        foreach (Ped ped in World.GetNearbyPeds(hitman, maxRange))
        {
            if (ped == null || !ped.Exists() || ped == hitman || ped.IsPlayer)
            {
                continue;
            }

            float distance = hitman.Position.DistanceTo(ped.Position); // Manual distance check

            // Ensure ped is within range AND in line of sight
            if (distance < closestDistance && Function.Call<bool>(Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY, hitman, ped, 17))
            {
                closestDistance = distance;
                closestPed = ped;
            }
        }

        return closestPed;
    }

    /// <summary>
    /// Treats the hitman as falling when he is in parachute free fall or airborne and dropping
    /// faster than 3 m/s. At Z 180 over ground at 120, the 60 m gap is over 50, so the parachute is
    /// equipped and opened. It then blocks for up to 5 s, polling every 100 ms. At Z 160 the 40 m
    /// gap does nothing.
    /// </summary>
    private void MonitorHitmanFallAndDeployParachute()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead) return;

        // Check if hitman is falling
        if (hitman.IsInParachuteFreeFall || (hitman.IsInAir && hitman.Velocity.Z < -3f))
        {
            float hitmanHeight = hitman.Position.Z;
            float groundHeight = World.GetGroundHeight(hitman.Position);
            float fallDistance = hitmanHeight - groundHeight;

            // Deploy parachute if hitman is high up
            if (fallDistance > 50f)
            {
                // Set before the already-open check, so it is set on every call while he is high
                // up, even after the canopy is out.
                hitmanState = "hitmanFreeFall";

                // Check if parachute is already open
                if (hitman.ParachuteState == ParachuteState.Deploying || hitman.ParachuteState == ParachuteState.Gliding)
                {
                    return; // Already opening parachute, do nothing
                }

                EquipHitmanParachute(); // Ensure hitman has a parachute
                Wait(100); // Small delay before deployment
                Log("[HITMAN] Hitman deploying parachute...");
                hitman.OpenParachute();

                // Double-check parachute is deployed within 5 seconds
                int timeout = Game.GameTime + 5000;
                while (Game.GameTime < timeout && hitman.Exists() && !hitman.IsDead)
                {
                    if (hitman.ParachuteState == ParachuteState.Deploying || hitman.ParachuteState == ParachuteState.Gliding)
                    {
                        Log("[HITMAN] Parachute successfully deployed!");
                        break;
                    }
                    Wait(100);
                }
            }
        }
    }

    /// <summary>
    /// Gives one parachute and makes it the active gadget. The fall check calls this just before
    /// OpenParachute.
    /// </summary>
    private void EquipHitmanParachute()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[HITMAN] Cannot equip parachute: Hitman is missing or dead.");
            return;
        }

        Log("[HITMAN] Equipping parachute...");

        // Give parachute and set it as gadget
        Function.Call(Hash.GIVE_WEAPON_TO_PED, hitman, WeaponHash.Parachute, 1, false, true);
        Function.Call(Hash.SET_PED_GADGET, hitman, WeaponHash.Parachute, true);

        Log("[HITMAN] Parachute equipped!");
    }

    /// <summary>
    /// Runs only in debug mode with a living hitman. Any earlier hitman blip is deleted first, so
    /// repeated calls leave one blip.
    /// </summary>
    private void AddHitmanBlipDebug()
    {
        if (!debugMode || hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[DEBUG] Skipping hitman blip (debug mode disabled or hitman missing).");
            return;
        }

        Log("[DEBUG] Adding hitman blip...");

        // Replace existing blip if present
        if (hitmanBlip != null && hitmanBlip.Exists())
        {
            hitmanBlip.Delete();
        }

        // Create new hitman blip
        hitmanBlip = hitman.AddBlip();
        hitmanBlip.Sprite = BlipSprite.Enemy;
        hitmanBlip.Color = BlipColor.Yellow2;
        hitmanBlip.Scale = 0.5f;
        hitmanBlip.Name = "Hitman";

        Log("[DEBUG] Hitman blip added successfully!");
    }

    private void CheckForDeathCinematic(Ped targetPed)
    {
        if (targetPed == null || !targetPed.Exists()) return;

        // Fires only for health 1 to 14, so peds at 0 or at 15 and above are ignored. Every call
        // in that range restarts the cinematic, which blocks for 3 s.
        if (targetPed.Health > 0 && targetPed.Health < 15)
        {
            Notification.Show("Death Cinematic Triggered!");
            StartDeathCinematic(targetPed);
        }
    }

    /// <summary>
    /// Sets isCinematicActive for the duration and slows time to 0.3. It renders a camera 2 m to
    /// the target's right and 1 m up, and loops the death animation for 3000 ms of script wait.
    /// Then it ends rendering, deletes the camera and restores normal time.
    /// </summary>
    private void StartDeathCinematic(Ped targetPed)
    {
        if (targetPed == null || !targetPed.Exists()) return;

        isCinematicActive = true;

        // Apply Slow-Motion Effect
        Game.TimeScale = 0.3f;

        // Create Cinematic Camera
        Vector3 cinematicPos = targetPed.Position + (targetPed.RightVector * 2f) + new Vector3(0f, 0f, 1f);
        // This local shadows the cinematicCam field, so CleanupCameras never sees this camera; it
        // is deleted here once the cinematic ends.
        Camera cinematicCam = World.CreateCamera(cinematicPos, new Vector3(0f, 0f, 0f), 50f);
        // Blends into the script camera over 3000 ms, the same span the scene is held.
        Function.Call(Hash.RENDER_SCRIPT_CAMS, true, true, 3000, true, false);
        World.RenderingCamera = cinematicCam;
        cinematicCam.PointAt(targetPed.Position + new Vector3(0f, 0f, 1f));

        // Play death animation
        targetPed.Task.PlayAnimation("combat@death@from_writhe", "death_a", 8.0f, -1, AnimationFlags.Loop);

        // Keep slow-motion for a few seconds
        Wait(3000);

        // Reset Camera and Time Scale
        Function.Call(Hash.RENDER_SCRIPT_CAMS, false, false, 3000, true, false);
        World.RenderingCamera = null;
        cinematicCam.Delete();
        Game.TimeScale = 1f;
        isCinematicActive = false;
    }

    /// <summary>
    /// Releases the hitman, pilot and helicopter to the game with MarkAsNoLongerNeeded instead of
    /// deleting them, and deletes their blips. It then resets the mission flags and processed
    /// collections, removes the remaining blips, stops all sounds and pauses 200 ms.
    /// </summary>
    public void CleanUpScript()
    {
        Log("[HITMAN] Cleaning up script...");

        if (hitmanBlip != null && hitmanBlip.Exists())
        {
            hitmanBlip.Delete();
            hitmanBlip = null;
        }

        if (hitman != null && hitman.Exists())
        {
            hitman.MarkAsNoLongerNeeded();
            hitman = null;
        }

        if (pilot != null && pilot.Exists())
        {
            pilot.MarkAsNoLongerNeeded();
            pilot = null;
        }

        if (hitmanHeliBlip != null && hitmanHeliBlip.Exists())
        {
            hitmanHeliBlip.Delete();
            hitmanHeliBlip = null;
        }

        if (hitmanHeli != null && hitmanHeli.Exists())
        {
            hitmanHeli.MarkAsNoLongerNeeded();
            hitmanHeli = null;
        }

        // Resetting these flags lets the next hit start from the initial state.
        hitmanEntered = false;
        initiateHit = false;
        pedTarget = null;
        isHelicopterRetreating = false;

        hitmanDroppedOff = false;
        evacuatedFromHitmanHeli = false;
        onFootAttackMode = false;
        hitmanEscape = false;
        hitmanVehicle = null;
        hitmanEscaped = false;
        hitMode = false;
        hitModeComplete = false;
        handcuffedByHitman = false;
        processedVehicles.Clear();
        processedProps.Clear();

        // **Clear ALL blips (hitman, helicopter, etc.)**
        RemoveAllBlips();

        // Stops and closes every tracked sound and empties activePlayers.
        StopAllMP3s();

        Wait(200);
        Log("[HITMAN] Script cleanup complete.");
    }
}
