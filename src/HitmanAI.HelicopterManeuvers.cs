using GTA;
using GTA.Math;
using GTA.Native;
using System;
using System.Windows.Forms;
public partial class HitmanAI : GTA.Script
{
    /// <summary>
    /// Order matters: the heli is landed, then frozen so the rappel starts from a still aircraft,
    /// then unfrozen and nudged so the pilot can fly off, and only then sent to circle the player.
    /// </summary>
    private void Rappel()
    {
        // Ensure hitman is valid before anything
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[RAPPEL] Cannot rappel: Hitman is missing or dead.");
            return;
        }
        if (pilot == null || !pilot.Exists() || pilot.IsDead)
        {
            Log("[RAPPEL] Cannot rappel: Pilot is missing or dead.");
            return;
        }
        if (hitmanHeli == null || !hitmanHeli.Exists() || hitmanHeli.IsDead)
        {
            Log("[RAPPEL] Cannot rappel: Helicopter is missing or destroyed.");
            return;
        }
        Log("[RAPPEL] Conditions met. Executing rappel sequence...");
        // This only fires when the target is within 50 units, in a vehicle and in line of sight.
        // Otherwise the call does nothing and the rappel goes on.
        FireGrenadeLauncherAtTarget();
        // LandHelicopter returns early if the pilot is not in this heli or no street position is
        // found. The freeze and rappel then happen wherever the heli is.
        LandHelicopter(pilot, hitmanHeli);
        FreezeHelicopter(hitmanHeli, pilot);
        CommandAIRappel(hitman, hitmanHeli);
        UnfreezeHelicopter(hitmanHeli, pilot);
        BumpHelicopter(hitmanHeli);
        // CirclePlayerAfterHitmanExit does nothing while the hitman is still inside, so a rappel
        // that did not get him out leaves the pilot idle.
        CirclePlayerAfterHitmanExit();
        Log("[RAPPEL] Rappel sequence completed successfully.");
    }
    private void FireGrenadeLauncherAtTarget()
    {
        // Validate hitman and target
        if (hitman == null || !hitman.Exists() || hitman.IsDead ||
            pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[FireGrenadeLauncherAtTarget] Error: Invalid hitman or target.");
            return;
        }
        float distanceToTarget = hitman.Position.DistanceTo(pedTarget.Position);
        // Only fire if within 50f and clear line of sight
        if (distanceToTarget <= 50f && pedTarget.IsInVehicle() && HasLineOfSight(hitman, pedTarget))
        {
            Log("[FireGrenadeLauncherAtTarget] Target within 50f! Equipping Grenade Launcher.");
            // The launcher is topped up to at least 10 rounds. A higher count he already holds is
            // left alone.
            int grenadeAmmo = 10;
            WeaponHash grenadehash = WeaponHash.GrenadeLauncher;
            if (!hitman.Weapons.HasWeapon(grenadehash))
            {
                hitman.Weapons.Give(grenadehash, grenadeAmmo, true, true);
            }
            else if (hitman.Weapons[grenadehash].Ammo < grenadeAmmo)
            {
                hitman.Weapons[grenadehash].Ammo = grenadeAmmo;
            }
            hitman.Weapons.Select(grenadehash);
            Log("[FireGrenadeLauncherAtTarget] Hitman equipped Grenade Launcher.");
            // ShootAt runs for 5000 ms. Firing one second late gives him time to aim after the
            // weapon switch.
            hitman.Task.ShootAt(pedTarget, 5000, FiringPattern.DelayFireByOneSec);
            Log("[FireGrenadeLauncherAtTarget] Hitman firing Grenade Launcher!");
        }
    }
    private bool HasLineOfSight(Ped source, Ped target)
    {
        if (source == null || !source.Exists() || source.IsDead ||
            target == null || !target.Exists() || target.IsDead)
            return false;
        // Both ends are raised 1 unit so the ray runs at body height rather than along the ground,
        // where terrain would block almost every check.
        Vector3 sourcePos = source.Position + new Vector3(0, 0, 1);
        Vector3 targetPos = target.Position + new Vector3(0, 0, 1);
        // Only map geometry and mission entities block the ray. Ambient peds and vehicles in
        // between do not count as cover.
        RaycastResult raycast = World.Raycast(sourcePos, targetPos, IntersectFlags.Map | IntersectFlags.MissionEntities, null);
        bool hasLOS = !raycast.DidHit;
        if (!hasLOS)
            Log(string.Format("[Hitman] Line of sight blocked by {0}", raycast.HitEntity?.Model.Hash));
        return hasLOS;
    }
    private void CommandAIRappel(Ped aiPed, Vehicle helicopter)
    {
        // Ground height is read once, below the hitman's starting position. If the ground under
        // his landing spot is higher or lower, the 2-unit exit margin in the loop shifts by that
        // much.
        float groundHeight = World.GetGroundHeight(hitman.Position);
        // The heli has to be unfrozen for the rappel task to start. It is frozen again after 2 s
        // so the rope stays under a fixed point while he descends.
        hitmanHeli.IsPositionFrozen = false;
        hitman.Task.RappelFromHelicopter();
        GTA.Script.Wait(2000);
        hitmanHeli.IsPositionFrozen = true;
        // The loop ends when he is within 2 units of that ground height, when any of hitman,
        // pilot or heli is lost, or after 30 s. It then returns at once, so the caller goes on to
        // unfreeze.
        int timeout = Game.GameTime + 30000;
        while (Game.GameTime < timeout && hitman != null && hitman.Exists() &&
            !hitman.IsDead && pilot != null && pilot.Exists() &&
            !pilot.IsDead && hitmanHeli != null &&
            hitmanHeli.Exists() && !hitmanHeli.IsDead &&
            hitman.Position.Z > groundHeight + 2.0f)
        {
            GTA.Script.Wait(500);  // Wait for rappel to process
            DebugMessageSub("Waiting on rappel");
            // pedTarget is read here without the null and Exists checks used on the other three
            // peds.
            float distanceToTarget = hitman.Position.DistanceTo(pedTarget.Position);
            // Being more than 400 units from the target is treated as a stuck rappel. He is moved
            // and the wait ends.
            if (distanceToTarget > 400f)
            {
                Log("[Hitman] Warping hitman appears stuck or hasn't succesfully rappeled.");
                WarpHitmanAwayFromTarget();
                break;
            }
        }
    }
    private void WarpHitmanAwayFromTarget()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[WarpHitmanAwayFromTarget] Error: Hitman is null, does not exist, or is dead.");
            return;
        }
        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[WarpHitmanAwayFromTarget] Error: Target is null, does not exist, or is dead.");
            return;
        }
        Log("[WarpHitmanAwayFromTarget] Finding safe warp location...");
        Vector3 targetPos = pedTarget.Position;
        // The random value covers 0 to 360 and is passed straight to Math.Cos and Math.Sin, which
        // work in radians. The point still lands on the 250-unit ring around the target.
        float angle = Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, 0.0f, 360.0f);
        Vector3 offset = new Vector3((float)Math.Cos(angle) * 250f, (float)Math.Sin(angle) * 250f, 0);
        Vector3 potentialPos = targetPos + offset;
        bool foundGround = false;
        OutputArgument heightOutput = new OutputArgument();
        // The ground probe starts 100 units above the ring point, so ground up to that height is
        // found. If no ground is found, the hitman stays where he is.
        if (Function.Call<bool>(Hash.GET_GROUND_Z_FOR_3D_COORD, potentialPos.X, potentialPos.Y, potentialPos.Z + 100f, heightOutput, false))
        {
            potentialPos.Z = heightOutput.GetResult<float>();
            foundGround = true;
        }
        if (foundGround)
        {
            hitman.Position = potentialPos;
            Log(string.Format("[WarpHitmanAwayFromTarget] Successfully warped hitman to {0}", potentialPos));
        }
        else
        {
            Log("[WarpHitmanAwayFromTarget] No safe ground found, warp aborted.");
        }
    }
    private void FreezeHelicopter(Vehicle hitmanHeli, Ped pilot)
    {
        if (hitmanHeli == null || !hitmanHeli.Exists()) return;
        // Gravity is switched off both through the wrapper property and through the native.
        // Velocity and speed are zeroed before the freeze so the heli does not drift once it is
        // released.
        hitmanHeli.HasGravity = false;
        // Clearing the pilot's tasks stops the heli mission from fighting the freeze.
        if (pilot != null && pilot.Exists()) pilot.Task.ClearAll();
        hitmanHeli.Velocity = Vector3.Zero;
        Function.Call(Hash.SET_VEHICLE_GRAVITY, hitmanHeli, false);
        hitmanHeli.Speed = 0;
        hitmanHeli.IsPositionFrozen = true;
        DebugMessageHelp("🚁 Helicopter Frozen in Place!");
    }
    private void UnfreezeHelicopter(Vehicle hitmanHeli, Ped pilot)
    {
        if (hitmanHeli == null || !hitmanHeli.Exists()) return;
        hitmanHeli.HasGravity = true;
        Function.Call(Hash.SET_VEHICLE_GRAVITY, hitmanHeli, true);
        // Unfreezing happens after gravity is back on, and velocity is zeroed again so the heli
        // does not jump on release.
        hitmanHeli.IsPositionFrozen = false;
        hitmanHeli.Velocity = Vector3.Zero;
        if (pilot != null && pilot.Exists())
        {
            pilot.Task.ClearAll();
            DebugMessageHelp("🚁 Helicopter Unfrozen - Ready to Fly!");
            // hitmanDroppedOff is set only when a pilot exists. Without a pilot the drop-off is
            // never marked.
            hitmanDroppedOff = true;
        }
    }
    private void BumpHelicopter(Vehicle heli)
    {
        if (heli == null || !heli.Exists())
        {
            Log("[BumpHelicopter] Error: Invalid helicopter.");
            return;
        }
        Log("[BumpHelicopter] Applying force to helicopter...");
        // This is a small upward force of 2 that helps the heli lift clear of the ground after the
        // freeze.
        heli.ApplyForce(new Vector3(0, 0, 2f), default(Vector3), ForceType.MaxForceRot2);
    }


    private void LandHelicopter(Ped pilot, Vehicle hitmanHeli)
    {
        // This checks only for null and seat, not Exists or IsDead. The loop below checks those.
        if (pilot == null || hitmanHeli == null || !pilot.IsInVehicle(hitmanHeli)) return;

        // Get the nearest road position for landing
        Vector3 landingZone = World.GetNextPositionOnStreet(hitmanHeli.Position);
        // Vector3.Zero is taken to mean that no street position was found.
        if (landingZone == Vector3.Zero)
        {
            DebugMessageHelp("❌ No valid landing spot found!");
            return;
        }

        // Clear previous tasks
        pilot.Task.ClearAll();
        // The 100 ms pause lets ClearAll take effect before the new mission is given.
        GTA.Script.Wait(100);

        // Assign Landing Task
        Function.Call(Hash.TASK_HELI_MISSION,
            pilot, hitmanHeli, 0, 0,
            landingZone.X, landingZone.Y, landingZone.Z,
            4,  // MISSION_GOTO
            20.0f,  // Max speed
            0f, 0f, 0, 100f);

        DebugMessageHelp("🚁 Pilot is landing...");

        // Slow, Controlled Descent Loop
        while (hitmanHeli != null && hitmanHeli.Exists() && !hitmanHeli.IsDead &&
               hitman != null && hitman.Exists() && !hitman.IsDead &&
               pilot != null && pilot.Exists() && !pilot.IsDead &&
               hitmanHeli.Position.Z > World.GetGroundHeight(hitmanHeli.Position) + 10)
        {
            GTA.Script.Wait(100);

            // Ensure smooth landing descent (2 to 5 units/sec)
            float descentRate = Math.Max(2, (hitmanHeli.Position.Z - World.GetGroundHeight(hitmanHeli.Position)) / 5);
            hitmanHeli.Velocity = new Vector3(0, 0, -descentRate);

            // If close to the ground, stop descending
            if (hitmanHeli.Position.Z - World.GetGroundHeight(hitmanHeli.Position) <= 10)
            {
                DebugMessageHelp("🔄 Exiting: Helicopter is within 15 feet of the ground.");
                return;
            }
        }

        // Ensure Full Stop at Landing
        hitmanHeli.Velocity = Vector3.Zero;
        DebugMessageHelp("✅ Helicopter has landed successfully.");
    }


    private void HelicopterCircleTarget()
    {
        if (pilot == null || !pilot.Exists() || hitmanHeli == null || !hitmanHeli.Exists())
        {
            Log("[HITMAN] Pilot or helicopter missing. Cannot execute circling maneuver.");
            return;
        }

        Log("[HITMAN] Initiating helicopter circling maneuver...");

        // Clear pilot tasks before applying the new mission
        pilot.Task.ClearAll();
        // The 500 ms pause lets ClearAll settle before the first mission is given.
        GTA.Script.Wait(500);

        float circleRadius = 100f;  // Distance from the target
        float circleSpeed = 15f;  // Speed of circling
        float circleAltitude = 40f;  // Flight height
 
        // Loop circling mission until hitman is dead or pilot is missing
        while (hitmanHeli.Exists() && pilot.Exists() && hitman.Exists())
        {
            // Run an evacuation check before proceeding
            EvacuateCheck();

            // If the hitman is dead, stop circling
            if (hitman == null || !hitman.Exists() || hitman.IsDead)
            {
                Log("[HITMAN] Hitman is dead! Stopping helicopter circling.");
                pilot.Task.ClearAll();
                return;
            }

            if (!pilot.IsAlive)
            {
                Log("[HITMAN] Pilot is dead! Aborting circling.");
                return;
            }

            if (hitman.CurrentVehicle != hitmanHeli)
            {
                Log("[HITMAN] Hitman is no longer in the helicopter! Stopping circling maneuver.");
                pilot.Task.ClearAll();
                return;
            }

            // Get Target Position
            Vector3 targetPos = pedTarget.Position;

            // Calculate circular offset position
            Vector3 circlePos = new Vector3(
                targetPos.X + (float)Math.Cos(Game.GameTime * 0.0005f) * circleRadius,
                targetPos.Y + (float)Math.Sin(Game.GameTime * 0.0005f) * circleRadius,
                targetPos.Z + circleAltitude
            );

            // Ensure the Helicopter maintains a safe altitude
            float groundHeight = World.GetGroundHeight(circlePos);
            // The point sits at least 30 above the ground under it, even when the target is lower
            // than the ground there.
            if (circlePos.Z < groundHeight + 30f)
            {
                circlePos.Z = groundHeight + 30f;
            }

            // Send the helicopter to the next point on the circle
            Function.Call(Hash.TASK_HELI_MISSION,
                pilot, hitmanHeli, 0, 0,
                circlePos.X, circlePos.Y, circlePos.Z,  // Target position
                4,  // MISSION_GOTO
                circleSpeed,  // Speed
                circleRadius,  // Circle radius
                circleRadius,  // Secondary radius for smooth looping
                0.0f, 0.0f, -1f, 0);

            Log(string.Format("[HITMAN] Circling at radius {0}m, altitude {1}", circleRadius, circlePos.Z));
            // This loop blocks the script for 2 s each pass until one of the exit checks is met.
            GTA.Script.Wait(2000);  // Adjust loop frequency
        }

        Log("[HITMAN] Circling maneuver ended.");
    }


    private bool IsObstacleInPath(Vector3 startPos, Vector3 endPos)
    {
        // Perform a raycast to check for obstacles between the heli and the target
        var raycast = World.Raycast(startPos, endPos, IntersectFlags.Map, null);
        if (raycast.DidHit)
        {
            Log("[HITMAN] Obstacle detected ahead!");
            return true;
        }
        return false;
    }

    private bool IsLeftDoorFacingTarget(Vehicle heli, Ped target)
    {
        if (heli == null || !heli.Exists() || target == null || !target.Exists()) return false;

        Vector3 heliPos = heli.Position;
        Vector3 targetPos = target.Position;

        // Get direction from helicopter to target
        Vector3 directionToTarget = (targetPos - heliPos).Normalized;

        // Get the helicopter's right vector (assuming left door is on this side)
        Vector3 heliRightVector = heli.RightVector;

        // Compute dot product (if close to -1, the target is to the left)
        float dotProduct = Vector3.Dot(directionToTarget, heliRightVector);

        // Convert to angle in degrees for logging
        float angle = (float)Math.Acos(dotProduct) * (180.0f / (float)Math.PI);
        Log(string.Format("[DEBUG] Left door check angle: {0:F1}°", angle));

        // A value below -0.5 means the target is more than 120° from the right side, which counts
        // as the left.
        return dotProduct < -0.5f; // Target is on the left side
    }
    private void HelicopterStrafeTarget()
    {
        if (hitmanHeli == null || !hitmanHeli.Exists() || hitmanHeli.IsDead)
        {
            Log("[HITMAN] Cannot strafe: No valid helicopter.");
            return;
        }
        if (pilot == null || !pilot.Exists() || pilot.IsDead)
        {
            Log("[HITMAN] Cannot strafe: Pilot is dead.");
            return;
        }
        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[HITMAN] Cannot strafe: Target missing or eliminated.");
            return;
        }

        Log("[HITMAN] Engaging strafing maneuvers...");

        Vector3 targetPos = pedTarget.Position;
        float strafeOffset = 100f;
        float strafeHeight = targetPos.Z + 60f;
        // Game time parity picks the direction at random. A value of -1 mirrors every point
        // through the target, which flips where the pass starts.
        int direction = (Game.GameTime % 2 == 0) ? 1 : -1;

        // Eight points, 45° apart, at 3 s each take about 24 s. The target position is read once,
        // so a moving target is not followed.
        for (float angle = 0f; angle < 360f; angle += 45f)
        {
            float radians = angle * (float)Math.PI / 180f;
            Vector3 strafePos = new Vector3(
                targetPos.X + (float)Math.Cos(radians) * strafeOffset * direction,
                targetPos.Y + (float)Math.Sin(radians) * strafeOffset * direction,
                strafeHeight
            );

            // Move close to the target 
            Function.Call(Hash.TASK_HELI_MISSION,
                pilot, hitmanHeli, 0, 0,
                strafePos.X, strafePos.Y, strafePos.Z,
                4, 50.0f, -1f, -1f, 0, 0, -1f, 0);

            GTA.Script.Wait(3000);  // Allow time to reach the strafe point
        }

        Log("[HITMAN] Strafing maneuver complete.");
    }
    private void PassengerChopperTactics()
    {
        DebugMessageHelp("Inside Passenger Chopper Tactics.");
        // Ensure hitman is valid before proceeding
        if (hitman == null || !hitman.Exists() || hitman.CurrentVehicle == null ||
            !hitman.CurrentVehicle.Model.IsHelicopter)
        {
            Log("[HITMAN] No helicopter detected. Exiting PassengerChopperTactics.");
            return;
        }
        // This repeats the guard above for hitman and vehicle. IsAlive is the only new condition
        // it adds.
        if (hitman.IsAlive && hitman.CurrentVehicle != null && hitman.CurrentVehicle.Model.IsHelicopter)
        {
            EvacuateCheck(); // Evacuate if heli is crashing
            DebugMessageHelp("Ran an EVAC check");
            // If an evacuation started, he is not given a fight task that would keep him in the
            // heli.
            if (!this.heliEvacCheck)
            {
                Log("[HITMAN] Hitman passenger waiting for instructions...");
                hitman.Task.FightAgainst(pedTarget);
            }
            GTA.Script.Wait(500);
        }
    }
    private void EvacuateCheck()
    {
        DebugMessageHelp("RUNNING AN EVAC CHECK");
        if (hitman == null || !hitman.Exists() || !hitman.IsInVehicle())
        {
            Log("[HITMAN] Evacuation check skipped: Hitman is not in a vehicle.");
            return;
        }

        Vehicle heli = hitman.CurrentVehicle;

        // Ensure hitman is in a helicopter
        if (!heli.Model.IsHelicopter)
        {
            Log("[HITMAN] Hitman is NOT in a helicopter. Skipping evacuation check.");
            return;
        }

        // Check if the helicopter is severely damaged or pilot is dead
        if (heli.EngineHealth < 400 || heli.BodyHealth < 400 || heli.IsOnFire ||
            pilot == null || !pilot.Exists() || !pilot.IsInVehicle(heli) || pilot.IsDead)
        {
            // The flag has to be set before EvacuateHelicopter is called, because that method
            // returns early while it is false.
            heliEvacCheck = true;
            Log("[HITMAN] Evacuation conditions met! Triggering evacuation NOW.");
            EvacuateHelicopter();
        }
    }
    private void EvacuateHitmanFromHeli()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[HITMAN] Cannot evacuate: Hitman is missing or dead.");
            return;
        }

        if (hitmanHeli == null || !hitmanHeli.Exists() || hitmanHeli.IsDead)
        {
            Log("[HITMAN] Cannot evacuate: Helicopter is missing or destroyed.");
            return;
        }

        Log("[HITMAN] Initiating emergency evacuation!");

        // Clear hitman's tasks and eject him
        hitman.Task.ClearAll();
        hitman.Task.LeaveVehicle();

        // Wait up to 5 seconds for the hitman to exit
        int timeout = Game.GameTime + 5000;
        while (hitman.IsInVehicle(hitmanHeli) && Game.GameTime < timeout)
        {
            Log("[HITMAN] Waiting for hitman to exit...");
            GTA.Script.Wait(250);
        }
        // The flag is set whether he got out or not.
        evacuatedFromHitmanHeli = true;

        // Force hitman out if still inside after timeout
        if (hitman.IsInVehicle(hitmanHeli))
        {
            Log("[HITMAN] Hitman is stuck! Forcing emergency ejection.");
            // The second exit request uses flag 256 directly through the native.
            Function.Call(Hash.TASK_LEAVE_VEHICLE, hitman, hitmanHeli, 256);
            GTA.Script.Wait(500);
        }

        // If hitman successfully exits, trigger parachute
        if (!hitman.IsInVehicle(hitmanHeli))
        {
            Log("[HITMAN] Hitman successfully exited. Deploying parachute...");
            // The parachute target is 200 units below where he is now, so he drops straight down.
            hitman.Task.ParachuteTo(hitman.Position + new Vector3(0, 0, -200f));
        }
        else
        {
            Log("[HITMAN] Evacuation failed! Hitman is still in the helicopter.");
        }
    }
    private void EvacuateHelicopter()
    {
        // Ensure hitman exists and is alive
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[HITMAN] Cannot evacuate: Hitman is missing or dead.");
            return;
        }

        // Ensure the helicopter still exists
        if (hitmanHeli == null || !hitmanHeli.Exists() || hitmanHeli.IsDead)
        {
            Log("[HITMAN] Cannot evacuate: Helicopter is missing or destroyed.");
            return;
        }

        // Ensure evacuation is not triggered unnecessarily
        if (!heliEvacCheck)
        {
            Log("[HITMAN] No evacuation needed. Exiting.");
            return;
        }

        Log("[HITMAN] Emergency! Hitman is evacuating!");

        // Clear all current tasks (Prevents AI from resisting exit)
        hitman.Task.ClearAll();
        GTA.Script.Wait(500);

        // Issue a forced exit
        hitman.Task.LeaveVehicle();

        // Wait for Hitman to Exit (Timeout: 5s)
        int timeout = Game.GameTime + 5000;
        while (hitman.IsInVehicle(hitmanHeli) && Game.GameTime < timeout)
        {
            Log("[HITMAN] Waiting for hitman to exit...");
            GTA.Script.Wait(250);
        }

        // If Hitman is Still Inside, FORCE him out
        if (hitman.IsInVehicle(hitmanHeli))
        {
            Log("[HITMAN] Hitman stuck inside! Attempting emergency ejection.");
            Function.Call(Hash.TASK_LEAVE_VEHICLE, hitman, hitmanHeli, 256);
            GTA.Script.Wait(500);
        }

        // Confirm Exit and Deploy Parachute
        if (!hitman.IsInVehicle(hitmanHeli))
        {
            Log("[HITMAN] Hitman successfully evacuated. Deploying parachute...");
            hitman.Task.ParachuteTo(hitman.Position + new Vector3(0, 0, -200f));
        }
        else
        {
            Log("[HITMAN] Evacuation failed! Hitman is still in the helicopter.");
        }
    }

    /// <summary>
    /// This uses the mission circle, with its own speed and radius values.
    /// </summary>
    private void CirclePlayerAfterHitmanExit()
    {
        // Ensure the helicopter exists and is not dead
        if (hitmanHeli == null || !hitmanHeli.Exists() || hitmanHeli.IsDead)
        {
            Log("[CirclePlayerAfterHitmanExit] Cannot circle: Helicopter is destroyed.");
            return;
        }

        // Ensure the pilot exists and is not dead
        if (pilot == null || !pilot.Exists() || pilot.IsDead)
        {
            Log("[CirclePlayerAfterHitmanExit] Cannot circle: Pilot is dead.");
            return;
        }

        // If hitman is still inside the helicopter, skip orbit for now
        if (hitman != null && hitman.Exists() && hitman.IsInVehicle(hitmanHeli))
        {
            Log("[CirclePlayerAfterHitmanExit] Hitman is still in the helicopter. No need to circle.");
            return;
        }

        // Let the pilot be affected by “panic” events from gunfire
        pilot.BlockPermanentEvents = false;

        Log("[CirclePlayerAfterHitmanExit] Hitman has exited! Circling player at 400f radius...");

        // Find the Player Character
        Ped playerPed = Game.Player.Character;
        if (playerPed == null || !playerPed.Exists())
        {
            Log("[CirclePlayerAfterHitmanExit] Player not found! Cannot circle.");
            return;
        }

        // The 400 radius is only logged. The mission below uses a radius of 600.
        // Use HELI_MISSION_CIRCLE
        pilot.Task.StartHeliMission(
            hitmanHeli,
            playerPed,                             // Target the player
            VehicleMissionType.Circle,             // Uses CIRCLE mission
            30.0f,                                 // Cruise speed
            600.0f,                                // Detection radius
            100,                                   // Orbit count
            50,                                    // Safe height
            -1,                                    // No custom destination
            -1,                                    // Ignore pre-set height
            HeliMissionFlags.None
        );

        // Log & update UI
        DebugMessageHelp("HELICOPTER CIRCLING PLAYER");
        Log("[CirclePlayerAfterHitmanExit] Helicopter is now circling the player at 400.");
    }
    private void HelicopterHoverInPlace()
    {
        DebugMessageSub(
            $"~y~Engine Health: {hitmanHeli.EngineHealth}~n~" +
            $"~o~Body Health: {hitmanHeli.BodyHealth}~n~" +
            $"~r~On Fire: {hitmanHeli.IsOnFire}~n~" +
            $"~c~Pilot Exists: {pilot != null && pilot.Exists()}~n~" +
            $"~r~Pilot Dead: {pilot != null && pilot.IsDead}"
        );

        DebugMessageSub("~r~[HITMAN] Heli Status ");
        // If the Helicopter is critically damaged or Pilot is dead, evacuate
        if (hitmanHeli.EngineHealth <= 400 || hitmanHeli.BodyHealth <= 400 || hitmanHeli.IsOnFire ||
            pilot == null || !pilot.Exists() || pilot.IsDead)
        {
            Log("[HITMAN] Helicopter critically failing! Cancelling hover and evacuating.");
            // EvacuateHelicopter does nothing unless heliEvacCheck is already set, so it is set
            // first.
            heliEvacCheck = true;
            EvacuateHelicopter();
            return;
        }

        // Ensure the helicopter and pilot exist
        if (hitmanHeli == null || !hitmanHeli.Exists() || hitmanHeli.IsDead)
        {
            Log("[HITMAN] Cannot hover: Helicopter is invalid or destroyed.");
            return;
        }

        if (pilot == null || !pilot.Exists() || pilot.IsDead)
        {
            Log("[HITMAN] Cannot hover: No active pilot.");
            return;
        }

        // Fetch Ground Height & Determine Hover Height
        Vector3 hoverPos = hitmanHeli.Position;
        float groundHeight = World.GetGroundHeight(hoverPos);
        // The hover height is taken from the ground under the heli's current spot. For example,
        // ground at 20 gives a hover at 35.
        float hoverHeight = groundHeight + 15f;  // Heli hovers 15m above the ground

        // Ensure hover area is safe
        if (!IsHoverAreaSafe(hitmanHeli.Position, hoverHeight))
        {
            Log("[HITMAN] Hovering aborted: Unsafe area detected.");
            return;
        }
        DebugMessageSub(
           $"~y~Engine Health: {hitmanHeli.EngineHealth}~n~" +
           $"~o~Body Health: {hitmanHeli.BodyHealth}~n~" +
           $"~r~On Fire: {hitmanHeli.IsOnFire}~n~" +
           $"~c~Pilot Exists: {pilot != null && pilot.Exists()}~n~" +
           $"~r~Pilot Dead: {pilot != null && pilot.IsDead}"
       );
        // Send the Heli to a stable hover position
        Function.Call(Hash.TASK_HELI_MISSION,
            pilot, hitmanHeli, 0, 0,
            hoverPos.X, hoverPos.Y, hoverHeight,  // Fixed hover position (15m above ground)
            4,  // Mission Type: MISSION_GOTO
            0f,  // Speed: 0 (Hover in place)
            -1f, -1f, 0, -1, -1f, 0
        );

        GTA.Script.Wait(1000);
    }
    /// <summary>
    /// Ensures the area around the target is clear before hovering.
    /// If something is blocking the Heli, it aborts the hover.
    /// </summary>
    private bool IsHoverAreaSafe(Vector3 position, float hoverHeight)
    {
        // Check for buildings above (ceiling)
        if (World.Raycast(position, position + new Vector3(0, 0, 100), IntersectFlags.Map, null).DidHit)
        {
            Log("[HITMAN] Hovering unsafe: Obstruction detected above.");
            return false;
        }

        // Check if there is ground support
        if (!World.Raycast(position, position + new Vector3(0, 0, -100), IntersectFlags.Map, null).DidHit)
        {
            Log("[HITMAN] Hovering unsafe: No solid ground detected below.");
            return false;
        }

        return true; // Location is safe for hovering
    }

    /// <summary>
    /// Sends the helicopter pilot to chase the target
    /// </summary>
    private void LocatePlayer()

    {
        Vector3 player = pedTarget.Position;

        Log("[HITMAN] Chopper locating player...");
        Log("[HITMAN] Helicopter moving toward player...");

        // This local takes the heli's current driver and hides the pilot field for the rest of the
        // method.
        Ped pilot = hitmanHeli.Driver;
        if (pilot == null || !pilot.Exists() || pilot.IsDead)
        {
            Log("[HITMAN] Error: No active pilot found.");
            return;
        }

        // Assign pilot to chase mission
        pilot.Task.ChaseWithHelicopter(pedTarget, new Vector3(50, 0, 50));
    }


}
