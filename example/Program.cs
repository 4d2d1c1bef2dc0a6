/*
 * Builds a game that prints to the console, loads the Ultron plugin, then runs each input line as
 * a command until input ends.
 */
using System;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            var game = new Game(Console.WriteLine);
            game.Load(System.Reflection.Assembly.Load("Ultron"));
            string line;
            while ((line = Console.ReadLine()) != null) game.Run(line);
        }
    }
}
