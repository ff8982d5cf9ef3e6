// Stand-in for MaterialDesignThemes' PackIconKind (MaterialDesignThemes.Wpf): the icon names used.
namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        RotateLeft
    }
}
