/*
 * Represents one tree node without any view of its own. SetUIProperty stores its image and
 * RepeatingParentChild flag, and the owning MiriTroTreeView reads them. Incoming data is handed to
 * that tree view, and the panel and form also come from it. The node has no save status and
 * produces no payload.
 */
using Newtonsoft.Json.Linq;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.UI.Objects
{
    public class MiriTroTreeNode : IMiriTroObject
    {
        private readonly Disposer _disposer = new Disposer();

        private MiriTroObjectMembers _miriTroObjectMembers;
        private MiriTroTreeView _miriTroTreeView;
        private ImageSource _imageSource;

        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
        /// <summary>
        /// Reads through the tree view given to the constructor, so a null tree view makes this
        /// throw.
        /// </summary>
        public IMiriTroPanel MiriTroPanel => _miriTroTreeView.MiriTroPanel;
        public IMiriTroObject MiriTroObject => this;
        public IMiriTroObjectSaveStatus SaveStatus => null;

        /// <summary>
        /// Starts true, and nothing in this class changes it.
        /// </summary>
        public bool IsEnabled { get; private set; } = true;

        public bool RepeatingParentChild { get; private set; }

        public MiriTroObjectMembers MiriTroObjectMembers
        {
            get => _miriTroObjectMembers;
            set => _miriTroObjectMembers = value;
        }

        public ImageSource ImageSource => _imageSource; 

        public MiriTroTreeNode(MiriTroTreeView miriTroTreeView)
        {
            _miriTroTreeView = miriTroTreeView;
        }

        public int? CalcDefaultHeight()
        {
            return null;
        }

        /// <summary>
        /// The node does not store data; the whole payload goes to the owning tree view.
        /// </summary>
        public void ConsumeData(ConsumeDataContext context, JToken payloadData)
        {
            _miriTroTreeView.ConsumeData(context, payloadData);
        }

        public JObject GeneratePayloadData()
        {
            return null;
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

        /// <summary>
        /// Each cast expects the matching type; other property types are ignored.
        /// </summary>
        public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.Image:
                    _imageSource = (ImageSource)value;
                    break;
                case ObjectPropertyTypes.RepeatingParentChild:
                    RepeatingParentChild = (bool)value;
                    break;
            }
        }

        /// <summary>
        /// The teardown runs only when _disposer.Dispose(this) returns true. It also releases the
        /// tree-view reference, which MiriTroPanel and ConsumeData depend on.
        /// </summary>
        public void Dispose()
        {
            if (!_disposer.Dispose(this))
            {
                return;
            }

            Helpers.Release(ref _miriTroObjectMembers);
            Helpers.Release(ref _miriTroTreeView);
            Helpers.Release(ref _imageSource);
        }
    }
}
