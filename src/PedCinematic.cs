using System;
using GTA;
using GTA.Native;
using GTA.Math;
using UI = GTA.UI;

public class PedCinematic : Script
{
    private Camera cinematicCamera;
    private Ped currentTarget;
    private Entity trackedEntity;
    private Vehicle targetVehicle;
    private bool isCinematicActive = false;
    private bool cameraTracking = false;
    private int slowMotionTimer = 0;  // For timing the slow-motion effect
    private int cinematicTimer = 0;   // For tracking when cinematic should end
    private int trackingStartTime = 0; // Game time the camera's zoom started from

    public PedCinematic()
    {
        Tick += OnTick;  // Call OnTick on each frame
    }

    private void OnTick(object sender, EventArgs e)
    {
        // All three must hold. EndCinematic clears only the flag, so the camera and target fields
        // keep their old values afterwards.
        if (isCinematicActive && cinematicCamera != null && currentTarget != null)
        {
            UI.Notification.Show("OnTick Running...");
            // Update camera tracking (if enabled)
            if (cameraTracking) UpdateCameraTracking();

            // Handle slow-motion for events like shooting or vehicle jumps
            if (slowMotionTimer > 0)
            {
                // This counts ticks, not elapsed time: 2000 / 50 means 40 ticks of slow motion.
                slowMotionTimer -= 50;  // Decrease timer by 50ms each frame

                if (slowMotionTimer <= 0)
                {
                    Game.TimeScale = 1f;  // Revert to normal speed after 2 seconds
                }
            }

            // Check if the cinematic time is up
            cinematicTimer -= 50;
            UI.Notification.Show($"Cinematic Timer: {cinematicTimer}");
            if (cinematicTimer <= 0)
            {
                UI.Notification.Show("Ending Cinematic...");

                EndCinematic();
            }
        }

    }

    public void StartCinematic(Ped targetPed, int duration, bool enableCameraTracking)
    {
        // A null or deleted ped returns before any state changes, so an active cinematic stays as
        // it was.
        if (targetPed == null || !targetPed.Exists()) return;

        // A cinematic that is still running gives up its camera to the new one.
        if (isCinematicActive && cinematicCamera != null) cinematicCamera.Delete();
        isCinematicActive = true;
        cameraTracking = enableCameraTracking;
        currentTarget = targetPed;
        trackedEntity = null; 
        // This is null when the ped is on foot.
        targetVehicle = targetPed.CurrentVehicle;  // If they're in a vehicle, track it
        cinematicTimer = duration;  // Start the countdown for cinematic duration
        trackingStartTime = Game.GameTime;

        // Run cinematic animation
        targetPed.Task.PlayAnimation("anim@heists@ornate_bank@hostages@hitman", "hitman_intro", 8.0f, cinematicTimer, AnimationFlags.Loop);

        // Create cinematic camera
        cinematicCamera = World.CreateCamera(GetCameraPosition(targetPed), new Vector3(0, 0, 0), 50.0f);

        // Smooth transition into the cinematic camera
        Function.Call(Hash.RENDER_SCRIPT_CAMS, true, true, 3000, true, false);
        World.RenderingCamera = cinematicCamera;

        UI.Notification.Show($"Cinematic Running for {cinematicTimer}ms");

        // Start dynamic events tracking (e.g., shooting, vehicle jumps)
        CheckForSlowMotionEvents(targetPed);
    }

    private void EndCinematic()
    {
        isCinematicActive = false;

        // Clean up camera and end cinematic
        if (cinematicCamera != null)
        {
            cinematicCamera.Delete();
        }

        // This switches back without the ease used on entry, although a 3000 ms duration is still
        // passed.
        Function.Call(Hash.RENDER_SCRIPT_CAMS, false, false, 3000, true, false);
        World.RenderingCamera = null;
        // This also cuts short any running slow motion, but slowMotionTimer keeps whatever value
        // it had.
        Game.TimeScale = 1f;  // Reset time to normal

        UI.Notification.Show("Cinematic Ended!");
    }

    private Vector3 GetCameraPosition(Ped targetPed)
    {
        // Set the initial camera position relative to the ped's position and facing direction
        Vector3 pedPosition = Function.Call<Vector3>(Hash.GET_PED_BONE_COORDS, targetPed, 10706, 0f, 0f, 0f); // Head bone (10706)
        // For a head at (0, 0, 1.7) facing +Y, this gives (0, -2, 2.2).
        return pedPosition + targetPed.ForwardVector * -2.0f + new Vector3(0f, 0f, 0.5f);  // 2 meters behind, 0.5 meters above the ped
    }

    private void CheckForSlowMotionEvents(Ped targetPed)
    {
        // Slow-motion triggers on shooting, jumping out of a vehicle, ragdolling or low health
        if (targetPed.IsShooting || targetPed.IsJumpingOutOfVehicle || targetPed.IsRagdoll || targetPed.Health < 50)
        {
            // These conditions are checked only once, when the cinematic starts, so slow motion
            // can begin only at that moment.
            Game.TimeScale = 0.5f;  // Set time scale to 50% for slow-motion effect
            slowMotionTimer = 2000; // Trigger slow-motion for 2 seconds
        }
    }

    private void UpdateCameraTracking()
    {
        // Define the initial camera distance (close) and zoom for the first part of the animation
        float initialDistance = 3.0f;  // Start close to the ped
        float finalDistance = 7.0f;    // Ends at a distance after 5 seconds
        float initialZoom = 50.0f;     // Starting zoom
        float finalZoom = 90.0f;       // Final zoom after 5 seconds
        int zoomDuration = 5000;       // 5 seconds for zoom effect

        // Each call, one a tick, moves the camera one step. The zoom is timed from the start of
        // the cinematic, so it runs once over 5 s and then holds.

        // Smooth transition of camera distance and zoom over 5 seconds
        if (Game.GameTime - trackingStartTime < zoomDuration)
        {
            // If the ped is gone, the camera is left where it is.
            if (currentTarget == null || !currentTarget.Exists()) // Stop if the ped no longer exists
            {
                return;
            }

            // Calculate the time progress (0 to 1 over 5 seconds)
            float t = (float)(Game.GameTime - trackingStartTime) / zoomDuration;

            // Linearly interpolate camera distance and zoom over time
            float currentDistance = initialDistance + (finalDistance - initialDistance) * t;
            float currentZoom = initialZoom + (finalZoom - initialZoom) * t;

            // Get the ped's head position and update the camera
            Vector3 targetPosition = Function.Call<Vector3>(Hash.GET_PED_BONE_COORDS, currentTarget, 10706, 0f, 0f, 0f); // Head bone (10706)

            // Adjust camera offset with the current distance to remain near the ped's head
            Vector3 cameraOffset = targetPosition + currentTarget.RightVector * currentDistance + new Vector3(0f, 0f, 2.0f); // Slightly above the ped

            // Smooth the camera position tracking
            cinematicCamera.Position = Vector3.Lerp(cinematicCamera.Position, cameraOffset, 0.1f);  // Smooth transition
            cinematicCamera.PointAt(targetPosition + new Vector3(0f, 0f, 1.0f)); // Point at the ped's head

            // Adjust camera zoom over time
            Function.Call(Hash.SET_CAM_FOV, cinematicCamera.Handle, currentZoom);
        }
    }

}
