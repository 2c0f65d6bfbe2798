/*
 * Creates the App before bootstrapping so the shell becomes its main window, then runs the message
 * loop.
 */
using System;
using System.Windows;

namespace Talrelia.Client
{
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            var app = new App();
            new Bootstrapper().Run();
            app.Run();
        }
    }
}
