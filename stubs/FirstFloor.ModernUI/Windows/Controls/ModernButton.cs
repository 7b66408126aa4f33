// Stand-in for Modern UI's ModernButton: a plain button (Content, Click, Tag) with the button look.

using System.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernButton : Button
    {
    }
}
