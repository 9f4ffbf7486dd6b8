/*
 * Sets one named UI property on a form object by name, from parameter 0, with the new value in
 * parameter 2. The property name in parameter 1 is lower-cased, so "BackgroundColor" and
 * "backgroundcolor" match the same case. "collapsed" goes to the form directly. The other names
 * require the object to exist: a missing object ends with success and changes nothing, while an
 * unknown property name throws. Image loading and data conversion are handled by two private
 * helpers.
 */
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.UI;
using MiriTro.Utilities;
using MiriTro.UI.Objects;
using MiriTro.Managers;
using MiriTro.ServerModels;

namespace MiriTro.Procedures
{
	[Procedure("SetMobileObjectProperty")]
	public class SetMobileObjectPropertyProcedure : AsyncProcedure
	{
		/// <summary>
		/// Turns a raw value into a JToken for ConsumeData: a string that IsValidJSON accepts is
		/// parsed, and a JToken passes through as is. Anything else, including a string rejected as
		/// JSON, is wrapped in a JValue.
		/// </summary>
		private JToken GetDataValue(object value)
		{
			if (value is string)
				if ((value as string).IsValidJSON())
					return JToken.Parse(value as string);

			if (value is JToken)
				return value as JToken;

			return new JValue(value);
		}

		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			string objectName = parameters.GetParam<string>(0, true);
			// A null parameter becomes an empty string, which matches no case and so throws as
			// invalid.
			string property = (parameters.GetParam<string>(1, true) ?? "").ToLower();

			// Collapsing is handled by the form by name, before the object lookup, so it works
			// even when FindObject would return null.
			if (property == "collapsed")
			{
				sender.MiriTroForm.SetCollapsed(objectName, parameters.GetParam<bool>(2, true));
				return true;
			}
			var obj = Helpers.FindObject(sender, objectName);
			if (obj == null)
				return true;

			switch (property)
			{
				case "backgroundcolor":
					// A colour name that GetColorFromName cannot resolve falls back to the current
					// theme's form background colour.
					obj.SetUIProperty(ObjectPropertyTypes.BackgroundColor, Converters.GetColorFromName(parameters.GetParam<string>(2, true), ThemeManager.Current.FormBackgroundColor));
					break;
				case "foregroundcolor":
					// Text colour falls back to the theme's TextColor in the same way.
					obj.SetUIProperty(ObjectPropertyTypes.ForegroundColor, Converters.GetColorFromName(parameters.GetParam<string>(2, true), ThemeManager.Current.TextColor));
					break;
				case "invisible":
					obj.SetUIProperty(ObjectPropertyTypes.Invisible, parameters.GetParam<bool>(2, true));
					break;
				case "visible":
					obj.SetUIProperty(ObjectPropertyTypes.Visible, parameters.GetParam<bool>(2, true));
					break;
				case "displaytext":
					obj.SetUIProperty(ObjectPropertyTypes.DisplayText, parameters.GetParam<string>(2, true));
					break;
				case "image":
					await SetImageAsync(obj, parameters.GetParam<object>(2, true), cancellationToken);
					break;
				case "enabled":
					obj.SetUIProperty(ObjectPropertyTypes.Enabled, parameters.GetParam<bool>(2, true));
					break;
				case "icon":
					obj.SetUIProperty(ObjectPropertyTypes.Icon, parameters.GetParam<string>(2, true));
					break;
				case "data":
					// The consume context gets the sender and null as its second argument.
					var ctx = new ConsumeDataContext(sender, null);
					obj.ConsumeData(ctx, GetDataValue(parameters.GetParam<object>(2, true)));
					// MarkToSave marks the object as changed by this procedure; objects without a
					// SaveStatus skip this step.
					obj.SaveStatus?.MarkToSave();
					break;
				case "selectedindex":
					// Only pickers and collection views accept a selected index; for other object
					// types this case changes nothing.
					if (obj is MiriTroPicker)
						(obj as MiriTroPicker).SelectedIndex = parameters.GetParam<int>(2, true);
					else if (obj is IMiriTroCollectionView)
						(obj as IMiriTroCollectionView).SelectedIndex = parameters.GetParam<int>(2, true);
					break;
				default:
					throw new System.Exception($"Invalid Object Property: {property}");
			}
			return true;
		}

		/// <summary>
		/// Builds the image bytes from either a camera result or a file path, then always hands
		/// them to SetUIProperty. Any other value type leaves the bytes null.
		/// </summary>
		private async ValueTask SetImageAsync(IMiriTroObject obj, object value, CancellationToken cancellationToken)
		{
			byte[] data = null;
			try
			{
				switch (value)
				{
					case CameraManager.Result result:
						data = result.Data;
						break;
					case string file:
						// A string is treated as a file name and read through the platform
						// ISaveAndLoad service.
						data = await Xamarin.Forms.DependencyService.Get<ISaveAndLoad>().LoadBinaryAsync(file, cancellationToken);
						break;
				}
			}
			catch { }

			obj.SetUIProperty(ObjectPropertyTypes.Image, data);
		}
	}
}
