/*
 * Tests what the hitman does when he comes back in the parked car after fleeing. Off the road he
 * walks up, tasers, arrests and shoots the target. On the road he runs the target over in slow
 * motion, and if the target is in a car he chases and shoots from the driver's seat. Each test
 * starts from HurtAfterBailOut, places the player to choose the case, and checks task lines in
 * order.
 */
using Xunit;

public class HitModeTests
{
    /// <summary>
    /// The disguised hitman is the last driver seated in the car parked at X:0 Y:60; the first
    /// hitman sat there earlier, so First would find him instead.
    /// </summary>
    static int Disguised(Session game) => game.Last(@"ped (\d+) seated in vehicle " + game.First(@"vehicle (\d+) created: Fugitive at X:0 Y:60") + @" \(Driver\)");

    [Fact]
    public void Off_the_road_he_parks_walks_up_tasers_arrests_and_executes_the_target()
    {
        Session game = Session.HurtAfterBailOut().Play("move 1 12 50 30", "wait 8000");
        int hitman = Disguised(game);
        // The nested Shows calls check order from the inside out: chase, leave the vehicle, walk,
        // then taser.
        int taser = game.Shows("ped " + hitman + " task: ShootAt ped 1 with StunGun",
            game.Shows("ped " + hitman + " task: GoTo", game.Shows("ped " + hitman + " left vehicle", game.Shows("ped " + hitman + " task: VehicleChase ped 1"))));

        game.Play("stun 1", "wait 12000");
        // Hands up must follow the taser, and the paired arrest animation must follow hands up.
        int arrest = game.Shows("ped 1 task: TASK_PLAY_ANIM mp_arrest_paired/crook_p2_back_left", game.Shows("ped 1 task: TASK_HANDS_UP", taser));
        int shotgun = game.Shows("ped " + hitman + " task: ShootAt ped 1 with HeavyShotgun", arrest);
        // The player's death must come after the shotgun task.
        game.Play("damage 1 " + hitman + " 500", "wait 1000").Shows("ped 1 dies", shotgun);
    }

    [Fact]
    public void A_hitman_killed_during_the_execution_ends_it_and_the_target_lives()
    {
        Session game = Session.HurtAfterBailOut().Play("move 1 12 50 30", "wait 8000", "stun 1", "wait 12000");
        int hitman = Disguised(game);
        int shotgun = game.Shows("ped " + hitman + " task: ShootAt ped 1 with HeavyShotgun");

        // After the hitman dies mid-execution, the pilot gets a new heli mission, and the target
        // stays alive and unfrozen.
        game.Play("damage " + hitman + " 1 2000", "wait 3000").Shows("ped " + game.Pilot + " task: TASK_HELI_MISSION 9 to", shotgun);
        Assert.True(GTA.Host.Find(1).IsAlive);
        Assert.False(GTA.Host.Find(1).IsPositionFrozen);
    }

    [Fact]
    public void On_the_road_he_runs_the_target_over_in_slow_motion_then_shoots_and_the_hit_ends()
    {
        Session game = Session.HurtAfterBailOut().Play("move 1 2 50 30", "wait 8000");
        int hitman = Disguised(game);
        // Slow motion at 0.3 must follow the drive task.
        int slow = game.Shows("time scale 0.3", game.Shows("ped " + hitman + " task: DriveTo"));

        // Damage from the parked car to the player leads to the shooting from the car.
        game.Play("damage 1 " + game.First(@"vehicle (\d+) created: Fugitive at X:0 Y:60") + " 50", "wait 12000");
        int shot = game.Shows("ped " + hitman + " task: TASK_VEHICLE_SHOOT_AT_PED ped 1", slow);
        // Normal time scale returns after the shot, then the hitman leaves the car and fights on
        // foot.
        game.Shows("ped " + hitman + " task: FightAgainst ped 1", game.Shows("ped " + hitman + " task: LeaveVehicle", game.Shows("time scale 1", shot)));
    }

    [Fact]
    public void A_target_in_a_car_is_chased_10_m_behind_and_shot_at_from_the_drivers_seat_until_he_gets_out()
    {
        Session game = Session.HurtAfterBailOut().Play("vehicle Fugitive 60 80 30");
        int car = game.Last(@"vehicle (\d+) created: Fugitive at X:60");
        game.Play("enter 1 " + car, "wait 10000");
        int hitman = Disguised(game);

        int shot = game.Shows("ped " + hitman + " task: TASK_VEHICLE_SHOOT_AT_PED ped 1 with MicroSMG", game.Shows("ped " + hitman + " task: VehicleChase ped 1"));
        // The hitman must be within 1 m of 10 m from the player's car.
        Assert.Equal(10f, GTA.Host.Find(hitman).Position.DistanceTo(GTA.Host.Find(car).Position), 1);
        int left = game.Play("leave 1", "wait 3000").Shows("ped 1 left vehicle " + car, shot);
        game.Shows("ped " + hitman + " task: LeaveVehicle", left);
        // Nothing is shot from the car once the player has left it.
        Assert.DoesNotContain("SHOOT_AT_PED", game.Output.Substring(left));
    }
}
