/*
 * Runs the settings dialog as the main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace ChTime
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment here.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new SettingForm());
        }
    }
}
