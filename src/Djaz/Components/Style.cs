/*
 * Holds the shared ARGB colours used when components draw themselves. They are static and
 * writable, so setting one changes every later paint that reads it. drawText turns each value into
 * a brush with Color.FromArgb, so the top byte is alpha, and every value here sets it to 0xFF.
 */
namespace Djaz.Components
{
    public class Style
    {
        public static int BACKGROUND_COLOR = unchecked((int)0xFFFFFFFF);
        public static int BACKGROUND_COLOR_0 = unchecked((int)0xFFFFFFFF);
        public static int BACKGROUND_COLOR_1 = unchecked((int)0xFFEEF2F8);
        public static int MENU_BACKGROUND_COLOR = unchecked((int)0xFFFFFFFF);
        public static int MENU_FRAME_COLOR = unchecked((int)0xFF5A5A5A);
        public static int MENU_NAME_COLOR = unchecked((int)0xFF202020);
        public static int TOPLINE_NAME_COLOR = unchecked((int)0xFFFFFFFF);
        public static int TOPLINE_2_NAME_COLOR = unchecked((int)0xFF202020);
        public static int TOPLINE_GR1_COLOR = unchecked((int)0xFF6A9AE8);
        public static int TOPLINE_GR2_COLOR = unchecked((int)0xFF1E3C78);
        public static int TOPLINE_2_GR1_COLOR = unchecked((int)0xFFFDE68A);
        public static int TOPLINE_2_GR2_COLOR = unchecked((int)0xFFFFA045);
        public static int TOPLINE_2_FRAME_COLOR = unchecked((int)0xFFC87814);
        public static int MAIN_TEXT_COLOR = unchecked((int)0xFF141414);
        public static int MAIN_DIG_TEXT_COLOR = unchecked((int)0xFF1E3C78);
        public static int TEXT_COLOR = unchecked((int)0xFF141414);
        public static int CURSOR_TEXT_COLOR = unchecked((int)0xFFFFFFFF);
        public static int COMON_BACKGROUND_COLOR = unchecked((int)0xFFFFFFE1);
        public static int CLOCK_COLOR = unchecked((int)0xFFFFFFFF);
    }
}
