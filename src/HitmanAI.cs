/*
 * Runs an AI hitman and tracks the player's property damage from one per-frame tick handler. Each
 * tick, OnTick calls a fixed row of monitors, then moves the hitman through phases. It runs
 * chopper tactics while he sits in the helicopter's rear seat and on-foot tactics while his health
 * is above 400. At 400 or less he retreats into a car and escapes, and after escaping he enters a
 * hit mode that kidnaps, runs over or chases the target. Most phases loop with Wait, so one phase
 * keeps control until its loop conditions fail. The flags hitmanEscaped, hitMode and
 * hitModeComplete carry state between phases, and OnTick clears them once a phase marks the hit
 * complete.
 */
using System.Media;
using System;
using System.Windows.Forms;
using GTA;
using GTA.UI;
using GTA.Math;
using GTA.Native;
using System.Threading.Tasks;
using System.Collections.Generic;
using WMPLib;
using System.Drawing;

public partial class HitmanAI : Script
{
    //GTA SPECIFIC VaRIABLES

    private TextElement damageHUD;
    private WindowsMediaPlayer wmp;
    private PedCinematic pedCinematic;
    private Blip hitmanBlip;
    private Ped cameraPed;
    private Camera cinematicCam;
    private Camera introCam;
    private Camera bulletCam;
    
    /// <summary>
    /// Gates DebugMessageHelp, DebugMessageSub and one check in HitRunOverPedTarget; with false,
    /// those messages are never shown.
    /// </summary>
    private bool debugMode = false;
    /// <summary>
    /// Running sum of every charged prop and vehicle value; the shown code never lowers it, and it
    /// is compared against nextInsuranceThreshold.
    /// </summary>
    private int totalPropertyDamage = 0;
    /// <summary>
    /// Sum charged during the current tick only: OnTick zeroes it at the end of any tick in which
    /// no new damage was found.
    /// </summary>
    private int currentDamage = 0;
    private bool newDamageThisFrame = false;
    /// <summary>
    /// Handles of props already charged, so each damaged prop adds its value once rather than on
    /// every tick.
    /// </summary>
    private HashSet<int> processedProps = new HashSet<int>();
    /// <summary>
    /// Number of ticks the HUD holds the last damage value at full opacity before it starts to
    /// fade.
    /// </summary>
    private int damageResetTimer = 180;
    /// <summary>
    /// HUD opacity from 0 to 255; it is 255 while held and drops by 3 per tick afterwards, so a
    /// full fade takes 85 ticks.
    /// </summary>
    private int hudAlpha = 0;
    private int lastDamageValue = 0;
    /// <summary>
    /// The first insurance call comes at 5000 total damage, then at 55000, 105000 and so on,
    /// because each call raises this by 50000.
    /// </summary>
    private int nextInsuranceThreshold = 5000;

    /// <summary>
    /// When set, OnTick skips damage tracking for that tick, runs InitiateHitMan once and then
    /// clears the flag.
    /// </summary>
    bool initiateHit = false;
    Ped pedTarget = null;
    Ped hitman = null;
    Ped pilot = null;
    Vehicle hitmanHeli = null;
    Blip hitmanHeliBlip = null;
    bool hitmanEntered = false;

    bool hitmanOnFoot = false;

    Dictionary<string, WindowsMediaPlayer> activePlayers = new Dictionary<string, WindowsMediaPlayer>();
    bool isCinematicActive = false;
    bool heliEvacCheck = false;

    string hitmanState = "RearCopter";
    VehicleMissionType pilotTask = VehicleMissionType.None;

    DateTime lastLOSCheck = DateTime.MinValue;
    bool hitmanDroppedOff = false;
    bool evacuatedFromHitmanHeli = false;

    int logCounter = 0;
    DateTime lastLogTime = DateTime.MinValue;
    DateTime lastShotFiredTime = DateTime.Now;
    bool onFootAttackMode = false;

    bool hitmanEscape = false;

    Vehicle hitmanVehicle = null;
    bool hitmanEscaped = false;
    bool hitMode = false;
    bool hitModeComplete = false;

    List<Blip> flareBlips = new List<Blip>();
    bool handcuffedByHitman = false;

    HashSet<int> processedVehicles = new HashSet<int>(); // Track damaged cars

    Blip hitmanVehicleBlip = null;

    bool isHelicopterRetreating = false;
    /// <summary>
    /// Read once when the script object is built, not re-read on each tick.
    /// </summary>
    Ped player = Game.Player.Character;

    string lastLoggedMessage = string.Empty;

    // Cool Down for Hitman Grenade Usage
    DateTime lastGrenadeThrowTime = DateTime.MinValue;
    readonly int grenadeCooldown = 12000; // Cooldown time in milliseconds

    // Cool Down for Hitman Molotov Usage
    DateTime lastMolotovThrowTime = DateTime.MinValue;
    readonly int molotovCooldown = 12000; // Cooldown time in milliseconds

