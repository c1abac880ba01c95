// Stand-in for the maker's framework service Fenravik.Core.LoginKit.Services.LoginKitManager.
// Plain stand-in: the program only calls InitializeResource at start-up and shows no login screen,
// so there are no login resources to load.
namespace Fenravik.Core.LoginKit.Services;

public class LoginKitManager
{
    private static readonly Lazy<LoginKitManager> _instance = new(() => new LoginKitManager());
    public static LoginKitManager Instance => _instance.Value;

    public void InitializeResource()
    {
        // Nothing to load: no login kit resources exist in this program.
    }
}
