using System;
using System.Windows.Forms;

namespace PM360.Update
{
    internal static class Program
    {
        /// <summary>
        /// Arguments: download URL, target program path, target process id.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            int pid;
            int.TryParse(args.Length > 2 ? args[2] : null, out pid);

            Application.EnableVisualStyles();
            Application.Run(new Form1(args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : null, pid));
        }
    }
}
