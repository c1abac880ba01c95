// Stand-in for Microsoft.Xaml.Behaviors.EventTrigger: runs its Actions when the host raises the CLR event
// named EventName.
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors;

[ContentProperty(nameof(Actions))]
public class EventTrigger : Freezable
{
    private static readonly DependencyPropertyKey ActionsPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(Actions), typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger), new PropertyMetadata(null));
    public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

    private static readonly MethodInfo OnEventMethod = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);

    public EventTrigger()
    {
        // A property value, so the actions get this trigger as inheritance context.
        SetValue(ActionsPropertyKey, new FreezableCollection<InvokeCommandAction>());
    }

    public string EventName { get; set; }

    public FreezableCollection<InvokeCommandAction> Actions => (FreezableCollection<InvokeCommandAction>)GetValue(ActionsProperty);

    /// <summary>
    /// Subscribes to the host's event EventName, whatever its handler type: every (sender, XxxEventArgs)
    /// handler accepts OnEvent(object, EventArgs).
    /// </summary>
    internal void Attach(DependencyObject host)
    {
        var eventInfo = host.GetType().GetEvent(EventName);
        eventInfo.AddEventHandler(host, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, OnEventMethod));
    }

    private void OnEvent(object sender, EventArgs e)
    {
        foreach (var action in Actions)
            action.Invoke();
    }

    protected override Freezable CreateInstanceCore() => new EventTrigger();
}
