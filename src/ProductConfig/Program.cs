using System;
using System.Windows.Forms;

namespace ProductConfig
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() {
            // Visual styles must be enabled before any window is created, so these calls come
            // before Run.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The application runs until the main form closes.
            Application.Run(new MainForm());
        }
    }
}
