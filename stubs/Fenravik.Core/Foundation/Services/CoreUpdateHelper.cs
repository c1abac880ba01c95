// Stand-in for the maker's framework helper Fenravik.Core.Foundation.Services.CoreUpdateHelper.
// Plain stand-in: there is no update server, so the check finds no update and no alert is shown.
namespace Fenravik.Core.Foundation.Services;

public static class CoreUpdateHelper
{
    /// <summary>
    /// Shows the update alert when an update is found; none can be found here.
    /// </summary>
    public static Task ShowAlertUpdateAsync(bool isManualCheck)
    {
        return Task.CompletedTask;
    }
}
