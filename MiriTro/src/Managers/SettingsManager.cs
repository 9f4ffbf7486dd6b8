/*
 * Wraps named entries in the cross-platform settings store as typed objects. Each Setting reads
 * through to the store on every get and writes on set, and raises OnValueChanged only when the
 * stored value actually changes. SettingsManager holds the shared instances together with their
 * keys and defaults.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;

namespace MiriTro.Managers
{
	public abstract class Setting<T> : ISetting
	{
		private readonly T _defaultValue;

		public SettingTypes SettingType { get; private set; }
		public string Key { get; private set; }
		public T Value
		{
			// There is no cached copy: every read goes to the store, and the default is returned
			// until something has been written under Key.
			get { return GetValue(Key, _defaultValue); }
			set
			{
				// Object.Equals handles null on either side, so setting a StringSetting from null
				// to null, or any setting to its current value, writes nothing and raises no
				// event.
				if (Object.Equals(Value, value))
					return;

				SetValue(Key, value);
				// Raised after the write, whatever bool SetValue returns.
				OnValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		object ISetting.Value
		{
			get => Value;
			// The cast throws InvalidCastException for a value of another type, and
			// NullReferenceException when null is assigned to a BoolSetting.
			set => Value = (T)value;
		}

		protected Setting(SettingTypes settingType, string key, T defaultValue)
		{
			SettingType = settingType;
			Key = key;
			_defaultValue = defaultValue;
		}

		public event EventHandler OnValueChanged;
		protected abstract bool SetValue(string key, T value);
		protected abstract T GetValue(string key, T defaultValue);
	}

	public class BoolSetting : Setting<bool>
	{
		public BoolSetting(string key, bool defaultValue) : base(SettingTypes.Boolean, key, defaultValue) { }
		protected override bool GetValue(string key, bool defaultValue)
		{
			return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
		}

		protected override bool SetValue(string key, bool value)
		{
			return CrossSettings.Current.AddOrUpdateValue(key, value);
		}
	}

	public class StringSetting : Setting<string>
	{
		public StringSetting(string key, string defaultValue) : base(SettingTypes.String, key, defaultValue) { }
		protected override string GetValue(string key, string defaultValue)
		{
			return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
		}

		protected override bool SetValue(string key, string value)
		{
			return CrossSettings.Current.AddOrUpdateValue(key, value);
		}
	}

    public static class SettingsManager
    {
        public static readonly BoolSetting WifiOnly = new BoolSetting("WifiOnly", false);
		public static readonly BoolSetting AutoFocus = new BoolSetting("AutoFocus", false);
		public static readonly StringSetting LastSession = new StringSetting("LastSession", "");
		/// <summary>
		/// The null default matters because VersionManager tests this value with IsEmptyVersion and
		/// CompareVersion, and a null value there means no notes get listed.
		/// </summary>
		public static readonly StringSetting LastShownVersionNotes = new StringSetting("LastShownVersionNotes", null);
		public static readonly StringSetting LastUsedLanguage = new StringSetting("LastUsedLanguage", null);
		public static readonly BoolSetting DisableZebraNativeReader = new BoolSetting("DisableZebraNativeReader", false);

		public static readonly BoolSetting IsDeveloperMode= new BoolSetting("IsDeveloperMode", false);
		public static readonly BoolSetting DeveloperShowLabels = new BoolSetting("DeveloperShowLabels", false);
		public static readonly BoolSetting DeveloperShowGridCells = new BoolSetting("DeveloperShowGridCells", false);
	}
}
