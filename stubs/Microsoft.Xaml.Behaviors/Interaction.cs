// Stand-in for Microsoft.Xaml.Behaviors.Interaction: the attached Triggers collection of an element.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public static class Interaction
{
    // Registered under another name so that XAML adds to the collection through GetTriggers instead
    // of setting the property.
    private static readonly DependencyProperty TriggersProperty =
        DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

    /// <summary>
    /// The triggers of obj, created on first use. Stored as a property value of obj, so the collection
    /// and its actions get obj as inheritance context and their bindings see obj's DataContext.
    /// </summary>
    public static TriggerCollection GetTriggers(DependencyObject obj)
    {
        var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
        if (triggers == null)
        {
            triggers = new TriggerCollection(obj);
            obj.SetValue(TriggersProperty, triggers);
        }
        return triggers;
    }
}