    // Cool Down for Hitman Sticky Bomb Usage
    DateTime lastStickyBombThrowTime = DateTime.MinValue;
    readonly int stickyBombCooldown = 15000; // Cooldown time in milliseconds

    /// <summary>
    /// The HUD element is built before Tick is subscribed, so UpdateHUD never runs against a null
    /// damageHUD.
    /// </summary>
    public HitmanAI()
    {
        InitializeHUD();
        pedCinematic = new PedCinematic();

        GTA.UI.Screen.ShowHelpText("GTA5HitmanAI v1.0 Loaded", 3000, true, false);
        Log("GTA5HitmanAI v1.0 Loaded", false);
        Tick += OnTick;
    }

    /// <summary>
    /// Only the starting values; UpdateHUD overwrites caption, position, scale, font and colour
    /// before every draw.
    /// </summary>
    private void InitializeHUD()
    {
        damageHUD = new TextElement("", new System.Drawing.Point(50, 50), 0.9f)
        {
            Color = System.Drawing.Color.White,
            Outline = true,
            Scale = 0.9f
        };
    }

    /// <summary>
    /// Converts a pixel rectangle in a 1280x720 reference space into the normalised centre point
    /// and size that DRAW_RECT expects. For position (40,50) and size (340,90): x = (40+170)/1280 ≈
    /// 0.164, y = (50+45)/720 ≈ 0.132, width ≈ 0.266, height = 0.125.
    /// </summary>
    private void DrawHUDBackground(System.Drawing.Point position, System.Drawing.Size size)
    {
        float x = (position.X + size.Width / 2f) / 1280f;
        float y = (position.Y + size.Height / 2f) / 720f;
        float width = size.Width / 1280f;
        float height = size.Height / 720f;

        if (hudAlpha > 0)
        {
            // Outer black frame at the current opacity.
            Function.Call(Hash.DRAW_RECT, x, y, width, height, 0, 0, 0, hudAlpha);
            // Inner dark panel, slightly smaller and shifted down, drawn 40 alpha more opaque than
            // the frame and capped at 255; at hudAlpha 100 the panel uses 140.
            Function.Call(Hash.DRAW_RECT, x, y + 0.002f, width - 0.005f, height - 0.005f, 25, 25, 25, Math.Min(hudAlpha + 40, 255));
        }
    }

    private void UpdateHUD()
    {
        // The background is drawn with the alpha from before this tick's update below, so it
        // trails the text by one tick.
        DrawHUDBackground(new System.Drawing.Point(40, 50), new System.Drawing.Size(340, 90));

        // New damage restarts the 180-tick hold at full opacity and snapshots this tick's sum for
        // display.
        if (newDamageThisFrame)
        {
            damageResetTimer = 180;
            hudAlpha = 255;
            lastDamageValue = currentDamage;
        }
        else
        {
            if (damageResetTimer > 0)
            {
                damageResetTimer--;
            }
            else
            {
                // The fade starts only after the hold has counted down to zero.
                hudAlpha = Math.Max(hudAlpha - 3, 0);
            }
        }

        // Once fading, the DAMAGE line reads 0 while TOTAL keeps the running sum.
        int displayDamage = damageResetTimer > 0 ? lastDamageValue : 0;
        // Color.FromArgb throws on an alpha outside 0 to 255, so the value is clamped before use.
        int safeAlpha = Math.Max(hudAlpha, 0);
        System.Drawing.Color textColor = System.Drawing.Color.FromArgb(safeAlpha, 255, 255, 255);

        // The tilde codes are GTA text formatting: ~h~ bold, ~o~ orange, ~r~ red, ~w~ white, ~g~
        // green and ~n~ a line break.
        damageHUD.Caption = $"~h~~o~DAMAGE: ~r~${displayDamage}~n~~w~TOTAL: ~g~${totalPropertyDamage}";
        damageHUD.Position = new System.Drawing.Point(55, 58);
        damageHUD.Scale = 0.9f;
        damageHUD.Font = GTA.UI.Font.HouseScript;
        damageHUD.Outline = true;
        damageHUD.Color = textColor;
        damageHUD.Draw();
    }

    /// <summary>
    /// Charges new prop and vehicle damage, then makes at most one insurance call per tick. If the
    /// total leaps past several thresholds at once, the calls spread over later ticks. For example,
    /// a total of 120000 with the threshold at 5000 gives one call that raises the threshold to
    /// 55000, another on the next tick (105000), and a third after that (155000).
    /// </summary>
    private void CheckRecentPropertyDamage()
    {
        CheckDamagedProps();
        CheckDamagedVehicles();

        if (totalPropertyDamage >= nextInsuranceThreshold)
        {
            CallFromInsuranceCompany();
            nextInsuranceThreshold += 50000;
        }
    }

