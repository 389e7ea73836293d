// Stand-in for the game's program: loads HitmanAI.dll from beside it and plays standard input.
using System;

static class Program
{
    static void Main()
    {
        GameHost game = new GameHost { RealTime = true };
        game.Load(AppDomain.CurrentDomain.BaseDirectory);
        game.Run(Console.In);
    }
}
