namespace AlveFen.Common.Graphics
{
    public static class GphColors
    {
        /// <summary>
        /// "#RRGGBB" of a COLORREF colour (0x00BBGGRR).
        /// </summary>
        public static string ColorToHEX(int color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color & 0xFF, (color >> 8) & 0xFF, (color >> 16) & 0xFF);
        }

        /// <summary>
        /// Black or white, whichever reads better on the background colour.
        /// </summary>
        public static int SelectForeColor(int background)
        {
            double luminance = 0.299 * (background & 0xFF) + 0.587 * ((background >> 8) & 0xFF) + 0.114 * ((background >> 16) & 0xFF);
            return luminance > 128 ? 0x000000 : 0xFFFFFF;
        }
    }
}
