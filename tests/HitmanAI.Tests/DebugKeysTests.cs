/*
 * Walks the debug keys in one session. NumPad8 enables debug mode and NumPad4 spawns a hitman,
 * then NumPad5 and NumPad1 switch the player's god mode on and off. After NumPad7 the same keys
 * spawn nothing, change nothing and show no help.
 */
using System.Text.RegularExpressions;
using GTA;
using Xunit;

public class DebugKeysTests
{
    [Fact]
    public void In_debug_mode_NumPad4_spawns_NumPad5_gives_god_mode_NumPad1_resets_and_after_NumPad7_none_works()
    {
        Session game = Session.WithDebugHitman();
        Ped player = (Ped)Host.Find(1);
        Ped hitman = (Ped)Host.Find(game.First(@"ped (\d+) created: 4049719826 at X:50 Y:110 Z:30"));
        Assert.True(hitman.Health == 900 && hitman.Weapons.HasWeapon(WeaponHash.GrenadeLauncher));

        game.Press("NumPad5").Play("wait 2000").Shows("help: Debug God Mode Activated!");
        Assert.True(player.IsInvincible && player.Armor == 100 && Game.Player.WantedLevel == 0);
        Assert.True(player.Weapons.HasWeapon(WeaponHash.Railgun) && player.Weapons[WeaponHash.Railgun].Ammo == 9999);
        Assert.Empty(Host.Blips);

        game.Press("NumPad1").Play("wait 500").Shows("help: Player Reset to Normal Mode!");
        Assert.False(player.IsInvincible);

        // This is the output length before NumPad7, so the last assertion checks only text printed
        // after debug mode is left.
        int off = game.Press("NumPad7").Output.Length;
        game.Press("NumPad4").Press("NumPad5").Press("NumPad1").Play("wait 1000");
        // The single match is the first hitman, so NumPad4 no longer spawns.
        Assert.Single(Regex.Matches(game.Output, "created: 4049719826"));
        Assert.False(player.IsInvincible);
        Assert.DoesNotContain("help:", game.Output.Substring(off));
    }
}
