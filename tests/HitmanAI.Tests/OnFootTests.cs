/*
 * Tests the hitman on foot and his escape. Spawned by the debug keys, he fights the player, throws
 * one grenade and one molotov up close, and fires the launcher at a player in a car. He keeps
 * fighting above 400 health and flees at 400. He escapes by taking a parked car, the car he sits
 * in, or a black car he spawns, and once hurt he returns as a new ped.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GTA;
using GTA.Native;
using Xunit;

public class OnFootTests
{
    /// <summary>
    /// This is the first ped created with the hitman model.
    /// </summary>
    static int Hitman(Session game) => game.First(@"ped (\d+) created: 4049719826");

    [Fact]
    public void On_foot_he_fights_throws_one_grenade_and_one_molotov_up_close_and_fires_the_launcher_at_a_car()
    {
        Session game = Session.WithDebugHitman();
        int hitman = Hitman(game);
        game.Shows("ped " + hitman + " task: FightAgainst ped 1");

        // Bringing the player close leads to the throws, and each kind must happen exactly once.
        game.Play("move 1 50 95 30", "wait 8000");
        int grenade = game.Shows("ped " + hitman + " task: TASK_THROW_PROJECTILE Grenade");
        game.Shows("ped " + hitman + " task: TASK_THROW_PROJECTILE Molotov", grenade);
        Assert.Single(Regex.Matches(game.Output, "TASK_THROW_PROJECTILE Grenade"));
        Assert.Single(Regex.Matches(game.Output, "TASK_THROW_PROJECTILE Molotov"));

        game.Play("move 1 50 50 30", "vehicle Fugitive 50 75 30");
        int car = game.Last(@"vehicle (\d+) created: Fugitive");
        game.Play("enter 1 " + car, "wait 1000").Shows("ped " + hitman + " task: ShootAt ped 1 with GrenadeLauncher", game.Shows("seated in vehicle " + car));
    }

    [Fact]
    public void He_fights_on_above_400_health_and_breaks_off_at_400()
    {
        Session game = Session.WithDebugHitman();
        int hitman = Hitman(game);

        // The debug hitman starts at 900, so 499 damage leaves 401 and he keeps fighting; 1 more
        // reaches 400 and he flees.
        game.Play("damage " + hitman + " 1 499", "wait 2000");
        Assert.DoesNotContain("Flee", game.Output);
        game.Play("damage " + hitman + " 1 1", "wait 2000").Shows("ped " + hitman + " task: FleeFrom ped 1");
    }

    [Fact]
    public void Hurt_he_flees_takes_the_parked_car_drives_350_m_off_and_comes_back_disguised_at_900()
    {
        Session game = Session.HurtAfterBailOut().Play("move 1 12 50 30", "wait 3000");
        int car = game.Last(@"vehicle (\d+) created: Fugitive at X:0 Y:60");

        int flee = game.Shows("ped " + game.Hitman + " task: FleeFrom ped 1");
        int drive = game.Shows("ped " + game.Hitman + " task: DriveTo", game.Shows("ped " + game.Hitman + " seated in vehicle " + car + " (Driver)", flee));
        // The last driver seated in the parked car is the disguised ped, with a different handle.
        int disguised = game.Last(@"ped (\d+) seated in vehicle " + car + @" \(Driver\)");
        Assert.NotEqual(game.Hitman, disguised);
        Ped hitman = (Ped)Host.Find(disguised);
        Assert.NotEqual(unchecked((int)0xF161D212), hitman.Model.Hash);
        Assert.True(hitman.Weapons.HasWeapon(WeaponHash.RPG));
        Assert.Equal(900, hitman.Health);
        // The first recorded SET_PED_COMPONENT_VARIATION call targets the new ped.
        Assert.Same(hitman, Host.Natives[Hash.SET_PED_COMPONENT_VARIATION][0]);
        // The old hitman is deleted after the drive starts, and only then is the new ped created.
        game.Shows("ped " + disguised + " created", game.Shows("ped " + game.Hitman + " deleted", drive));
    }

    [Fact]
    public void Seated_in_a_car_while_he_flees_he_escapes_in_that_car()
    {
        Session game = Session.WithDebugHitman();
        int hitman = Hitman(game);
        // 600 damage from 900 leaves 300, so he flees, and the car appears next to him afterwards.
        game.Play("move 1 50 100 30", "damage " + hitman + " 1 600", "wait 1000", "vehicle Fugitive 50 130 30");
        int car = game.Last(@"vehicle (\d+) created: Fugitive at X:50 Y:130");

        game.Play("enter " + hitman + " " + car);
        // The wait runs on another thread and fails after 30 s of real time, catching a script
        // that blocks the frame loop.
        Assert.True(Task.Run(() => game.Play("wait 3000")).Wait(30000), "the script held the game up");
        // The hitman is deleted before a driver is seated in that car.
        game.Shows("seated in vehicle " + car + " (Driver)", game.Shows("ped " + hitman + " deleted"));
    }

    [Fact]
    public void With_no_car_near_and_the_target_far_off_he_spawns_a_black_hitman_car()
    {
        Session game = Session.WithDebugHitman();
        // With the player 600 m off and no car placed, the first vehicle created is the one the
        // script spawns.
        game.Play("damage " + Hitman(game) + " 1 600", "move 1 50 600 30", "wait 5000");

        Vehicle car = (Vehicle)Host.Find(game.First(@"vehicle (\d+) created: "));
        Assert.Equal(new object[] { "Hitman", VehicleColor.MatteBlack }, new object[] { car.Mods.LicensePlate, car.Mods.PrimaryColor });
        game.Shows("seated in vehicle " + car.Handle + " (Driver)");
    }
}
