/*
 * The entry point loads the log4net settings from Content/log4net.config, runs the game, and
 * disposes it when Run returns.
 */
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
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo("Content/log4net.config"));
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
