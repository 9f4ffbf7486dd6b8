/*
 * Multi-line text input that grows with its text: it turns on auto-size and replaces the server's
 * sizing and height values, so the height follows the content instead of a fixed number.
 */
using JetBrains.Annotations;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using Xamarin.Forms;

namespace MiriTro.UI.Objects
{
    [UsedImplicitly]
    public class MiriTroEditor : MiriTroInputView<Editor>
    {
        public MiriTroEditor(IMiriTroPanel miriTroPanel = null, bool updateAccessibility = true) : base(miriTroPanel, updateAccessibility)
        {
            Input.AutoSize = EditorAutoSizeOption.TextChanges;
        }

        /// <summary>
        /// Whatever the server sends for vertical sizing and height is replaced by "auto stretch"
        /// and "0"; all other properties pass through unchanged.
        /// </summary>
        protected override string OnPreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.VerticalSizing:
                    return "auto stretch";
                case ObjectPropertyTypes.Height:
                    return "0";
            }
            return value;
        }

        public override int? CalcDefaultHeight()
        {
            return 0;
        }
    }
}
