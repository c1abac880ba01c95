// Stand-in for the maker's framework service Fenravik.Core.Wpf.Services.CoreLanguageManager.
// It keeps one ResourceDictionary per culture and swaps the current one in Application.Current.Resources,
// so DynamicResource texts follow, and raises PropertyChanged("LocalizedChanged") for code that reads
// texts through GetLocalizedString.
using System.ComponentModel;
using System.Windows;

namespace Fenravik.Core.Wpf.Services;

public class CoreLanguageManager : INotifyPropertyChanged
{
    #region Singleton
    private static readonly Lazy<CoreLanguageManager> _instance = new(() => new CoreLanguageManager());
    public static CoreLanguageManager Instance => _instance.Value;
    #endregion

    private readonly Dictionary<string, ResourceDictionary> _localizedResources = new();
    private ResourceDictionary _currentResource;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>Culture name of the current dictionary, e.g. "ko-KR".</summary>
    public string LanguageCode { get; private set; }

    public void AddLocalizedResource(string cultureName, ResourceDictionary resource)
    {
        _localizedResources[cultureName] = resource;
    }

    /// <summary>
    /// Puts the culture's dictionary into the application resources in place of the previous one.
    /// </summary>
    public void ChangeLocalized(string cultureName)
    {
        var resource = _localizedResources[cultureName];
        var merged = Application.Current.Resources.MergedDictionaries;
        var index = _currentResource == null ? -1 : merged.IndexOf(_currentResource);
        if (index >= 0)
            merged[index] = resource;
        else
            merged.Add(resource);

        _currentResource = resource;
        LanguageCode = cultureName;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LocalizedChanged"));
    }

    /// <summary>
    /// Text of key in the current dictionary; the key itself when it is missing.
    /// </summary>
    public string GetLocalizedString(string key)
    {
        return _currentResource?[key] as string ?? key;
    }
}
