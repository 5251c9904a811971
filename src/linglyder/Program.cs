/*
 * Starts the app on an STA thread with visual styles and runs MainWindow until it closes.
 */
using System;
using System.Windows.Forms;

namespace linglyder
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainWindow());
        }
    }
}
