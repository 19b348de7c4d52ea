// The start: loads the game's scene and plays it from typed commands, one a line, printing the
// screen after each. Settings: PLAYERPREFS_FILE, PLAYGAMES_FOLDER, PLAYGAMES_PLAYER (see README).
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        var game = new GameConsole(GameScene.Load());
        Console.WriteLine(GameConsole.Help);
        Console.WriteLine(game.Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            try
            {
                if (!game.Execute(line))
                    return;
            }
            catch (Exception e)
            {
                // As Unity does, the error is logged and the game goes on
                Console.WriteLine("Exception: " + e);
            }
            Console.WriteLine(game.Screen());
        }
        Engine.Quit();
    }
}
