/*
 * Holds ICContentStyle, the two layouts that ICButton.ContentStyle takes.
 */
namespace com.dormetro.windows.CustomElementKit
{
    public class ICContentMode
    {
        public enum ICContentStyle
        {
            ICContentStyle_Horizontal,
            ICContentStyle_Vertical
        }
    }
}
