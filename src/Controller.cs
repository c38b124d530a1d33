using System;
using Microsoft.VisualBasic.ApplicationServices;

namespace YTDLUI
{
    /// <summary>
    /// Single-instance start: the first run shows the App; later runs hand their link to its window.
    /// </summary>
    public class Controller : WindowsFormsApplicationBase
    {
        delegate void RequestDownvertDelegate(string[] args);

        App application;

        public Controller()
        {
            this.IsSingleInstance = true;
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            application = new App();
            application.Run();
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            // Laid out as Environment.GetCommandLineArgs() gives it: the executable path first.
            string[] args = new string[eventArgs.CommandLine.Count + 1];
            args[0] = Environment.GetCommandLineArgs()[0];
            eventArgs.CommandLine.CopyTo(args, 1);

            // The window belongs to the UI thread.
            application.Dispatcher.Invoke(new RequestDownvertDelegate(RequestDownvert), new object[] { args });
        }

        void RequestDownvert(string[] args)
        {
            MainWindow window = application.MainWindow as MainWindow;
            window.RequestDownvert(args);
        }
    }
}
