// Stand-in for the Office tools runtime's Outlook add-in base class (Microsoft.Office.Tools.Outlook):
// the host starts the add-in with its Application, takes the ribbon from it, and stops it on exit.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Outlook
{
    public abstract class OutlookAddInBase
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public Microsoft.Office.Interop.Outlook.Application Application { get; private set; }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        public IRibbonExtensibility Start(Microsoft.Office.Interop.Outlook.Application application)
        {
            Application = application;
            Startup?.Invoke(this, EventArgs.Empty);
            return CreateRibbonExtensibilityObject();
        }

        public void Stop() => Shutdown?.Invoke(this, EventArgs.Empty);
    }
}
