using System;
using System.Windows.Forms;

namespace DalvoRia
{
    /// <summary>
    /// Start of the viewer.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new ViewerForm());
        }
    }
}
