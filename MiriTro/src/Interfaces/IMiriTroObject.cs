/*
 * Describes a form object and uses default interface methods to apply the server's property list
 * to it. SetObjectProperties walks the array in order. Each value first goes through the
 * implementer's PreProcessPropertyValue, then SetCommonObjectPropertyValue, which stores layout,
 * data-binding, handler and tag settings on MiriTroObjectMembers. Types it does not claim go to
 * SetUIObjectPropertyValue, which converts the string to a typed value and passes it to the
 * implementer's SetUIProperty. OnPropertyChanged runs after every entry either way, so
 * implementers can update dependent state.
 */
using Newtonsoft.Json.Linq;
using System;
using MiriTro.Enumerations;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.UI;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.Interfaces
{
    public interface IMiriTroObject : IMiriTroEntity
    {
        /// <summary>
        /// Must be assigned before SetObjectProperties applies any common property, because those
        /// setters write to it with no null check; the tag helpers below instead tolerate null.
        /// </summary>
        MiriTroObjectMembers MiriTroObjectMembers { get; set; }

        void ConsumeData(ConsumeDataContext context, JToken payloadData);
        JObject GeneratePayloadData();
        void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value);
        int? CalcDefaultHeight();
        void OnPanelCreationFinished();

        IMiriTroObjectSaveStatus SaveStatus { get; }

        /// <summary>
        /// Returns false when the members are null, and GetTagValue below returns null in the same
        /// case.
        /// </summary>
        bool ContainTag(string tag)
        {
            return MiriTroObjectMembers?.ContainTag(tag) ?? false;
        }

        string GetTagValue(string tag)
        {
            return MiriTroObjectMembers?.GetTagValue(tag);
        }

        bool IsEnabled { get; }

        void SetObjectProperties(Object_Properties[] objectProperties)
        {
            // Entries apply in array order, so a later entry for the same property type overwrites
            // an earlier one; an ID that matches no case in either switch sets nothing but still
            // raises OnPropertyChanged.
            foreach (var op in objectProperties)
            {
                SetObjectPropertyValue((ObjectPropertyTypes)op.Property_Type_ID, op.Property_Value);
            }
        }

        private void SetObjectPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
        {
            // A null result from preprocessing becomes an empty string, so neither setter ever
            // receives null.
            value = PreProcessPropertyValue(objectPropertyType, value) ?? "";
            // Search first  for a common object property  setter. 
            // If none are found then  assume its for the UI object.
            if (!SetCommonObjectPropertyValue(objectPropertyType, value))
                SetUIObjectPropertyValue(objectPropertyType, value);

            // Raised for every entry, including ones whose value failed to parse.
            OnPropertyChanged(objectPropertyType);
        }

        private bool SetCommonObjectPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
        {
            // Returns true for every type it lists, even when parsing fails, so such a value never
            // reaches the UI setter.
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.NewLine:
                    // bool.TryParse accepts true or false in any letter case; other text,
                    // including the empty string, leaves NewLine unchanged rather than resetting
                    // it, and NotInGroupBox, DoNotSave and SetFocus behave the same way.
                    if (bool.TryParse(value, out bool newLine))
                    {
                        MiriTroObjectMembers.NewLine = newLine;
                    }
                    return true;

                case ObjectPropertyTypes.NotInGroupBox:
                    if (bool.TryParse(value, out bool notInGroupBox))
                    {
                        MiriTroObjectMembers.NotInGroupBox = notInGroupBox;
                    }
                    return true;

                case ObjectPropertyTypes.Tag:
                    MiriTroObjectMembers.Tags = MiriTro.UI.Converters.ParseTags(value);
                    return true;

                case ObjectPropertyTypes.DisplayFieldName:
                    MiriTroObjectMembers.DisplayFieldName = value;
                    return true;

                case ObjectPropertyTypes.TableName:
                // All three table-name types write the one TableName field, so whichever comes
                // last in the array wins.
                case ObjectPropertyTypes.TableName2:
                case ObjectPropertyTypes.TableName3:
                    MiriTroObjectMembers.TableName = value;
                    return true;

                case ObjectPropertyTypes.FKFieldName:
                    MiriTroObjectMembers.fkFieldName = value;
                    return true;

                case ObjectPropertyTypes.Handler:
                    // Blank text, or none in any letter case with surrounding spaces, clears the
                    // handler; e.g. " None " becomes empty, while " Save " is stored untrimmed.
                    if (string.IsNullOrWhiteSpace(value) || value.Trim().Equals("none", StringComparison.CurrentCultureIgnoreCase))
                    {
                        value = "";
                    }
                    MiriTroObjectMembers.Handler = value;
                    return true;

                case ObjectPropertyTypes.HandlerArguments:
                    MiriTroObjectMembers.HandlerArguments = value;
                    return true;

                case ObjectPropertyTypes.HandlerArguments2:
                    MiriTroObjectMembers.HandlerArguments2 = value;
                    return true;

                case ObjectPropertyTypes.VerticalSizing:
                    MiriTroObjectMembers.VerticalSizing = MiriTro.UI.Converters.ParseVerticalSizing(value);
                    return true;

                case ObjectPropertyTypes.HorizontalSizing:
                    MiriTroObjectMembers.HorizontalSizing = MiriTro.UI.Converters.ParseHorizontalSizing(value);
                    return true;

                case ObjectPropertyTypes.Width:
                    // Unlike the boolean cases, text that is not an integer resets Width to 0,
                    // e.g. 12.5 or an empty string; Height below does the same.
                    if (int.TryParse(value, out int width))
                    {
                        MiriTroObjectMembers.Width = width;
                    }
                    else
                    {
                        MiriTroObjectMembers.Width = 0;
                    }
                    return true;

                case ObjectPropertyTypes.Height:
                    if (int.TryParse(value, out int height))
                    {
                        MiriTroObjectMembers.Height = height;
                    }
                    else
                    {
                        MiriTroObjectMembers.Height = 0;
                    }
                    return true;

                case ObjectPropertyTypes.DoNotSave:
                    if (bool.TryParse(value, out bool doNotSave))
                    {
                        MiriTroObjectMembers.DoNotSave = doNotSave;
                    }
                    return true;

                case ObjectPropertyTypes.SetFocus:
                    if (bool.TryParse(value, out bool setFocus))
                    {
                        MiriTroObjectMembers.SetFocus = setFocus;
                    }
                    return true;

                case ObjectPropertyTypes.DataType:
                    MiriTroObjectMembers.DataType = MiriTro.UI.Converters.ParseDataType(value);
                    return true;
            }

            return false;
        }

        private void SetUIObjectPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
        {
            object uiObjectValue = null;

            // Each branch turns the string into the value SetUIProperty receives for that
            // property; a type with no case keeps uiObjectValue null and skips SetUIProperty.
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.DisplayText:
                case ObjectPropertyTypes.EditMask:
                case ObjectPropertyTypes.DefaultValue:
                case ObjectPropertyTypes.ToolTipText:
                case ObjectPropertyTypes.Format:
                case ObjectPropertyTypes.GroupByTableName:
                case ObjectPropertyTypes.ShowCheckBox:
                case ObjectPropertyTypes.EncoderQuality:
                case ObjectPropertyTypes.ColumnObjectType:
                case ObjectPropertyTypes.KeyboardTypes:
                    // Passed through unchanged, including an empty string that started as null.
                    uiObjectValue = value;
                    break;
                case ObjectPropertyTypes.VerticalSizing:
                    uiObjectValue = Converters.ParseVerticalSizing(value);
                    break;
                case ObjectPropertyTypes.HorizontalSizing:
                    uiObjectValue = Converters.ParseHorizontalSizing(value);
                    break;
                case ObjectPropertyTypes.ForegroundColor:
                    uiObjectValue = Converters.GetColorFromName(value, ThemeManager.Current.TextColor);
                    break;
                case ObjectPropertyTypes.BackgroundColor:
                    uiObjectValue = Converters.GetColorFromName(value, ThemeManager.Current.FormBackgroundColor);
                    break;
                case ObjectPropertyTypes.Enabled:
                case ObjectPropertyTypes.Multiline:
                case ObjectPropertyTypes.ReadOnly:
                case ObjectPropertyTypes.RepeatingParentChild:
                case ObjectPropertyTypes.EnablePaging:
                case ObjectPropertyTypes.DisableWordWrap:
                case ObjectPropertyTypes.Invisible:
                case ObjectPropertyTypes.Disabled:
                case ObjectPropertyTypes.Visible:
                case ObjectPropertyTypes.DisplayPlaceholder:
                    // Unparsable text yields false, so an empty value for Visible or Enabled sets
                    // it to false rather than leaving it as it was.
                    if (bool.TryParse(value, out bool boolValue))
                    {
                        uiObjectValue = boolValue;
                    }
                    else
                    {
                        uiObjectValue = false;
                    }
                    break;
                case ObjectPropertyTypes.Icon:
                    uiObjectValue = value;
                    break;
                case ObjectPropertyTypes.Image:
                    uiObjectValue = MiriTroImageSource.ForImage(value);
                    break;
                case ObjectPropertyTypes.TextAlignment:
                    uiObjectValue = Converters.ParseAlignments(value);
                    break;
                case ObjectPropertyTypes.Font:
                    uiObjectValue = GetFontInfo(value);
                    break;
                case ObjectPropertyTypes.MaxLength:
                case ObjectPropertyTypes.RowsPerPage:
                case ObjectPropertyTypes.MinRowHeight:
                case ObjectPropertyTypes.MaxRowHeight:
                case ObjectPropertyTypes.MaxRows:
                case ObjectPropertyTypes.ColSpan:
                case ObjectPropertyTypes.RowSpan:
                case ObjectPropertyTypes.RowSkip:
                case ObjectPropertyTypes.ColMerge:
                case ObjectPropertyTypes.RowMerge:
                    // Text that is not an integer yields 0, e.g. a MaxLength of 10.5 becomes 0.
                    if (int.TryParse(value, out int intValue))
                    {
                        uiObjectValue = intValue;
                    }
                    else
                    {
                        uiObjectValue = 0;
                    }
                    break;
                case ObjectPropertyTypes.ImageAlignment:
                    uiObjectValue = Converters.ParseAlignments(value);
                    break;
                case ObjectPropertyTypes.Mode:
                    // Enum.TryParse ignores case here and also accepts numeric strings; anything
                    // else falls back to Modes.DateTime.
                    if (Enum.TryParse(value, true, out Modes modes))
                    {
                        uiObjectValue = modes;
                    }
                    else
                    {
                        uiObjectValue = Modes.DateTime;
                    }
                    break;
            }

            // Types with no case arrive here with null, as does any converter result that is null,
            // and both skip the call.
            if (uiObjectValue != null)
            {
                SetUIProperty(objectPropertyType, uiObjectValue);
            }
        }

        private FontInfo GetFontInfo(string value)
        {
            // The constructor receives the whole unsplit string; size and attributes are then
            // reset to defaults before the parts are read.
            var fontInfo = new FontInfo(value);
            fontInfo.Size = UI.TextStyle.DEFAULT_FONT_SIZE;
            fontInfo.Attributes = FontAttributes.None;

            // input format: fontfamily_fontsize_fontstyle_fontstyle
            var fontParts = (value ?? "").ToLower().Split('_');
            // A single part, such as arial, keeps the default size and no attributes.
            if (fontParts.Length >= 2)
            {
                // A size that is non-numeric, zero or negative keeps the default; e.g.
                // Arial_14_bold_italic lowercases to arial, 14, bold, italic and gives size 14
                // with Bold and Italic.
                if (double.TryParse(fontParts[1], out double fontSize) && fontSize > 0)
                {
                    fontInfo.Size = fontSize;
                }
                // the remaining part would be the fontstyle,maybe no,maybe one, maybe two.
                for (int i = 2; i < fontParts.Length; i++)
                {
                    switch (fontParts[i].ToLower())
                    {
                        case "bold":
                            // Styles are OR-ed together, so they accumulate, and unrecognised
                            // words such as underline are skipped.
                            fontInfo.Attributes |= FontAttributes.Bold;
                            break;

                        case "italic":
                            fontInfo.Attributes |= FontAttributes.Italic;
                            break;
                    }
                }
            }

            return fontInfo;
        }

        /// <summary>
        /// Used to do any pre processing of Object Property Values before they are assigned.
        /// This can be used by implementers to convert data types from JSON strings sent from the server.
        /// </summary>
        string PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value);

        /// <summary>
        /// Notify the object that one of it properites has been changed.
        /// This can be used to update dependant properties.
        /// </summary>
        void OnPropertyChanged(ObjectPropertyTypes objectPropertyType);
    }
}
