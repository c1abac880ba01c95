// Stand-in for Microsoft.Xaml.Behaviors.TriggerCollection: the triggers of one host element.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public sealed class TriggerCollection : FreezableCollection<EventTrigger>
{
    internal TriggerCollection(DependencyObject host)
    {
        // Each trigger added (by XAML or code) starts listening on the host.
        ((INotifyCollectionChanged)this).CollectionChanged += (_, e) =>
        {
            foreach (EventTrigger trigger in e.NewItems ?? Array.Empty<EventTrigger>())
                trigger.Attach(host);
        };
    }
}
