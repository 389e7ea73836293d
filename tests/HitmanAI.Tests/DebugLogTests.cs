/*
 * Checks the AI debug log after the hitman's arrival. The game runs in real time for three
 * seconds. Every new log line must carry the full AI-data suffix, lines come no faster than one
 * per 100 ms, and consecutive messages differ.
 */
using System.Diagnostics;
using System.Linq;
using Xunit;

public class DebugLogTests
{
    [Fact]
    public void Once_the_hitman_has_entered_each_new_message_is_logged_with_the_ai_data_at_most_every_100_ms()
    {
        Session game = Session.AfterArrival();
        int before = game.Log.Length;
        game.Game.RealTime = true;
        Stopwatch clock = Stopwatch.StartNew();
        game.Play("wait 3000");

        string[] entries = game.Log.Substring(before).Split('\n').Where(line => line.Trim().Length > 0).ToArray();
        // There must be at least two entries and at most one per 100 ms of wall time plus one, so
        // 3050 ms allows 31.
        Assert.InRange(entries.Length, 2, clock.ElapsedMilliseconds / 100 + 1);
        Assert.All(entries, entry => Assert.Matches(@"^\d\d:\d\d:\d\d - .+ \| Distance: 50\.00m \| HeliSpeed: .+ \| TargetSpeed: .+ \| PilotTask: -1 \| HitmanTask: -1 \| " +
            @"AI State: Hovering & Suppressing \| LineOfSight: Yes \| HitmanShooting: No \| AmmoLeft: \d+ \| TargetHealth: 200 \| HitmanHealth: \d+ \| " +
            @"HeliHealth: Engine \d+\.\d \| Body \d+\.\d \| HeliAltitude: 80\.00 \| HeliHeading: 0\.0 \| LastShotFired: .+s ago", entry));
        // Each entry starts with an eight-character time and " - ", so the message runs from index
        // 11 to the first " | ".
        string[] messages = entries.Select(entry => entry.Substring(11, entry.IndexOf(" | ") - 11)).ToArray();
        // Adjacent messages must differ, so an unchanged message is not logged again.
        Assert.All(Enumerable.Range(1, messages.Length - 1), i => Assert.NotEqual(messages[i - 1], messages[i]));
    }
}
