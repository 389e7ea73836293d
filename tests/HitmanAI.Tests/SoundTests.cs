/*
 * Tests the phone-call sound. NumPad2 plays it, the pause menu pauses and resumes it, and NumPad3
 * stops it. With the file moved away, the script logs it as not found and plays nothing.
 */
using System;
using System.IO;
using Xunit;

public class SoundTests
{
    [Fact]
    public void NumPad2_plays_the_phone_call_which_the_pause_menu_pauses_and_resumes_and_NumPad3_stops()
    {
        Session game = new Session().Press("NumPad2").Play("pause on", "wait 100", "pause off", "wait 100").Press("NumPad3");

        // The pause must follow the first play.
        int pause = game.Shows("media player pause: phonecall.mp3", game.Shows("media player play: phonecall.mp3"));
        // A second play, the resume, must follow the pause, and the stop must follow that play.
        game.Shows("media player stop: phonecall.mp3", game.Shows("media player play: phonecall.mp3", pause));
    }

    [Fact]
    public void A_missing_sound_is_logged_as_not_found_and_nothing_plays()
    {
        string sound = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GTA5HitmanAI", "sounds", "phonecall.mp3");
        // The file is renamed for this test and restored in finally, so later tests still find it.
        File.Move(sound, sound + ".away");
        try
        {
            Session game = new Session(realTime: true).Play("key NumPad2 down", "wait 300", "key NumPad2 up");

            Assert.Contains("phonecall.mp3 NOT FOUND!", game.Log);
            Assert.DoesNotContain("media player", game.Output);
        }
        finally
        {
            File.Move(sound + ".away", sound);
        }
    }
}
