// Stand-in for the maker's framework window Fenravik.Core.Foundation.Views.CoreSettingWindow:
// the settings window over a CoreBaseSettingViewModel. The pages are listed on the left; each row gets
// the editor its EditorType or its property's type calls for; Save and Cancel at the bottom.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Fenravik.Core.Foundation.Descriptors;
using Fenravik.Core.Foundation.Enums;
using Fenravik.Core.Foundation.Models;
using Fenravik.Core.Foundation.UIComponents;
using Fenravik.Core.Foundation.ViewModels;

namespace Fenravik.Core.Foundation.Views;

public class CoreSettingWindow : Window
{
    private readonly ListBox _pageList = new() { Width = 190, BorderThickness = new Thickness(0) };
    private readonly ScrollViewer _pageHost = new() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    private readonly Dictionary<CoreSettingPageComponent, FrameworkElement> _builtPages = new();

    public CoreSettingWindow()
    {
        Width = 780;
        Height = 600;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(12) };
        buttons.Children.Add(MakeButton("SettingWindow_Save", () => ViewModel.SaveFromWindow()));
        buttons.Children.Add(MakeButton("SettingWindow_Cancel", () => ViewModel.CancelFromWindow()));

        var root = new DockPanel();
        DockPanel.SetDock(buttons, Dock.Bottom);
        DockPanel.SetDock(_pageList, Dock.Left);
        root.Children.Add(buttons);
        root.Children.Add(_pageList);
        root.Children.Add(_pageHost);
        Content = root;

