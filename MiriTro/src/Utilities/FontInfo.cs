/*
 * Holds a font's name, fixed at construction, along with an adjustable size and attributes.
 */
using Xamarin.Forms;

namespace MiriTro.Utilities
{
    public class FontInfo
    {
        public string Name {get; private set;}
        public double Size {get;set;}
        public FontAttributes Attributes {get;set;}

        public FontInfo(string name)
        {
            Name = name;
        }
    }
}
