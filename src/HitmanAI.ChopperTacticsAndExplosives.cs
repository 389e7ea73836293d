/*
 * Runs a scripted helicopter attack in which a pilot flies and a hitman fights a target ped, and
 * adds the hitman's explosive attacks and a file logger. AIChopperTactics loops with a 200 ms
 * pause while the entities exist. Each pass it heals the hitman, repairs the helicopter, gives
 * combat tasks by distance and vehicle state, and calls FindStreetFarFromTarget when a rappel is
 * possible or the helicopter is badly damaged. The grenade, Molotov and sticky bomb methods share
 * DateTime cooldown fields and block with Wait while animations play. Log throttles, drops repeats
 * and appends to a file.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using System;
using System.Linq;
using System.IO;

public partial class HitmanAI : Script
{
    /// <summary>
    /// Runs on the calling script's thread until the target dies, an entity disappears,
    /// hitmanDroppedOff becomes true or the hitman leaves the helicopter. Each pass yields with
    /// Wait(200), so the caller is blocked for the whole engagement.
    /// </summary>
    void AIChopperTactics(Ped pilot, Ped hitman, Vehicle hitmanHeli, Ped pedTarget)
    {
        // All four entities are required up front. The loop condition then re-checks Exists on
        // each pass because they can be deleted between waits.
        if (hitmanDroppedOff || pilot == null || hitman == null || hitmanHeli == null || pedTarget == null)
        {
            Log("AIChopperTactics: Error - One or more entities are missing.");
            return;
        }

        Log($"AIChopperTactics: Engaging target {pedTarget.Handle} at {pedTarget.Position}");

        bool isEngaging = true;
				// Counts down by 100 per pass from 500, so the distance is logged on passes 1, 6,
				// 11 and so on. It is set to 500 after logging, then drops to 400, 300, 200, 100
				// and 0, and the sixth pass finds it at 0.
				int distanceLogTimer = 0;

        while (!hitmanDroppedOff && isEngaging && pedTarget.Exists() && pedTarget.IsAlive && pilot.Exists() && hitman.Exists() && hitmanHeli.Exists())
        {
            // Healing and repair run once per pass, and a pass takes at least 200 ms. That gives
            // at most 100 health and 375 on each helicopter damage value per second.
            HealHitman(); // Restore Hitman’s health and armor dynamically
            RepairHitmanHeli(); // Engine, Body, and Tank repairs
            EvacuateCheck();
            
            Vector3 targetPosition = pedTarget.Position;
            Vector3 heliPosition = hitmanHeli.Position;
            float distanceToTarget = heliPosition.DistanceTo(targetPosition);
            if (distanceLogTimer <= 0) 
            {
              Log($"AIChopperTactics: Distance to target: {distanceToTarget} meters");	
              distanceLogTimer = 500;
            }
            distanceLogTimer -= 100;

						// if pedTarget is in vehicle, chase target
            if (pedTarget.Exists() && !pedTarget.IsDead && pedTarget.IsInVehicle() &&
                pilot != null && pilot.Exists() && pilot.IsAlive &&
                hitman != null && hitman.Exists() && !hitman.IsDead &&
                hitmanHeli != null && hitmanHeli.Exists())
             {
                  // When the target is in a vehicle, the pilot and the hitman are both given
                  // FightAgainst on every pass. The distance branches below act only on a target
                  // on foot.
                  Log("pedTarget in Vehicle Chasing");
                  pilot.Task.FightAgainst(pedTarget);
		                hitman.Task.FightAgainst(pedTarget);
             }

	          // Gain altitude and move in if the target is far away
            if (distanceToTarget > 200f && !pedTarget.IsInVehicle())
            {
                // Beyond 200 m on foot only a log entry is made and no new task is given, so the
                // pilot keeps whatever task it already had.
                Log("AIChopperTactics: Target is far away. Gaining altitude and moving in.");
            }
            else if (distanceToTarget > 50f && hitmanHeli != null && hitmanHeli.Exists() && !hitmanHeli.IsDead &&
                pilot != null && pilot.Exists() && !pilot.IsDead &&
                hitman != null && hitman.Exists() && !hitman.IsDead &&
                pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead && !pedTarget.IsInVehicle())
             {
                // Between 50 m and 200 m on foot, and at 50 m or less in the next branch, only the
                // pilot is retasked. The hitman's task is left as it was.
                Log("AIChopperTactics: Distance Over 50f and pedTarget is not in vehicle.");
                pilot.Task.FightAgainst(pedTarget);
             }
            else if (!pedTarget.IsInVehicle())
            {
                Log("AIChopperTactics: pedTarget is not in a vehicle");
                pilot.Task.FightAgainst(pedTarget);
            }

           // **Check that all entities are valid and Hitman is in the helicopter**
          if (pilot == null || !pilot.Exists() || pilot.IsDead || 
              hitmanHeli == null || !hitmanHeli.Exists() || 
              pedTarget == null || !pedTarget.Exists() || 
              hitman == null || !hitman.Exists() || hitman.IsDead || 
              !hitman.IsInVehicle(hitmanHeli))
          {
              // Returning here leaves the whole method, not just this pass. The "Engagement ended"
              // entry is therefore not written when the hitman is out of the helicopter or the
              // pilot or hitman has died.
              Log("AIChopperTactics: Cannot rappel - One or more entities are invalid, dead, or hitman is not in the helicopter.");
              return; // Stop execution if hitman is not in the helicopter
          }				
				
	            // **Rappel Time**
            if (!hitmanDroppedOff &&
               ((distanceToTarget < 40f && CanRappelHere(targetPosition)) || 
               (hitmanHeli.EngineHealth <= 500 || hitmanHeli.Health <= 500)) &&
               hitman != null && hitman.Exists() && !hitman.IsDead &&
               pilot != null && pilot.Exists() && !pilot.IsDead)
            {
                // Taken when the target is under 40 m and CanRappelHere passes, or when engine
                // health or overall health is 500 or less at any distance. For example, a
                // helicopter at 480 engine health and 150 m away still takes this branch.
                Log("AIChopperTactics: Rappelling hitman.");
                FindStreetFarFromTarget(pilot, hitmanHeli, pedTarget);
            }
   	        // This pause also sets how often HealHitman and RepairHitmanHeli run, since both are
   	        // called once per pass.
   	        Wait(200);
        }

        Log("AIChopperTactics: Engagement ended.");
    }


    /// <summary>
    /// The orbit radius goes into the mission's radius slot, with 30 as the altitude.
    /// </summary>
    void CircleTargetPed()
    {
        float orbitRadius = 50.0f; // Desired distance from the target
        // Uses the class's pilot, hitmanHeli and pedTarget fields with the overload that aims at
        // pedTarget's current position. The hitman gets FightAgainst right after the mission
        // starts.
        StartHeliMission(pilot, hitmanHeli, pedTarget, 9, 80f, orbitRadius, 30f, false);
        hitman.Task.FightAgainst(pedTarget);
    }


	/// <summary>
	/// Casts a map-only ray from 10 m above the target to 20 m below it. For a target at Z 35, the
	/// ray spans Z 45 down to Z 15.
	/// </summary>
	bool CanRappelHere(Vector3 targetPos)
    {
        Log("AIChopperTactics: Checking rappel conditions.");

        // Raycast to check ground clearance and surface stability
     RaycastResult rayResult = World.Raycast(targetPos + new Vector3(0, 0, 10), targetPos - new Vector3(0, 0, 20), IntersectFlags.Map);

        // Passes only when map geometry was hit and the hit point is above Z 1. A miss across that
        // 30 m span, or a hit at or below Z 1, returns false.
        if (rayResult.DidHit && rayResult.HitPosition.Z > 1) // Ensures no obstacles below
        {
            Log("AIChopperTactics: Rappelling conditions met.");
            return true;
        }

        Log("AIChopperTactics: Rappelling conditions NOT met.");
        return false;
    }


	/// <summary>
	/// Sends the helicopter to forcedPosition while still passing target's handle. The target must
	/// exist even though its position is not used.
	/// </summary>
	void StartHeliMission(Ped pilot, Vehicle heli, Ped target, int missionType, float maxSpeed, float landingRadius, float desiredAltitude, bool alignPilotSide, Vector3 forcedPosition)
	{
	    if (!pilot.Exists() || !heli.Exists() || !target.Exists()) return;

	    // Use forced position instead of target.Position
	    Vector3 targetPos = forcedPosition;

	    // With alignPilotSide the heading is turned 270 degrees from the bearing to the point. The
	    // sum is not wrapped, so a bearing of 120 becomes 390.
	    float headingAdjustment = alignPilotSide ? 270f : 0f;
	    float calculatedHeading = (targetPos - heli.Position).ToHeading() + headingAdjustment;  // Keeps the helicopter facing the target instead of allowing it to strafe

	    Log($"StartHeliMission: Forced TargetPos: {targetPos} | Altitude: {desiredAltitude} | Heading: {calculatedHeading} | AlignPilotSide: {alignPilotSide}");

	    // Ensure target altitude is maintained
	    Function.Call(Hash.TASK_HELI_MISSION,
	        pilot.Handle, heli.Handle, 0, target.Handle, targetPos.X, targetPos.Y, targetPos.Z,
	        missionType, maxSpeed, landingRadius, calculatedHeading, -1, (int)desiredAltitude, -1.0f, 0);
	}
	
	 
	/// <summary>
	/// Makes the same native call as the forcedPosition overload, but the destination and the
	/// heading come from target.Position, read once at call time.
	/// </summary>
	void StartHeliMission(Ped pilot, Vehicle heli, Ped target, int missionType, float maxSpeed, float landingRadius, float desiredAltitude, bool alignPilotSide)
	{
	    if (!pilot.Exists() || !heli.Exists() || !target.Exists()) return;

	    Vector3 targetPos = target.Position;

	    float headingAdjustment = alignPilotSide ? 270f : 0f;
	    float calculatedHeading = (targetPos - heli.Position).ToHeading() + headingAdjustment;

	    Log($"StartHeliMission: TargetPos: {targetPos} | Altitude: {desiredAltitude} | Heading: {calculatedHeading} | AlignPilotSide: {alignPilotSide}");

	    // desiredAltitude is cast to int, so 30.9 would be passed as 30. The 0 before the ped
	    // handle means no target vehicle is given.
	    Function.Call(Hash.TASK_HELI_MISSION,
	        pilot.Handle, heli.Handle, 0, target.Handle, targetPos.X, targetPos.Y, targetPos.Z,
	        missionType, maxSpeed, landingRadius, calculatedHeading, -1, (int)desiredAltitude, -1.0f, 0);
	}


	/// <summary>
	/// Returns true only when the ray from start to end hits nothing at all, since every intersect
	/// flag is set.
	/// </summary>
	bool CheckLineOfSight(Vector3 start, Vector3 end)
	{
	    var raycast = World.Raycast(start, end, IntersectFlags.Everything);

	    return !raycast.DidHit;
	}
	
	/// <summary>
	/// Adds 20 health and 10 armor per call, capped at 900 and 100. For example, 885 health and 95
	/// armor become 900 and 100, logged as +15 and +5.
	/// </summary>
	void HealHitman()
	{
	    if (hitman != null && hitman.Exists() && !hitman.IsDead)
	    {
	        int maxHealth = 900;
	        int maxArmor = 100;
	        int healRate = 20;
	        int armorRate = 10;

	        int previousHealth = hitman.Health;
	        int previousArmor = hitman.Armor;

	        // Math.Min also applies to values already over the cap, so health above 900 is set to
	        // 900 on the next call.
	        hitman.Health = Math.Min(hitman.Health + healRate, maxHealth);
	        hitman.Armor = Math.Min(hitman.Armor + armorRate, maxArmor);

	        // Logs only when a value rose, so a fully healed hitman produces no entry.
	        if (hitman.Health > previousHealth || hitman.Armor > previousArmor)
	        {
	            Log($"[HITMAN] Healed +{hitman.Health - previousHealth} HP & Restored +{hitman.Armor - previousArmor} Armor. " +
	                $"Current: {hitman.Health}/{maxHealth} HP, {hitman.Armor}/{maxArmor} Armor.");
	        }
	    }
	}
	
	
	
	/// <summary>
	/// Checks the helicopter, the pilot and the hitman in that order and logs the first one that
	/// fails, so only one reason is reported per call.
	/// </summary>
	void RepairHitmanHeli()
	{
	    if (hitmanHeli == null || !hitmanHeli.Exists() || hitmanHeli.IsDead)
	    {
	        Log($"[HITMAN] Cannot repair: Helicopter is missing or destroyed.");
	        return;
	    }

	    if (pilot == null || !pilot.Exists() || pilot.IsDead)
	    {
	        Log($"[HITMAN] Cannot repair: Pilot is missing or dead.");
	        return;
	    }
	    
	    if (hitman == null || !hitman.Exists() || hitman.IsDead)
	    {
	        Log($"[HITMAN] Cannot repair: Hitman is missing or dead.");
	        return;
	    }

	    float maxDistance = 10.0f; // Pilot must be within N meters to fix the heli

	    // The 10 m limit holds while the pilot sits in the helicopter and fails once the pilot is
	    // out and away from it.
	    float distanceToHeli = pilot.Position.DistanceTo(hitmanHeli.Position);

	    if (distanceToHeli > maxDistance)
	    {
	        Log($"[HITMAN] Repair failed: Pilot is too far from the helicopter ({distanceToHeli:F1}m away). Must be within {maxDistance}m.");
	        return;
	    }

	    float maxEngineHealth = 1000f;
	    float maxBodyHealth = 1000f;
	    float maxFuelHealth = 1000f;
	    float repairRate = 75f;

	    float previousEngineHealth = hitmanHeli.EngineHealth;
	    float previousBodyHealth = hitmanHeli.BodyHealth;
	    float previousFuelHealth = hitmanHeli.PetrolTankHealth;

	    // Each of the three values gains 75 per call, up to 1000. For example, engine 960, body
	    // 1000 and tank 400 become 1000, 1000 and 475, logged as +40, +0 and +75.
	    hitmanHeli.EngineHealth = Math.Min(hitmanHeli.EngineHealth + repairRate, maxEngineHealth);
	    hitmanHeli.BodyHealth = Math.Min(hitmanHeli.BodyHealth + repairRate, maxBodyHealth);
	    hitmanHeli.PetrolTankHealth = Math.Min(hitmanHeli.PetrolTankHealth + repairRate, maxFuelHealth);

	    if (hitmanHeli.EngineHealth > previousEngineHealth ||
	        hitmanHeli.BodyHealth > previousBodyHealth ||
	        hitmanHeli.PetrolTankHealth > previousFuelHealth)
	    {
	        Log($"[HITMAN] Repaired +{hitmanHeli.EngineHealth - previousEngineHealth} Engine HP, " +
	            $"+{hitmanHeli.BodyHealth - previousBodyHealth} Body HP, " +
	            $"+{hitmanHeli.PetrolTankHealth - previousFuelHealth} Fuel HP. " +
	            $"Current: {hitmanHeli.EngineHealth}/{maxEngineHealth} Engine, {hitmanHeli.BodyHealth}/{maxBodyHealth} Body, {hitmanHeli.PetrolTankHealth}/{maxFuelHealth} Fuel.");
	    }
	}
	
	
	
	
	
	// Log Function
	void Log(string message, bool logFullData = false)
	{
	    // Any exception from file access or entity reads is caught here and shown through
	    // DebugMessageSub, so it does not reach the calling loop.
	    try
	    {
	        if (string.IsNullOrEmpty(message))
	        {
	            DebugMessageHelp("~r~[LOG ERROR] Message is null or empty!");
	            return; // Exit to prevent logging empty messages
	        }

	        DateTime now = DateTime.Now;

	        // Prevent log spam within 100ms
	        if ((now - lastLogTime).TotalMilliseconds < 100) return;

	        // A message is dropped if it comes less than 100 ms after the last written entry or
	        // matches that entry's text. lastLoggedMessage changes only on a write, so a loop that
	        // repeats the same text writes it once until some other message is logged.
	        if (message == lastLoggedMessage) return; // Prevent duplicates
	        lastLoggedMessage = message; // Store last message
	        lastLogTime = now;

	        // The file is opened for append on every call and closed by the using block.
	        string logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GTA5HitmanAI/debuglog");
	        string logFile = Path.Combine(logDirectory, "AIChopperTactics.log");

	        if (!Directory.Exists(logDirectory))
	        {
	            Directory.CreateDirectory(logDirectory);
	        }

	        using (StreamWriter writer = new StreamWriter(logFile, true))
	        {
	            // While hitmanEntered is set, each entry carries a snapshot of the fight. Null
	            // entities fall back to 0, -1 or false, and a distance or health of -1 prints as
	            // N/A.
	            if (hitmanEntered)
	            {
	                // Extract AI Data for Debugging
	                float targetSpeed = pedTarget?.Velocity.Length() ?? 0f;
	                float heliSpeed = hitmanHeli?.Speed ?? 0.0f;
	                float distance = (hitmanHeli != null && pedTarget != null) ? hitmanHeli.Position.DistanceTo(pedTarget.Position) : -1f;
	                bool lineOfSight = (hitmanHeli != null && pedTarget != null) ? CheckLineOfSight(hitmanHeli.Position, pedTarget.Position) : false;
	                bool hitmanShooting = hitman?.IsShooting ?? false;
	                int ammoLeft = hitman?.Weapons?.Current?.Ammo ?? 0;
	                float targetHealth = pedTarget?.Health ?? -1f;
	                float hitmanHealth = hitman?.Health ?? -1f;
	                float heliAltitude = hitmanHeli?.Position.Z ?? -1f;
	                float heliHeading = hitmanHeli?.Heading ?? -1f;
	                float engineHealth = hitmanHeli?.EngineHealth ?? -1f;
	                float bodyHealth = hitmanHeli?.BodyHealth ?? -1f;
	                int pilotTask = pilot?.TaskSequenceProgress ?? -1;  // Pilot AI Task
	                int hitmanTask = hitman?.TaskSequenceProgress ?? -1;  // Hitman AI Task
	                double timeSinceLastShot = (now - lastShotFiredTime).TotalSeconds;

	                // distance is -1 when either entity is null, and DetermineAIState reports that
	                // as Hovering & Suppressing.
	                string currentAIState = DetermineAIState(distance);

	                string extendedLog = $" | Distance: {(distance >= 0 ? $"{distance:F2}m" : "N/A")} | " +
	                 		  $"HeliSpeed: {heliSpeed:F2} m/s | " +
    						  $"TargetSpeed: {targetSpeed:F2} m/s | " +
	                $"PilotTask: {pilotTask} | " +          // Log Pilot Task
                    $"HitmanTask: {hitmanTask} | " +          // Log Hitman Task
	                  $"AI State: {currentAIState} | " +
	                  $"LineOfSight: {(lineOfSight ? "Yes" : "No")} | " +
	                  $"HitmanShooting: {(hitmanShooting ? "Yes" : "No")} | " +
	                  $"AmmoLeft: {ammoLeft} | " +
	                  $"TargetHealth: {(targetHealth >= 0 ? $"{targetHealth}" : "N/A")} | " +
	                  $"HitmanHealth: {(hitmanHealth >= 0 ? $"{hitmanHealth}" : "N/A")} | " +
	                  $"HeliHealth: Engine {engineHealth:F1} | Body {bodyHealth:F1} | " +
	                  $"HeliAltitude: {heliAltitude:F2} | " +
	                  $"HeliHeading: {heliHeading:F1} | " +
	                  $"LastShotFired: {timeSinceLastShot:F1}s ago ";

	                writer.WriteLine($"{now:HH:mm:ss} - {message}{extendedLog}");
	                writer.WriteLine(""); // **Line Break After Entry**  
	                writer.Flush();
	                logCounter++;

	                if (logFullData)
	                {
	                    // This nested call goes through the same throttle and duplicate checks as
	                    // any other message.
	                    Log("~g~[LOG FULL DATA] Logged extra AI details.");
	                }
	            }
	            else
	            {
	                writer.WriteLine($"{now:HH:mm:ss} - {message}");
	                writer.WriteLine(""); // **Line Break After Entry**  
	                writer.Flush();
	                logCounter++;
	            }
	        }

	        // The on-screen copy appears only for messages that passed the filters, because
	        // filtered ones return earlier.
	        DebugMessageSub($"~g~[LOGGED] {message}");

	    }
	    catch (Exception ex)
	    {
	        DebugMessageSub($"~r~[LOG ERROR] {ex.Message}");
	    }
	}
	
   /// <summary>
   /// Buckets distance with the same 200 m and 50 m thresholds that AIChopperTactics uses. For
   /// example, 220 gives Chasing Target, 120 gives Strafing Attack, and 30 or -1 gives Hovering
   /// &amp; Suppressing.
   /// </summary>
   string DetermineAIState(float distance)
    {
        if (distance > 200f) return "Chasing Target";
        else if (distance > 50f) return "Strafing Attack";
        else return "Hovering & Suppressing";
    }	
	
	 bool IsHitmanInHelicopterRearSeat()
    {
        if (hitman == null || !hitman.Exists() || !hitman.IsInVehicle()) return false;

        // Checks whatever vehicle the hitman is in, not hitmanHeli specifically.
        Vehicle heli = hitman.CurrentVehicle;
        if (!heli.Model.IsHelicopter) return false;

        // In ScriptHookVDotNet's VehicleSeat the driver is -1 and the front passenger is 0, so
        // seat > 0 means a rear or later seat.
        int seat = (int)hitman.SeatIndex;
        if (seat > 0)
        {
            return true;
        }
        return false;
    }
	
	
	
	
	 /// <summary>
	 /// Within 20 m the hitman tries a grenade and then a Molotov, each with its own cooldown. It
	 /// returns true even when both are skipped by cooldown, and a full run blocks for about 3 s of
	 /// Wait.
	 /// </summary>
	 bool UseExplosives()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead) return false;
        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead) return false;

        float distance = hitman.Position.DistanceTo(pedTarget.Position);

        if (distance < 20f)
        {
            ThrowGrenade();
            ThrowMolotov();
            return true;
        }

        return false;
    }

    /// <summary>
    /// True if the target is in cover or in a vehicle, is more than 15 m away, or more than two
    /// peds within 20 m are fighting the hitman. Three attackers nearby is enough even at 5 m in
    /// the open.
    /// </summary>
    bool ShouldUseExplosives()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead || pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead) return false;

        float distance = hitman.Position.DistanceTo(pedTarget.Position);
        bool targetInCover = pedTarget.IsInCover;
        bool targetInVehicle = pedTarget.IsInVehicle();
        Ped[] nearbyPeds = World.GetNearbyPeds(hitman, 20f);
        bool outnumbered = nearbyPeds.Count(p => p.IsInCombatAgainst(hitman)) > 2;

        return targetInCover || targetInVehicle || outnumbered || distance > 15f;
    }
 	
	 
	 
	        
	 /// <summary>
	 /// The cooldown time is stamped as soon as the check passes, before the grenade is given or
	 /// thrown.
	 /// </summary>
	 void ThrowGrenade()
    {
        if (!hitman.Exists() || hitman.IsDead) return;

        DateTime now = DateTime.Now;
        if ((now - lastGrenadeThrowTime).TotalMilliseconds < grenadeCooldown)
        {
            if (debugMode) Log("~y~Hitman is waiting before throwing another Grenade!");
            return;
        }
        lastGrenadeThrowTime = now;

        if (!hitman.Weapons.HasWeapon(WeaponHash.Grenade))
        {
            hitman.Weapons.Give(WeaponHash.Grenade, 5, true, true); // Add armed grenades
        }

        Log("~r~Hitman is throwing a grenade!");

        hitman.Weapons.Select(WeaponHash.Grenade); // Switch to grenade
        Wait(300); // Wait for weapon to switch

        // The throw point is read once here and is not updated during the following wait.
        Function.Call(Hash.TASK_THROW_PROJECTILE, hitman, pedTarget.Position.X, pedTarget.Position.Y, pedTarget.Position.Z); // Throw at target
        Wait(1200); // Allow time for throw animation

        // FightAgainst replaces the throw task, which is why it comes only after the 1200 ms wait.
        hitman.Task.FightAgainst(pedTarget); // Resume combat
    }

    
    
    /// <summary>
    /// Follows the same sequence and timing as ThrowGrenade but uses its own lastMolotovThrowTime
    /// and molotovCooldown, so a grenade and a Molotov can be thrown back to back.
    /// </summary>
    void ThrowMolotov()
    {
        if (!hitman.Exists() || hitman.IsDead) return;

        DateTime now = DateTime.Now;
        if ((now - lastMolotovThrowTime).TotalMilliseconds < molotovCooldown)
        {
            if (debugMode) Log("~y~Hitman is waiting before throwing another Molotov!");
            return;
        }
        lastMolotovThrowTime = now;

        if (!hitman.Weapons.HasWeapon(WeaponHash.Molotov))
        {
            hitman.Weapons.Give(WeaponHash.Molotov, 5, true, true); // Add armed molotov
        }

        Log("~r~Hitman is throwing a Molotov!");

        hitman.Weapons.Select(WeaponHash.Molotov); // Switch to molotov
        Wait(300); // Wait for weapon to switch

        Function.Call(Hash.TASK_THROW_PROJECTILE, hitman, pedTarget.Position.X, pedTarget.Position.Y, pedTarget.Position.Z); // Throw at target
        Wait(1200); // Allow time for throw animation

        hitman.Task.FightAgainst(pedTarget); // Resume combat
    }


    /// <summary>
    /// Checks run in order: in combat, within 30 m, cooldown, target still (under 0.2 m/s) or in a
    /// vehicle, then clear line of sight. The first failure returns false. This method only reads
    /// the cooldown; ThrowStickyBomb stamps it.
    /// </summary>
    bool ShouldThrowStickyBomb()
    {
        if (!hitman.Exists() || hitman.IsDead || !hitman.IsInCombat) return false;

        float distance = hitman.Position.DistanceTo(pedTarget.Position);
        DateTime now = DateTime.Now;

        if (distance > 30f)
        {
            if (debugMode) Log("~y~Target too far for sticky bomb!");
            return false;
        }

        if ((now - lastStickyBombThrowTime).TotalMilliseconds < stickyBombCooldown)
        {
            if (debugMode) Log("~y~Sticky bomb cooldown active!");
            return false;
        }

        bool targetStationary = pedTarget.Velocity.Length() < 0.2f;
        bool inVehicle = pedTarget.IsInVehicle();

        if (!(targetStationary || inVehicle))
        {
            if (debugMode) Log("~y~Player moving too much for sticky bomb!");
            return false;
        }

        bool lineOfSightClear = Function.Call<bool>(Hash.HAS_ENTITY_CLEAR_LOS_TO_ENTITY, hitman, pedTarget, 17);
        if (!lineOfSightClear)
        {
            if (debugMode) Log("~y~No clear line of sight for sticky bomb!");
            return false;
        }

        return true;
    }

    

    /// <summary>
    /// Makes no distance, cooldown or line-of-sight checks of its own. It blocks for 3 s of Wait
    /// before searching for the bomb, then up to 15 s more in WaitForSafeDetonation.
    /// </summary>
    void ThrowStickyBomb()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead) return;

        // Measured before the throw, so the logged distance is the range at the start, not where
        // the bomb landed.
        float distance = hitman.Position.DistanceTo(pedTarget.Position);

        if (!hitman.Weapons.HasWeapon(WeaponHash.StickyBomb))
        {
            hitman.Weapons.Give(WeaponHash.StickyBomb, 5, true, true); // Add armed sticky bombs
        }

        hitman.Weapons.Select(WeaponHash.StickyBomb);
        Wait(500);

        Function.Call(Hash.TASK_AIM_GUN_AT_ENTITY, hitman, pedTarget, 1000);
        Wait(500);
        Function.Call(Hash.TASK_THROW_PROJECTILE, hitman, pedTarget.Position.X, pedTarget.Position.Y, pedTarget.Position.Z);
        Wait(2000);

        // **Fetch bomb position**
        Vector3 bombPosition = GetLastStickyBombPosition();

        if (debugMode) Log($"~g~Last detected sticky bomb position: {bombPosition}");

        // The cooldown is stamped after the throw and the search, about 3 s after the method
        // started, whether or not a bomb was found.
        lastStickyBombThrowTime = DateTime.Now;
        if (debugMode) Log($"~r~Hitman threw a sticky bomb at {distance:0.0}m!");

        // Vector3.Zero is the not-found result of GetLastStickyBombPosition, so detonation is
        // awaited only when a bomb was located.
        if (bombPosition != Vector3.Zero)
        {
            WaitForSafeDetonation(bombPosition);
        }
    }

    
    
    
    /// <summary>
    /// Searches within 30 m of the hitman, first for the closest thrown projectile and then for the
    /// first prop with the sticky bomb model. Each hit places a map marker, so every call that
    /// finds a bomb adds another one.
    /// </summary>
    Vector3 GetLastStickyBombPosition()
    {
        if (!hitman.Exists()) return Vector3.Zero;

        Vector3 bombPosition = Vector3.Zero;

        // **Method 1: Get closest thrown projectile**
        Entity thrownBomb = World.GetClosestThrownProjectile(hitman.Position, 30f);
        // A projectile moving at 0.1 m/s or faster is ignored, and the prop scan runs instead.
        if (thrownBomb != null && thrownBomb.Velocity.Length() < 0.1f)
        {
            bombPosition = thrownBomb.Position;
            AddMarker(bombPosition, BlipSprite.Standard, BlipColor.Blue, "Closest Thrown Sticky Bomb");
        }

        // **Method 2: Check all world props for StickyBomb model**
        if (bombPosition == Vector3.Zero)
        {
            // A placed sticky bomb is a prop of the w_ex_pe model.
            int stickyBombModelHash = new Model("w_ex_pe").Hash;
            // Walks every prop in the world and stops at the first match in enumeration order,
            // which need not be the nearest one.
            foreach (Prop prop in World.GetAllProps())
            {
                if (prop.Model.Hash == stickyBombModelHash && prop.Position.DistanceTo(hitman.Position) < 30f)
                {
                    bombPosition = prop.Position;
                    AddMarker(bombPosition, BlipSprite.Standard, BlipColor.Red, "World Prop Sticky Bomb");
                    break;
                }
            }
        }

        return bombPosition;
    }

    

    /// <summary>
    /// Polls every 500 ms for up to 15000 ms, so there are at most 30 checks. Each check logs, and
    /// the Log filters decide which lines are actually written.
    /// </summary>
    void WaitForSafeDetonation(Vector3 bombPosition)
    {
        if (!hitman.Exists() || hitman.IsDead) return;

        Log("~r~Hitman is waiting to detonate the bomb!");

        int maxWaitTime = 15000; // Extend wait time to 15 sec
        int currentWaitTime = 0;
        bool detonationReady = false;

        while (currentWaitTime < maxWaitTime)
        {
            // Positions are read fresh on each poll, so a target that moves next to the bomb is
            // seen within 500 ms.
            float playerDistance = pedTarget.Position.DistanceTo(bombPosition);
            float hitmanDistance = hitman.Position.DistanceTo(bombPosition);
            bool inVehicle = pedTarget.IsInVehicle();
            Vehicle playerVehicle = inVehicle ? pedTarget.CurrentVehicle : null;
            float vehicleDistance = inVehicle ? playerVehicle.Position.DistanceTo(bombPosition) : float.MaxValue;

            Log($"~y~Checking... Player: {playerDistance}m | Vehicle: {vehicleDistance}m | Hitman: {hitmanDistance}m");

            // Ready when the target or its vehicle is under 5 m from the bomb and the hitman is
            // over 10 m away. A target at 3 m with the hitman at 12 m detonates; with the hitman
            // at 8 m it keeps waiting.
            if (playerDistance < 5f || (inVehicle && vehicleDistance < 5f))
            {
                if (hitmanDistance > 10f)
                {
                    Log("~r~BOOM! Hitman detonated the sticky bomb!");
                    detonationReady = true;
                    break;
                }
                else
                {
                    Log("~y~Hitman too close to safely detonate!");
                }
            }

            Wait(500);
            currentWaitTime += 500;
        }

        if (detonationReady)
        {
            Log("~r~Detonating sticky bomb now!");
            // DetonateStickyBomb searches for the bomb again rather than using bombPosition, so it
            // explodes wherever that new search finds one.
            DetonateStickyBomb();
        }
        else
        {
            Log("~y~Detonation conditions never met!");
        }
    }

    
    
    
    /// <summary>
    /// Creates a new explosion with ADD_EXPLOSION at the located point. The thrown bomb entity
    /// itself is not triggered or removed by this code.
    /// </summary>
    void DetonateStickyBomb()
    {
	      DebugMessageSub("✅ Detonate Sticky Bomb Called");
        if (!hitman.Exists() || hitman.IsDead) return;

        Log("~r~Hitman manually detonating the sticky bomb!");

        // This second search also adds another map marker for the same bomb when it finds one.
        Vector3 bombPosition = GetLastStickyBombPosition();
        if (bombPosition != Vector3.Zero)
        {
            Log($"~g~Boom! Detonating at {bombPosition}");
            Function.Call(Hash.ADD_EXPLOSION, bombPosition.X, bombPosition.Y, bombPosition.Z, 2, 5.0f, true, false, 1.0f);
        }
        else
        {
            Log("~r~No sticky bomb detected! Detonation failed.");
        }
    }
}
