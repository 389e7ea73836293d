/*
 * Runs a scripted hitman's actions on fields shared across the partial class: hitman,
 * hitmanVehicle, hitmanHeli, pilot, pedTarget, hitModeComplete and handcuffedByHitman. The
 * appearance code either re-rolls a ped's clothing slots or replaces the hitman with a new ped of
 * a random model, copying his state across. The helicopter routines send the pilot to a point near
 * the target, then lay a line or cluster of ground points found by downward raycasts and fill them
 * with fire or smoke. Kidnapping is a chain of blocking calls, where each stage calls the next:
 * car chase, exit, walk, taser, arrest. The routines pause with the script's Wait, so one call can
 * span many seconds of game time before it returns.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;

public partial class HitmanAI : Script
{
    #region Hitman Spawning and Customization

    /// <summary>
    /// Each of the clothing slots 3, 4, 6, 8 and 11 gets a drawable below the count the game
    /// reports for that slot, and a slot with a count of 0 keeps its default. For example, if slot
    /// 11 reports 12 drawables, random.Next(0, 12) gives 0 to 11, and random.Next(0, 5) picks
    /// texture 0 to 4.
    /// </summary>
    private void GenerateRandomOutfit(Ped ped)
    {
        Log($"Changing Hitman's Outfit", false);
        if (ped == null || !ped.Exists()) return;

        // One generator serves every pick in this call.
        Random random = new Random();

        // The defaults go on first, so the random picks below are what stays.
        ped.Style.SetDefaultClothes();

        // Set random torso
        int torsoMax = Function.Call<int>(Hash.GET_NUMBER_OF_PED_DRAWABLE_VARIATIONS, ped, 3);
        if (torsoMax > 0) Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped, 3, random.Next(0, torsoMax), random.Next(0, 5), 0);

        // Set random legs
        int legsMax = Function.Call<int>(Hash.GET_NUMBER_OF_PED_DRAWABLE_VARIATIONS, ped, 4);
        if (legsMax > 0) Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped, 4, random.Next(0, legsMax), random.Next(0, 5), 0);

        // Set random shoes
        int shoesMax = Function.Call<int>(Hash.GET_NUMBER_OF_PED_DRAWABLE_VARIATIONS, ped, 6);
        if (shoesMax > 0) Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped, 6, random.Next(0, shoesMax), random.Next(0, 5), 0);

        // Set random accessories
        int accMax = Function.Call<int>(Hash.GET_NUMBER_OF_PED_DRAWABLE_VARIATIONS, ped, 8);
        // Slot 8 draws its texture from 0 to 2 rather than 0 to 4.
        if (accMax > 0) Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped, 8, random.Next(0, accMax), random.Next(0, 3), 0);

        // Set random top
        int topMax = Function.Call<int>(Hash.GET_NUMBER_OF_PED_DRAWABLE_VARIATIONS, ped, 11);
        if (topMax > 0) Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped, 11, random.Next(0, topMax), random.Next(0, 5), 0);

        // Set random props
        int propMax = Function.Call<int>(Hash.GET_NUMBER_OF_PED_PROP_DRAWABLE_VARIATIONS, ped, 0);
        // Each of props 0 and 1 is set only when random.Next(0, 2) returns 0, about half the time,
        // with texture 0 or 1. On the other half no prop call is made for that slot.
        if (propMax > 0 && random.Next(0, 2) == 0) Function.Call(Hash.SET_PED_PROP_INDEX, ped, 0, random.Next(0, propMax), random.Next(0, 2), true);

        propMax = Function.Call<int>(Hash.GET_NUMBER_OF_PED_PROP_DRAWABLE_VARIATIONS, ped, 1);
        if (propMax > 0 && random.Next(0, 2) == 0) Function.Call(Hash.SET_PED_PROP_INDEX, ped, 1, random.Next(0, propMax), random.Next(0, 2), true);

        Log($"Hitman's outfit successfully changed.", false);
    }
    /// <summary>
    /// Swaps the hitman for a new ped of a random model at the same place and heading. The field
    /// hitman is reassigned, so later reads see the new ped while the old one is deleted. If the
    /// model is not ready after the request, nothing changes.
    /// </summary>
    private void ChangeHitmanAppearance()
    {
        if (hitman == null || !hitman.Exists()) return;

        string[] hitmanModels = new string[]
        {
            "s_m_y_blackops_01", "s_m_m_fibsec_01", "s_m_y_swat_01", "s_m_m_chemsec_01",
            "s_m_y_marine_01", "s_m_m_movalien_01", "ig_old_man1a", "s_m_m_scientist_01", "cs_mrk"
        };

        // The game's random integer native picks the index, not System.Random.
        string randomModel = hitmanModels[Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, 0, hitmanModels.Length)];
        Log($"[Hitman] Changing appearance to {randomModel}", false);

        Model newModel = new Model(randomModel);
        // This waits up to 500 ms for the model to load. The IsInCdImage, IsValid and IsLoaded
        // check below decides whether the swap happens.
        newModel.Request(500);

        if (newModel.IsInCdImage && newModel.IsValid && newModel.IsLoaded)
        {
            // Preserve Hitman's attributes
            Vector3 hitmanPos = hitman.Position;
            float hitmanHeading = hitman.Heading;
            // Only the currently held weapon carries over. Other weapons the old ped had are not
            // given to the new one.
            WeaponHash hitmanWeapon = hitman.Weapons.Current.Hash;
            Vehicle hitmanVeh = hitman.IsInVehicle() ? hitman.CurrentVehicle : null;
            int hitmanHealth = hitman.Health;
            int hitmanMaxHealth = hitman.MaxHealth;
            int hitmanArmor = hitman.Armor;
            RelationshipGroup hitmanRelGroup = hitman.RelationshipGroup;
            bool isInvincible = hitman.IsInvincible;
            bool canRagdoll = hitman.CanRagdoll;
            bool isFireProof = hitman.IsFireProof;
            bool canWrithe = hitman.CanWrithe;
            bool blockPermanentEvents = hitman.BlockPermanentEvents;

            hitman.Delete();
            // IsPersistent is set right after creation and before anything else is changed on the
            // new ped.
            hitman = World.CreatePed(newModel, hitmanPos, hitmanHeading);
            hitman.IsPersistent = true;

            // Restore attributes
            hitman.Weapons.Give(hitmanWeapon, 9999, true, true);
            hitman.Health = hitmanHealth;
            hitman.MaxHealth = hitmanMaxHealth;
            hitman.Armor = hitmanArmor;

            AddHitmanBlipDebug();

            hitman.BlockPermanentEvents = blockPermanentEvents;
            hitman.RelationshipGroup = hitmanRelGroup;
            hitman.IsInvincible = isInvincible;
            hitman.CanRagdoll = canRagdoll;
            hitman.IsFireProof = isFireProof;
            hitman.CanWrithe = canWrithe;

            // Restore vehicle if in one
            if (hitmanVeh != null && hitmanVeh.Exists())
            {
                hitman.SetIntoVehicle(hitmanVeh, VehicleSeat.Driver);
            }

            Log($"[Hitman] Successfully changed appearance to {randomModel} while keeping attributes.");
        }
        else
        {
            Log($"[Hitman] Model {randomModel} is invalid or not available.");
        }

        // Runs on both branches, so the model request is released whether or not the swap
        // happened.
        newModel.MarkAsNoLongerNeeded();
    }
    #endregion

    #region Heli attacks
    /// <summary>
    /// FlyInFrontOfPed contains no await, so it runs to its end before DropNapalm starts.
    /// DropNapalm's own entity check decides whether anything is dropped.
    /// </summary>
    private void NapalmFirestorm()
    {
        FlyInFrontOfPed();
        DropNapalm();
        CirclePlayerAfterHitmanExit();
    }

    private void DropNapalm()
    {
        // Marks ten points behind the heli and sprays an oil effect at each, 200 ms apart. It then
        // waits 3 s, explodes every stored point and removes the markers, blocking for roughly 5 s
        // in total.
        if (pilot == null || !pilot.Exists() || hitmanHeli == null || !hitmanHeli.Exists() || pedTarget == null || !pedTarget.Exists()) 
        {
            Log("[DropNapalm] Missing entities.");
            return;
        }

        Log("[DropNapalm] Starting napalm drop...");

        // Comprehensive parameters
        const int napalmSpots = 10;  // Reasonable test setting
        const float dropSpacing = 5.0f;  // More strategic spacing
        List<Vector3> firePositions = new List<Vector3>();
        List<Blip> napalmMarkers = new List<Blip>();

        // Drop gasoline and create fire barriers
        for (int i = 0; i < napalmSpots; i++)
        {
            // Point i lies 5*i behind the heli along its forward vector: i = 0 is under the heli
            // and i = 9 is 45 back. The heli's position is read again on each pass, so if it moves
            // during the 200 ms waits, the line moves with it.
            Vector3 dropPosition = hitmanHeli.Position - hitmanHeli.ForwardVector * (dropSpacing * i);
            Vector3 groundPosition = GetGroundPosition(dropPosition);

            // Create minimap marker
            Blip napalmMarker = World.CreateBlip(groundPosition);
            napalmMarker.Sprite = BlipSprite.RaceFinish;
            napalmMarker.Color = BlipColor.Red;
            napalmMarker.Scale = 0.7f;
            napalmMarker.Name = "Napalm Target";
            napalmMarkers.Add(napalmMarker);

            Log($"[DropNapalm] Marked fire location at {groundPosition}");

            // Drop fuel canister at each point
            Function.Call(Hash.USE_PARTICLE_FX_ASSET, "core");
            Function.Call(Hash.START_PARTICLE_FX_NON_LOOPED_AT_COORD,
                "ent_sht_oil",
                groundPosition.X, groundPosition.Y, groundPosition.Z,
                0f, 0f, 0f,
                0.8f, false, false, false);

            // The stored positions are used again for ignition, so the explosions land where the
            // oil effects were shown, even if the heli has moved since.
            firePositions.Add(groundPosition);
            Wait(200);
        }

        Log("[DropNapalm] Gasoline drop complete. Igniting in 3 seconds...");
        Wait(3000);

        // Long-term fire barriers
        foreach (var pos in firePositions)
        {
            Function.Call(Hash.ADD_EXPLOSION, pos.X, pos.Y, pos.Z, 9, 3.0f, true, false, 1.5f);
            Log($"[DropNapalm] Fire explosion at {pos}");
        }

        // Remove napalm markers
        foreach (var marker in napalmMarkers)
        {
            // The markers are removed right after ignition and do not stay up while the fires
            // burn.
            marker.Delete();
        }

        Log("[DropNapalm] Firestorm complete!");
    }
    private async void FlyInFrontOfPed()
    {
        Log("[FlyInFrontOfPed] Method triggered.");

        if (pilot == null || !pilot.Exists() || hitmanHeli == null || !hitmanHeli.Exists() || pedTarget == null || !pedTarget.Exists())
        {
            Log("[FlyInFrontOfPed] Missing entities. Exiting.");
            return;
        }

        // The destination is recomputed and the heli is re-tasked every 250 ms because the target
        // keeps moving. The loop ends on arrival, or once the pilot, the heli or the target is lost.
        while (pilot.Exists() && !pilot.IsDead && hitmanHeli.Exists() && !hitmanHeli.IsDead && pedTarget.Exists())
        {
            // Get pedTarget's heading
            float pedHeading = pedTarget.Heading;
            // Normalizing keeps the offset at 20 whatever the vector's length. For example, a
            // target at (100, 200, 30) facing +Y gives a goal of (100, 220, 80).
            Vector3 pedForward = pedTarget.ForwardVector.Normalized; // Normalize for precision

            const float flightAltitude = 50.0f;
            const float flyOverDistance = 20.0f; // Maintain over-the-top position

            // Calculate a position 20 meters in front of the pedTarget
            Vector3 targetPosition = pedTarget.Position + (pedForward * flyOverDistance) + new Vector3(0, 0, flightAltitude);

            // Task helicopter to fly over the target with the intended altitude
            Function.Call(Hash.TASK_HELI_MISSION,
                pilot,
                hitmanHeli,
                0,
                0,
                targetPosition.X, targetPosition.Y, targetPosition.Z,
                4, // MISSION_GOTO
                60.0f, // Cruise speed
                5.0f,  // Natural arrival
                pedHeading, // Ensure it faces forward
                50,
                30,
                -1,
                0
            );

            Log($"[FlyInFrontOfPed] Moving... | Distance: {hitmanHeli.Position.DistanceTo(targetPosition):0.00}m | Altitude: {hitmanHeli.Position.Z:0.00} | HeliSpeed: {hitmanHeli.Velocity.Length():0.00} m/s | Target Heading: {pedHeading:0.00}");

            // Stop once the helicopter has arrived
            if (hitmanHeli.Position.DistanceTo(targetPosition) < 10.0f)
            {
                Log("[FlyInFrontOfPed] Reached target position. Ready for Napalm Drop.");
                break;
            }

            Wait(250);
        }
    }
    /// <summary>
    /// Casts 100 straight down against map geometry only, so vehicles and peds below are ignored. A
    /// start higher than 100 above the ground returns the input unchanged: from (0, 0, 150) over
    /// ground at Z 20, there is no hit and Z stays 150.
    /// </summary>
    private Vector3 GetGroundPosition(Vector3 position)
    {
        // Raycast to the ground from above the position
        RaycastResult hit = World.Raycast(position, position + new Vector3(0, 0, -100), IntersectFlags.Map);

        if (hit.DidHit)
        {
            return hit.HitPosition;  // Return the exact ground level
        }

        return position;  // If no hit is registered, return the original position
    }

    /// <summary>
    /// Goes to a point 20 ahead of the target and 50 up, computed once at the start. It then fires
    /// eight smoke grenades 5 apart, back along the heli's track, and keeps their markers for 30 s.
    /// </summary>
    private async void SmokeArea()
    {
        Log("[SmokeArea] Initiating smoke screen deployment.");

        // Ensure helicopter and target exist and are valid
        if (pilot == null || !pilot.Exists() || hitmanHeli == null || !hitmanHeli.Exists() || pedTarget == null || !pedTarget.Exists())
        {
            Log("[SmokeArea] Missing entities. Exiting.");
            return;
        }

        // Position the helicopter in front of the pedTarget
        Vector3 forwardPosition = pedTarget.Position + (pedTarget.ForwardVector * 20.0f) + new Vector3(0, 0, 50.0f);

        // The heading passed is the heli's current heading, not the target's.
        Function.Call(Hash.TASK_HELI_MISSION,
            pilot,
            hitmanHeli,
            0,
            0,
            forwardPosition.X, forwardPosition.Y, forwardPosition.Z,
            4, // MISSION_GOTO
            60.0f, // Cruise speed
            10.0f, // Arrival threshold
            hitmanHeli.Heading, // Face forward
            50,
            30,
            -1,
            0
        );

        // Wait for arrival, for at most 30 s and while pilot and heli last
        int timeout = Game.GameTime + 30000;
        while (pilot.Exists() && !pilot.IsDead && hitmanHeli.Exists() && !hitmanHeli.IsDead && Game.GameTime < timeout &&
            hitmanHeli.Position.DistanceTo(forwardPosition) > 10.0f)
        {
            Log($"[SmokeArea] Moving... | Distance: {hitmanHeli.Position.DistanceTo(forwardPosition):0.00}m");
            Wait(500);
        }

        // Also reached after the 30 s timeout, so the smoke is still laid from wherever the heli
        // is at that moment.
        Log("[SmokeArea] Reached position. Deploying smoke...");

        // Define parameters for smoke deployment
        const int dropCount = 8; // More targeted spread
        const float dropSpacing = 5.0f; // Tighter spacing for density
        List<Blip> smokeBlips = new List<Blip>();

        for (int i = 0; i < dropCount; i++)
        {
            Vector3 dropPosition = hitmanHeli.Position - hitmanHeli.ForwardVector * (dropSpacing * i);
            Vector3 groundPosition = GetGroundPosition(dropPosition);

            // Create minimap marker
            Blip smokeBlip = World.CreateBlip(groundPosition);
            smokeBlip.Sprite = BlipSprite.RaceFinish;
            smokeBlip.Color = BlipColor.White;
            smokeBlip.Scale = 0.7f;
            smokeBlip.Name = "Smoke Deployment";
            smokeBlips.Add(smokeBlip);

            Log($"[SmokeArea] Deploying smoke at {groundPosition}");

            // Drop the smoke projectile from the helicopter
            Function.Call(Hash.SHOOT_SINGLE_BULLET_BETWEEN_COORDS,
                groundPosition.X, groundPosition.Y, groundPosition.Z + 10, // Start height
                groundPosition.X, groundPosition.Y, groundPosition.Z, // End position at ground level
                0, true, WeaponHash.SmokeGrenade,
                pilot, true, false, 1000.0f);

            Wait(500);
        }

        Log("[SmokeArea] Smoke deployment complete. Removing blips in 30 seconds...");
        // Blocks the script for 30 s only to keep the markers on the map.
        Wait(30000);

        // Remove minimap markers after effect ends
        foreach (var blip in smokeBlips)
        {
            blip.Delete();
        }

        Log("[SmokeArea] Smoke effect ended.");
    }

    /// <summary>
    /// Hovers 50 above the target and fires 15 smoke grenades around it, 200 ms apart. After 5 s it
    /// switches to a persisting weather type plus two hash-addressed calls, holds that for 45 s,
    /// and then sets the weather to clear.
    /// </summary>
    private void SmokeBombArea()
    {
        Log("[SmokeBombArea] Deploying smoke bombs directly on pedTarget.");

        if (pilot == null || !pilot.Exists() || hitmanHeli == null || !hitmanHeli.Exists() || pedTarget == null || !pedTarget.Exists())
        {
            Log("[SmokeBombArea] Missing entities. Exiting.");
            return;
        }

        // Move helicopter above pedTarget but stay clear of collisions
        Vector3 hoverPosition = pedTarget.Position + new Vector3(0, 0, 50.0f);

        Function.Call(Hash.TASK_HELI_MISSION,
            pilot,
            hitmanHeli,
            0,
            0,
            hoverPosition.X, hoverPosition.Y, hoverPosition.Z,
            4, // MISSION_GOTO
            30.0f, // Lower speed for stable flight
            5.0f, // Slower arrival
            hitmanHeli.Heading,
            50,
            30,
            -1,
            0
        );

        // Wait for the helicopter to stabilize at the new location, for at most 30 s and while pilot
        // and heli last
        int timeout = Game.GameTime + 30000;
        // Arrival here needs the heli within 5, which is tighter than the 10 SmokeArea uses.
        while (pilot.Exists() && !pilot.IsDead && hitmanHeli.Exists() && !hitmanHeli.IsDead && Game.GameTime < timeout &&
            hitmanHeli.Position.DistanceTo(hoverPosition) > 5.0f)
        {
            Log($"[SmokeBombArea] Moving... | Distance: {hitmanHeli.Position.DistanceTo(hoverPosition):0.00}m");
            Wait(500);
        }

        Log("[SmokeBombArea] Hovering over target. Deploying **maximum-density** smoke bombs...");

        // **Key Visibility Enhancements**
        const int bombCount = 15; // Higher number for max obstruction

        for (int i = 0; i < bombCount; i++)
        {
            // The target's position is read again for each bomb, so the spread follows a moving
            // target. Each offset falls between -2 and 2 on X and Y.
            Vector3 bombPosition = pedTarget.Position + new Vector3(Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, -2.0f, 2.0f), Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, -2.0f, 2.0f), 0);
            Vector3 groundPosition = GetGroundPosition(bombPosition);

            Log($"[SmokeBombArea] Deploying smoke bomb at {groundPosition}");

            Function.Call(Hash.SHOOT_SINGLE_BULLET_BETWEEN_COORDS,
                groundPosition.X, groundPosition.Y, groundPosition.Z + 10,
                groundPosition.X, groundPosition.Y, groundPosition.Z,
                0, true, WeaponHash.SmokeGrenade,
                pilot, true, false, 1000.0f);

            Wait(200);
        }

        Log("[SmokeBombArea] Smoke bomb deployment complete. Waiting for detonation...");
        Wait(5000);

        // **Apply Foggy Weather**
        Log("[SmokeBombArea] Smoke bombs exploded. Activating fog effect.");
        // The weather type persists until the CLEAR call below, which comes only after both waits,
        // 45 s in all.
        Function.Call(Hash.SET_WEATHER_TYPE_NOW_PERSIST, "Xmas");
        Function.Call((Hash)0x26324F33423F3CC3, false);
        Function.Call((Hash)0x1D408577D440E81E, 0.75f);

        // **Prevent Immediate Visibility Restoration**
        const int fogDuration = 30000; // 30 seconds
        Wait(fogDuration);

        // Together with fogDuration, this gives 30 s plus 15 s before visibility is set back.
        Wait(15000); // Extra 15s
        // The weather is set to CLEAR, not back to whatever it was before this method ran.
        Function.Call(Hash.SET_WEATHER_TYPE_NOW_PERSIST, "CLEAR");
        Function.Call((Hash)0x1D408577D440E81E, 1.0f);

        Log("[SmokeBombArea] Smoke effect ended, visibility restored.");
    }

    #endregion

    #region pedTarget Kidnapping

    private void StealthKidnap()
    {
        // Checks only the hitman and the target. The vehicle check is left to DriveToPedTarget150.
        if (hitman == null || !hitman.Exists() || hitman.IsDead || pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[StealthKidnap] Error: Invalid hitman or pedTarget.");
            return;
        }

        Log("[StealthKidnap] Starting stealth kidnap operation.");
        DriveToPedTarget150();
    }

    /// <summary>
    /// Chases the target by car, polling every 250 ms. Within 150 it stops and hands off to the
    /// exit stage. Beyond 400 it moves the car 150 behind the target on a street. The loop also
    /// ends as soon as the hitman is no longer the car's driver.
    /// </summary>
    private void DriveToPedTarget150()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log($"[DriveToPedTarget150] ERROR: Hitman is missing or dead. Cannot start pursuit.");
            return;
        }

        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log($"[DriveToPedTarget150] ERROR: Target is missing or dead. Cannot start pursuit.");
            return;
        }

        if (hitmanVehicle == null || !hitmanVehicle.Exists())
        {
            Log($"[DriveToPedTarget150] ERROR: Hitman has no valid vehicle.");
            return;
        }

        Log($"[DriveToPedTarget150] Starting vehicle approach towards pedTarget...");

        // Instruct hitman to start chasing
        hitman.Task.VehicleChase(pedTarget);
        Function.Call((Hash)0x639B642FACBE4EDD, hitman, 30f);

        // There is no time limit: only the death, removal or loss of the driver seat ends the
        // chase without a handoff.
        while (hitman.Exists() && !hitman.IsDead && pedTarget.Exists() && !pedTarget.IsDead && hitmanVehicle.Exists() && hitmanVehicle.GetPedOnSeat(VehicleSeat.Driver) == hitman)
        {
            float driveDistance = hitmanVehicle.Position.DistanceTo(pedTarget.Position);

            // **Check if the vehicle is stuck**
            if (hitmanVehicle.Speed < 1.0f)
            {
                Log($"[DriveToPedTarget150] WARNING: Hitman is stuck. Reissuing chase command...");
                hitman.Task.VehicleChase(pedTarget);
            }

            // The close check comes before the warp check. At 120 the chase stops; at 420 the car
            // is warped; at 300 the loop just waits again.
            if (driveDistance <= 150f)
            {
                Log($"[DriveToPedTarget150] Hitman is within 150ft. Stopping chase and parking...");

                // **Force vehicle to stop properly**
                Function.Call(Hash.TASK_VEHICLE_MISSION, hitman, hitmanVehicle, 0, 4, 10.0f, 0, 10.0f, true);
                hitman.Task.ClearAll();

                // Now safely transition to parking & exiting
                ParkOnStreetAndExit();

                return; //  Move on to foot pursuit with short-range taser shots
            }

            // If hitman is too far behind, warp him to a better position
            if (driveDistance > 400f)
            {
                Log($"[DriveToPedTarget150] Too far from target. Warping closer...");

                // The point is 150 behind the target's facing and is snapped to a street. When no
                // street is found, Vector3.Zero comes back and no warp happens.
                Vector3 warpPosition = pedTarget.Position - (pedTarget.ForwardVector * 150f);
                Vector3 roadPosition = World.GetNextPositionOnStreet(warpPosition);

                if (roadPosition != Vector3.Zero)
                {
                    hitmanVehicle.Position = roadPosition;
                    // The car takes the target's heading, so after the warp it points the same way
                    // the target faces.
                    hitmanVehicle.Heading = pedTarget.Heading;

                    // **Ensure hitman is in vehicle properly and not floating**
                    if (!hitman.IsInVehicle(hitmanVehicle))
                    {
                        hitman.SetIntoVehicle(hitmanVehicle, VehicleSeat.Driver);
                    }

                    Log($"[DriveToPedTarget150] Successfully warped to {roadPosition}.");
                }
                else
                {
                    Log($"[DriveToPedTarget150] Failed to find a valid road position for warping.");
                }
            }

            Wait(250);
        }

        Log($"[DriveToPedTarget150] Chase ended or hitman is no longer in pursuit.");
    }

    /// <summary>
    /// No parking move is made: the hitman leaves the car where it stopped. If he dies inside, the
    /// loop still ends, and the walking stage's own checks stop it.
    /// </summary>
    private void ParkOnStreetAndExit()
    {
        // After stopping, just let the hitman leave the car normally
        hitman.Task.LeaveVehicle();

        // Wait until the hitman has exited the vehicle, or has died in it
        while (hitman.IsInVehicle() && !hitman.IsDead)
        {
            // There is no time limit on this wait.
            Wait(250);
        }

        // Immediately switch to wandering mode for taser shots
        WalkLikePedToTargetPed();
    }


    /// <summary>
    /// Walks the hitman with a casual clipset toward a sidewalk or street point near the target,
    /// re-tasking every 3 s. It hands off to the taser within 10, and sets hitModeComplete when
    /// attacked, when the target gets into a vehicle, or beyond 150.
    /// </summary>
    private void WalkLikePedToTargetPed()
    {
        if (pedTarget == null || !pedTarget.Exists() || hitman == null || !hitman.Exists())
        {
            Log("[WalkLikePedToTargetPed] Error: Invalid target or hitman.");
            return;
        }

        Log("[WalkLikePedToTargetPed] Following pedTarget dynamically.");

        Function.Call(Hash.REQUEST_ANIM_SET, "move_m@casual@a");
        // Blocks in 10 ms steps, with no limit, until the clip set is loaded, since applying it
        // earlier would have nothing to use.
        while (!Function.Call<bool>(Hash.HAS_ANIM_SET_LOADED, "move_m@casual@a"))
        {
            Wait(10);
        }

        Function.Call(Hash.SET_PED_MOVEMENT_CLIPSET, hitman, "move_m@casual@a", 1.0f);

        // If hitModeComplete is already true on entry, the walk is skipped entirely.
        while (hitman != null && hitman.Exists() && !hitman.IsDead && pedTarget.Exists() && !pedTarget.IsDead && !hitModeComplete)
        {
            float currentDistance = hitman.Position.DistanceTo(pedTarget.Position);

            // Exit conditions
            if (hitman.HasBeenDamagedBy(pedTarget))
            {
                Log("[WalkLikePedToTargetPed] Hitman has been attacked.");
                hitModeComplete = true;
                return;
            }
            if (pedTarget.IsInVehicle())
            {
                Log("[WalkLikePedToTargetPed] PedTarget in vehicle no longer walking.");
                hitModeComplete = true;
                return;
            }
            if (currentDistance > 150f)
            {
                Log("[WalkLikePedToTargetPed] Target is too far. Stopping pursuit.");
                hitModeComplete = true;
                return;
            }
            if (currentDistance <= 10f)
            {
                Log("[WalkLikePedToTargetPed] Within 10f of pedTarget. Preparing taser.");
                ShootTaser(); // Transition to taser mode properly
                return;
            }

            // Use Navmesh to pathfind properly instead of direct follow
            Vector3 nextStep = World.GetNextPositionOnSidewalk(pedTarget.Position);
            // Uses a street point only when no sidewalk point is found (Vector3.Zero).
            if (nextStep == Vector3.Zero) nextStep = World.GetNextPositionOnStreet(pedTarget.Position);

            // Make hitman chase using navigable path
            hitman.Task.GoTo(nextStep);

            // Ensure hitman continually updates movement
            Log($"[WalkLikePedToTargetPed] Updating path → Distance: {currentDistance:0.0}m");
            // With a 3 s wait, the 10 threshold is only tested every 3 s.
            Wait(3000);
        }
    }

    /// <summary>
    /// Gives and selects the stun gun, then fires every 200 ms until the target ragdolls or is
    /// stunned, or either ped is lost. A hit leads to the arrest; otherwise the method calls itself
    /// again.
    /// </summary>
    private void ShootTaser()
    {
        if (!hitman.Exists() || hitman.IsDead || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[ShootTaser] Error: Invalid hitman or target.");
            return;
        }

        Log("[ShootTaser] Hitman is equipping taser...");

        // Ensure Taser is equipped before shooting
        if (!hitman.Weapons.HasWeapon(WeaponHash.StunGun))
        {
            hitman.Weapons.Give(WeaponHash.StunGun, 99, true, true);
        }

        hitman.Weapons.Select(WeaponHash.StunGun);
        Wait(500);

        while (hitman != null && hitman.Exists() && hitman.IsAlive && pedTarget != null && pedTarget.Exists() && pedTarget.IsAlive && !pedTarget.IsRagdoll && !pedTarget.IsBeingStunned)
        {
            hitman.Task.ShootAt(pedTarget, 1000, FiringPattern.Default);
            Log("[ShootTaser] Shot Taser");
            Wait(200);
        }

        // Verify hit
        if (pedTarget.IsRagdoll || pedTarget.IsBeingStunned)
        {
            Log("[ShootTaser] Taser hit successful! Moving to arrest.");
            ArrestPedTarget();
        }
        else
        {
            Log("[ShootTaser] Taser missed! Retrying...");
            ShootTaser(); // Retry shooting
        }
    }

    /// <summary>
    /// Repeats HandsUp, HitmanMoveBehindPed and PlayArrestAnimation once a second. The loop ends
    /// when handcuffedByHitman turns true or either ped is lost. This method never sets the flag
    /// itself.
    /// </summary>
    private void ArrestPedTarget()
    {
        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[ArrestPedTarget] Error: Invalid or dead target.");
            return;
        }

        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[ArrestPedTarget] Error: Hitman is missing or dead.");
            return;
        }

        Log("[ArrestPedTarget] Initiating arrest sequence...");

        while (!handcuffedByHitman && pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead && hitman != null && hitman.Exists() && !hitman.IsDead)
        {
            HandsUp();
            HitmanMoveBehindPed();
            PlayArrestAnimation();
            Log($"[ArrestPedTarget] Here is where the next action goes");
            Wait(1000);
        }

        // ShotgunExecution runs before the completion message is logged.
        if (handcuffedByHitman)
        {
            ShotgunExecution();
            Log("[ArrestPedTarget] Target is now handcuffed. Arrest sequence complete.");
        }
        else
        {
            Log("[ArrestPedTarget] Arrest sequence aborted - hitman or target is no longer valid.");
        }
        // A target that lives through the arrest is let go, as HandsUp froze it in place
        if (pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead) pedTarget.IsPositionFrozen = false;
    }

    #endregion
}
