// Stand-in for Microsoft.Expression.Drawing's Callout, which no registry serves: a plain content
// control, as AdShowPage uses it.

using System.Windows.Controls;

namespace Microsoft.Expression.Controls
{
    public class Callout : ContentControl
    {
    }
}
