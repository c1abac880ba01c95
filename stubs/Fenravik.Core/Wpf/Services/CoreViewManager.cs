// Stand-in for the maker's framework service Fenravik.Core.Wpf.Services.CoreViewManager:
// shows a window over a view model and closes it again by the view model's Id.
using System.Windows;
using Fenravik.Core.Foundation.ViewModels;

namespace Fenravik.Core.Wpf.Services;

public class CoreViewManager
{
    private static readonly Lazy<CoreViewManager> _instance = new(() => new CoreViewManager());
    public static CoreViewManager Instance => _instance.Value;

    /// <summary>
    /// Creates the window with the view model as its DataContext, shows it and returns it.
    /// </summary>
    public TWindow Show<TWindow>(object viewModel) where TWindow : Window, new()
    {
        var window = new TWindow { DataContext = viewModel };
        window.Show();
        return window;
    }

    /// <summary>
    /// Closes the window shown over the settings view model with this Id.
    /// </summary>
    public void Close(Guid id)
    {
        Application.Current.Windows.OfType<Window>()
            .FirstOrDefault(w => w.DataContext is CoreBaseSettingViewModel vm && vm.Id == id)?
            .Close();
    }
}
