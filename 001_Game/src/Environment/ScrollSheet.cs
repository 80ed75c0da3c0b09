/*
 * Adds only a ylim field, with a default of 250, to the visual sheet.
 */
using System;

namespace Environment
{
    public class ScrollSheet : VisualSheet
    {
        public int ylim = 250;
    }
}
