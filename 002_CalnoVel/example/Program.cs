using System;
using System.Windows.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;

namespace CalnoVel.Example
{
    /// <summary>
    /// Plays Outlook's part for the add-in with the in-memory host: starts the add-in, loads its main
    /// window ribbon, presses "Schedule Meeting", runs the dispatcher until the appointment is displayed
    /// and stops the add-in.
    /// Usage: CalnoVel.Example [the signed-in user's e-mail address]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var outlook = new OutlookApplication(args.Length > 0 ? args[0] : "user@example.com");
            var addIn = new ThisAddIn();
            var ribbon = (Ribbon)addIn.Start(outlook);
            Console.WriteLine(ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
            ribbon.Ribbon_Load(new RibbonUI());
            var displayed = new DispatcherFrame();
            outlook.Inspectors.NewInspector += inspector =>
            {
                Console.WriteLine(((AppointmentItem)inspector.CurrentItem).Body);
                displayed.Continue = false;
            };
            ribbon.OnScheduleMeeting(new RibbonControl("ScheduleMeeting", null));
            Dispatcher.PushFrame(displayed);
            addIn.Stop();
        }
    }
}
