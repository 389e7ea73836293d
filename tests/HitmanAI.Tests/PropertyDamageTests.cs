/*
 * Checks the damage HUD. Each damaged prop or vehicle is charged once, vehicles by the band of
 * their health, and the shown damage resets to $0 while the total stays.
 */
using Xunit;

public class PropertyDamageTests
{
    [Fact]
    public void Each_damaged_prop_and_vehicle_is_charged_once_and_the_hud_drops_the_hit_after_180_ticks()
    {
        Session game = new Session().Play("prop 123 60 50 30", "damage 2 1 5", "wait 500",
            "vehicle Fugitive 70 50 30", "damage 3 1 650", "wait 4000", "damage 2 1 5", "wait 500");

        int prop = game.Shows("text: DAMAGE: $500 TOTAL: $500");
        int vehicle = game.Shows("text: DAMAGE: $1500 TOTAL: $2000", prop);
        // The bracketed number is the frame at which the shown damage drops to $0 with the total
        // unchanged.
        game.Shows("[3408] text: DAMAGE: $0 TOTAL: $2000", vehicle);
        // Damaging the same prop again adds nothing to the total.
        Assert.DoesNotContain("TOTAL: $2500", game.Output);
    }

    [Fact]
    public void Vehicles_are_charged_by_the_band_of_engine_plus_body_health()
    {
        Session game = new Session();
        for (int vehicle = 0; vehicle < 5; vehicle++) game.Play("vehicle Fugitive 70 50 30");
        // Damages of 50 and 650 are charged 500 and 1500; the last three, hit in one step, are
        // charged 40000 together.
        game.Play("damage 2 1 50", "wait 100", "damage 3 1 650", "wait 100", "damage 4 1 750", "damage 5 1 850", "damage 6 1 950", "wait 25000");

        int minor = game.Shows("text: DAMAGE: $500 TOTAL: $500");
        int moderate = game.Shows("text: DAMAGE: $1500 TOTAL: $2000", minor);
        game.Shows("text: DAMAGE: $40000 TOTAL: $42000", moderate);
    }
}
