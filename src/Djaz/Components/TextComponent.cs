namespace Djaz.Components
{
    public class TextComponent : Component
    {
        // multi-tap letters of the digit keys 0..9 (loading.cs fills it)
        public static char[][] CHAR_OPTIONS;
    }
}
