/*
 * Registers the XAML string dictionaries for four cultures with the shared language manager, keyed
 * by culture name.
 */
using Fenravik.Core.Wpf.Services;
using System;
using System.Windows;

namespace ezCapture.Service;

public static class LanguageManager
{
    /// <summary>
    /// 언어 리소스 초기화
    /// </summary>
    public static void InitLanguage()
    {
        // Each culture name is paired with a relative URI to its dictionary, so supporting another
        // language needs both a new XAML file and a new line here.
        CoreLanguageManager.Instance.AddLocalizedResource("ko-KR", new ResourceDictionary { Source = new Uri("/Resources/Languages/Localization.ko-KR.xaml", UriKind.Relative) });
        CoreLanguageManager.Instance.AddLocalizedResource("en-US", new ResourceDictionary { Source = new Uri("/Resources/Languages/Localization.en-US.xaml", UriKind.Relative) });
        CoreLanguageManager.Instance.AddLocalizedResource("ja-JP", new ResourceDictionary { Source = new Uri("/Resources/Languages/Localization.ja-JP.xaml", UriKind.Relative) });
        CoreLanguageManager.Instance.AddLocalizedResource("zh-TW", new ResourceDictionary { Source = new Uri("/Resources/Languages/Localization.zh-TW.xaml", UriKind.Relative) });
    }
}
