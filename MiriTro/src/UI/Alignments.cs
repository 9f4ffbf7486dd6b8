/*
 * Pairs a vertical and a horizontal TextAlignment and provides the nine named combinations, with
 * Start used for top or left and End for bottom or right.
 */
using Xamarin.Forms;

namespace MiriTro.UI
{

    public struct Alignments
    {
        public readonly static Alignments TopLeft      = new Alignments(TextAlignment.Start,  TextAlignment.Start);
        public readonly static Alignments TopCenter    = new Alignments(TextAlignment.Start,  TextAlignment.Center);
        public readonly static Alignments TopRight     = new Alignments(TextAlignment.Start,  TextAlignment.End);
        public readonly static Alignments CenterLeft   = new Alignments(TextAlignment.Center, TextAlignment.Start);
        public readonly static Alignments Center       = new Alignments(TextAlignment.Center, TextAlignment.Center);
        public readonly static Alignments CenterRight  = new Alignments(TextAlignment.Center, TextAlignment.End);
        public readonly static Alignments BottomLeft   = new Alignments(TextAlignment.End,    TextAlignment.Start);
        public readonly static Alignments BottomCenter = new Alignments(TextAlignment.End,    TextAlignment.Center);
        public readonly static Alignments BottomRight  = new Alignments(TextAlignment.End,    TextAlignment.End);
        /// <summary>
        /// Static initializers run in textual order, so CenterLeft is already set when Default
        /// copies its struct value.
        /// </summary>
        public readonly static Alignments Default      = CenterLeft;


        public TextAlignment Vertical;
        public TextAlignment Horizontal;

        /// <summary>
        /// Argument order is vertical first, then horizontal: BottomLeft is (End, Start).
        /// </summary>
        public Alignments(TextAlignment vertical, TextAlignment horizontal)
        {
            Vertical   = vertical;
            Horizontal = horizontal;
        }
    }

}
