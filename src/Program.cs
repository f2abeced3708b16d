/*
 * Starts the Windows Forms application with visual styles and GDI+ text rendering off by default,
 * and runs frmUPDATETOOL until that form closes.
 */
using System;
using System.Windows.Forms;

namespace CT868BLEManagementTool
{
    static class Program
    {
        /// <summary>
        /// Het startpunt van de toepassing.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmUPDATETOOL());
        }
    }
}
