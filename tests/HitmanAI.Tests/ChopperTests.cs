/*
 * Runs the hitman's helicopter arrival through a Session of text commands and then checks the
 * printed log and the host's state. The tests cover the spawn, pilot and rear-seat passenger, then
 * healing and repair, then the landing and rappel. They also cover the bail-out with a parachute
 * and the pilot's retreat once the hitman dies. Each Shows call gets the index returned by an
 * earlier Shows, which ties the expected lines to the order the script prints them in.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using Xunit;

public class ChopperTests
{
    [Fact]
    public void The_hitman_arrives_by_helicopter_with_a_pilot_a_red_blip_his_sound_a_silent_radio_and_the_intro()
    {
        Session game = Session.AfterArrival("vehicle Fugitive 50 50 30", "enter 1 2");
        Vehicle heli = (Vehicle)Host.Find(game.Heli);
        Ped hitman = (Ped)Host.Find(game.Hitman);

        // The helicopter appears 300 m north of the point 50 50 30 and 300 m above it.
        int spawn = game.Shows("vehicle " + game.Heli + " created: Maverick at X:50 Y:350 Z:330");
        game.Shows("ped " + game.Pilot + " seated in vehicle " + game.Heli + " (Driver)", spawn);
        // Z:80 is 50 m above the flat ground at height 30.
        int flight = game.Shows("ped " + game.Pilot + " task: TASK_HELI_MISSION 4 to X:50 Y:50 Z:80", spawn);
        // The blip is looked for only after the hitman is seated in the left rear seat.
        int blip = game.Shows("created: Hitman Chopper on vehicle " + game.Heli, game.Shows("(LeftRear)", flight));
        Assert.Equal(BlipColor.Red, heli.AttachedBlip.Color);
        int sound = game.Shows("media player play: entrance.mp3", blip);
        // The last radio native call named entity 2 and the station OFF.
        Assert.Equal(new object[] { Host.Find(2), "OFF" }, Host.Natives[Hash.SET_VEH_RADIO_STATION]);
        // Camera, shard message and camera removal must come in this order after the entrance
        // sound starts.
        int camera = game.Shows("rendering camera", game.Shows("camera", sound));
        int shard = game.Shows("SHOW_SHARD_CENTERED_MP_MESSAGE(Helicopter Approaching, )", camera);
        game.Shows("rendering the game camera", game.Shows("deleted", shard));
        Assert.True(hitman.Weapons.HasWeapon(WeaponHash.GrenadeLauncher) && hitman.Weapons.HasWeapon(WeaponHash.Minigun));
    }

    [Fact]
    public void The_rear_seat_hitman_is_healed_and_the_helicopter_repaired_until_at_500_it_lands_him_on_a_street()
    {
        Session game = Session.AfterArrival();
        Vehicle heli = (Vehicle)Host.Find(game.Heli);
        Ped hitman = (Ped)Host.Find(game.Hitman);
        game.Play("damage " + game.Heli + " 0 100", "wait 8000");
        Assert.Equal(new[] { 900, 100 }, new[] { hitman.Health, hitman.Armor });
        Assert.Equal(1000f, heli.EngineHealth);

        // A second, heavier hit makes the pilot switch from the approach mission to mission 0
        // before he flies down.
        int hover = game.Play("damage " + game.Heli + " 1 600", "wait 8000").Shows("ped " + game.Pilot + " task: TASK_HELI_MISSION 0 to");
        // The descent ends at Z:30, the ground height.
        int landing = game.Shows("Z:30", game.Shows("ped " + game.Pilot + " task: TASK_HELI_MISSION 4 to", hover));
        int rappel = game.Shows("ped " + game.Hitman + " task: RappelFromHelicopter", game.Shows("ped " + game.Hitman + " left vehicle " + game.Heli, landing));
        game.Shows("ped " + game.Pilot + " task: StartHeliMission Circle ped 1", rappel);
        // In the stub, RappelFromHelicopter puts him at ground height at once, so his height must
        // equal GroundZ exactly.
        Assert.Equal(Host.GroundZ, hitman.Position.Z);
    }

    [Fact]
    public void Within_40_m_of_the_target_over_open_ground_the_hitman_rappels_and_a_rappel_stalled_in_the_air_is_given_up()
    {
        // Ped 1 stands 15 m above the flat ground.
        Session game = Session.AfterArrival().Play("move 1 50 50 45");

        int rappel = game.Until("ped " + game.Hitman + " task: RappelFromHelicopter");
        // Lifting the hitman back to 30 m above ground after his rappel leaves him hanging in the
        // air, and 35 s later the pilot must be circling.
        game.Play("move " + game.Hitman + " 50 50 60", "wait 35000").Shows("ped " + game.Pilot + " task: StartHeliMission Circle ped 1", rappel);
    }

    [Fact]
    public void A_crippled_helicopter_makes_the_hitman_bail_out_and_high_up_he_opens_his_parachute()
    {
        Session game = Session.AfterArrival().Play("wait 8000");
        game.Play("damage " + game.Heli + " 1 800", "wait 3000");
        game.Shows("ped " + game.Hitman + " task: ParachuteTo", game.Shows("ped " + game.Hitman + " left vehicle " + game.Heli));

        game.Game.RealTime = true;
        // He is placed 170 m above the ground, out of the seat, so he is in free fall, the state
        // in which the stub lets him open the parachute.
        game.Play("move " + game.Hitman + " 48 50 200", "wait 1000");
        Assert.Equal(ParachuteState.Deploying, ((Ped)Host.Find(game.Hitman)).ParachuteState);
        Assert.Contains("[HITMAN] Parachute successfully deployed!", game.Log);
    }

    [Fact]
    public void With_the_hitman_dead_the_pilot_flies_1000_m_from_the_target_and_is_removed()
    {
        Session game = Session.AfterArrival().Play("wait 2000");
        game.Play("damage " + game.Hitman + " 1 2000", "wait 5000");

        int retreat = game.Shows("ped " + game.Pilot + " task: TASK_HELI_MISSION 9 to", game.Shows("ped " + game.Hitman + " dies"));
        game.Shows("ped " + game.Pilot + " deleted", retreat);
        // The retreat must end at least 1000 m from 50 50 30 before the pilot is removed.
        Assert.True(Host.Find(game.Heli).Position.DistanceTo(new Vector3(50f, 50f, 30f)) >= 1000f);
    }

    [Fact]
    public void A_pilot_killed_short_of_1000_m_ends_the_retreat_and_the_contract_is_released()
    {
        Session game = Session.AfterArrival().Play("wait 2000");
        game.Play("damage " + game.Hitman + " 1 2000");

        int retreat = game.Until("ped " + game.Pilot + " task: TASK_HELI_MISSION 9 to");
        // The helicopter is moved near the target before the pilot is killed, so the retreat stops
        // short of 1000 m and the entrance sound stops.
        game.Play("move " + game.Heli + " 50 50 100", "damage " + game.Pilot + " 1 500", "wait 3000").Shows("media player stop: entrance.mp3", retreat);
    }
}
