/*
 * Runs the IF304 form as the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace SYRONIX
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new IF304());
        }
    }
}
