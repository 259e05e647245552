/*
 * The small OK / Cancel buttons that BitmapScreen shows under the selected area.
 */
using System.Windows.Controls;

namespace brataza.Screenshot
{
    public class ImageButton : Button
    {
    }
}
