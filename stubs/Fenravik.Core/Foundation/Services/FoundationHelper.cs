// Stand-in for the maker's framework helper Fenravik.Core.Foundation.Services.FoundationHelper.
// Plain stand-in: the program only calls InitializeResource at start-up, and none of the maker's
// foundation resources exist here, so there is nothing to load.
namespace Fenravik.Core.Foundation.Services;

public static class FoundationHelper
{
    public static void InitializeResource()
    {
        // Nothing to load: the foundation stand-ins need no shared resources.
    }
}
