/*
 * Starts PedCinematic through reflection on the script the host built, lets game time pass, then
 * reads the printed log and the recorded native calls. The tests cover the camera's life, the
 * countdown, the FOV zoom with and without tracking, and slow motion for a stunned ped.
 */
using System.Linq;
using GTA;
using GTA.Native;
using Xunit;

public class CinematicTests
{
    /// <summary>Starts a cinematic of the player on the PedCinematic that the host constructed.</summary>
    static Session StartCinematic(int duration, bool tracking, int wait, params string[] before)
    {
        Session game = new Session().Play(before);
        // Single throws unless exactly one script named PedCinematic is registered.
        Script cinematic = game.Game.Scripts.Single(s => s.GetType().Name == "PedCinematic");
        // The arguments go in the order ped, duration in ms, tracking; ped 1 is the player.
        cinematic.GetType().GetMethod("StartCinematic").Invoke(cinematic, new object[] { Host.Find(1), duration, tracking });
        return game.Play("wait " + wait);
    }

    [Fact]
    public void A_cinematic_films_the_ped_with_its_own_camera_counts_its_duration_down_and_ends()
    {
        Session game = StartCinematic(100, true, 15000);

        // The handle captured from the creation line is reused below to match that same camera's
        // rendering and deletion.
        int camera = game.First(@"camera (\d+) created");
        int running = game.Shows("notification: Cinematic Running for 100ms", game.Shows("rendering camera " + camera));
        // Timer lines at 50 and then 0 show the 100 ms duration falling by 50 a tick.
        int end = game.Shows("notification: Ending Cinematic...", game.Shows("notification: Cinematic Timer: 0", game.Shows("notification: Cinematic Timer: 50", running)));
        game.Shows("notification: Cinematic Ended!", game.Shows("rendering the game camera", game.Shows("camera " + camera + " deleted", end)));
        Assert.DoesNotContain("time scale", game.Output);
    }

    [Fact]
    public void The_camera_zooms_out_once_over_5_s_in_step_with_the_ticks_and_not_at_all_without_tracking()
    {
        // 20000 counted down by 50 a tick takes 400 ticks, 6.4 s of game time.
        Session game = StartCinematic(20000, true, 6000);
        // After 6 s the last FOV set must lie between 89 and 90.
        Assert.InRange(System.Convert.ToSingle(Host.Natives[Hash.SET_CAM_FOV][1]), 89f, 90f);
        Assert.DoesNotContain("Cinematic Ended!", game.Output);
        game.Play("wait 1000").Shows("notification: Cinematic Ended!");

        StartCinematic(100, false, 1000).Shows("notification: Cinematic Ended!");
        // With tracking off, no FOV native is ever called.
        Assert.False(Host.Natives.ContainsKey(Hash.SET_CAM_FOV));
    }

    [Fact]
    public void A_stunned_ped_is_filmed_in_slow_motion_until_the_cinematic_ends()
    {
        Session game = StartCinematic(100, true, 15000, "stun 1");

        // The stun given before the start brings time scale 0.5, which goes back to 1 only after
        // the ending notice.
        game.Shows("time scale 1", game.Shows("notification: Ending Cinematic...", game.Shows("time scale 0.5")));
    }
}
