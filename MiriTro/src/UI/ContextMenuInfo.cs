/*
 * Describes one context menu entry by its title, an optional image, and whether it shows at the
 * top or the bottom. The image source is built lazily from ImageName and cached. Equality is by
 * value over the four settings, so two infos built from the same data compare equal.
 */
using System;
using MiriTro.UI.Objects;
using Xamarin.Forms;

namespace MiriTro.UI
{
    public class ContextMenuInfo
    {
        private string _imageName;

        private ImageSource _imageSource;

        public string Title { get; set; }

        public string ImageName
        {
            get => _imageName;
            set
            {
                _imageName  = value;
                // Drops the cached source so the next read rebuilds it from the new name.
                _imageSource = null;
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                // A source is built only for bottom entries with a non-empty name; otherwise the
                // cached value, usually null, is returned.
                if (ShowBottom && _imageSource == null && !string.IsNullOrEmpty(ImageName))
                {
                    _imageSource = MiriTroImageSource.ForImage(ImageName);
                }

                return _imageSource;
            }
        }

        public bool ShowTop    { get; set; }
        public bool ShowBottom { get; set; }

        public ContextMenuInfo(string title)
        {
            Title   = title;
            // Entries show at the top by default; the item-based constructor overwrites this with
            // the item's own setting.
            ShowTop = true;
        }

        public ContextMenuInfo(MiriTroContextMenuItem miriTroContextMenuItem) : this(miriTroContextMenuItem.Text)
        {
            ImageName  = miriTroContextMenuItem.Image;
            ShowTop    = miriTroContextMenuItem.ShowTop;
            ShowBottom = miriTroContextMenuItem.ShowBottom;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ContextMenuInfo other))
                return false;

            if (!string.Equals(other.Title, Title))
                return false;

            if (!string.Equals(other.ImageName, ImageName))
                return false;

            if (other.ShowTop != ShowTop)
                return false;

            if (other.ShowBottom != ShowBottom)
                return false;

            return true;
        }

        /// <summary>
        /// Hashes the same four fields that Equals compares, so equal infos share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Title, ImageName, ShowTop, ShowBottom);
        }
    }
}
