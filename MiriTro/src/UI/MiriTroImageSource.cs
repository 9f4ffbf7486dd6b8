/*
 * Identifies images served by the active server and wraps them as Xamarin.Forms image sources.
 * MiriTroImageID names either a graphic by file name, for which it builds a server URL, or an
 * entity's picture or thumbnail, and supplies a cache key and value equality. MiriTroImageSource
 * holds such an ID and asks the registered IBitmapService to prefetch it as soon as it is created.
 * Its Equals compares IDs, or compares URLs when one side is a plain URI source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using MiriTro.Interfaces;
using MiriTro.Managers;

namespace MiriTro.UI
{
	public class MiriTroImageID : IEquatable<MiriTroImageID?>
	{
		private const int PREFERRED_SIZE = 64;
		
		public static MiriTroImageID? ForImage(string? name) => name == null ? null : new MiriTroImageID(name, null, false);
		public static MiriTroImageID? ForEntity(ServerModels.DataID? entityID, bool thumbnail) => entityID == null ? null : new MiriTroImageID(null, entityID, thumbnail);
		private MiriTroImageID(string? imageName, ServerModels.DataID? entityID, bool entityThumbnail)
		{
			ImageName = imageName;
			EntityID = entityID;
			EntityThumbnail = entityThumbnail;
			PreferredSize = PREFERRED_SIZE;
			// Computed once here, after ImageName is set, from the server that is active at
			// construction.
			URL = GenerateURL();
		}
		
		public string? ImageName { get; }
		public ServerModels.DataID? EntityID { get; }
		public bool EntityThumbnail { get; }
		public int PreferredSize { get; }
		public bool IsEntityImage => EntityID != null;
		/// <summary>
		/// Entity keys are "Thumbnail_" or "Picture_" plus the ID with its table name, ':' replaced
		/// by '_'; named images use the name itself.
		/// </summary>
		public string CacheKey => EntityID != null ? (EntityThumbnail ? "Thumbnail_" : "Picture_") + EntityID.ToStringWithTableName().Replace(':', '_') : ImageName!;
		public string? URL { get; private set; }
		
		private string? GenerateURL()
		{
			if (string.IsNullOrWhiteSpace(ImageName))
				return null;
			
			// Invalid file-name characters become '~' and the extension is dropped. A trailing '_'
			// plus two or more digits and an optional x is then cut, so "Logo_64x.png" becomes
			// "Logo.png", while "Icon_2x" keeps its suffix as "Icon_2x.png".
			string? fileName = string.Join("~", ImageName.Split(Path.GetInvalidFileNameChars()));
			if (Path.HasExtension(fileName))
				fileName = Path.GetFileNameWithoutExtension(fileName);
			
			fileName = Regex.Replace(fileName ?? "", @"^(.+)_\d{2,}x?$", "$1", RegexOptions.IgnoreCase) + ".png";
			return $"{SessionManager.Instance.ActiveServer.ConnectionURL.TrimEnd('/')}/Graphics/{Uri.EscapeUriString(fileName)}";
		}

		public override string ToString() => CacheKey;
		
		public override bool Equals(object? obj) => Equals(obj as MiriTroImageID);
		/// <summary>
		/// A null EntityID counts as DataID.Empty on either side, so it matches an empty ID.
		/// </summary>
		public bool Equals(MiriTroImageID? other) => other != null && ImageName == other.ImageName && (EntityID ?? ServerModels.DataID.Empty).Equals(other.EntityID ?? ServerModels.DataID.Empty) && EntityThumbnail == other.EntityThumbnail && PreferredSize == other.PreferredSize;
		public override int GetHashCode() => HashCode.Combine(ImageName, EntityID, EntityThumbnail, PreferredSize);
		public static bool operator ==(MiriTroImageID? left, MiriTroImageID? right) => EqualityComparer<MiriTroImageID>.Default.Equals(left, right);
		public static bool operator !=(MiriTroImageID? left, MiriTroImageID? right) => !(left == right);
	}
	
	
	public class MiriTroImageSource : ImageSource
	{
		private MiriTroImageSource(MiriTroImageID imageID)
		{
			ImageID = imageID;
			
			var bitmapService = DependencyService.Get<IBitmapService>();
			// Runs after ImageID is set, since the service receives this instance.
			bitmapService.PreFetchImage(this);
		}
		
		public MiriTroImageID? ImageID { get; }
		
		/// <summary>
		/// When the server supports graphics URLs, the URL string converts implicitly to an
		/// ImageSource, where an absolute non-file URI becomes a UriImageSource, and no prefetch
		/// takes place.
		/// </summary>
		public static ImageSource? ForImage(string? name) => name == null ? null : ServerFeaturesManager.GRAPHICS_URL.Supports() ? (ImageSource)MiriTroImageID.ForImage(name)!.URL : new MiriTroImageSource(MiriTroImageID.ForImage(name)!);
		public static ImageSource? ForEntity(ServerModels.DataID? entityID, bool thumbnail) => entityID == null ? null : new MiriTroImageSource(MiriTroImageID.ForEntity(entityID, thumbnail)!);
		public static ImageSource ForEntity(string fileName) => $"{SessionManager.Instance.ActiveServer.ConnectionURL.TrimEnd('/')}/Graphics/Entities/{fileName}";
		
		public override string ToString() => ImageID!.ToString();
		
		public static bool Equals(ImageSource? left, ImageSource? right)
		{
			if (left == right)
				return true;
			if (left == null || right == null)
				return false;
			if (left is MiriTroImageSource miriTroImageSource_Left && right is MiriTroImageSource miriTroImageSource_Right)
				return miriTroImageSource_Left.ImageID?.Equals(miriTroImageSource_Right.ImageID) == true;
			
			string? leftURL, rightURL;
			if (left is MiriTroImageSource leftMiriTroImage)
				leftURL = leftMiriTroImage.ImageID?.URL;
			else if (left is UriImageSource leftImage)
				leftURL = leftImage.Uri.ToString();
			else
				leftURL = null;
			if (right is MiriTroImageSource rightMiriTroImage)
				rightURL = rightMiriTroImage.ImageID?.URL;
			else if (right is UriImageSource rightImage)
				rightURL = rightImage.Uri.ToString();
			else
				rightURL = null;
			
			// A MiriTroImageSource equals a UriImageSource whose URI differs from its ID's URL
			// only in case or outer spaces.
			return string.Equals(leftURL?.Trim(), rightURL?.Trim(), StringComparison.CurrentCultureIgnoreCase);
		}
		public override bool Equals(object? obj) => Equals(this, obj as ImageSource);
		public override int GetHashCode() => ImageID!.GetHashCode();
	}
}
