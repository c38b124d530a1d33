/*
 * Entry point, marked STAThread, that hands the command-line arguments straight to Controller.Run.
 */
using System;

namespace YTDLUI
{
    public class Startup
    {
        // Application Entry Point.
        [STAThread()]
        public static void Main(string[] args)
        {
            Controller controller = new Controller();
            controller.Run(args);
        }
    }
}
