/*
 * Adds vertical space between items with no drawing.
 */
namespace Djaz.Components
{
    public class Separator : Component
    {
        public Separator()
        {
            type = SEPARATOR;
            // By default half of one text line.
            height = getLineHeight() / 2;
        }

        public Separator(int height)
        {
            type = SEPARATOR;
            // A negative height is clamped to zero.
            this.height = height < 0 ? 0 : height;
        }
    }
}
