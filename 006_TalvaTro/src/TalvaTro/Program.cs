/*
 * Starts the updater's WinForms loop with visual styles and GDI text rendering, and runs until
 * UpdateForm closes.
 */
using System;
using System.Windows.Forms;

namespace TalvaTro
{
    static class Program
    {
        /// <summary>
        /// 更新程序的主入口点
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new UpdateForm());
        }
    }
}
