/*
 * Starts screen sharing on a target and screen index within a meeting session for an owner view
 * model, and stops sharing.
 */
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Win32;
using RenveDex.Meetings;
using RenveDex.Models;
using GalaSoft.MvvmLight.Ioc;
using System.Security.Policy;
using RenveDex.ViewModels;

namespace RenveDex.Managers
{
    public interface IScreenSharingManager
    {
        void StartScreenSharingSession(BaseViewModel owner, ScreenSharingTarget screenSharingTarget, int targetScreenIndex, IMeetingSession currentSession);

        void StopScreenSharingSession();
    }
}
