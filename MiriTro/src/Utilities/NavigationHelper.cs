/*
 * Static helpers over the Xamarin.Forms navigation stack of Application.Current.MainPage for
 * finding, pushing, popping and removing pages. Pushes and pops are run through
 * Helpers.InvokeOnMainThread. Pages removed through PopPageAsync(Page) or RemovePage are disposed
 * when they are MiriTroPage instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.UI.Navigation;
using Xamarin.Forms;

namespace MiriTro.Utilities
{
    public static class NavigationHelper
    {
        private const bool ANIMATE = true;

        /// <summary>
        /// Returns the top of the stack only when it is a T; an empty stack or another page type
        /// gives null.
        /// </summary>
        public static T GetTopPage<T>() where T : class, IMiriTroPage => Application.Current.MainPage
                                                                                    .Navigation
                                                                                    .NavigationStack
                                                                                    .LastOrDefault() as T;

        /// <summary>
        /// Yields the pages of type T in stack order, bottom first.
        /// </summary>
        public static IEnumerable<T> GetPages<T>() where T : class, IMiriTroPage => Application.Current.MainPage
                                                                                              .Navigation
                                                                                              .NavigationStack
                                                                                              .OfType<T>();

        public static async Task PopPageAsync()
        {
            await Helpers.InvokeOnMainThread(async () =>
            {
                // An empty stack makes the pop a no-op instead of calling PopAsync.
                if (!Application.Current.MainPage.Navigation.NavigationStack.Any())
                    return;

                await Application.Current.MainPage.Navigation.PopAsync(ANIMATE);
            });
        }

        /// <summary>
        /// Pops only when the given page is on top, then disposes it if it is an MiriTroPage.
        /// Returns false otherwise.
        /// </summary>
        public static async Task<bool> PopPageAsync(Page page)
        {
            // The top check runs before the pop is queued on the main thread; the page is disposed
            // only after the pop completes.
            if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() != page)
                return false;

            await PopPageAsync();
            (page as MiriTroPage)?.Dispose();
            return true;
        }

        public static bool RemovePage(Page page)
        {
            // Unlike the pop, this accepts the page anywhere in the stack; it returns false when
            // the page is absent.
            if (!Application.Current.MainPage.Navigation.NavigationStack.Contains(page))
                return false;

            Application.Current.MainPage.Navigation.RemovePage(page);
            (page as MiriTroPage)?.Dispose();
            return true;
        }

        public static async Task PushPageAsync(Page page)
        {
            await Helpers.InvokeOnMainThread(async () =>
            {
                // Times the push under the key "NavigationHelper.PushPageAsync".
                using (StopWatch.Create("NavigationHelper.PushPageAsync"))
                {
                    await Application.Current.MainPage.Navigation.PushAsync(page, animated: ANIMATE);
                }
            });
        }
    }
}
