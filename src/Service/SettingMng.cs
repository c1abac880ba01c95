using ezCapture.JsonConverters;
using ezCapture.DataContext;
using ezCapture.Service;
using Fenravik.Core.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using Fenravik.Core.Wpf.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ezCapture.Service;

/// <summary>
/// 전역 프로그램 세팅을 관리하는 singleton클래스
/// </summary>
public class SettingMng : ObservableObject
{
    private static readonly Lazy<SettingMng> _instance = new(() => new SettingMng());

    public static SettingMng Instance => _instance.Value;

    private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
    {
        Converters = { new SettingModelJsonConverter() }
    };

    private SettingModel _setting = null!;



    public SettingModel Setting
    {
        get => _setting;
        private set
        {
            _setting = value;
            OnPropertyChanged(nameof(Setting));
        }
    }

    private SettingMng()
    {
        // Loads settings on first access to Instance, so the file is read once per process unless
        // Load is called again.
        Load();
    }

    /// <summary>
    /// Setting.json 파일로부터 갱신
    /// </summary>
    /// <returns></returns>
    public void Load()
    {
        Setting = GetSetting();

        // ListShowingMenu 마이그레이션: 기존 사용자의 JSON에 누락된 항목 보정
        if (MigrateAndNormalizeMenu())
        {
            Save();
        }
    }

    /// <summary>
    /// ListShowingMenu를 기본값/알려진 값 기준으로 정규화한다.
    /// 기본값과 불일치 시(버전 업그레이드 등) Setting에 덮어쓴다.
    /// 저장이 필요하면 true를 반환한다.
    /// </summary>
    private bool MigrateAndNormalizeMenu()
    {
        // Only IDs in the default list are kept; anything else is dropped.
        var defaults = SettingModel.DefaultListShowingMenu;
        var known = new HashSet<int>(defaults);
        var result = new List<int>();
        var seen = new HashSet<int>();

        // 1) 알려진 값만 보존 (중복/잘못된 값 제거)
        foreach (int menu in Setting.ListShowingMenu)
        {
            // seen.Add fails on a repeat, so duplicates keep only their first position.
            if (known.Contains(menu) && seen.Add(menu))
                result.Add(menu);
        }

        // 2) 기본 순서 기준 누락 항목 보정
        for (int i = 0; i < defaults.Length; i++)
        {
            int val = defaults[i];
            if (!seen.Contains(val))
                result.Insert(Math.Min(i, result.Count), val);
        }

        // Compares order too, so reordering alone counts as a change.
        bool changed = !result.SequenceEqual(Setting.ListShowingMenu);
        if (changed)
            Setting.ListShowingMenu = result;

        return changed;
    }

    /// <summary>
    /// 설정을 Json 파일로 저장
    /// </summary>
    public void Save()
    {
        JsonUtil.SaveData(LocalPaths.SettingPath, Setting);
    }

    /// <summary>
    /// 외부에서 로드된 SettingModel을 적용 (SettingsService 전용)
    /// </summary>
    public void ApplySetting(SettingModel setting)
    {
        Setting = setting ?? throw new ArgumentNullException(nameof(setting));
    }

    /// <summary>
    /// 파일로부터 설정 정보를 가져옴
    /// </summary>
    /// <returns></returns>
    public static SettingModel GetSetting()
    {
        // Uses the custom converter; Save writes without these options.
        return JsonUtil.GetData<SettingModel>(LocalPaths.SettingPath, _options);
    }
}
