/*
 * An editor kept permanently disabled: the constructor disables it, and any later change that
 * enables it is undone at once.
 */
using System.Runtime.CompilerServices;
using MiriTro.Interfaces;

namespace MiriTro.UI.Objects
{
    public class MiriTroReadOnlyEditor : MiriTroEditor
    {
        public MiriTroReadOnlyEditor(IMiriTroPanel miriTroPanel = null, bool updateAccessibility = true) : base(miriTroPanel, updateAccessibility)
        {
            IsEnabled = false;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsEnabled) && IsEnabled)
            {
                // Setting false re-enters this handler, which then does nothing, so it does not
                // loop.
                IsEnabled = false;
            }
        }
    }
}
