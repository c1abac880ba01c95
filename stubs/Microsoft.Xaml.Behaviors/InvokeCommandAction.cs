// Stand-in for Microsoft.Xaml.Behaviors.InvokeCommandAction: executes Command with CommandParameter.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors;

public class InvokeCommandAction : Freezable
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    /// <summary>
    /// Executes Command when it can execute; nothing when it is unset (e.g. after its binding was cleared).
    /// </summary>
    internal void Invoke()
    {
        var command = Command;
        if (command != null && command.CanExecute(CommandParameter))
            command.Execute(CommandParameter);
    }

    protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
}
