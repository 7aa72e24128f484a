using System;
using System.Windows.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;

namespace CalnoVel.Example
{
    /// <summary>
    /// Plays Outlook's part for the add-in with the in-memory host: starts the add-in, loads its main
    /// window ribbon, schedules a meeting as "Schedule Meeting" does, runs the dispatcher until the appointment
    /// is displayed or discarded and stops the add-in. Its settings are the add-in's App.config.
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
            var scheduled = new DispatcherFrame();
            outlook.Inspectors.NewInspector += inspector => Console.WriteLine(((AppointmentItem)inspector.CurrentItem).Body);
            addIn.AppVM.ScheduleMeetingFromCalendar(() => scheduled.Continue = false);
            // Sign-in is modal: with no session when the press returns, no answer will come.
            if (scheduled.Continue && CalnoVel.Managers.UserManager.Instance.IdentitySession != null)
            {
                Dispatcher.PushFrame(scheduled);
            }
            addIn.Stop();
        }
    }
}
