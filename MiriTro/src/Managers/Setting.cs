/*
 * Placeholder operation kinds and setting kinds, plus ISetting: a setting whose object Value is
 * read and written, with SettingType telling Boolean from String.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security;
using Newtonsoft.Json;
using Plugin.Settings;
using MiriTro.Interfaces;

namespace MiriTro.Managers
{
    public enum PlaceholderOpTypes
    {
        Set,
        Remove,
        Clear,
        Insert,
        Add,
        SetNull
    }

    public enum SettingTypes
    {
        Boolean,
        String
    }

    public interface ISetting
    {
        SettingTypes SettingType { get; }
        object Value { get; set; }
    }
}
