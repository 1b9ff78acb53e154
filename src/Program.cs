using System;
using System.Windows.Forms ;

namespace MelvaVik
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs the message loop until the main window closes.
            Application.Run(new melvaVik ());
        }
    }
}
