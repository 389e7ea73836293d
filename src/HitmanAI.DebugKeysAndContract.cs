using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;

public partial class HitmanAI : Script
{
    /// <summary>
    /// Runs synchronously on the script thread and does not return until the pilot is deleted or
    /// the helicopter or pilot is dead or gone. The first Wait below also suspends the caller.
    /// </summary>
    private void HelicopterRetreatSequence()
    {
        // Apply core pilot behavior flags
        Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, pilot, 46, false);
        Function.Call(Hash.SET_PED_COMBAT_ATTRIBUTES, pilot, 5, false);
        Function.Call(Hash.SET_PED_COMBAT_MOVEMENT, pilot, 0);
        Function.Call(Hash.SET_PED_COMBAT_ABILITY, pilot, 0);
        Function.Call(Hash.SET_PED_COMBAT_RANGE, pilot, 0);
        Function.Call(Hash.SET_PED_FLEE_ATTRIBUTES, pilot, 0, true);
        Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, pilot, true);

        // Null-safety check before retreat logic
        if (hitmanHeli == null || !hitmanHeli.Exists() || hitmanHeli.IsDead)
        {
            Log("[HITMAN] Retreat aborted: No valid helicopter.", false);
            return;
        }

        if (pilot == null || !pilot.Exists() || pilot.IsDead)
        {
            Log("[HITMAN] Retreat aborted: No active pilot.", false);
            return;
        }

        if (pedTarget == null || !pedTarget.Exists())
        {
            Log("[HITMAN] Retreat aborted: Target is missing.", false);
            return;
        }

        Vector3 targetPos = pedTarget.Position;
        // The vector points from the target to the helicopter and is stretched to 1000 units, so
        // the flight continues away from the target. For example, a target at (0,0,50) and a
        // helicopter at (100,0,50) give (1000,0,0), and with the 200 lift below the destination is
        // (1100,0,250).
        Vector3 retreatDirection = (hitmanHeli.Position - targetPos).Normalized * 1000f;
        // The extra 200 on Z keeps the retreat point well above the helicopter's current height.
        Vector3 retreatPosition = hitmanHeli.Position + retreatDirection + new Vector3(0, 0, 200);

        Log("[HITMAN] Helicopter retreating from target...", false);

        // Run retreat logic
        pilot.Task.ClearAll();
        Function.Call(Hash.TASK_HELI_MISSION, pilot, hitmanHeli, 0, 0, retreatPosition.X, retreatPosition.Y, retreatPosition.Z, 9, 200f, -1f, -1f, 0, 0, -1f, 0);
        // This gives the helicopter mission a moment to start before distance polling begins.
        Script.Wait(500);

        // Delete the pilot once the helicopter is 1000 away from the target
       

            // A pilot killed or a helicopter destroyed short of 1000 ends the retreat too.
            while (hitmanHeli.Exists() && !hitmanHeli.IsDead && pilot.Exists() && !pilot.IsDead)
            {
                // Distance is measured to targetPos, which was captured before the flight. A
                // target that moves afterwards does not change the exit point.
                float distanceToPlayer = hitmanHeli.Position.DistanceTo(targetPos);
            if (distanceToPlayer >= 1000f)
            {
                Log("HelicopterRetreatSequence() - Going 2000f away ", false);
                // Only the pilot is deleted, and the helicopter entity is left in the world.
                pilot.Delete();
                return;
            }
            

            Script.Wait(1000);
            }
        
    }


    /// <summary>
    /// Keys are polled by state, not by edge, so a held key repeats its action on every call. If
    /// NumPad7 and NumPad8 are both held, debug mode ends up on, because NumPad8 is checked last.
    /// </summary>
    private void HandleKeyPresses()
    {
        // NumPad7: Turn Debug Mode OFF
        if (Game.IsKeyPressed(Keys.NumPad7) && debugMode)
        {
            Log("Debug Mode Off", false);
            debugMode = false;
        }

        // NumPad8: Turn Debug Mode ON
        if (Game.IsKeyPressed(Keys.NumPad8))
        {
            Log("Debug Mode On", false);
            debugMode = true;
        }

        // NumPad5: Activate God Mode (Only in Debug Mode)
        if (Game.IsKeyPressed(Keys.NumPad5) && debugMode)
        {
            ActivateDebugGodMode();
        }

        // NumPad4: Spawn Hitman In Front (Only in Debug Mode)
        if (Game.IsKeyPressed(Keys.NumPad4) && debugMode)
        {
            Log("Hitman Spawned in Front of You", false);
            SpawnHitmanInFront();
        }

        // NumPad2: Play Phone Call MP3 (Available in Debug & Normal)
        if (Game.IsKeyPressed(Keys.NumPad2))
        {
            PlayMP3("phonecall.mp3");
        }

        // NumPad3: Stop MP3 (Available in Debug & Normal)
        if (Game.IsKeyPressed(Keys.NumPad3))
        {
            StopAllMP3s();
        }

        // NumPad1: Reset Player to Normal Mode (Only in Debug Mode)
        if (Game.IsKeyPressed(Keys.NumPad1) && debugMode)
        {
            ResetToNormalMode();
        }
    }

    private void DestroyAllVehicles()
    {
        // Get all vehicles in the world
        Vehicle[] allVehicles = World.GetAllVehicles();

        // Destroy all vehicles except the player's
        foreach (Vehicle vehicle in allVehicles)
        {
            // Persistent vehicles are skipped, so the hitman helicopter (made persistent in
            // InitiateHitMan) and the player's current vehicle both survive.
            if (vehicle != null && vehicle.Exists() && !vehicle.IsPersistent && vehicle != Game.Player.Character.CurrentVehicle)
            {
                vehicle.Explode();
                Script.Wait(200);  // Prevents GTA V crash
                vehicle.MarkAsNoLongerNeeded();
            }
        }


    }

    private void RemoveAllBlips()
    {
        // Get all active blips on the map
        Blip[] blips = World.GetAllBlips();


        // Remove ALL blips from the map
        foreach (Blip blip in blips)
        {
            // Each removed blip costs 100 ms of Wait, so 50 blips block the script for about 5
            // seconds.
            if (blip != null && blip.Exists())
            {
                blip.Delete();
                Script.Wait(100);
            }
        }

        Script.Wait(200);  // Prevents GTA V crash after vehicle/blip cleanup
    }

    private void ResetToNormalMode()
    {
        // The debug check is repeated here so that callers other than the key handler are also
        // gated.
        if (!debugMode) return; // Only allow reset in Debug Mode

        Player player = Game.Player;
        Ped playerPed = player.Character;

        Log("[DEBUG MODE] Resetting to Normal Player Mode...", false);

        // Reset Health and Armor
        Function.Call(Hash.SET_PED_ARMOUR, playerPed, 100);
        playerPed.Health = playerPed.MaxHealth;
        Log("[DEBUG MODE] Health and armor restored to normal!", false);

        // Disable Invincibility
        playerPed.IsInvincible = false;
        Log("[DEBUG MODE] Invincibility disabled!", false);

        //  Restore Normal Animations & Movement
        Function.Call(Hash.SET_PED_CAN_RAGDOLL, playerPed, true);
        Function.Call(Hash.SET_PED_CONFIG_FLAG, playerPed, 32, true);
        Log("[DEBUG MODE] Normal physics enabled!", false);

        // Remove Super Jump & Fast Run Effects
        Function.Call(Hash.SET_SUPER_JUMP_THIS_FRAME, player.Handle, false);
        Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, player.Handle, 1.0f);
        Function.Call(Hash.SET_SWIM_MULTIPLIER_FOR_PLAYER, player.Handle, 1.0f);
        Function.Call(Hash.SET_EXPLOSIVE_MELEE_THIS_FRAME, player.Handle, false);
        Log("[DEBUG MODE] Superpowers removed!", false);

        // Restore Police Behavior (Wanted Level)
        Function.Call(Hash.SET_POLICE_IGNORE_PLAYER, player.Handle, false);
        // This raises the cap back to 5, undoing the 0 set by ActivateDebugGodMode. Without it the
        // player could never gain a wanted level again.
        Function.Call(Hash.SET_MAX_WANTED_LEVEL, 5);
        Function.Call(Hash.SET_PLAYER_WANTED_LEVEL, player.Handle, 0, false);
        Log("[DEBUG MODE] Police behavior restored!", false);

        // Restore AI Target Priority
        playerPed.CanBeTargetted = true;
        playerPed.SetConfigFlag(281, false);
        Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, playerPed, false);
        Log("[DEBUG MODE] AI behavior restored!", false);

        // Notify the player
        DebugMessageHelp("~w~Player Reset to Normal Mode!");
    }

    private void ActivateDebugGodMode()
    {
        if (!debugMode) return; // Ensure this is only triggered in Debug Mode

        Player player = Game.Player;
        Ped playerPed = player.Character;

        Log("[DEBUG MODE] Activating God Mode...", false);

        // Full Weapons & Unlimited Ammo
        WeaponHash[] allWeapons = new WeaponHash[]
        {
    WeaponHash.Unarmed,
    WeaponHash.Knife,
    WeaponHash.Nightstick,
    WeaponHash.Hammer,
    WeaponHash.Bat,
    WeaponHash.Crowbar,
    WeaponHash.GolfClub,
    WeaponHash.Bottle,
    WeaponHash.Dagger,
    WeaponHash.Hatchet,
    WeaponHash.Machete,
    WeaponHash.SwitchBlade,
    WeaponHash.BattleAxe,
    WeaponHash.PoolCue,
    WeaponHash.Wrench,
    WeaponHash.StunGun,
    WeaponHash.Pistol,
    WeaponHash.CombatPistol,
    WeaponHash.APPistol,
    WeaponHash.Pistol50,
    WeaponHash.SNSPistol,
    WeaponHash.HeavyPistol,
    WeaponHash.VintagePistol,
    WeaponHash.MarksmanPistol,
    WeaponHash.Revolver,
    WeaponHash.DoubleAction,
    WeaponHash.MicroSMG,
    WeaponHash.SMG,
    WeaponHash.AssaultSMG,
    WeaponHash.MachinePistol,
    WeaponHash.CombatPDW,
    WeaponHash.Gusenberg,
    WeaponHash.AssaultRifle,
    WeaponHash.CarbineRifle,
    WeaponHash.AdvancedRifle,
    WeaponHash.SpecialCarbine,
    WeaponHash.BullpupRifle,
    WeaponHash.CompactRifle,
    WeaponHash.MG,
    WeaponHash.CombatMG,
    WeaponHash.SniperRifle,
    WeaponHash.HeavySniper,
    WeaponHash.MarksmanRifle,
    WeaponHash.PumpShotgun,
    WeaponHash.AssaultShotgun,
    WeaponHash.BullpupShotgun,
    WeaponHash.Musket,
    WeaponHash.HeavyShotgun,
    WeaponHash.DoubleBarrelShotgun,
    WeaponHash.GrenadeLauncher,
    WeaponHash.RPG,
    WeaponHash.Minigun,
    WeaponHash.Firework,
    WeaponHash.Railgun,
    WeaponHash.HomingLauncher,
    WeaponHash.Grenade,
    WeaponHash.StickyBomb,
    WeaponHash.ProximityMine,
    WeaponHash.BZGas,
    WeaponHash.Molotov,
    WeaponHash.FireExtinguisher,
    WeaponHash.PetrolCan,
    WeaponHash.Parachute,
    WeaponHash.Snowball,
    WeaponHash.Flare,
    WeaponHash.Ball
        };

        // Give weapons with max ammo
        foreach (WeaponHash weapon in allWeapons)
        {
            // Weapons not yet owned are given 9999 rounds, while weapons already owned are topped
            // up to their own MaxAmmo instead.
            if (!playerPed.Weapons.HasWeapon(weapon))
            {
                playerPed.Weapons.Give(weapon, 9999, true, true);
            }
            else
            {
                playerPed.Weapons[weapon].Ammo = playerPed.Weapons[weapon].MaxAmmo;
            }
        }

        Log("[DEBUG MODE] All weapons and max ammo granted!", false);

        // Give player a Parachute if they don't already have one
        playerPed.Weapons.Give(WeaponHash.Parachute, 1, true, true);

        // Give Player Fire Extinguisher & Jerry Can
        Function.Call(Hash.GIVE_WEAPON_TO_PED, playerPed, WeaponHash.FireExtinguisher, 9999, true, true);
        Function.Call(Hash.GIVE_WEAPON_TO_PED, playerPed, WeaponHash.PetrolCan, 9999, true, true);


        // Full Body Armor & Invincibility
        Function.Call(Hash.SET_PED_ARMOUR, playerPed, 100);
        playerPed.IsInvincible = true;
        Log("[DEBUG MODE] Full body armor & Invincibility activated!", false);

        // Turn Off Night & Thermal Vision
        Function.Call(Hash.SET_NIGHTVISION, false);
        Function.Call(Hash.SET_SEETHROUGH, false);
        Function.Call(Hash.SET_POLICE_IGNORE_PLAYER, Game.Player, true);

        //  Police Ignores Player
        player.WantedLevel = 0;
        Log("[DEBUG MODE] Police will ignore the player!", false);

        //  Disable Ragdoll & Windscreen Ejection
        Function.Call(Hash.SET_PED_CAN_RAGDOLL, playerPed, false);
        Function.Call(Hash.SET_PED_CONFIG_FLAG, playerPed, 32, false);

        //  Remove ALL Blips from Map
        RemoveAllBlips();

        // Super Jump, Fast Running, Swimming, Explosive Melee
        Function.Call(Hash.SET_SUPER_JUMP_THIS_FRAME, player.Handle);
        Log("[DEBUG MODE] Super Jump enabled!", false);
        Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, player.Handle, 1.49f);
        Function.Call(Hash.SET_SWIM_MULTIPLIER_FOR_PLAYER, player.Handle, 1.49f);
        Function.Call(Hash.SET_EXPLOSIVE_MELEE_THIS_FRAME, player.Handle);
        Log("[DEBUG MODE] Fast running, swimming, and explosive melee enabled!", false);

        //  Clear Wanted Level & Keep It Off
        Function.Call(Hash.CLEAR_PLAYER_WANTED_LEVEL, player.Handle);
        // The cap of 0 stays in force until ResetToNormalMode sets it back to 5.
        Function.Call(Hash.SET_MAX_WANTED_LEVEL, 0);
        Function.Call(Hash.SET_PLAYER_WANTED_LEVEL, player.Handle, 0, false);
        Function.Call(Hash.SET_PLAYER_WANTED_LEVEL_NOW, player.Handle, false);
        Function.Call(Hash.SET_POLICE_IGNORE_PLAYER, player.Handle, true);
        Function.Call(Hash.SET_IGNORE_LOW_PRIORITY_SHOCKING_EVENTS, player.Handle, true);

        // Cleanup runs after every god-mode setting has been applied, so it sees the final player
        // state.
        CleanUpScript();

        DebugMessageHelp("~g~Debug God Mode Activated!");
    }


    private int GetDamageValue(int modelHash)
    {
        try
        {
            Dictionary<int, int> damageValues = new Dictionary<int, int>
    {
        [1171614426] = 5000, // Small Vehicle (Civic damage: ~5000)
        [-1930048799] = 10000, // Medium Vehicle (SUV damage: ~10000)
        [-1130810103] = 15000, // Large Vehicle (Truck damage: ~15000)
        [2046537925] = 25000, // Very Large Vehicle (Big Rig damage: ~25000)
        [-1627000575] = 50000, // Heavy Vehicle (Semi damage: ~50000)
        [1912215274] = 75000, // Super Heavy Vehicle (APC damage: ~75000)
        [-2007026063] = 100000, // Ultra Heavy Vehicle (Trailer damage: ~100000)
        [867467158] = 20000, // Common Plane (Maverick damage: ~20000)
        [908897389] = 50000, // Military Plane (Annihilator damage: ~50000)
        [231083307] = 100000, // Large Aircraft (Luxor damage: ~100000)
        [1036591958] = 250000, // Huge Aircraft (Titan damage: ~250000)
        [1824333165] = 350000, // Massive Aircraft (Cargo Plane damage: ~350000)
        [744705981] = 500000, // Military Jet (Lazer damage: ~500000)
        [-1660661558] = 750000, // Strategic Bomber (Strategic Bomber damage: ~750000)
        [744705981] = 100000, // Civilian Plane (P-996 Lazer damage: ~100000)
        [-1600252419] = 200000, // Armored Transport (Armored Transport damage: ~200000)
        [1621617168] = 300000, // Military Cargo Aircraft (Cargo Plane damage: ~300000)
        [-1964402432] = 25000, // Common Helicopter (Maverick damage: ~25000)
        [-692093509] = 50000, // Large Utility Helicopter (Cargobob damage: ~50000)
        [-655644382] = 15000, // Armed Helicopter (Valkyrie damage: ~15000)
        [1339433404] = 10000, // Small Helicopter (Frogger damage: ~10000)
        [-1683328900] = 7500, // Travel Helicopter (Maverick damage: ~7500)
        [682791951] = 150, // Small Motorcycle (Bike damage: ~150)
        [589548997] = 400, // Large Motorcycle (Scooter damage: ~400)
        [-105439435] = 2000, // Small Quad Bike (ATV damage: ~2000)
        [-655644382] = 1200 // Attack Helicopter (Valkyrie damage: ~1200)
    };

            // Model hashes not in the table fall back to 500, the same value the catch returns.
            return damageValues.TryGetValue(modelHash, out int damageValue) ? damageValue : 500;


        }
        catch (Exception)
        {
            return 500; // Small damage (fallback)
        }
    }

    private void CallFromInsuranceCompany()
    {
        // This guard stops a second call from starting while a hit is already pending or a pilot
        // is still alive.
        if (initiateHit || (pilot != null && pilot.Exists())) return;

        Script.Wait(500); // Allow time for the scene to set up

        // Start Phone Call Animation
        ApplyPhoneCallAnimation();

        // Play Ringtone three times for 3 seconds each time
        for (int i = 0; i < 3; i++)
        {
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Phone_Ring", "Phone_SoundSet_Default", true);
            Script.Wait(3000); // Let the phone ring for 3 seconds
        }

        // Show call UI with 10 seconds to answer
        Screen.ShowSubtitle("~w~Incoming Call: (Press ~y~E~w~ to Answer, ~y~I~w~ to Ignore)", 10000);

        bool callAnswered = false;
        int elapsedTime = 0;

        // The 10-second window is polled in 100 ms steps, so there are 100 checks. A key tap
        // shorter than one step can be missed.
        while (elapsedTime < 10000)
        {
            if (Game.IsKeyPressed(Keys.E))
            {
                callAnswered = true;
                StopRingtone();
                break;
            }
            else if (Game.IsKeyPressed(Keys.I))
            {
                StopRingtone();
                EndPhoneCallAnimation();

                // "Missed Call" subtitles
                Screen.ShowSubtitle("~o~Missed Call: ~r~Bad move.", 5000);

                PlaceHitOnPlayer();
                // This returns early, so the ignore path never reaches the timeout branch below.
                // Both paths end in the same hit.
                return;
            }

            Script.Wait(100);
            elapsedTime += 100;
        }

        // Reaching here without an answer means the 10 seconds ran out, which is treated exactly
        // like pressing I.
        if (!callAnswered)
        {
            StopRingtone();
            EndPhoneCallAnimation();

            // "Missed Call" subtitles
            Screen.ShowSubtitle("~o~Missed Call: ~r~Bad move.", 5000);

            PlaceHitOnPlayer();
        }
        else
        {
            PlayMP3("phonecall.mp3");

            // Insurance speaks into the phone (After Answering)
            Screen.ShowSubtitle("~r~Mafia Insurance:~w~ Listen up, you dumb fuck. Do you got any idea what you're doin' to my bottom line? Every time you smash a goddamn window, torch a car, break a fuckin’ pipe, I gotta pay out.", 15000);

            // Each Wait of 11000 is shorter than the subtitle's own duration, so the next line
            // replaces the previous one on screen. The answered call blocks for about 36 seconds
            // before the hit is placed.
            Script.Wait(11000);

            Screen.ShowSubtitle("That’s my money, not yours. And guess what? I don’t like losin’ money. So here’s how this works—I’m done with the claims. No more payouts.", 12000);

            Script.Wait(11000);

            Screen.ShowSubtitle("Instead, I’m payin’ for somethin’ else—you. You just became a liability, and liabilities? They get removed. Sleep with one eye open, asshole.", 11000);

            Script.Wait(11000);

            StopRingtone();
            Script.Wait(3000); // Pause between statements

            EndPhoneCallAnimation();

            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hang_Up", "Phone_SoundSet_Default", true);

            PlaceHitOnPlayer();
        }
    }

    private void ApplyPhoneCallAnimation()
    {
        if (Game.Player.Character.IsInVehicle())
        {
            Function.Call(Hash.REQUEST_ANIM_DICT, "cellphone@in_car@ds");
            // This waits with no timeout until the dictionary loads.
            while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "cellphone@in_car@ds"))
            {
                Script.Wait(10);
            }

            Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character, "cellphone@in_car@ds", "cellphone_call_listen_base", 8.0f, -8.0f, -1, 49, 0, false, false, false);
        }
        else
        {
            // The player is switched to unarmed before the on-foot phone animation plays.
            Function.Call(Hash.SET_CURRENT_PED_WEAPON, Game.Player.Character, WeaponHash.Unarmed, true);
            Function.Call((Hash)0xBD2A8EC3AF4DE7DB, Game.Player.Character, true);

            Function.Call(Hash.REQUEST_ANIM_DICT, "cellphone@str");
            while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "cellphone@str"))
            {
                Script.Wait(10);
            }

            Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character, "cellphone@str", "cellphone_text_read_base", 8.0f, -8.0f, -1, 49, 0, false, false, false);
        }
    }

    private void EndPhoneCallAnimation()
    {
        Function.Call(Hash.CLEAR_PED_TASKS, Game.Player.Character);
        Function.Call((Hash)0xBD2A8EC3AF4DE7DB, Game.Player.Character, false);
    }

    private void StopRingtone()
    {
        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hang_Up", "Phone_SoundSet_Default", true);
    }

    private void PlaceHitOnPlayer()
    {
        // Setting initiateHit is what makes later CallFromInsuranceCompany calls return
        // immediately.
        initiateHit = true;
        pedTarget = Game.Player.Character;
        Screen.ShowSubtitle("~r~Mafia Insurance:~w~ The hit is out. Watch your back.", 7000);
    }

    private void InitiateHitMan()
    {
        // hitmanEntered is only set at the very end of a successful run, so an earlier failure
        // leaves this method free to retry.
        if (hitmanEntered) return;

        // Avoid spawning multiple helicopters
        if (hitmanHeli != null && hitmanHeli.Exists()) return;

        Vector3 playerPosition = Game.Player.Character.Position;
        Vector3 forwardOffset = Game.Player.Character.ForwardVector * 300f;
        // The helicopter spawns 300 units ahead of the player and 300 units up. For example, a
        // player at (0,0,0) facing +Y gives (0,300,300).
        Vector3 spawnPosition = playerPosition + forwardOffset + new Vector3(0, 0, 300);

        // Validate the spawn position
        if (spawnPosition == Vector3.Zero)
        {
            Log("[HITMAN] No valid street found nearby. Aborting helicopter spawn.", false);
            return;
        }

        // Spawn the helicopter
        hitmanHeli = World.CreateVehicle(VehicleHash.Maverick, spawnPosition, Game.Player.Character.Heading);
        Script.Wait(500);

        if (!ValidateEntity(hitmanHeli, "[HITMAN] Buzzard helicopter spawn failed.")) return;

        Script.Wait(500);
        hitmanHeli.IsInvincible = false;
        hitmanHeli.IsPersistent = true;
        hitmanHeli.LandingGearState = VehicleLandingGearState.Deployed;

        Script.Wait(300);

        // Spawn the pilot in the front seat
        pilot = hitmanHeli.CreatePedOnSeat(VehicleSeat.Driver, (PedHash)0xE75B4B1C);

        // Deleting the helicopter clears the existence guard above, so a later call can spawn a
        // fresh pair.
        if (!ValidateEntity(pilot, "[HITMAN] Pilot spawn failed. Deleting helicopter.")) {
            hitmanHeli.Delete();
            return;
        }

        Script.Wait(300);
        pilot.CanBeTargetted = true;
        pilot.Weapons.Give(WeaponHash.Pistol, 100, true, true);
        pilot.Task.WarpIntoVehicle(hitmanHeli, VehicleSeat.Driver);

        Script.Wait(500);

        // Start Pilot Flight Task
        Vector3 flightTarget = playerPosition + new Vector3(0, 0, 50);

        // Start Pilot Flight Task
        Function.Call(Hash.TASK_HELI_MISSION, pilot, hitmanHeli, 0, 0,
            flightTarget.X, flightTarget.Y, flightTarget.Z, 4, 50f, -1f, -1f, 0, 0, -1f, 0);

        

        // Spawn the Hitman
        SpawnHitman();
        Script.Wait(300);

        // Add Blip to the Helicopter
        if (hitmanHeliBlip != null && hitmanHeliBlip.Exists()) hitmanHeliBlip.Delete();
        hitmanHeliBlip = hitmanHeli.AddBlip();
        hitmanHeliBlip.Sprite = BlipSprite.Helicopter;
        hitmanHeliBlip.Color = BlipColor.Red;
        hitmanHeliBlip.Name = "Hitman Chopper";

        // Play Helicopter Sound
        PlayMP3("entrance.mp3");

        // Turn off the player's vehicle radio if in a car
        Vehicle playerCar = Game.Player.Character.CurrentVehicle;
        if (playerCar != null && playerCar.Exists())
        {
            Function.Call(Hash.SET_VEH_RADIO_STATION, playerCar, "OFF");
            Log("[Vehicle Radio] Radio turned off in player's car.", false);
        }

        AddHitmanBlipDebug();

        // Play Entrance Cutscene
        LaunchIntroCam(hitman, 5f, 5000);

        // Mark hitmanEntered AFTER everything has processed
        hitmanEntered = true;
    }

    private void SpawnHitman()
    {
        if (hitmanHeli == null || !hitmanHeli.Exists())
        {
            Log("[HITMAN] Cannot spawn hitman – no helicopter.", false);
            return;
        }

        // The hitman is created in the right rear seat and later warped to the left rear.
        hitman = hitmanHeli.CreatePedOnSeat(VehicleSeat.RightRear, (PedHash)0xF161D212);

        if (!ValidateEntity(hitman, "[HITMAN] Failed to spawn hitman.")) return;

        Script.Wait(300);
        hitman.IsPersistent = true;
        hitman.CanBeTargetted = true;
        Function.Call(Hash.SET_PED_SUFFERS_CRITICAL_HITS, hitman, false);

        EquipHitman();

        Script.Wait(300);
        hitman.Task.WarpIntoVehicle(hitmanHeli, VehicleSeat.LeftRear);
    }


    private void SpawnHitmanInFront()
    {
        if (hitmanEntered) return;

        // The flag is set before any spawning, so even a failed spawn blocks further NumPad4
        // spawns until it is cleared elsewhere.
        hitmanEntered = true;

        pedTarget = Game.Player.Character;

        Log("[HITMAN] Spawning hitman 10 feet in front of the player...", false);

        // Get the player's current position and heading
        Vector3 spawnPosition = player.Position + (player.ForwardVector * 60);
        float heading = player.Heading;

        // Spawn the hitman
        hitman = World.CreatePed((PedHash)0xF161D212, spawnPosition, heading);

        AddHitmanBlipDebug();

        if (hitman == null || !hitman.Exists())
        {
            Log("[HITMAN] Failed to spawn hitman.", false);
            return;
        }

        // Equip weapons and set behavior
        EquipHitman();
        SetHitmanAttributes();

        Log("[HITMAN] Hitman spawned successfully! Target set to player.", false);
    }
}
