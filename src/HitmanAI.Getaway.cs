/*
 * Drives the hitman ped's getaway in this ScriptHookVDotNet script: it finds, spawns or boards a
 * car, makes him run, flee or stop fighting, heals him, and moves his helicopter to a hover point
 * before a rappel. The methods share the class fields hitman, pedTarget, hitmanVehicle,
 * hitmanHeli, pilot and the flags debugMode, hitModeComplete, hitmanEscape and
 * evacuatedFromHitmanHeli. EnterTargetedVehicle falls back to TargetClosestCar, which can fall
 * back to SpawnClosestCar. Most methods loop on Wait, so each call holds this script's own
 * execution until its exit condition is met while the game keeps running.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;

public partial class HitmanAI : Script
{
    /// <summary>
    /// Needs the hitman alive, in the driver seat of the hitmanVehicle field, and a living target.
    /// It fires for durationMs without checking the target again, then clears every task the hitman
    /// has.
    /// </summary>
    private void VehicleDriverShootAtTarget(int durationMs)
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[VehicleDriverShootAtTarget] ERROR: Hitman is missing or dead.");
            return;
        }

        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[VehicleDriverShootAtTarget] ERROR: Target is missing or dead.");
            return;
        }

        if (hitmanVehicle == null || !hitmanVehicle.Exists())
        {
            Log("[VehicleDriverShootAtTarget] ERROR: Hitman has no valid vehicle.");
            return;
        }

        if (hitman.SeatIndex != VehicleSeat.Driver)
        {
            Log("[VehicleDriverShootAtTarget] ERROR: Hitman is NOT the driver.");
            return;
        }

        // Ensure weapon is WEAPON_MICROSMG
        if (!hitman.Weapons.HasWeapon(WeaponHash.MicroSMG))
        {
            // Only given when missing, so an existing Micro SMG keeps its ammo count; the
            // selection below still runs for an owned but unequipped weapon.
            hitman.Weapons.Give(WeaponHash.MicroSMG, 999, true, true);
        }
        if (hitman.Weapons.Current.Hash != WeaponHash.MicroSMG)
        {
            hitman.Weapons.Select(WeaponHash.MicroSMG);
            Log("[Hitman] Equipped Micro SMG.");
        }

        Log($"[VehicleDriverShootAtTarget] Hitman shooting at {pedTarget.Handle} for {durationMs}ms.");
        // The native task keeps firing until the ClearAll below removes it.
        Function.Call(Hash.TASK_VEHICLE_SHOOT_AT_PED, hitman, pedTarget, 1.0f);

        Wait(durationMs);

        // ClearAll removes all tasks, including any driving task, so the caller must give a new
        // order after this returns.
        hitman.Task.ClearAll();
        Log("[VehicleDriverShootAtTarget] Hitman stopped shooting.");
    }

    /// <summary>
    /// The parameters hide the fields of the same names, so a car found or spawned here is assigned
    /// to the local hitmanVehicle only, not to the field. The target is read from the pedTarget
    /// field.
    /// </summary>
    private void EnterTargetedVehicle(Vehicle hitmanVehicle, Ped hitman)
    {

        if (hitman == null || !hitman.Exists() || hitman.IsDead || pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[EnterTargetedVehicle] ERROR: Invalid hitman or target.");
            return;
        }

        Log("[EnterTargetedVehicle] Hitman is attempting to enter a vehicle...");
        // Blocking non-temporary events and AlwaysKeepTask stop the hitman from dropping the enter
        // order to react to gunfire or threats.
        Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, hitman, true);
        hitman.AlwaysKeepTask = true;
        hitman.CanBeTargetted = false;
        // Config flag 281 and CanBeTargetted are reset at the end of the method, and on the
        // stranded return below.
        hitman.SetConfigFlag(281, true);
        // Fallback chain: the passed vehicle, then a scan by TargetClosestCar (which makes him run
        // and may itself spawn a car), then a direct spawn.
        if (hitmanVehicle == null || !hitmanVehicle.Exists())
        {
            Log("[EnterTargetedVehicle] Provided vehicle is invalid. Searching for a new one...");
            hitmanVehicle = TargetClosestCar(hitman, pedTarget, debugMode);

            if (hitmanVehicle == null || !hitmanVehicle.Exists())
            {
                Log("[EnterTargetedVehicle] No vehicles found nearby. Spawning one...");
                hitmanVehicle = SpawnClosestCar();

                if (hitmanVehicle == null || !hitmanVehicle.Exists())
                {
                    Log("[EnterTargetedVehicle] ERROR: Could not find or spawn a vehicle. Hitman is stranded.");
                    hitman.CanBeTargetted = true;
                    hitman.SetConfigFlag(281, false);
                    return;
                }
            }
        }

        if (debugMode)
        {
            // Any blip already on the car is removed first so the car carries only the red debug
            // blip, kept in the hitmanVehicleBlip field.
            if (hitmanVehicle.AttachedBlip != null && hitmanVehicle.AttachedBlip.Exists())
            {
                hitmanVehicle.AttachedBlip.Delete();
            }

            hitmanVehicleBlip = hitmanVehicle.AddBlip();
            hitmanVehicleBlip.Sprite = BlipSprite.PersonalVehicleCar;
            hitmanVehicleBlip.Color = BlipColor.Red;
            hitmanVehicleBlip.Name = "Target Vehicle";

            Log("[TargetClosestCar] Debug mode enabled: Added blip to vehicle.");
        }

        hitman.Task.ClearAll();
        hitman.Task.EnterVehicle(hitmanVehicle, VehicleSeat.Driver, -1, 2.0f);

        // Ends when the hitman is in a vehicle or dead, the car is gone, destroyed or moving at 3
        // or more, or the target is gone or dead. Each pass also fires the grenade launcher.
        while (hitmanVehicle != null && hitmanVehicle.Exists() && !hitmanVehicle.IsConsideredDestroyed &&
               hitman.Exists() && !hitman.IsDead && !hitman.IsInVehicle() &&
               pedTarget.Exists() && !pedTarget.IsDead && hitmanVehicle.Speed < 3.0f)
        {
            FireGrenadeLauncherAtTarget();
            float distanceFromTarget = hitman.Position.DistanceTo(pedTarget.Position);

            // Over 400 m from the target the walk is skipped and he is placed in the driver seat
            // at once.
            if (distanceFromTarget > 400.0f && !hitman.IsInVehicle())
            {
                Log("[EnterTargetedVehicle] Hitman is too far, warping into vehicle.");
                hitman.SetIntoVehicle(hitmanVehicle, VehicleSeat.Driver);
                break;
            }

            // A fall cancels the enter task, so it waits in 100 ms steps until he is up and then
            // gives the order again.
            if (hitman.IsRagdoll || hitman.IsGettingUp)
            {
                Log("[EnterTargetedVehicle] Hitman was knocked down! Waiting for recovery...");
                while (hitman.Exists() && !hitman.IsDead && (hitman.IsRagdoll || hitman.IsGettingUp))
                {
                    Wait(100);
                }
                Log("[EnterTargetedVehicle] Hitman recovered, reattempting entry.");
                hitman.Task.ClearAll();
                hitman.Task.EnterVehicle(hitmanVehicle, VehicleSeat.Driver, -1, 2.0f);
            }

            // With no enter-vehicle task running (task 160), for instance after the launcher shot
            // above replaced it, the enter order is given again.
            if (!hitman.IsInVehicle() && !Function.Call<bool>(Hash.GET_IS_TASK_ACTIVE, hitman, 160))
            {
                Log("[EnterTargetedVehicle] Hitman has no active task");
                hitman.Task.ClearAll();
                hitman.Task.EnterVehicle(hitmanVehicle, VehicleSeat.Driver, -1, 2.0f);
            }

            // While the enter animation is running it only polls every 250 ms, so the checks above
            // are not repeated mid-entry.
            while (hitmanVehicle != null && hitmanVehicle.Exists() && !hitmanVehicle.IsConsideredDestroyed &&
                   hitman.Exists() && !hitman.IsDead && !hitman.IsInVehicle() &&
                   pedTarget.Exists() && !pedTarget.IsDead && hitmanVehicle.Speed < 3.0f &&
                   hitman.IsEnteringVehicle)
            {
                Wait(250);
            }

            Wait(250);
        }
        
        // Reached on every way out of the loop, including death or a destroyed car, so
        // targetability and flag 281 are restored in each case.
        Log("[EnterTargetedVehicle] Hitman successfully entered a vehicle.");
        hitman.CanBeTargetted = true;
        hitman.SetConfigFlag(281, false);
    }

    /// <summary>
    /// Picks one of five models at random, places it on the nearest street point to a spot 3 m
    /// behind the hitman, facing his heading, and dresses it. Returns null if the hitman is invalid
    /// or the game did not create the car.
    /// </summary>
    private Vehicle SpawnClosestCar()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[SpawnClosestCar] ERROR: Hitman is missing or dead. Cannot spawn a vehicle.");
            return null;
        }

        Log("[SpawnClosestCar] Finding a street near the hitman...");

        VehicleHash[] possibleVehicles = {
            VehicleHash.Fugitive,
            VehicleHash.Tailgater,
            VehicleHash.Stanier,
            VehicleHash.Schafter2,
            VehicleHash.Dominator
    };

        // A new Random per call is time-seeded, so two calls in quick succession can pick the same
        // model.
        Random random = new Random();
        VehicleHash spawnedVehicle = possibleVehicles[random.Next(possibleVehicles.Length)];

        Vector3 hitmanPosition = hitman.Position + hitman.ForwardVector * -3.0f;
        // The street point is the next road position the game finds, which can be some distance
        // from the hitman, not right beside him.
        Vector3 hitmanStreetPos = World.GetNextPositionOnStreet(hitmanPosition);
        Vehicle hitmanVehicle = World.CreateVehicle(spawnedVehicle, hitmanStreetPos, hitman.Heading);

        if (hitmanVehicle != null && hitmanVehicle.Exists())
        {
            Log($"[SpawnClosestCar] Spawned {hitmanVehicle.DisplayName} at {hitmanStreetPos}.");
            hitmanVehicle.Mods.PrimaryColor = VehicleColor.MatteBlack;
            hitmanVehicle.Mods.SecondaryColor = VehicleColor.MatteBlack;
            hitmanVehicle.Mods.WindowTint = VehicleWindowTint.Limo;

            hitmanVehicle.Mods.InstallModKit();
            hitmanVehicle.Mods.LicensePlate = "Hitman";

            hitmanVehicle.Mods.RimColor = VehicleColor.MetallicBlackRed;

            // Persistent so the game does not clean it up; nothing here releases it later.
            hitmanVehicle.IsPersistent = true;

            return hitmanVehicle;
        }

        Log("[SpawnClosestCar] Failed to spawn vehicle.");
        return null;
    }

    /// <summary>
    /// Walks the given ped to a fixed coordinate and holds the caller until he is within 2 m,
    /// despawned or dead. There is no time limit.
    /// </summary>
    private void SendHitmanToStripClub(Ped hitman)
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[Hitman] ERROR: Hitman is invalid or dead.");
            return;
        }

        Vector3 stripClubLocation = new Vector3(129.245f, -1299.355f, 29.233f);
        Log("[Hitman] Sending hitman to the strip club...");

        hitman.Task.FollowNavMeshTo(stripClubLocation, null, -1, 0.25f);

        while (hitman.Exists() && !hitman.IsDead && hitman.Position.DistanceTo(stripClubLocation) > 2.0f)
        {
            Wait(500);

            // A fall cancels the navmesh task, so it waits for recovery and sends him again.
            if (hitman.IsRagdoll || hitman.IsGettingUp)
            {
                Log("[Hitman] Hitman got knocked down on the way! Waiting for recovery...");
                while (hitman.Exists() && !hitman.IsDead && (hitman.IsRagdoll || hitman.IsGettingUp))
                {
                    Wait(100);
                }
                Log("[Hitman] Hitman recovered, reattempting to go to the strip club.");
                hitman.Task.ClearAll();
                hitman.Task.FollowNavMeshTo(stripClubLocation, null, -1, 0.25f);
            }
        }

        Log("[Hitman] Hitman arrived at the strip club!");
    }

    /// <summary>
    /// Sends the hitman running 15 m away from the target, then scans every 250 ms for the nearest
    /// empty, stopped, driveable car near a road. The radius starts at 300 m and grows 50 m a pass;
    /// past 500 it wraps to 50, so the radii run 300, 350, 400, 450, 500, 50, 100 and so on.
    /// Returns the first pick, made persistent, or null when a ped dies, the target goes or
    /// hitModeComplete is set.
    /// </summary>
    private Vehicle TargetClosestCar(Ped hitman, Ped pedTarget, bool debugMode)
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead || pedTarget == null || !pedTarget.Exists() || !pedTarget.IsAlive)
        {
            Log("[TargetClosestCar] ERROR: Hitman or Target is missing or dead. Cannot search for a car.");
            return null;
        }

        Log("[TargetClosestCar] BEGINNING VEHICLE SEARCH...");

        Vehicle foundVehicle = null;
        float searchRadius = 300f;
        float maxRadius = 500f;
        int searchAttempts = 0;

        // Unit vector from the target towards the hitman, scaled to 15 m.
        Vector3 awayFromTarget = (hitman.Position - pedTarget.Position).Normalized * 15f;
        hitman.Task.RunTo(hitman.Position + awayFromTarget, true);
        hitman.AlwaysKeepTask = true;

        Log($"[TargetClosestCar] Hitman started running from {pedTarget.Position}.");
        
        while (hitman != null && hitman.Exists() && !hitman.IsDead && pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead && foundVehicle == null && !hitModeComplete)
        {
            searchAttempts++;
            // From the tenth pass on the hitman is ordered to fight each pass, but the run order
            // below replaces it on any pass where his speed is under 1.
            if (searchAttempts >= 10)
            {
                hitman.Task.FightAgainst(pedTarget);
            }
            Log($"[TargetClosestCar] SEARCH ATTEMPT {searchAttempts}: Radius = {searchRadius}m");
            FireGrenadeLauncherAtTarget();
            if (hitman != null && hitman.Exists() && !hitman.IsDead && foundVehicle == null && pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead)
            {
                float distanceFromTarget = hitman.Position.DistanceTo(pedTarget.Position);
                // Far from the target he gets a spawned car, but the scan below still runs this
                // pass. If it finds a car, that car is returned and the spawned one is left behind
                // as a persistent car; if not, the spawned car is returned after the loop.
                if (distanceFromTarget > 400f)
                {
                    Log("[Hitman] Spawning Car Beside hitman");
                    foundVehicle = SpawnClosestCar();
                }
            }
            float hitmanSpeed = hitman.Velocity.Length();
            Log($"[TargetClosestCar] Hitman Speed: {hitmanSpeed} m/s");
            
            if (hitmanSpeed < 1.0f)
            {
                Log("[TargetClosestCar] WARNING: Hitman is not moving fast. Reissuing movement task.");
                // The run point is taken from his current position, so each reissue pushes him a
                // further 15 m away.
                hitman.Task.RunTo(hitman.Position + awayFromTarget, true);
            }

            Vehicle[] nearbyVehicles = World.GetNearbyVehicles(hitman.Position, searchRadius);

            if (nearbyVehicles.Length > 0)
            {
                Log($"[TargetClosestCar] Found {nearbyVehicles.Length} vehicles in radius {searchRadius}m");

                Vehicle closestVehicle = null;
                float closestDistance = float.MaxValue;

                foreach (Vehicle vehicle in nearbyVehicles)
                {
                    if (vehicle != null && vehicle.Exists() && vehicle.IsDriveable)
                    {
                        // continue inside the switch moves on to the next vehicle in the foreach,
                        // skipping emergency, military, helicopter and bicycle classes.
                        switch (vehicle.ClassType)
                        {
                            case VehicleClass.Emergency:
                            case VehicleClass.Helicopters:
                            case VehicleClass.Military:
                            case VehicleClass.Cycles:
                                Log("[TargetClosestCar] Skipping restricted vehicle: " + vehicle.DisplayName);
                                continue;
                        }

                        float vehicleSpeed = vehicle.Speed;

                        float vehicleDistance = hitman.Position.DistanceTo(vehicle.Position);

                        // A car more than 5 m from its nearest street point, such as one deep in a
                        // lot or off-road, is skipped.
                        Vector3 nearestRoad = World.GetNextPositionOnStreet(vehicle.Position);
                        float distanceFromRoad = nearestRoad.DistanceTo(vehicle.Position);

                        if (distanceFromRoad > 5.0f)
                        {
                            Log($"[TargetClosestCar] Skipping off-road vehicle: " + vehicle.DisplayName);
                            continue;
                        }

                        Log($"[TargetClosestCar] Checking Vehicle: {vehicle.DisplayName} | Distance: {vehicleDistance}m | Speed: {vehicleSpeed} m/s");

                        // Only the driver seat is checked; passengers do not rule a car out. The
                        // speed limit of 0.1 excludes cars that are still rolling.
                        if (vehicle.GetPedOnSeat(VehicleSeat.Driver) == null && vehicleSpeed < 0.1f)
                        {
                            // Strict less-than, so on equal distance the first car in the array is
                            // kept.
                            if (vehicleDistance < closestDistance)
                            {
                                closestDistance = vehicleDistance;
                                closestVehicle = vehicle;
                            }
                        }
                    }
                }

                if (closestVehicle != null)
                {
                    foundVehicle = closestVehicle;
                    Log($"[TargetClosestCar] SELECTED VEHICLE: {foundVehicle.DisplayName} | Distance: {closestDistance}m");
                    // Made persistent before return so it is not removed while the hitman walks to
                    // it.
                    foundVehicle.IsPersistent = true;
                    return foundVehicle;
                }
            }
            else
            {
                Log($"[TargetClosestCar] No vehicles found in search radius {searchRadius}m");
            }

            // Example: 500 becomes 550, which exceeds maxRadius, so the next pass scans 50 m.
            searchRadius += 50f;
            if (searchRadius > maxRadius)
            {
                Log("[TargetClosestCar] Search radius exceeded 500m. Resetting search area...");
                searchRadius = 50f;
            }


            Wait(250);
        }
        if (foundVehicle != null) return foundVehicle;
        Log("[TargetClosestCar] No suitable vehicle found. Exiting search.");
        return null;
    }

    /// <summary>
    /// Only checks that the ped exists, not that he is alive. ClearAllImmediately stops his current
    /// tasks at once, then flee attributes are cleared and he is told to stand still with a
    /// duration of -1.
    /// </summary>
    private void HitmanStopFlee(Ped hitman)
    {
        if (hitman == null || !hitman.Exists())
        {
            Log("[HITMAN] Cannot stop fleeing: Hitman does not exist.");
            return;
        }

        Log("[HITMAN] Stopping hitman from fleeing...");

        hitman.Task.ClearAllImmediately();
        Function.Call(Hash.SET_PED_FLEE_ATTRIBUTES, hitman, 0, false);
        Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, hitman, true);
        hitman.Task.StandStill(-1);

        Log("[HITMAN] Hitman fleeing behavior stopped.");
    }
    
    /// <summary>
    /// Does nothing unless the hitman is alive and in combat. It clears his tasks, sets the listed
    /// combat attributes and combat movement, ability and range to zero, switches him to unarmed,
    /// blocks event reactions, then makes him flee from the pedTarget field.
    /// </summary>
    private void BreakFromCombat(Ped hitman)
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[BreakFromCombat] Hitman is missing or dead. No combat to break from.");
            return;
        }

        if (!hitman.IsInCombat)
        {
            Log("[BreakFromCombat] Hitman is not in combat. No need to break.");
            return;
        }

        Log("[BreakFromCombat] Forcing hitman to break from combat.");

        hitman.Task.ClearAll();

        Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, hitman, 46, false);
        Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, hitman, 5, false);
        Function.Call(Hash.SET_PED_COMBAT_MOVEMENT, hitman, 0);
        Function.Call(Hash.SET_PED_COMBAT_ABILITY, hitman, 0);
        Function.Call(Hash.SET_PED_COMBAT_RANGE, hitman, 0);
        Function.Call(Hash.SET_CURRENT_PED_WEAPON, hitman, WeaponHash.Unarmed, true);
        Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, hitman, true);
        
        hitman.Task.ReactAndFlee(pedTarget);
        Log("[BreakFromCombat] Hitman has stopped combat and is ready for Getaway().");
    }

    /// <summary>
    /// Flees from the target and checks every 500 ms; it stops and clears tasks once 20 m away or
    /// 30 s of game time have passed, and also ends without clearing when the hitman dies or
    /// hitModeComplete is set.
    /// </summary>
    private void FleeFromPedTarget(Ped hitman)
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[FleeFromPedTarget] Hitman is missing or dead. Cannot flee.");
            return;
        }

        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[FleeFromPedTarget] pedTarget is missing or dead. No need to flee.");
            return;
        }

        Log("[FleeFromPedTarget] Hitman is attempting to flee very fast!");

        // Example: with GameTime at 100000 the flee gives up once GameTime exceeds 130000.
        int escapeTimeout = Game.GameTime + 30000;

        hitman.Task.FleeFrom(pedTarget);
        while (hitman.Exists() && !hitman.IsDead && !hitModeComplete)
        {
            float distanceFromTarget = hitman.Position.DistanceTo(pedTarget.Position);

            if (distanceFromTarget >= 20.0f)
            {
                Log("[FleeFromPedTarget] Hitman successfully escaped. Stopping flee.");
                hitman.Task.ClearAll();
                return;
            }

            if (Game.GameTime > escapeTimeout)
            {
                Log("[FleeFromPedTarget] Escape timeout reached! Stopping flee.");
                hitman.Task.ClearAll();
                return;
            }

            Wait(500);
        }
    }
    
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so a dead target stops this method only when hitmanEscape
    /// is false. It also returns when the hitman has under 400 health.
    /// </summary>
    private void OnFootTactics()
    {
        Log("In On Foot Tactics");
        if (hitman == null || !hitman.Exists() || hitman.IsDead || pedTarget == null || !pedTarget.Exists() || hitman.Health < 400 || pedTarget.IsDead && !hitmanEscape)
            return;

        // Within 200 m he fights; if he is already in combat and UseExplosives returns true, the
        // rest is skipped.
        if (hitman.Position.DistanceTo(pedTarget.Position) <= 200f)
        {
            hitman.Task.FightAgainst(pedTarget);
            
            if (hitman.IsInCombat)
            {
                if (UseExplosives()) return;
            }
        }
        
        // Distance is measured again, so both retreat checks can pass in one call and
        // HitmanRetreat can run twice.
        if (hitman.Position.DistanceTo(pedTarget.Position) > 200f)
        {
            HitmanRetreat();
        }

        FireGrenadeLauncherAtTarget();

        if (pedTarget.IsInVehicle() && hitman.Position.DistanceTo(pedTarget.Position) >= 51f)
        {
            HitmanRetreat();
        }
    }

    /// <summary>
    /// Adds 300 per pass up to 900 with no Wait, so it finishes within one tick. Example: 250 goes
    /// to 550, 850, then 900. At 900 or more nothing changes.
    /// </summary>
    private void RegenHitman()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[RegenHitman()] Cannot regenerate: Hitman is missing or dead.");
            return;
        }

        int regenBoost = 300;
        int maxRegenLimit = 900;

        Log("[RegenHitman()] Regenerating HP");

        while (hitman.Exists() && !hitman.IsDead && hitman.Health < maxRegenLimit)
        {
            hitman.Health = Math.Min(hitman.Health + regenBoost, maxRegenLimit);
            Log($"[HITMAN] Regenerating... Current Health: {hitman.Health}");
        }

        Log("[HITMAN] Regeneration complete.");
    }

    /// <summary>
    /// Validates helicopter, pilot, target and hitman, then hands all four to AIChopperTactics. The
    /// hitman check returns without logging.
    /// </summary>
    private void PilotChopperTactics()
    {
        if (hitmanHeli == null || !hitmanHeli.Exists() || hitmanHeli.IsDead)
        {
            Log("[HITMAN] Cannot execute chopper tactics: Helicopter is missing or destroyed.");
            return;
        }

        if (pilot == null || !pilot.Exists() || pilot.IsDead)
        {
            Log("[HITMAN] Cannot execute chopper tactics: Pilot is dead.");
            return;
        }

        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[HITMAN] No valid target. Disengaging chopper tactics.");
            return;
        }

        if (hitman == null || !hitman.Exists() || hitman.IsDead)
            return;

        AIChopperTactics(pilot, hitman, hitmanHeli, pedTarget);
    }
    
    /// <summary>
    /// Picks a street near the target, flies the helicopter to 30 m above it, orders a hover, then
    /// calls Rappel. The hitman may be outside the helicopter only when evacuatedFromHitmanHeli is
    /// set.
    /// </summary>
    public void FindStreetFarFromTarget(Ped pilot, Vehicle hitmanHeli, Ped pedTarget)
    {
        if (pilot == null || !pilot.Exists() || !pilot.IsAlive || hitmanHeli == null || !hitmanHeli.Exists()
            || pedTarget == null || !pedTarget.Exists() || hitman == null || !hitman.Exists() || hitman.IsDead
            || (!hitman.IsInVehicle(hitmanHeli) && !evacuatedFromHitmanHeli))
        {
            Log("FindStreetFarFromTarget: One or more entities are invalid, dead, or hitman is not in the helicopter.");
            return;
        }

        Vector3 pedTargetPosition = pedTarget.Position;
        Vector3 safeStreetPosition = Vector3.Zero;
        Blip destinationBlip = null;

        Log($"FindStreetFarFromTarget: Searching for a valid street 200f away from {pedTargetPosition}");

        // Each try offsets the target position by up to 200 m on each axis, so the point can lie
        // anywhere from 0 to about 283 m away; the first non-zero street result is kept.
        for (int attempt = 0; attempt < 10; attempt++)
        {
            Vector3 randomOffset = new Vector3(Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, -200f, 200f),
                Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, -200f, 200f), 0);

            Vector3 tempPosition = pedTargetPosition + randomOffset;
            Vector3 streetPosition = World.GetNextPositionOnStreet(tempPosition);

            if (streetPosition != Vector3.Zero)
            {
                // The hover point is 30 m above the street position.
                safeStreetPosition = streetPosition + new Vector3(0f, 0f, 30f);

                Log($"Found valid street position at {safeStreetPosition} on attempt {attempt + 1}");
                break;
            }
        }

        if (safeStreetPosition == Vector3.Zero)
        {
            Log("FindStreetFarFromTarget: No valid street found after multiple attempts.");
            return;
        }

        

        // The blip exists only in debug mode with the pilot seated in the helicopter.
        if (pilot != null && pilot.Exists() && !pilot.IsDead && hitmanHeli != null && hitmanHeli.Exists() && !hitmanHeli.IsDead && hitman != null && debugMode
            && hitman.Exists() && !hitman.IsDead && pilot.IsInVehicle(hitmanHeli))
        {
            destinationBlip = World.CreateBlip(safeStreetPosition);
            destinationBlip.Sprite = (BlipSprite)162;
            destinationBlip.Color = BlipColor.Blue;
            destinationBlip.Name = "Heli Hover Point";

            Log("[HITMAN] Created Heli Hover Point blip.");
        }
        else
        {
            Log("[HITMAN] Blip creation failed: One or more required entities are missing, dead, or pilot is not in the helicopter.");
        }
        
        Log($"FindStreetFarFromTarget: Sending helicopter to {safeStreetPosition}.");
        
        // Loops once a second until the helicopter is within 15 m, a ped dies or leaves, or
        // evacuatedFromHitmanHeli is set. EvacuateCheck runs first on each pass.
        while (pedTarget != null && pedTarget.Exists() && pedTarget.IsAlive && hitmanHeli != null && hitmanHeli.Exists()
            && pilot != null && pilot.Exists() && !pilot.IsDead && hitman != null && hitman.Exists() && !hitman.IsDead && !evacuatedFromHitmanHeli)
        {
            EvacuateCheck();
            float heliDistance = hitmanHeli.Position.DistanceTo(safeStreetPosition);
            Log($"FindStreetFarFromTarget - Helicopter distance to target: {heliDistance}f");

            if (heliDistance <= 15.0f)
            {
                Log("FindStreetFarFromTarget - Helicopter reached target. Stopping.");
                break;
            }

            // Example: at 150 m the speed is 40; at 80 m it is 20.
            float flightSpeed = heliDistance > 100 ? 40.0f : 20.0f;

            // The mission is given again each pass with a heading from the helicopter to the hover
            // point, so the heading follows the helicopter as it moves.
            Function.Call(Hash.TASK_HELI_MISSION, pilot, hitmanHeli, 0, 0, safeStreetPosition.X, safeStreetPosition.Y,
                safeStreetPosition.Z, 4, flightSpeed, 10.0f,
                (safeStreetPosition - hitmanHeli.Position).ToHeading(), -1, -1, -1, 4096);

            Wait(1000);
        }

        if (pilot != null && pilot.Exists() && !pilot.IsDead && hitmanHeli != null && hitmanHeli.Exists() && !hitmanHeli.IsDead
            && hitman != null && hitman.Exists() && !hitman.IsDead && pilot.IsInVehicle(hitmanHeli))
        {
            // Clears the flight task and waits 2 s before a second order to the same point with
            // zero speed and radius.
            pilot.Task.ClearAll();
            Wait(2000);

            Function.Call(Hash.TASK_HELI_MISSION, pilot, hitmanHeli, 0, 0, safeStreetPosition.X, safeStreetPosition.Y,
                safeStreetPosition.Z, 0, 0.0f, 0.0f, (safeStreetPosition - hitmanHeli.Position).ToHeading(), -1, -1, -1, 0);

            Log("[HITMAN] FindStreetFarFromTarget - Helicopter is now properly hovering.");
        }
        else
        {
            Log("[HITMAN] Helicopter hover failed: One or more required entities are missing, dead, or pilot is not in the helicopter.");
        }
        
        // The hover-point blip exists only in debug mode; the rappel runs either way.
        if (destinationBlip != null && destinationBlip.Exists())
        {
            destinationBlip.Delete();
            Log("FindStreetFarFromTarget - Removed destination blip.");
        }
        // Runs whenever a street point was found, even when the hover branch above was skipped.
        Rappel();
    }
}
