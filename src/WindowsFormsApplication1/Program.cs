/*
 * Builds the window, creates a MainController for it and runs the message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form1 form = new Form1();
            new MainController(form);
            Application.Run(form);
        }
    }
}
