/*
 * Tests the insurance call raised by property damage. Damage worth 5000 rings the phone three
 * times and shows the call prompt. Answering plays the mafia monologue; ignoring or letting it
 * ring out gives a missed call. Either way the hit is placed and a Maverick is created, and a
 * second call comes only once the total reaches 55000.
 */
using System.Text.RegularExpressions;
using Xunit;

public class InsuranceCallTests
{
    const string Call = "subtitle: Incoming Call: (Press E to Answer, I to Ignore)";

    /// <summary>The player damages a new prop of the model, then time passes.</summary>
    static Session Damage(Session game, string model, int wait) =>
        game.Play("prop " + model + " 60 60 30").Play("damage " + game.Last(@"prop (\d+) created") + " 1 5", "wait " + wait);

    /// <summary>
    /// Damaging this prop model counts as 5000, and 11000 ms lets the phone start ringing.
    /// </summary>
    static Session DamageWorth5000() => Damage(new Session(), "1171614426", 11000);

    [Fact]
    public void At_5000_the_phone_rings_three_times_and_answering_hears_the_mafia_then_the_hit_is_placed()
    {
        Session game = DamageWorth5000().Play("key E down", "wait 200", "key E up", "wait 40000");

        int ring = game.Shows("frontend sound: Phone_Ring");
        // Each search starts one past the previous ring, so three separate rings are required.
        ring = game.Shows("frontend sound: Phone_Ring", ring + 1);
        ring = game.Shows("frontend sound: Phone_Ring", ring + 1);
        int call = game.Shows(Call, ring);
        int monologue = game.Shows("subtitle: Mafia Insurance: Listen up", game.Shows("media player play: phonecall.mp3", call));
        monologue = game.Shows("subtitle: That’s my money", monologue);
        monologue = game.Shows("subtitle: Instead, I’m payin’ for somethin’ else—you.", monologue);
        int hit = game.Shows("subtitle: Mafia Insurance: The hit is out. Watch your back.", monologue);
        game.Shows("created: Maverick", hit);
        Assert.DoesNotContain("Missed Call", game.Output);
    }

    [Fact]
    public void Ignoring_the_call_or_letting_it_ring_out_is_a_missed_call_and_the_same_hit()
    {
        // There are two ways to miss the call: pressing I, or waiting 15000 ms with no key until
        // it rings out.
        foreach (string[] answer in new[] { new[] { "key I down", "wait 200", "key I up", "wait 5000" }, new[] { "wait 15000" } })
        {
            Session game = DamageWorth5000().Play(answer);

            int missed = game.Shows("subtitle: Missed Call: Bad move.", game.Shows(Call));
            game.Shows("created: Maverick", game.Shows("subtitle: Mafia Insurance: The hit is out. Watch your back.", missed));
            Assert.DoesNotContain("Listen up", game.Output);
        }
    }

    [Fact]
    public void After_the_first_call_at_5000_the_next_comes_only_at_55000()
    {
        Session game = DamageWorth5000().Play("wait 30000");
        // Killing the left-rear passenger, the hitman, lets the contract clean up before more
        // damage is done.
        game.Play("damage " + game.Last(@"ped (\d+) seated in vehicle \d+ \(LeftRear\)") + " 0 5000", "wait 5000");
        // The cleanup forgets what was charged, so the first prop is charged again: 10000.
        Damage(Damage(game, "2046537925", 200), "-1130810103", 200).Shows("text: DAMAGE: $15000 TOTAL: $50000");
        // The total is 50000, still under 55000, so there has been only one call.
        Assert.Single(Regex.Matches(game.Output, Regex.Escape(Call)));

        // One more 5000 prop brings the total to 55000 and the second call.
        Damage(game, "1171614426", 11000);
        Assert.Equal(2, Regex.Matches(game.Output, Regex.Escape(Call)).Count);
    }
}
