/*
 * Checks that loading builds exactly the two scripts and that the help text is shown at frame 0
 * and also written to the log.
 */
using System.Linq;
using Xunit;

public class LoadTests
{
    [Fact]
    public void The_host_constructs_both_scripts_and_the_script_shows_and_logs_its_help_text()
    {
        Session game = new Session().Play("wait 2000");

        Assert.Equal(new[] { "HitmanAI", "PedCinematic" }, game.Game.Scripts.Select(s => s.GetType().Name).OrderBy(n => n));
        game.Shows("[0] help: GTA5HitmanAI v1.0 Loaded");
        Assert.Contains("GTA5HitmanAI v1.0 Loaded", game.Log);
    }
}
