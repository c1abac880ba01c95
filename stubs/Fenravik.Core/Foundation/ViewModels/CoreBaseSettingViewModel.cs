// Stand-in for the maker's framework view model Fenravik.Core.Foundation.ViewModels.CoreBaseSettingViewModel:
// the base of a program's settings window view model. It builds the pages from the attributes of the
// setting's properties; Save writes the setting to the settings file and closes the window.
using System.Globalization;
using System.IO;
using System.Reflection;
using Fenravik.Core.Foundation.Descriptors;
using Fenravik.Core.Foundation.Enums;
using Fenravik.Core.Foundation.UIComponents;
using Fenravik.Core.Utils;
using Fenravik.Core.Wpf.Services;

namespace Fenravik.Core.Foundation.ViewModels;

public abstract class CoreBaseSettingViewModel
{
    /// <summary>
    /// The languages of the framework, in the order of the values of a Language row's enum.
    /// </summary>
    internal static readonly string[] LanguageCodes = { "ko-KR", "en-US", "ja-JP", "zh-TW" };

    /// <summary>
    /// The settings file of the program: %AppData%\&lt;program&gt;\Setting.json.
    /// </summary>
    public static string SettingFilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        Assembly.GetEntryAssembly().GetName().Name, "Setting.json");

    private PropertyInfo _languageProperty;

    /// <summary>Identifies the window shown over this view model (CoreViewManager.Close).</summary>
    public Guid Id { get; } = Guid.NewGuid();

    /// <summary>The setting being edited; the rows edit it directly.</summary>
    public object Setting { get; set; }

    internal List<CoreSettingPageComponent> Pages { get; } = new();

    /// <summary>
    /// Builds the pages, groups and rows from the [CoreSetting*] attributes of the setting's properties,
    /// in declaration order.
    /// </summary>
    protected void Initialize(object setting)
    {
        Setting = setting;
        Pages.Clear();
        foreach (PropertyInfo property in setting.GetType().GetProperties())
        {
            var row = property.GetCustomAttribute<CoreSettingAttribute>();
            if (row == null)
                continue;

            var pageInfo = property.GetCustomAttribute<CoreSettingPageAttribute>();
            var page = Pages.FirstOrDefault(p => p.PageNameResourceKey == pageInfo.PageNameResourceKey);
            if (page == null)
                Pages.Add(page = new CoreSettingPageComponent(this, pageInfo.PageNameResourceKey, pageInfo.PageCaptionResourceKey, null));
            page.PageCaptionResourceKey ??= pageInfo.PageCaptionResourceKey;

            var groupInfo = property.GetCustomAttribute<CoreSettingGroupAttribute>();
            var group = page.Groups.FirstOrDefault(g => g.Info.GroupNameResourceKey == groupInfo.GroupNameResourceKey);
            if (group == null)
                page.Groups.Add(group = new CoreSettingGroup { Info = groupInfo });
            group.Rows.Add(property);

            if (row.EditorType == CoreSettingEditorTypeEnum.Language)
                _languageProperty = property;
        }
    }

    protected void InsertCustomPage(int index, CoreSettingPageComponent page)
    {
        Pages.Insert(Math.Min(index, Pages.Count), page);
    }

    /// <summary>
    /// Save button. The language is changed first, so that the program's Save override, which refreshes
    /// its menus, already reads the texts of the new language.
    /// </summary>
    internal void SaveFromWindow()
    {
        if (IsLanguageChanged())
            CoreLanguageManager.Instance.ChangeLocalized(LanguageCodes[Convert.ToInt32(_languageProperty.GetValue(Setting), CultureInfo.InvariantCulture)]);
        Save();
    }

    internal void CancelFromWindow() => Cancel();

    /// <summary>
    /// Writes the setting to the settings file and closes the window.
    /// </summary>
    protected virtual void Save()
    {
        JsonUtil.SaveData(SettingFilePath, Setting);
        CoreViewManager.Instance.Close(Id);
    }

    /// <summary>
    /// Closes the window without writing; the settings file keeps what it had.
    /// </summary>
    protected virtual void Cancel()
    {
        CoreViewManager.Instance.Close(Id);
    }

    /// <summary>True when the setting's language differs from the language in use.</summary>
    protected abstract bool IsLanguageChanged();
}