    /// <summary>
    /// Scans every prop in the world on each tick and charges props the player has damaged, using
    /// the value of the prop's model. The Exists check at the top of each pass matters because
    /// Script.Wait yields after each charge, so props captured in the list can vanish before their
    /// turn.
    /// </summary>
    private void CheckDamagedProps()
    {
        foreach (var prop in World.GetAllProps())
        {
            if (!prop.Exists() || processedProps.Contains(prop.Handle))
                continue;

            if (prop.HasBeenDamagedBy(Game.Player.Character))
            {
                int propValue = GetDamageValue(prop.Model.Hash);
                currentDamage += propValue;
                totalPropertyDamage += propValue;
                newDamageThisFrame = true;
                processedProps.Add(prop.Handle);
                // Releases the prop to the game, since it is already counted and no longer needs
                // to be kept.
                prop.MarkAsNoLongerNeeded();

                Script.Wait(5);
            }
        }
    }

    /// <summary>
    /// Same scan for vehicles. The charge is fixed by the vehicle's health at the moment it is
    /// first seen damaged, so later damage to the same car is never added. Vehicles are not
    /// released here, unlike props.
    /// </summary>
    private void CheckDamagedVehicles()
    {
        foreach (var vehicle in World.GetAllVehicles())
        {
            if (!vehicle.Exists() || processedVehicles.Contains(vehicle.Handle))
                continue;

            if (vehicle.HasBeenDamagedBy(Game.Player.Character))
            {
                int vehicleValue = GetVehicleDamageValue(vehicle);
                currentDamage += vehicleValue;
                totalPropertyDamage += vehicleValue;
                newDamageThisFrame = true;
                processedVehicles.Add(vehicle.Handle);

                Script.Wait(5);
            }
        }
    }

    /// <summary>
    /// Sums engine and body health (each normally at most 1000 in GTA) and maps lower totals to
    /// larger charges. Engine 900 plus body 850 is 1750, which gives 500; engine 200 plus body 300
    /// is 500, which gives 5000; a total of 150 gives 25000.
    /// </summary>
    private int GetVehicleDamageValue(Vehicle vehicle)
    {
        float engineHealth = vehicle.EngineHealth;
        float bodyHealth = vehicle.BodyHealth;
        float totalHealth = engineHealth + bodyHealth;

        if (totalHealth > 800)
            return 500; // Minor damage
        if (totalHealth > 600)
            return 1500; // Moderate damage
        if (totalHealth > 400)
            return 5000; // Heavy damage
        if (totalHealth > 200)
            return 10000; // Severe damage

        return 25000; // Totaled / Destroyed
    }

