/*
 * Page contract built around a Xamarin.Forms Page. Progress, spinner pause and progress pause each
 * return an IDisposable that is disposed when done, and BeginProgress is delayed unless told
 * otherwise.
 */
using System;
using MiriTro.Utilities;
using MiriTro.UI.Navigation;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace MiriTro.Interfaces
{
    public interface IMiriTroPage
    {
        Page ToPage();
        IDisposable BeginProgress(bool delayed = true);
        IDisposable PauseSpinner();
        IDisposable PauseProgress();

        bool IsRoot { get; }
        TaskSynchronizer TaskSynchronizer { get; }

        void RefreshShell();

        ValueTask<NavigateBackResult> PerformBackButtonPress(bool includeTreeView);

        string Name { get; }
    }
}
