// Stand-in for WPF's PresentationCore, which Mono does not have. It holds only the one enum
// that the plug-in's classes use, so they load under Mono (tests, the analyzer stand-in).
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}
