using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            // The using disposes the game once Run returns.
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
