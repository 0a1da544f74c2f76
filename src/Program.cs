using System;
using System.Windows.Forms;

namespace SimServerApp
{
    static class Program
    {
        /// <summary>
        /// Creates the forms that UniversalScript shares, then runs on the scan form, the first
        /// screen.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            UniversalScript.globalForm = new GlobalForm();
            UniversalScript.LinkForm = new LinkForm();
            UniversalScript.scanForm = new ScanForm();
            UniversalScript.dashBoard = new DashBoard();
            Application.Run(UniversalScript.scanForm);
        }
    }
}
