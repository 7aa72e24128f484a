// Stand-in for the ribbon interfaces of the Office core type library (namespace Microsoft.Office.Core):
// the host asks the add-in for its ribbon XML, hands the onLoad callback an IRibbonUI and calls the
// callbacks with the IRibbonControl that was used. RibbonControl and RibbonUI are the in-memory host's.
using System;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();
    }

    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; }
        public object Context { get; }
    }

    /// <summary>Invalidate tells the host's renderer, through Invalidated, to ask the callbacks again.</summary>
    public class RibbonUI : IRibbonUI
    {
        public event Action Invalidated;
        public void Invalidate() => Invalidated?.Invoke();
    }
}
