using System.Windows.Controls;

namespace GarvaNor
{
    /// <summary>
    /// The button the screens use for their small tool actions (settings, clear filter, sync).
    /// </summary>
    public class ucImageButton : Button
    {
    }
}
