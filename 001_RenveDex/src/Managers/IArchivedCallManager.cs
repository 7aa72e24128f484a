/*
 * Keeps archived calls keyed by call id. It offers Add, Remove and Get by id, Save, and Reset.
 * Because the dictionary itself is exposed through ArchivedCalls, callers can also change entries
 * without going through Add or Remove.
 */
using System.Collections.Generic;

using RenveDex;

using Newtonsoft.Json.Linq;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Controls;

using Brushes = System.Windows.Media.Brushes;

using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;
using RenveDex.ViewModels;
using RenveDex.Properties;

using RenveDex.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;

using RenveDex.Meetings;
using SD = System.Drawing;
using System.Timers;
using System.Windows.Controls.Primitives;

namespace RenveDex.Managers
{
    public interface IArchivedCallManager
    {
        Dictionary<string, ArchivedCall> ArchivedCalls { get; }

        void Add(string callId, ArchivedCall am);
        void Remove(string callId);
        void Save();
        ArchivedCall Get(string callId);

        void Reset();
    }
}