        _pageList.SelectionChanged += (s, e) =>
        {
            if (_pageList.SelectedItem is ListBoxItem { Tag: CoreSettingPageComponent page })
                _pageHost.Content = _builtPages.TryGetValue(page, out var built) ? built : (_builtPages[page] = BuildPage(page));
        };
        DataContextChanged += (s, e) => ShowPages();
    }

    private CoreBaseSettingViewModel ViewModel => (CoreBaseSettingViewModel)DataContext;

    private void ShowPages()
    {
        _builtPages.Clear();
        _pageList.Items.Clear();
        foreach (var page in ViewModel.Pages)
            _pageList.Items.Add(new ListBoxItem { Content = Text(page.PageNameResourceKey), Tag = page, Padding = new Thickness(14, 9, 14, 9) });
        _pageList.SelectedIndex = 0;
    }

    #region Pages and rows
    private FrameworkElement BuildPage(CoreSettingPageComponent page)
    {
        object setting = page.Owner.Setting;
        var panel = new StackPanel { Margin = new Thickness(20, 14, 20, 14) };
        var title = Text(page.PageNameResourceKey);
        title.FontSize = 18;
        title.FontWeight = FontWeights.Bold;
        panel.Children.Add(title);
        if (page.PageCaptionResourceKey != null)
            panel.Children.Add(Caption(page.PageCaptionResourceKey));

        if (page.PageType != null)
        {
            var custom = (FrameworkElement)Activator.CreateInstance(page.PageType);
            custom.DataContext = setting;
            custom.Margin = new Thickness(0, 10, 0, 0);
            panel.Children.Add(custom);
            return panel;
        }

        foreach (var group in page.Groups)
        {
            if (group.Info.ShowAllCheck)
                panel.Children.Add(AllHotkeysCheck(group, setting));
            else if (group.Info.GroupNameVisible)
                panel.Children.Add(GroupHeader(Text(group.Info.GroupNameResourceKey)));
            foreach (var property in group.Rows)
                panel.Children.Add(BuildRow(property, setting));
        }
        return panel;
    }

    private FrameworkElement BuildRow(PropertyInfo property, object setting)
    {
        var info = property.GetCustomAttribute<CoreSettingAttribute>();
        FrameworkElement row;
        if (info.EditorType == CoreSettingEditorTypeEnum.Custom)
        {
            row = (FrameworkElement)Activator.CreateInstance(info.CustomEditorType);
            row.DataContext = setting;
        }
        else if (property.PropertyType == typeof(bool))
        {
            var check = new CheckBox { Content = Text(info.SettingNameResourceKey) };
            check.SetBinding(ToggleButton.IsCheckedProperty, Bind(property, setting));
            row = check;
        }
        else
        {
            var label = Text(info.SettingNameResourceKey);
            label.Width = 200;
            label.VerticalAlignment = VerticalAlignment.Center;
            var dock = new DockPanel();
            DockPanel.SetDock(label, Dock.Left);
            dock.Children.Add(label);
            dock.Children.Add(BuildEditor(property, info, setting));
            row = dock;
        }

        if (info.SettingOutterCaptionResourceKey != null)
            row = new StackPanel { Children = { row, Caption(info.SettingOutterCaptionResourceKey) } };
        row.Margin = new Thickness(0, 5, 0, 5);

        if (info.ShowIfPropertyName != null)
        {
            var condition = setting.GetType().GetProperty(info.ShowIfPropertyName);
            void UpdateVisibility() => row.Visibility = Equals(condition.GetValue(setting), info.ShowIfValue) ? Visibility.Visible : Visibility.Collapsed;
            ((INotifyPropertyChanged)setting).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == info.ShowIfPropertyName)
                    UpdateVisibility();
            };
            UpdateVisibility();
        }
        return row;
    }

    private FrameworkElement BuildEditor(PropertyInfo property, CoreSettingAttribute info, object setting)
    {
        switch (info.EditorType)
        {
            case CoreSettingEditorTypeEnum.Language:
                return LanguageEditor(property, setting);
            case CoreSettingEditorTypeEnum.FilePicker:
                return FilePickerEditor(property, setting);
            case CoreSettingEditorTypeEnum.Color:
                return ColorEditor(property, setting);
            case CoreSettingEditorTypeEnum.Thickness:
                {
                    var combo = new ComboBox { ItemsSource = property.GetCustomAttribute<CoreSettingOptionThicknessPickerAttribute>().ItemsSource, Width = 120, HorizontalAlignment = HorizontalAlignment.Left };
                    combo.SetBinding(Selector.SelectedItemProperty, Bind(property, setting));
                    return combo;
                }
            case CoreSettingEditorTypeEnum.Slider:
                return SliderEditor(property, setting);
        }
        if (property.PropertyType == typeof(CoreHotkeyModel))
            return HotkeyEditor((CoreHotkeyModel)property.GetValue(setting));

        // ComboBox, or an enum without EditorType: its values.
        var values = new ComboBox { ItemsSource = Enum.GetValues(property.PropertyType), MinWidth = 160, HorizontalAlignment = HorizontalAlignment.Left };
        values.SetBinding(Selector.SelectedItemProperty, Bind(property, setting));
        return values;
    }
    #endregion

    #region Editors
    /// <summary>The framework's languages by their own names; the row's enum value is the index.</summary>
    private static FrameworkElement LanguageEditor(PropertyInfo property, object setting)
    {
        var combo = new ComboBox
        {
            ItemsSource = CoreBaseSettingViewModel.LanguageCodes.Select(code => CultureInfo.GetCultureInfo(code).NativeName).ToList(),
            SelectedIndex = Convert.ToInt32(property.GetValue(setting), CultureInfo.InvariantCulture),
            MinWidth = 200,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        combo.SelectionChanged += (s, e) => property.SetValue(setting, Enum.ToObject(property.PropertyType, combo.SelectedIndex));
        return combo;
    }

    private FrameworkElement FilePickerEditor(PropertyInfo property, object setting)
    {
        var box = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        box.SetBinding(TextBox.TextProperty, Bind(property, setting));
        var browse = new Button { Content = "…", Width = 36, Margin = new Thickness(6, 0, 0, 0) };
        browse.Click += (s, e) =>
        {
            if (property.GetCustomAttribute<CoreSettingOptionFilePickerAttribute>()?.SelectFolder == true)
            {
                var dialog = new OpenFolderDialog { InitialDirectory = box.Text };
                if (dialog.ShowDialog(this) == true)
                    property.SetValue(setting, dialog.FolderName);
            }
            else
            {
                var dialog = new OpenFileDialog { FileName = box.Text };
                if (dialog.ShowDialog(this) == true)
                    property.SetValue(setting, dialog.FileName);
            }
        };
        var dock = new DockPanel();
        DockPanel.SetDock(browse, Dock.Right);
        dock.Children.Add(browse);
        dock.Children.Add(box);
        return dock;
    }

    /// <summary>The named WPF colours as swatches (and the current colour if it has no name); a choice sets a new brush.</summary>
    private static FrameworkElement ColorEditor(PropertyInfo property, object setting)
    {
        var current = ((SolidColorBrush)property.GetValue(setting)).Color;
        var colors = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Select(p => (Name: p.Name, Color: (Color)p.GetValue(null))).ToList();
        if (!colors.Any(c => c.Color == current))
            colors.Insert(0, (current.ToString(), current));

        var combo = new ComboBox { MinWidth = 200, HorizontalAlignment = HorizontalAlignment.Left };
        foreach (var (name, color) in colors)
        {
            var swatch = new Border { Width = 28, Height = 14, Margin = new Thickness(0, 0, 8, 0), BorderBrush = Brushes.DimGray, BorderThickness = new Thickness(1), Background = new SolidColorBrush(color) };
            combo.Items.Add(new ComboBoxItem { Tag = color, Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { swatch, new TextBlock { Text = name } } } });
        }
        combo.SelectedIndex = colors.FindIndex(c => c.Color == current);
        combo.SelectionChanged += (s, e) =>
        {
            var brush = new SolidColorBrush((Color)((ComboBoxItem)combo.SelectedItem).Tag);
            brush.Freeze();
            property.SetValue(setting, brush);
        };
        return combo;
    }

    private static FrameworkElement SliderEditor(PropertyInfo property, object setting)
    {
        var option = property.GetCustomAttribute<CoreSettingOptionSliderAttribute>();
        var slider = new Slider { Minimum = option.Minimum, Maximum = option.Maximum, TickFrequency = 1, IsSnapToTickEnabled = true, VerticalAlignment = VerticalAlignment.Center };
        slider.SetBinding(RangeBase.ValueProperty, Bind(property, setting));
        if (!option.ShowTextBox)
            return slider;

        var box = new TextBox { Width = 50, Margin = new Thickness(8, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center };
        box.SetBinding(TextBox.TextProperty, Bind(property, setting));
        DockPanel.SetDock(box, Dock.Right);
        return new DockPanel { Children = { box, slider } };
    }

    /// <summary>
    /// Use check box, a box that records the keys pressed in it with their modifiers, and the mark of a
    /// registration that failed.
    /// </summary>
    private static FrameworkElement HotkeyEditor(CoreHotkeyModel model)
    {
        var use = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        use.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(CoreHotkeyModel.UseHotkey)) { Source = model, Mode = BindingMode.TwoWay });

        var box = new TextBox { Width = 200, IsReadOnly = true, IsReadOnlyCaretVisible = false, VerticalContentAlignment = VerticalAlignment.Center };
        box.SetBinding(IsEnabledProperty, new Binding(nameof(CoreHotkeyModel.UseHotkey)) { Source = model });
        box.PreviewKeyDown += (s, e) =>
        {
            e.Handled = true;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin)
                return;
            ModifierKeys modifiers = Keyboard.Modifiers;
            model.IsCtrl = modifiers.HasFlag(ModifierKeys.Control);
            model.IsAlt = modifiers.HasFlag(ModifierKeys.Alt);
            model.IsShift = modifiers.HasFlag(ModifierKeys.Shift);
            model.IsWin = modifiers.HasFlag(ModifierKeys.Windows);
            model.KeyCode = key;
        };
        model.PropertyChanged += (s, e) => box.Text = model.ToKeyString();
        box.Text = model.ToKeyString();

        var failed = Text("SettingWindow_HotKeySetting_RegFailed");
        failed.Foreground = Brushes.Red;
        failed.Margin = new Thickness(8, 0, 0, 0);
        failed.VerticalAlignment = VerticalAlignment.Center;
        failed.SetBinding(VisibilityProperty, new Binding(nameof(CoreHotkeyModel.IsRegFailed)) { Source = model, Converter = new BooleanToVisibilityConverter() });

        return new StackPanel { Orientation = Orientation.Horizontal, Children = { use, box, failed } };
    }

    /// <summary>The group caption as one check box for the use of all the group's hotkeys.</summary>
    private static FrameworkElement AllHotkeysCheck(CoreSettingGroup group, object setting)
    {
        var models = group.Rows.Select(p => p.GetValue(setting)).OfType<CoreHotkeyModel>().ToList();
        var all = new CheckBox { Content = Text(group.Info.GroupNameResourceKey) };
        void Refresh() => all.IsChecked = models.All(m => m.UseHotkey);
        foreach (var model in models)
        {
            model.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(CoreHotkeyModel.UseHotkey))
                    Refresh();
            };
        }
        all.Click += (s, e) =>
        {
            bool use = all.IsChecked == true;
            foreach (var model in models)
                model.UseHotkey = use;
        };
        Refresh();
        return GroupHeader(all);
    }
    #endregion

    #region Helpers
    private static Binding Bind(PropertyInfo property, object setting)
    {
        return new Binding(property.Name) { Source = setting, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
    }

    /// <summary>Text of a resource key; follows a language change (DynamicResource).</summary>
    private static TextBlock Text(string resourceKey)
    {
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        text.SetResourceReference(TextBlock.TextProperty, resourceKey);
        return text;
    }

    private static TextBlock Caption(string resourceKey)
    {
        var caption = Text(resourceKey);
        caption.Foreground = Brushes.Gray;
        caption.Margin = new Thickness(0, 3, 0, 0);
        return caption;
    }

    private static FrameworkElement GroupHeader(FrameworkElement content)
    {
        content.Margin = new Thickness(0, 16, 0, 4);
        TextElement.SetFontWeight(content, FontWeights.SemiBold);
        return content;
    }

    private static Button MakeButton(string resourceKey, Action onClick)
    {
        var button = new Button { Content = Text(resourceKey), MinWidth = 90, Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(8, 0, 0, 0) };
        button.Click += (s, e) => onClick();
        return button;
    }
    #endregion
}
