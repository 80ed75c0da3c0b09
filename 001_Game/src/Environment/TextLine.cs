/*
 * Two data holders: Style carries the colours, font, height and wrap width used to render text,
 * and TextLine is one text block naming a style, with a wiped flag and an optional click object.
 * VisualSheet.TextLines looks up each block's Style by name and draws it.
 */
using System;
using System.Drawing;

using Engine;

namespace Environment
{
    public class Style
    {
        public string name;
        /// <summary>
        /// True for light backgrounds; wiped lines in such a style draw grey on light grey instead
        /// of light grey on grey.
        /// </summary>
        public bool plain
        {
            get
            {
                return bgrnd == Color.LightGray || bgrnd == Color.White || bgrnd == Color.Orange;
            }
        }
        public Color text = Color.Black;
        public Color bgrnd = Color.LightGray;
        public int height = 10;
        public Font font = FancyText.Font02B;
        /// <summary>
        /// Wrap width handed to LineBreak.
        /// </summary>
        public int line = 32;
    }
    public class TextLine
    {
        public string text;
        public string style;
        public bool wiped;

        public object click;
    }
}
