namespace PELDERIX.PrintAgent3.Metro.Windows;

/// <summary>
///     Interaction logic for TabProxy.xaml
/// </summary>
public partial class TabProxy {
    /// <summary>
    /// Sets no DataContext, so bindings use the one inherited from the parent.
    /// </summary>
    public TabProxy() {
        InitializeComponent();
    }
}