    /// <summary>
    /// The order matters. Monitors and key handling run first. Helicopter tactics run only while
    /// heli, pilot and hitman are all valid and the hitman is in the rear seat. The hit-mode reset
    /// runs before the on-foot phases so that a finished hit starts a fresh cycle. Damage tracking
    /// and the hit request come last.
    /// </summary>
    private void OnTick(object sender, EventArgs e)
    {
        MonitorGamePause();
        MonitorHitmanFallAndDeployParachute();
        CheckPlayerStatus();
        HandleKeyPresses();
        CheckPilotStatus();

        if (hitmanHeli != null && hitmanHeli.Exists() &&
            pilot != null && pilot.Exists() && pilot.IsAlive &&
            hitman != null && hitman.Exists() && !hitman.IsDead &&
            IsHitmanInHelicopterRearSeat())
        {
            PassengerChopperTactics();
            PilotChopperTactics();
        }

        // Consumes the completion flag set inside a phase. Clearing hitmanEscaped means a hitman
        // who is still driving is sent back to fight by the vehicle branch below.
        if (hitModeComplete)
        {
            hitmanEscaped = false;
            hitMode = false;
            hitModeComplete = false;
        }

        if (hitman != null && hitman.Exists() && !hitman.IsDead &&
            hitman.IsOnFoot &&
            (hitman.CurrentVehicle == null || (hitmanHeli != null && hitman.CurrentVehicle != hitmanHeli)))
        {
            // 400 health splits attacking from retreating; HitMode later resets health to 900,
            // which puts him back above this line.
            if (hitman.Health > 400 && !hitman.IsInVehicle() && !hitman.IsEnteringVehicle)
            {
                OnFootTactics();
                Wait(100);
            }

            if (hitman != null && hitman.Exists() && !hitman.IsDead &&
                hitman.Health <= 400 && !hitman.IsInVehicle() && !hitman.IsEnteringVehicle && !hitmanEscaped)
            {
                // Blocks until he is in a car and has escaped, or until the target dies or the hit
                // completes.
                HitmanRetreat();
                Wait(100);
            }

             // After a successful escape, hit mode takes over while the target lives; HitMode
             // blocks until its own loop ends.
             if (hitman != null && hitman.Exists() && !hitman.IsDead &&
                hitmanEscaped && pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead &&
                hitmanEscaped)
            {
                GTA.UI.Screen.ShowHelpText("OnTick - Attempting to load HitMode", -1);
                hitMode = true;
                HitMode();
            }
        }

        // Applies when the hitman drives hitmanVehicle but is not counted as escaped, as after the
        // reset above. He is told to leave the car, the tick waits until he has finished exiting,
        // and he is then ordered to fight the target.
        if (hitman != null && hitman.Exists() && !hitman.IsDead &&
            !hitmanEscaped &&
            pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead &&
            hitmanVehicle != null && hitmanVehicle.Exists() && hitmanVehicle.GetPedOnSeat(VehicleSeat.Driver) == hitman)
        {
            DebugMessageHelp("OnTick - Hitan in vehicle waiting for something to do next, already escaped and is the driver of a car.");
            hitman.Task.LeaveVehicle();

            while (hitman != null && hitman.Exists() && !hitman.IsDead &&
                !hitmanEscaped &&
                pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead &&
                hitmanVehicle != null && hitmanVehicle.Exists() && hitman.IsExitingVehicle)
            {
                Wait(100);
            }

            hitman.Task.FightAgainst(pedTarget);
        } else
        {
            // This branch is hit on most ticks, so it writes a log entry nearly every frame.
            Log("[OnTick] Condition failed: Hitman is either dead, inside a vehicle, or invalid.");
        }

        if (!initiateHit)
        {
            // Cleared before the scans so the flag reflects only damage found on this tick.
            newDamageThisFrame = false;
            CheckRecentPropertyDamage();
            UpdateHUD();
        }

        if (!newDamageThisFrame)
        {
            // Keeps the damage snapshot in UpdateHUD limited to a single tick's sum.
            currentDamage = 0;
        }

        if (initiateHit)
        {
            InitiateHitMan();
            // Cleared after InitiateHitMan returns, so each request starts the hit once.
            initiateHit = false;
        }

        // Cleans up only once the hitman is gone or dead, the pilot is gone, dead or out of the
        // helicopter, and hitmanEntered has been set.
        if ((hitman == null || !hitman.Exists() || hitman.IsDead) &&
            (pilot == null || !pilot.Exists() || pilot.IsDead || !pilot.IsInVehicle(hitmanHeli)) &&
            hitmanEntered)
        {
            DebugMessageHelp("OnTick - Attempting to clean script");
            CleanUpScript();
        }

        DebugMessageHelp("In On Tick Getting Next Phase");

    }

    /// <summary>
    /// A duration of -1 keeps the help text on screen until other help text replaces it.
    /// </summary>
    void DebugMessageHelp(string message)
    {
        if (debugMode)
        {
            GTA.UI.Screen.ShowHelpText(message, -1);
        }
    }

    /// <summary>
    /// Shows a debug message as a subtitle for 2.5 seconds, only in debug mode.
    /// </summary>
    void DebugMessageSub(string message)
    {
        if (debugMode)
        {
            GTA.UI.Screen.ShowSubtitle(message, 2500);
        }
    }
     
    /// <summary>
    /// Restores the hitman to 900 health and full armour, then every 250 ms chooses an action from
    /// the target's situation. If the target is on foot off the road, the hitman kidnaps. If the
    /// target is on foot on the road while the hitman drives, he runs the target over. If the
    /// target is in a vehicle, he chases. Each action may block inside its own loop, and the loop
    /// ends when the target dies or an action sets hitModeComplete.
    /// </summary>
    void HitMode()
    {
        DebugMessageHelp("[HitMode] In HitMode");

        hitman.Health = 900;
        Function.Call(Hash.SET_PED_ARMOUR, hitman, 100);

        while (hitman != null && hitman.Exists() && !hitman.IsDead &&
            pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead &&
            hitMode && !hitModeComplete)
        {
            if (pedTarget == null || !pedTarget.Exists() || !pedTarget.IsAlive)
            {
                hitMode = false;
                return;
            }
            // Both checks can fire in one pass: after StealthKidnap returns, the target's state is
            // tested again for the run-over or chase branch.
            if (pedTarget.IsInVehicle() == false && !IsPedOnStreet(pedTarget))
            {
                StealthKidnap();
            }
            if (hitman.IsInVehicle() && pedTarget.IsOnFoot && IsPedOnStreet(pedTarget))
            {
                HitRunOverPedTarget();
            }
            else if (pedTarget.IsInVehicle())
            {
                VehicleChase(pedTarget);
            }

            Wait(250);
        }
    }

    /// <summary>
    /// This waits up to 5 seconds for the ped to get out of the vehicle, and not at all for a dead
    /// one.
    /// </summary>
    public void ExitVehicle(Ped aPed)
    {
        aPed.Task.LeaveVehicle();

        // GameTime is in milliseconds, so the deadline is 5 seconds ahead, checked every 250 ms.
        int timeout = Game.GameTime + 5000;
        while (aPed.IsInVehicle() && !aPed.IsDead && Game.GameTime < timeout)
        {
            Wait(250);
        }
    }

