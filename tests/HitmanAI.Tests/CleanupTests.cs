/*
 * Checks how a finished contract is torn down once the hitman dies or the player is killed. The
 * chopper must be released and no longer persistent, and no blips may remain. The chopper blip
 * must be deleted before the entrance music stops. Each test starts past the arrival, plays damage
 * and waits, then finds printed lines in order with Shows, each search starting at an earlier
 * match.
 */
using System.Text.RegularExpressions;
using GTA;
using Xunit;

public class CleanupTests
{
    const string HitmanModel = "4049719826";

    static void AssertReleased(Session game, int from)
    {
        Assert.True(Host.Find(game.Heli).released && !Host.Find(game.Heli).IsPersistent);
        Assert.Empty(Host.Blips);
        // The inner Shows finds the chopper blip's deletion at or after from, and the outer search
        // starts there, so the music must stop after it.
        game.Shows("media player stop: entrance.mp3", game.Shows("blip " + game.First(@"blip (\d+) created: Hitman Chopper") + " deleted", from));
    }

    [Fact]
    public void With_the_hitman_dead_and_the_pilot_gone_the_contract_is_released_and_a_new_hitman_can_come()
    {
        Session game = Session.AfterArrival().Play("wait 2000");
        game.Play("damage " + game.Hitman + " 1 2000", "wait 5000");

        AssertReleased(game, game.Shows("ped " + game.Pilot + " deleted"));
        game.Press("NumPad8").Press("NumPad4").Play("wait 500");
        // There are two creations of the model: the first hitman and the one NumPad8 then NumPad4
        // spawn after the release.
        Assert.Equal(2, Regex.Matches(game.Output, "created: " + HitmanModel).Count);
    }

    [Fact]
    public void A_dead_player_ends_the_contract_with_the_fulfilled_subtitle_and_the_same_release()
    {
        Session game = Session.AfterArrival().Play("wait 2000", "damage 1 0 500", "wait 2000");

        // The subtitle must come after the player's death line.
        int fulfilled = game.Shows("subtitle: You were taken out. The contract has been fulfilled.", game.Shows("ped 1 dies"));
        AssertReleased(game, fulfilled);
        Assert.True(Host.Find(game.Hitman).released && Host.Find(game.Pilot).released);
    }
}
