/*
 * Displays an image inside a panel and sends image bytes set on it back in its payload. Pictures
 * arrive two ways: SetUIProperty with an Image byte array stores the bytes and marks the object
 * for saving, while ConsumeData reads server text as a named image, an entity reference or Base64
 * data. GeneratePayloadData clears the cached entity picture for the current item, then returns
 * that item's ID, the object's IDs and the last bytes set. DisplayFieldName decides whether entity
 * images load as thumbnails, so it has to be set before ConsumeData.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MiriTro.UI.Objects
{
	public class MiriTroImage : Image, IMiriTroViewObject
	{
		public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
	
		public IMiriTroPanel MiriTroPanel => _miriTroPanel;
		public IMiriTroObject MiriTroObject => this;
		public IMiriTroObjectSaveStatus SaveStatus => _saveStatus;
		public MiriTroObjectMembers MiriTroObjectMembers
		{
			get => _miriTroObjectMembers;
			// New members reset the shown state, so no picture from earlier members stays on
			// screen.
			set
			{
				_miriTroObjectMembers = value;
				IsVisible = true;
				Source = null;
				IsEnabled = Helpers.DefaultEnabledValue;
			}
		}
		public bool IsThumbnail { get; private set; }
		bool IMiriTroObject.IsEnabled => base.IsEnabled;

		private IMiriTroPanel _miriTroPanel;
		private MiriTroObjectMembers _miriTroObjectMembers;
		private MiriTroObjectSaveStatus _saveStatus;

		public MiriTroImage(IMiriTroPanel miriTroPanel)
		{
			_saveStatus = new MiriTroObjectSaveStatus(this);
			_miriTroPanel = miriTroPanel;
		}


		public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
		{
			switch (objectPropertyType)
			{
				case ObjectPropertyTypes.Image:
					// A value that is not a byte array becomes null through the cast, which clears
					// the picture.
					SetImage(value as byte[]);
					break;
				case ObjectPropertyTypes.Enabled:
					IsEnabled = (bool)value;
					break;
				case ObjectPropertyTypes.Invisible:
					IsVisible = !(bool)value;
					break;
				case ObjectPropertyTypes.DisplayFieldName:
					// Any other text, or a value that is not a string, turns thumbnail mode off.
					IsThumbnail = value as string == "Thumbnail";
					break;
				default:
					break;
			}
		}

		private byte[] _fileContent;
		private void SetImage(byte[] fileContent)
		{
			// The bytes are kept for GeneratePayloadData, and a null is kept as well, which then
			// sends a null Data.
			_fileContent = fileContent;

			if (fileContent != null)
			{
				SaveStatus.MarkToSave();
				// The factory makes a new MemoryStream over the same array each time the source is
				// read, so the image can be loaded more than once.
				Source = ImageSource.FromStream(() => new MemoryStream(fileContent));
			}
			else
			{
				Source = null;
			}
		}

		private DataID _itemID;
		public void ConsumeData(ConsumeDataContext context, JToken payloadData)
		{
			if (payloadData != null)
			{
				var payloadText = payloadData.Value<string>();

				// Blank text leaves the current picture and item ID unchanged.
				if (string.IsNullOrWhiteSpace(payloadText))
				{
					return;
				}
				else if (payloadText.StartsWith("Image:"))
				{
					// Everything after the prefix is passed on as the name; for example,
					// Image:logo gives logo.
					Source = MiriTroImageSource.ForImage(payloadText.Substring("Image:".Length));
				}
				else
				{
					// The parse result is stored even when it is null, so after Base64 content
					// GeneratePayloadData sends a null ItemID.
					_itemID = DataID.Parse(payloadText);
					if (_itemID != null)
					{
						Source = MiriTroImageSource.ForEntity(DataID.Parse(payloadData.Value<string>()), IsThumbnail);
					}
					else
					{
						// Invalid Base64 throws FormatException only when the stream is requested,
						// not here.
						Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(payloadText)));
					}
				}
			}
		}

		public JObject GeneratePayloadData()
		{
			// This runs before the payload is built, including when _itemID is null.
			ClearEntityPicture();

			JObject result = new JObject
			{
				{ "ItemID", _itemID?.ToStringWithTableName() },
				{ "ID", MiriTroObjectMembers?.ObjectId },
				{ "Data", _fileContent },
				{ "ObjectTypeId", MiriTroObjectMembers?.ObjectTypeId }
			};

			return result;
		}

		private void ClearEntityPicture()
		{
			DependencyService.Get<IBitmapService>().ClearEntityPicture(_itemID);
		}


		public void AddChildObject(IMiriTroObject childObject)
		{
		}

		public int? CalcDefaultHeight()
		{
			return 150;
		}
		public void SetFocus()
		{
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
			// Only a negative Height has an effect: it pins the image to the top. Other heights
			// leave VerticalOptions unchanged.
			if (objectPropertyType == ObjectPropertyTypes.Height)
			{
				if (MiriTroObjectMembers.Height < 0)
				{
					VerticalOptions = LayoutOptions.Start;
				}
			}
		}

		protected override void OnDisposed()
		{
			_miriTroPanel = null;
			Helpers.Release(ref _saveStatus);
			Helpers.Release(ref _miriTroObjectMembers);
			Helpers.Release(ref _fileContent);
			Helpers.Release(ref _itemID);

			base.OnDisposed();
		}
	}
}
