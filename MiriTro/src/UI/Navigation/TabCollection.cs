/*
 * Keeps an ordered list of tab descriptions, each holding text, an image name, a row-count flag
 * and a content view. The four-argument Add together with IEnumerable allows
 * collection-initializer syntax, and enumeration yields the tabs in the order they were added.
 */
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MiriTro.UI.Navigation
{
    public class TabCollection : IEnumerable<(string Text, string ImageName, bool ShowRowCount, View TabContent)>
    {
        private readonly List<(string Text, string ImageName, bool ShowRowCount, View TabContent)> _tabs = new List<(string Text, string ImageName, bool ShowRowCount, View TabContent)>();
        public void Add(string text, string imageName, bool showRowCount, View tabContent)
        {
            _tabs.Add((text, imageName, showRowCount, tabContent));
        }

        public IEnumerator<(string Text, string ImageName, bool ShowRowCount, View TabContent)> GetEnumerator()
        {
            return _tabs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _tabs.GetEnumerator();
        }
    }
}