    /// <summary>
    /// Starts a vehicle chase and keeps it going every 500 ms while the target stays in a vehicle
    /// and the hitman stays driving hitmanVehicle. A failing engine marks the hit complete and
    /// makes the hitman get out, which ends the loop because he is no longer the driver.
    /// </summary>
    void VehicleChase(Ped pedTarget)
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[VehicleChase] ERROR: Hitman is missing or dead. Cannot start chase.");
            return;
        }

        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[VehicleChase] ERROR: Target is missing or dead. Cannot start chase.");
            return;
        }

        if (hitmanVehicle == null || !hitmanVehicle.Exists())
        {
            Log("[VehicleChase] ERROR: Hitman has no valid vehicle.");
            return;
        }

        Log("[VehicleChase] Initiating aggressive chase on target...");

        // Start chasing the target
        hitman.Task.VehicleChase(pedTarget);
        Function.Call(Hash.SET_TASK_VEHICLE_CHASE_IDEAL_PURSUIT_DISTANCE, hitman, 10.0f); // Stay close to target


        while (hitman != null && hitman.Exists() && !hitman.IsDead &&
               !hitModeComplete &&
               pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead &&
               pedTarget.IsInVehicle() &&
               hitmanVehicle != null && hitmanVehicle.Exists() &&
               hitmanVehicle.GetPedOnSeat(VehicleSeat.Driver) == hitman)
        {
            // Measured once per pass, so the shooting and warp checks below both use the distance
            // from before any warp.
            float distance = hitman.Position.DistanceTo(pedTarget.Position);

            if (hitmanVehicle.EngineHealth < 100)
            {
                Log("[VehicleChase] EngineHealth Less than 100");
                hitModeComplete = true;
                ExitVehicle(hitman);
            }

            // If within 20 meters, shoot at them
            if (distance < 20f)
            {
                Log("[VehicleChase] Hitman is within shooting range. Engaging!");
                // Fires for 1000 ms from the driver's seat, then checks whether the chase task
                // needs to be reissued.
                VehicleDriverShootAtTarget(1000);

                // If driver is idle, reissue the chase task
                if (hitman.TaskSequenceProgress == -1)
                {
                    Log("[VehicleChase] Reissuing VehicleChase task...");
                    hitman.Task.VehicleChase(pedTarget);
                }
            }
            //This method keeps hitman close if they lose pedTarget

            if (distance > 400)
            {
                Log("[Hitman Vehicle] Too far from target. Warping 200f behind them on the road.");

                // Get a position directly behind the target using ForwardVector
                Vector3 warpBehindTarget = pedTarget.Position - (pedTarget.ForwardVector * 200f);

                // Find the nearest road position near the target
                Vector3 newRoad = World.GetNextPositionOnStreet(warpBehindTarget);

                // A zero vector is treated as no road found, and the car is left where it is.
                if (newRoad != Vector3.Zero)
                {
                    // Move hitman to road
                    hitmanVehicle.Position = newRoad;
                    hitmanVehicle.Heading = pedTarget.Heading; // Match target direction

                    // Ensure hitman is still in the vehicle
                    if (!hitman.IsInVehicle(hitmanVehicle))
                    {
                        // The teleport can leave the hitman out of the car, so he is put back into
                        // the driver's seat if needed.
                        hitman.SetIntoVehicle(hitmanVehicle, VehicleSeat.Driver);
                    }

                    Log($"[Hitman Vehicle] Successfully warped to {newRoad}.");
                }
                else
                {
                    Log("[Hitman Vehicle] Failed to find a valid road position for warping.");
                }
            }

            Wait(500);
        }
        Log("[VehicleChase] Chase ended or hitman is no longer in pursuit.");
    }

    /// <summary>
    /// Uses the IS_POINT_ON_ROAD native on the ped's position and writes a log entry on every call,
    /// which several 250 ms polling loops make frequent.
    /// </summary>
    bool IsPedOnStreet(Ped ped)
    {
        if (ped == null || !ped.Exists())
        {
            Log("IsPedOnStreet: Ped is null or does not exist.");
            return false;
        }

        Vector3 pedPosition = ped.Position;

        // Check if ped is within street bounds
        bool onRoad = Function.Call<bool>(Hash.IS_POINT_ON_ROAD, pedPosition.X, pedPosition.Y, pedPosition.Z, 0);

        //Debug
        Log($"IsPedOnStreet: Ped at {pedPosition} | Is On Road: {onRoad}");

        return onRoad;
    }

    /// <summary>
    /// Keeps the driver roaming while both he and pedTarget are in vehicles. Each round picks a
    /// random point in a 400 m square centred on the target, snaps it to the next street position
    /// and drives there at speed 60.
    /// </summary>
    private void DriveAroundTownLikePed(Ped driver)
    {
        if (driver == null || !driver.Exists() || driver.IsDead || !driver.IsInVehicle())
        {
            Log("[DriveAroundTownLikePed] Invalid driver or driver is not in a vehicle.");
            return;
        }

        Vehicle vehicle = driver.CurrentVehicle;
        if (vehicle == null || !vehicle.Exists())
        {
            Log("[DriveAroundTownLikePed] No valid vehicle found.");
            return;
        }

        Log("[DriveAroundTownLikePed] Hitman is now driving randomly around town within 200f of pedTarget.");

        while (driver.Exists() && !driver.IsDead && driver.IsInVehicle() && pedTarget.IsInVehicle())
        {
            // A generate a random location within 200 meters of the pedTarget
            Vector3 randomOffset = new Vector3(Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, -200f, 200f),
                                               Function.Call<float>(Hash.GET_RANDOM_FLOAT_IN_RANGE, -200f, 200f),
                                               0);

            Vector3 randomLocation = World.GetNextPositionOnStreet(pedTarget.Position + randomOffset);
            Log($"[DriveAroundTownLikePed] Driving to random location: {randomLocation}");

            // Drive towards the random destination
            driver.Task.DriveTo(vehicle, randomLocation, 60f, (VehicleDrivingFlags)787007, 5f);

            // Wait until near destination (10m radius), for at most 30 seconds and while he still drives
            int timeout = Game.GameTime + 30000;
            // Each leg ends after 30 seconds, on arrival within 10 m, or when the driver dies or
            // leaves the vehicle; the outer loop then checks its conditions again.
            while (driver.Exists() && !driver.IsDead && driver.IsInVehicle() && Game.GameTime < timeout &&
                   driver.Position.DistanceTo(randomLocation) > 10f)
            {
                Script.Wait(1000);
            }

            Log("[DriveAroundTownLikePed] Reached target, selecting a new destination...");
        }
    }

    /// <summary>
    /// Runs the target down while the target is on foot on a road and the hitman drives
    /// hitmanVehicle. Beyond 100 m he drives normally, with the order reissued every 500 ms. Closer
    /// in, a reckless loop aims just ahead of the target and steers every 250 ms. Once within 5 m,
    /// time slows and impact is checked for up to 3 seconds. A confirmed hit is followed by
    /// shooting and marks the hit complete.
    /// </summary>
    private void HitRunOverPedTarget()
    {
        while (hitman != null && hitman.Exists() && !hitman.IsDead &&
               pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead &&
               pedTarget.IsOnFoot && hitMode &&
               hitmanVehicle != null && hitmanVehicle.Exists() &&
               hitmanVehicle.GetPedOnSeat(VehicleSeat.Driver) == hitman &&
               IsPedOnStreet(pedTarget))
        {
            if (debugMode)
            {
                DebugMessageHelp("[HitRunOverPedTarget] Engaged");
            }

            if (hitman == null || !hitman.Exists() || hitman.IsDead || 
                pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead || 
                hitmanVehicle.GetPedOnSeat(VehicleSeat.Driver) != hitman)
            {
                break; // Exit loop if any critical entity is null or invalid
            }

            if (hitModeComplete)
            {
                break; // Exit immediately if stand is down
            }

            // The 100 m cutoff chooses between normal driving and the reckless loop.
            float distanceToTarget = hitman.Position.DistanceTo(pedTarget.Position);

            // Drive at Regular Distance (Now Touching Target)
            if (distanceToTarget > 100f)
            {
                hitman.Task.DriveTo(hitmanVehicle, pedTarget.Position, 60f, (VehicleDrivingFlags)787007, 5f);
                DebugMessageSub("Driving Safely...");
            }

            // Reckless Mode - Entire Loop
            else
            {
                DebugMessageSub("Reckless Mode Engaged!");

                while (hitman != null && hitman.Exists() && !hitman.IsDead &&
                       hitmanVehicle != null && hitmanVehicle.Exists() &&
                       hitman.IsInVehicle(hitmanVehicle) &&
                       pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead &&
                       !hitModeComplete)
                {
                    // Ensure hitman is driving at a high speed toward the target
                    Vector3 predictedImpactPoint = pedTarget.Position + (pedTarget.Velocity.Normalized * 2f);
                    Log($"[Hitman] Driving to {predictedImpactPoint} to ensure impact.");

                    hitman.Task.DriveTo(hitmanVehicle, predictedImpactPoint, 100f, (VehicleDrivingFlags)803372, 0.5f);
                    // A second to pick up speed, so a car that starts from a stop is not read as stuck below.
                    Script.Wait(1000);

                    float distance = hitmanVehicle.Position.DistanceTo(pedTarget.Position);

                    // Only here is a stopped car judged. That is why the one-second wait above
                    // comes first: a car starting from rest would otherwise fail the speed check
                    // at once.
                    while (hitmanVehicle != null && hitmanVehicle.Exists() &&
                        hitman.IsInVehicle(hitmanVehicle) &&
                        hitman != null && hitman.Exists() && !hitman.IsDead &&
                        pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead &&
                        !hitModeComplete &&
                        IsPedOnStreet(pedTarget)) // Already checks if pedTarget is on the road
                    {
                        // Recalculate distance each iteration to make sure it's accurate
                        distance = hitmanVehicle.Position.DistanceTo(pedTarget.Position);

                        // Hitman Vehicle Stops Accelerating If Dead or at Target Location
                        if (hitmanVehicle.Speed < 1f || hitmanVehicle.EngineHealth < 200f ||
                            hitmanVehicle.IsOnFire || (!hitmanVehicle.IsDriveable))
                        {
                            Log("[HitRunOverPedTarget] Vehicle is not moving or is in a bad condition. Stopping pursuit.");
                            hitModeComplete = true;
                            break; // Exit while loop if the vehicle is dead or immobile
                        }

                        // Reissued on every pass so the car follows the target's current position
                        // instead of the earlier predicted point.
                        hitman.Task.DriveTo(hitmanVehicle, pedTarget.Position, 100f, (VehicleDrivingFlags)803372, 0.5f);

                        if (distance < 5f)
                        {
                            Game.TimeScale = 0.3f; // Slow motion for dramatic effect
                            DebugMessageSub("Impact! Hit Detected!");
                            // 3000 ms polled in 250 ms steps gives at most 12 impact checks.
                            int timeout = 3000;
                            int elapsed = 0;
                            bool hasHitTarget = false;

                            while (elapsed < timeout &&
                                    hitmanVehicle != null && hitmanVehicle.Exists() &&
                                    hitman.IsInVehicle(hitmanVehicle) &&
                                    hitman != null && hitman.Exists() && !hitman.IsDead &&
                                    pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead)
                            {
                                // Check if vehicle has stopped moving
                                if (hitmanVehicle.Speed < 1f || hitmanVehicle.EngineHealth < 200f ||
                                    hitmanVehicle.IsOnFire || (!hitmanVehicle.IsDriveable)) // Vehicle can't continue
                                {
                                    Log("[HitRunOverPedTarget] Vehicle stopped or destroyed during impact check. Cancelling attack.");
                                    hitModeComplete = true;
                                    break; // Exit the impact check
                                }

                                // Check if pedTarget has been hit
                                if (pedTarget.HasBeenDamagedBy(hitmanVehicle))
                                {
                                    hasHitTarget = true;
                                    DebugMessageSub("Impact! Hit Confirmed!");

                                    // Holds for 5 seconds after the hit before the shooting
                                    // starts.
                                    Script.Wait(5000); // Pause for Impact

                                    break; // Exit the loop because they hit!
                                }

                                Wait(250); // Check for 3 seconds
                                elapsed += 250;
                            }

                            if (hasHitTarget)
                            {
                                // Shoots for 3000 ms, then marks the hit complete so every
                                // enclosing loop ends.
                                VehicleDriverShootAtTarget(3000); // Shoot at target when he has been hit
                                hitModeComplete = true; // Now the mode is over
                            }
                            // Normal speed is restored whether or not the impact was confirmed;
                            // without a hit, the inner loop goes on steering at the target.
                            Game.TimeScale = 1f; // Reset time
                        }
                        Script.Wait(250);
                    }
                    Script.Wait(100);
                }
            }
            Script.Wait(500);
        }
        // Clears the hitman's tasks, whatever ended the loops, so no driving task carries over.
        hitman.Task.ClearAll();
    }

    /// <summary>
    /// Breaks off combat and runs the flee steps, then lets the hitman react to events again. It
    /// then keeps picking the closest car every 500 ms until he is inside one, and finally repeats
    /// VehicleEscape until he has escaped or the hit completes.
    /// </summary>
    void HitmanRetreat()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[HitmanRetreat] Error: Hitman is null, does not exist, or is dead.");
            return;
        }

        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[HitmanRetreat] Error: Target is null, does not exist, or is dead.");
            return;
        }

        BreakFromCombat(hitman);
        FleeFromPedTarget(hitman);
        HitmanStopFlee(hitman);
        
        // Passing false lets the hitman respond to events again instead of ignoring them.
        Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, hitman, false);

        while (hitman != null && hitman.Exists() && !hitman.IsDead &&
            pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead &&
            !hitModeComplete &&
            !hitman.IsInVehicle())
        {
            // A new car is chosen on each pass, so a failed entry leads to another attempt,
            // possibly at a different car.
            hitmanVehicle = TargetClosestCar(hitman, pedTarget, debugMode);

            // Ensure a valid vehicle was found before proceeding
            if (hitmanVehicle == null)
            {
                Log("[HitmanRetreat] No valid vehicle found. Retrying...");
                Script.Wait(500);
                continue;
            }

            // Attempt to enter the selected vehicle
            EnterTargetedVehicle(hitmanVehicle, hitman);

            if (!hitman.IsInVehicle())
            {
                Log("[HitmanRetreat] Hitman failed to enter vehicle. Searching for another...");
                Script.Wait(500);
            }
        }
        if (hitmanVehicle != null && hitmanVehicle.Exists())
        {
            // Marked persistent so the game does not despawn the escape car.
            hitmanVehicle.IsPersistent = true;
        }

        while (hitman != null && hitman.Exists() && !hitman.IsDead &&
            pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead &&
            hitman.IsInVehicle() && !hitmanEscaped && !hitModeComplete)
        {
            // The escape drives the car he sits in, which need not be the one picked above.
            hitmanVehicle = hitman.CurrentVehicle;
            VehicleEscape();
        }

        Log("[HitmanRetreat] Hitman is now in a vehicle. Retreat successful.");
    }

    /// <summary>
    /// Drives the hitman 350 m away from the target and polls every 500 ms. If the hitman is at
    /// (100,0,0) and the target at (0,0,0), the offset is (350,0,0) and the destination is
    /// (450,0,0). The route is recalculated whenever the target moves more than 15 m. The hitman
    /// shoots when within 20 m, and the escape succeeds once he is 350 m or more away.
    /// </summary>
    void VehicleEscape()
    {
        if (hitman == null || !hitman.Exists() || hitman.IsDead)
        {
            Log("[VehicleEscape] ERROR: Hitman is missing or dead.");
            return;
        }

        if (pedTarget == null || !pedTarget.Exists() || pedTarget.IsDead)
        {
            Log("[VehicleEscape] ERROR: Target is missing or dead. No need to escape.");
            return;
        }

        if (hitmanVehicle == null || !hitmanVehicle.Exists())
        {
            Log("[VehicleEscape] ERROR: Hitman has no valid vehicle.");
            return;
        }

        Log("[VehicleEscape] Initiating vehicle escape...");

        // Determine escape direction (350f away from the target in any direction)
        Vector3 lastKnownPosition = pedTarget.Position;

        Vector3 escapeDestination = Vector3.Zero;
        Vector3 escapeOffset = (hitman.Position - pedTarget.Position).Normalized * 350f;
        escapeDestination = hitman.Position + escapeOffset;

        Log($"[VehicleEscape] Driving to escape destination: {escapeDestination}");

        hitman.Task.DriveTo(hitmanVehicle, escapeDestination, 60f, (VehicleDrivingFlags)786751, 5f);

        while (hitman != null && hitman.Exists() && !hitman.IsDead &&
            hitmanVehicle != null && hitmanVehicle.Exists() &&
            pedTarget != null && pedTarget.Exists() && !pedTarget.IsDead &&
            hitman.IsInVehicle(hitmanVehicle) &&
            !hitmanEscaped && !hitModeComplete)
        {
            // Measured before any re-route, shooting or success check in this pass.
            float currentDistance = hitman.Position.DistanceTo(pedTarget.Position);

            // If pedTarget moves significantly, update lastKnownPosition
            if (pedTarget.Position.DistanceTo(lastKnownPosition) > 15f)
            {
                Log("[VehicleEscape] PedTarget moved. Updating escape route...");
                lastKnownPosition = pedTarget.Position;

                // Recalculate escape destination
                escapeOffset = (hitman.Position - pedTarget.Position).Normalized * 350f;
                escapeDestination = hitman.Position + escapeOffset;

                // Tell Hitman to continue driving to the new escape route
                hitman.Task.DriveTo(hitmanVehicle, escapeDestination, 60f, (VehicleDrivingFlags)786751, 5f);
            }

            // If Hitman is close to the target, shoot at them
            if (currentDistance < 20f)
            {
                Log("[VehicleEscape] Hitman is close to the target. Initiating shooting.");
                VehicleDriverShootAtTarget(1000);

                // Ensure Hitman remains in vehicle and resumes escape
                if (hitman.IsInVehicle(hitmanVehicle))
                {
                    Log("[VehicleEscape] Resuming escape after shooting.");
                    hitman.Task.DriveTo(hitmanVehicle, escapeDestination, 60f, (VehicleDrivingFlags)786751, 5f);
                }
            }

            // If Hitman has reached the escape distance, stop the escape
            if (currentDistance >= 350f)
            {
                Log($"[VehicleEscape] Escape successful! Hitman is now {currentDistance}f away.");

                // On success he is restyled, re-equipped and freed of tasks. Setting hitmanEscaped
                // then lets OnTick's hit-mode branch run.
                ChangeHitmanAppearance();
                GenerateRandomOutfit(hitman);
                SetHitmanAttributes();
                EquipHitman();

                hitman.Task.ClearAll();
                hitmanEscaped = true;

                break;
            }

            Script.Wait(500);
        }

        Log("[VehicleEscape] Hitman has successfully escaped.");
    }
}
