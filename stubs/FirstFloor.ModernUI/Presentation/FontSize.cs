// Stand-in for Modern UI's FontSize choice, applied through AppearanceManager.

namespace FirstFloor.ModernUI.Presentation
{
    public enum FontSize
    {
        Large,
        Small
    }
}
