/*
 * Reads host, port, hex DCON address and channel count from the command line, describes the module
 * in a CModule inside a CIO, and shows a DILatchCtrl in a form sized to the control while a
 * WinForms timer calls UpdateDILatch every 500 ms on the UI thread.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;

namespace LANNOTRA
{
    // Holds a DILatchCtrl and polls the module twice a second
    // DILatchDemo.exe <host> <port> <address in hex> <diCh> [offline]
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());

            CModule module = new CModule();
            module.address = int.Parse(args[2], NumberStyles.HexNumber);
            module.diCh = int.Parse(args[3]);
            CIO io = new CIO(module, args[0], int.Parse(args[1]));
            // Offline only when a fifth argument is given and is exactly "offline".
            DILatchCtrl ctrl = new DILatchCtrl(io, args.Length > 4 && args[4] == "offline");

            Form form = new Form();
            form.Text = "DI Latch";
            form.ClientSize = ctrl.Size;
            form.Controls.Add(ctrl);

            Timer timer = new Timer();
            timer.Interval = 500;
            timer.Tick += delegate { ctrl.UpdateDILatch(); };
            timer.Start();

            Application.Run(form);
        }
    }
}
