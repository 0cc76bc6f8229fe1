/*
 * Converts alignment and font settings: a ContentAlignment becomes the horizontal StringAlignment
 * used to draw text, and stored names become ContentAlignment or FontStyle values. Unrecognized
 * input falls back to a center alignment or to Regular instead of throwing.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;

namespace Public_Lib
{
    /// <summary>
    /// Class for String Manipulation
    /// </summary>
    public class Class_StringLib
    {
        /// <summary>
        /// Only the horizontal part of the alignment counts. The Top, Middle and Bottom variants of
        /// one column map to the same result, so TopRight, MiddleRight and BottomRight all give
        /// Far.
        /// </summary>
        public StringAlignment ContentAlignment2StringAllignment(ContentAlignment Ca)
        {
            StringAlignment sa = StringAlignment.Center;
            if (Ca == ContentAlignment.BottomCenter || Ca == ContentAlignment.MiddleCenter || Ca == ContentAlignment.TopCenter)
            {
                return StringAlignment.Center;
            }
            else if (Ca == ContentAlignment.BottomLeft || Ca == ContentAlignment.MiddleLeft || Ca == ContentAlignment.TopLeft)
            {
                return StringAlignment.Near;
            }
            else if (Ca == ContentAlignment.BottomRight || Ca == ContentAlignment.MiddleRight || Ca == ContentAlignment.TopRight)
            {
                return StringAlignment.Far;
            }
            // Reached only for a value outside the nine named members, for example a cast integer,
            // which then gives Center.
            return sa;
        }

        public ContentAlignment Text2ContentAlignment(string ContentText)
        {
            ContentAlignment ContentAlignmentResult = ContentAlignment.MiddleCenter;
            // Names must match the enum member spelling exactly, case included. "topleft", null or
            // any unknown text keeps the MiddleCenter default, because a switch on a null string
            // matches no case and does not throw.
            switch (ContentText)
            {
                case "BottomCenter":
                    ContentAlignmentResult = ContentAlignment.BottomCenter;
                    break;
                case "BottomLeft":
                    ContentAlignmentResult = ContentAlignment.BottomLeft;
                    break;
                case "BottomRight":
                    ContentAlignmentResult = ContentAlignment.BottomRight;
                    break;
                case "MiddleCenter":
                    ContentAlignmentResult = ContentAlignment.MiddleCenter;
                    break;
                case "MiddleLeft":
                    ContentAlignmentResult = ContentAlignment.MiddleLeft;
                    break;
                case "MiddleRight":
                    ContentAlignmentResult = ContentAlignment.MiddleRight;
                    break;
                case "TopCenter":
                    ContentAlignmentResult = ContentAlignment.TopCenter;
                    break;
                case "TopLeft":
                    ContentAlignmentResult = ContentAlignment.TopLeft;
                    break;
                case "TopRight":
                    ContentAlignmentResult = ContentAlignment.TopRight;
                    break;
            }
            return ContentAlignmentResult;
        }

        public FontStyle Text2FontStyle(string StyleText)
        {
            // Only the three single names are recognized. Combined text such as "Bold, Italic",
            // "Underline" or "Strikeout", and any other string, returns Regular.
            switch (StyleText)
            {
                case "Regular":
                    return FontStyle.Regular;
                case "Bold":
                    return FontStyle.Bold;
                case "Italic":
                    return FontStyle.Italic;
                default:
                    return FontStyle.Regular;
            }
        }
    }
}
