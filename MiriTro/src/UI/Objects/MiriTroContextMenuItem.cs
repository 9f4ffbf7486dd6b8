/*
 * Context menu entry that keeps text, icon and visibility taken from server object properties,
 * with no view of its own. The constructor stores the panel, assigns the members (which resets
 * text and visibility through Init) and then applies the object's properties. SetUIProperty maps
 * the display text, visibility and icon properties onto its state. Read-only permission forces the
 * item hidden. A click is handed to the button click logic, and the data exchange members do
 * nothing or return null.
 */
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.UI.Objects;
using MiriTro.Utilities;

namespace MiriTro.UI.Objects
{
    public class MiriTroContextMenuItem : IMiriTroContextMenuItem
    {
        private IMiriTroPanel _miriTroPanel;
        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
        public IMiriTroPanel MiriTroPanel => _miriTroPanel;
        public IMiriTroObject MiriTroObject => this;
        public bool IsEnabled { get; private set; } = true;
        /// <summary>
        /// Items with no tags, or with a "Top" tag, show at the top; an item tagged both "Top" and
        /// "Bottom" shows in both places.
        /// </summary>
        public bool ShowTop => MiriTroObjectMembers.Tags.Count == 0 || MiriTroObjectMembers.ContainTag("Top");
        public bool ShowBottom => MiriTroObjectMembers.ContainTag("Bottom");
        private bool _isVisible = true;
        public MiriTroObjectMembers MiriTroObjectMembers
        {
            get => _miriTroObjectMembers;
            // Assigning members resets Text to empty and visibility to true, so the constructor
            // has to do it before applying object properties, or the reset would wipe them out.
            set => Init(value);
        }
        public string Text { get; set; }
        public string Image { get; set; }
        public bool IsVisible
        {
            get => _isVisible;
            set => SetIsVisible(value);
        }
        public IMiriTroObjectSaveStatus SaveStatus => null;
        private readonly Disposer _disposer = new Disposer();
        private MiriTroObjectMembers _miriTroObjectMembers;

        public MiriTroContextMenuItem(IMiriTroPanel miriTroPanel, ServerModels.Objects obj)
        {
            _miriTroPanel = miriTroPanel;
            MiriTroObjectMembers = new MiriTroObjectMembers(obj);
            ((IMiriTroObject)this).SetObjectProperties(obj.Object_Properties);
        }

        private void Init(MiriTroObjectMembers value)
        {
            _miriTroObjectMembers = value;
            Text = "";
            IsVisible = true;
        }

        public void ConsumeData(ConsumeDataContext context, JToken payloadData)
        {
        }

        public JObject GeneratePayloadData()
        {
            return null;
        }

        public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.DisplayText:
                    Text = (string)value;
                    break;
                case ObjectPropertyTypes.Invisible:
                    // Invisible carries the inverse flag, so true hides the item.
                    SetIsVisible(!(bool)value);
                    break;
                case ObjectPropertyTypes.Visible:
                    SetIsVisible((bool)value);
                    break;
                case ObjectPropertyTypes.Icon:
                    Image = (string)value;
                    break;
            }
        }

        private void SetIsVisible(bool value)
        {
            // Read-only permission overrides the requested value, so through this method a
            // read-only item always ends up hidden.
            if (this.IsPermissionReadOnly())
			{
                value = false;
            }
            _isVisible = value;
        }

        public int? CalcDefaultHeight()
        {
            return null;
        }

        public Task PerformClickAsync(IMiriTroEntity sender)
        {
            // Click handling is shared with buttons: the item passes itself as the clicked object
            // together with the sender.
            return MiriTroButton.PerformClick(this, sender);
        }

        public void OnPanelCreationFinished()
        {
        }

        string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
        {
            return value;
        }

        void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType)
        {
        }

        public void Dispose()
        {
            // When the disposer returns false, nothing is released.
            if (!_disposer.Dispose(this))
            {
                return;
            }
            _miriTroPanel = null;
            Helpers.Release(ref _miriTroObjectMembers);
        }
    }
}
