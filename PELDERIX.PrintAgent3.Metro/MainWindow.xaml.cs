/*
 * Loads the window's XAML components, then makes a new MainWindowViewModel the source for its
 * bindings.
 */
using PELDERIX.PrintAgent3.Metro.ViewModels;
using MahApps.Metro.Controls;

namespace PELDERIX.PrintAgent3.Metro;

/// <summary>
///     Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : MetroWindow {
    public MainWindow() {
        InitializeComponent();
        DataContext = new MainWindowViewModel();
    }
}
