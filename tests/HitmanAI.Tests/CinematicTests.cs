using System.Linq;
using GTA;
using Xunit;

public class CinematicTests
{
    /// <summary>Starts a cinematic of the player on the PedCinematic that the host constructed.</summary>
    static Session StartCinematic(params string[] before)
    {
        Session game = new Session().Play(before);
        Script cinematic = game.Game.Scripts.Single(s => s.GetType().Name == "PedCinematic");
        cinematic.GetType().GetMethod("StartCinematic").Invoke(cinematic, new object[] { Host.Find(1), 100, true });
        return game.Play("wait 15000");
    }

    [Fact]
    public void A_cinematic_films_the_ped_with_its_own_camera_counts_its_duration_down_and_ends()
    {
        Session game = StartCinematic();

        int camera = game.First(@"camera (\d+) created");
        int running = game.Shows("notification: Cinematic Running for 100ms", game.Shows("rendering camera " + camera));
        int end = game.Shows("notification: Ending Cinematic...", game.Shows("notification: Cinematic Timer: 0", game.Shows("notification: Cinematic Timer: 50", running)));
        game.Shows("notification: Cinematic Ended!", game.Shows("rendering the game camera", game.Shows("camera " + camera + " deleted", end)));
        Assert.DoesNotContain("time scale", game.Output);
    }

    [Fact]
    public void A_stunned_ped_is_filmed_in_slow_motion_until_the_cinematic_ends()
    {
        Session game = StartCinematic("stun 1");

        game.Shows("time scale 1", game.Shows("notification: Ending Cinematic...", game.Shows("time scale 0.5")));
    }
}
