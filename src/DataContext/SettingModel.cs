/*
 * Holds the program's user settings as one observable object. Each [ObservableProperty] field gets
 * a generated public property in PascalCase from the CommunityToolkit source generator, and
 * setting it raises change notifications. The [property: ...] attributes are copied onto those
 * generated properties, so code that reflects over them, including System.Text.Json, sees the
 * resource keys, editor types and JSON hints. Fields without Core setting attributes carry no such
 * metadata. ListShowingMenu starts as a new mutable copy of the eight-entry immutable
 * DefaultListShowingMenu, so editing one instance's list leaves the shared default untouched.
 * ConfigVersion is a plain auto-property defaulting to 2 that raises no notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ezCapture.Enums;
using Fenravik.Core.Foundation.Descriptors;
using Fenravik.Core.Foundation.Enums;
using Fenravik.Core.Foundation.Models;
using Fenravik.Core.Wpf.JsonConverters;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Text.Json.Serialization;
using System.Windows.Media;

namespace ezCapture.DataContext
{
    public partial class SettingModel : ObservableObject
    {
        #region 기본값
        /// <summary>
        /// 기본 사이드메뉴 리스트-순서대로
        /// </summary>
        internal static readonly ImmutableArray<int> DefaultListShowingMenu =
            ImmutableArray.Create(
                (int)EnumUiMenuCaptureType.CustomSize,
                (int)EnumUiMenuCaptureType.ShapeCapture,
                (int)EnumUiMenuCaptureType.FullScreen,
                (int)EnumUiMenuCaptureType.Window,
                (int)EnumUiMenuCaptureType.UnitArea,
                (int)EnumUiMenuCaptureType.SizeSpecified,
                (int)EnumUiMenuCaptureType.Scroll,
                (int)EnumUiMenuCaptureType.Video
                );
        #endregion

        #region 일반 > 프로그램설정

        #region 표시언어
        /// <summary>
        /// JsonPropertyName fixes the stored JSON key as "SelectedLanguage" rather than the
        /// generated name "Language", so renaming the field changes the C# property but not the key
        /// read from existing setting files. It is the only member here with an explicit JSON name.
        /// </summary>
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_ProgramSetting")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_ProgramSetting_GeneralSetting")]
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_Lang", EditorType = CoreSettingEditorTypeEnum.Language)]
        [property: JsonPropertyName("SelectedLanguage")]
        [ObservableProperty]
        private EnumLanguage language;
        #endregion

        #region 공간캡쳐/버튼 순서변경
        /// <summary>
        /// 사이드 메뉴 순서
        /// </summary>
        [ObservableProperty]
        private List<int> listShowingMenu = new(DefaultListShowingMenu);
        #endregion

        #region 편집창 열어놓기
        /// <summary>
        /// The attributes, not the enclosing region, decide where this appears: they use the
        /// capture-setting page and group keys. The default is false.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_CaptureSetting_IsAutoOpenEditWindow")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_CaptureSetting_CaptureFeatureSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_CaptureSetting")]
        [ObservableProperty]
        private bool isViewerAutoOpen;
        #endregion

        #endregion

        #region 일반 > 캡쳐설정
        #region 저장형식
        /// <summary>
        /// This is the only entry of the capture feature group that sets GroupNameVisible = false;
        /// the other members sharing the group key leave it unset. The default format is PNG.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_CaptureSetting_SaveFileType")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_CaptureSetting_CaptureFeatureSetting", GroupNameVisible = false)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_CaptureSetting")]
        [ObservableProperty]
        private EnumCaptureSaveFormat captureSaveFormat = EnumCaptureSaveFormat.PNG;
        #endregion

        #region 기본 저장경로
        /// <summary>
        /// The default is built once per instance when the object is constructed. For example, if
        /// MyDocuments resolves to D:\Docs, the path becomes D:\Docs\ezCapture. SelectFolder = true
        /// is passed to the file-picker option attribute.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_CaptureSetting_DefaultSavePath", EditorType = CoreSettingEditorTypeEnum.FilePicker)]
        [property: CoreSettingOptionFilePickerAttribute(SelectFolder = true)]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_CaptureSetting_CaptureFeatureSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_CaptureSetting")]
        [ObservableProperty]
        private string downloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ezCapture");
        #endregion

        #region 자동저장
        /// <summary>
        /// Besides the setting name, this carries an extra outer-caption resource key. The default
        /// is true.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_CaptureSetting_IsAutoSave", SettingOutterCaptionResourceKey = "SettingWindow_CaptureSetting_IsAutoSave_OuterCaption")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_CaptureSetting_CaptureFeatureSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_CaptureSetting")]
        [ObservableProperty]
        private bool isAutoSave = true;
        #endregion

        #region 클립보드 복사
        /// <summary>
        /// The default is true, so a new settings object has clipboard copying switched on.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_CaptureSetting_IsAutoCopyClipboard")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_CaptureSetting_CaptureFeatureSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_CaptureSetting")]
        [ObservableProperty]
        private bool isClipboard = true;
        #endregion

        #region 캡쳐 후 메인창 보이기
        /// <summary>
        /// The default is true.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_CaptureSetting_ShowMainWindowAfterCapture")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_CaptureSetting_CaptureFeatureSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_CaptureSetting")]
        [ObservableProperty]
        private bool showMainWindowAfterCapture = true;
        #endregion

        #region 확장 컨트롤 표시
        /// <summary>
        /// The property name keeps the field's spelling, "Expantion", and that is the name bindings
        /// and reflection must use. The default is true.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_CaptureSetting_ShowCustomSizeExpantion")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_CaptureSetting_CaptureFeatureSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_CaptureSetting")]
        [ObservableProperty]
        private bool showCustomSizeExpantionControl = true;
        #endregion

        #region 캡쳐 가이드 표시
        /// <summary>
        /// The default is true.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_CaptureSetting_ShowCustomCaptureGuideText")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_CaptureSetting_CaptureFeatureSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_CaptureSetting")]
        [ObservableProperty]
        private bool showCustomCaptureGuideText = true;
        #endregion

        #endregion

        #region 일반 > 테두리 효과
        /// <summary>
        /// The default is false. The color, thickness and roundness entries below name this
        /// property through nameof(UseBoundary) with ShowIfValue = true, and nameof yields the
        /// generated property name, so renaming the field updates those references at compile time.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_BorderSetting_ApplyBorderEffect")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_BorderSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_BorderSetting")]
        [ObservableProperty]
        private bool useBoundary;

        /// <summary>
        /// Brushes.Gray is a shared frozen WPF brush, so its Color cannot be changed in place;
        /// assign a new SolidColorBrush instead. JSON reading and writing go through
        /// CoreSolidColorBrushJsonConverter rather than the default handling.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "Shape_Color", EditorType = CoreSettingEditorTypeEnum.Color, ShowIfPropertyName = nameof(UseBoundary), ShowIfValue = true)]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_BorderSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_BorderSetting")]
        [property: JsonConverter(typeof(CoreSolidColorBrushJsonConverter))]
        [ObservableProperty]
        private SolidColorBrush boundaryColor = Brushes.Gray;

        /// <summary>
        /// The default of 0 is the first entry of the picker's ItemsSource {0, 1, 3, 5, 8, 9, 10,
        /// 11}. The int field itself accepts any value, including ones outside that list.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "Shape_Thickness", EditorType = CoreSettingEditorTypeEnum.Thickness, ShowIfPropertyName = nameof(UseBoundary), ShowIfValue = true)]
        [property: CoreSettingOptionThicknessPickerAttribute(ItemsSource = new[] { 0, 1, 3, 5, 8, 9, 10, 11 })]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_BorderSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_BorderSetting")]
        [ObservableProperty]
        private int boundaryThickness;

        /// <summary>
        /// The slider option declares a range of 0 to 100 with a text box. Nothing in this class
        /// clamps the value, so a value loaded or set from code can fall outside that range. The
        /// default is 0.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_BorderRoundness", SettingOutterCaptionResourceKey = "SettingWindow_BorderSetting_Roundness_OuterCaption", EditorType = CoreSettingEditorTypeEnum.Slider, ShowIfPropertyName = nameof(UseBoundary), ShowIfValue = true)]
        [property: CoreSettingOptionSliderAttribute(Minimum = 0, Maximum = 100, ShowTextBox = true)]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_BorderSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_BorderSetting")]
        [ObservableProperty]
        private int boundaryCornerRadius;
        #endregion

        #region 일반 > 녹화 설정
        /// <summary>
        /// Uses the ComboBox editor type. The default is Frame30.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_Recording_FrameMp4", EditorType = CoreSettingEditorTypeEnum.ComboBox)]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_RecordingSetting", GroupNameVisible = false)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_RecordingSetting")]
        [ObservableProperty]
        private EnumMp4OutputFrame outputFrameMp4 = EnumMp4OutputFrame.Frame30;

        /// <summary>
        /// The flag pattern passed here, (true, false, false, false, false), differs from the
        /// (true, true, false, true, false) used by every capture hotkey below, and the key is F3.
        /// Each settings instance constructs its own hotkey object.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_Recording_HotkeyStartEnd")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_RecordingSetting")]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_RecordingSetting")]
        [ObservableProperty]
        private CoreHotkeyModel hotkeyRecordingStartEnd = new CoreHotkeyModel(true, false, false, false, false, System.Windows.Input.Key.F3);
        #endregion

        #region 일반 > 단축키 설정
        /// <summary>
        /// The row is drawn by the custom editor type CcSettingRowPrintScreen instead of a built-in
        /// editor. The default is false.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "SettingWindow_HotKeySetting_PrintKeySetting", EditorType = CoreSettingEditorTypeEnum.Custom, CustomEditorType = typeof(View.CustomControl.CcSettingRowPrintScreen))]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_HotKeySetting", GroupNameVisible = false)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_HotKeySetting", PageCaptionResourceKey = "SettingWindow_HotKeySetting_OuterCaption")]
        [ObservableProperty]
        private bool usePrintScreenHotKey;

        /// <summary>
        /// This field has no Core setting attributes, so code reading those attributes will not
        /// list it as its own row. The default is FullScreen.
        /// </summary>
        [ObservableProperty]
        private EnumCaptureType selectedUsePrintScreenHotKey = EnumCaptureType.FullScreen;


        /// <summary>
        /// This is the first of nine capture hotkeys that share the
        /// "SettingWindow_HotKeySetting_UseHotKey" group with ShowAllCheck = true and the same five
        /// flags; only the key differs (D, C, O, F, W, U, S, L, R). Here the setting key is
        /// "EnumCaptureType_Drag_Rect", although the field is named for custom size.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "EnumCaptureType_Drag_Rect")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_HotKeySetting_UseHotKey", ShowAllCheck = true)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_HotKeySetting")]
        [ObservableProperty]
        private CoreHotkeyModel hotkeyCaptureCustomSize = new CoreHotkeyModel(true, true, false, true, false, System.Windows.Input.Key.D);

        /// <summary>
        /// Uses the same flag pattern as the group, with key C.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "EnumCaptureType_Drag_Circle")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_HotKeySetting_UseHotKey", ShowAllCheck = true)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_HotKeySetting")]
        [ObservableProperty]
        private CoreHotkeyModel hotkeyCaptureCircle = new CoreHotkeyModel(true, true, false, true, false, System.Windows.Input.Key.C);

        /// <summary>
        /// Uses the same flag pattern as the group, with key O.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "EnumCaptureType_Drag_Round")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_HotKeySetting_UseHotKey", ShowAllCheck = true)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_HotKeySetting")]
        [ObservableProperty]
        private CoreHotkeyModel hotkeyCaptureRound = new CoreHotkeyModel(true, true, false, true, false, System.Windows.Input.Key.O);

        /// <summary>
        /// Uses the same flag pattern as the group, with key F.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "EnumCaptureType_FullScreen")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_HotKeySetting_UseHotKey", ShowAllCheck = true)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_HotKeySetting")]
        [ObservableProperty]
        private CoreHotkeyModel hotkeyCaptureFullScreen = new CoreHotkeyModel(true, true, false, true, false, System.Windows.Input.Key.F);

        /// <summary>
        /// Uses the same flag pattern as the group, with key W.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "EnumCaptureType_Window")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_HotKeySetting_UseHotKey", ShowAllCheck = true)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_HotKeySetting")]
        [ObservableProperty]
        private CoreHotkeyModel hotkeyCaptureWindow = new CoreHotkeyModel(true, true, false, true, false, System.Windows.Input.Key.W);

        /// <summary>
        /// Uses the same flag pattern as the group, with key U.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "EnumCaptureType_UnitArea")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_HotKeySetting_UseHotKey", ShowAllCheck = true)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_HotKeySetting")]
        [ObservableProperty]
        private CoreHotkeyModel hotkeyCaptureUnitArea = new CoreHotkeyModel(true, true, false, true, false, System.Windows.Input.Key.U);

        /// <summary>
        /// The setting key is "EnumCaptureType_SizeSpecified", while the property is
        /// HotkeyCaptureSpecifiedSize. The key is S.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "EnumCaptureType_SizeSpecified")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_HotKeySetting_UseHotKey", ShowAllCheck = true)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_HotKeySetting")]
        [ObservableProperty]
        private CoreHotkeyModel hotkeyCaptureSpecifiedSize = new CoreHotkeyModel(true, true, false, true, false, System.Windows.Input.Key.S);

        /// <summary>
        /// Uses the same flag pattern as the group, with key L.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "EnumCaptureType_Scroll")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_HotKeySetting_UseHotKey", ShowAllCheck = true)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_HotKeySetting")]
        [ObservableProperty]
        private CoreHotkeyModel hotkeyCaptureScroll = new CoreHotkeyModel(true, true, false, true, false, System.Windows.Input.Key.L);

        /// <summary>
        /// The key is R with the group's flag pattern; the separate recording start/end hotkey uses
        /// F3 with a different pattern.
        /// </summary>
        [property: CoreSettingAttribute(SettingNameResourceKey = "EnumCaptureType_Video")]
        [property: CoreSettingGroupAttribute(GroupNameResourceKey = "SettingWindow_HotKeySetting_UseHotKey", ShowAllCheck = true)]
        [property: CoreSettingPageAttribute(PageNameResourceKey = "SettingWindow_HotKeySetting")]
        [ObservableProperty]
        private CoreHotkeyModel hotkeyCaptureVideo = new CoreHotkeyModel(true, true, false, true, false, System.Windows.Input.Key.R);
        #endregion

        #region JPEG 품질
        /// <summary>
        /// The default is 100. Nothing here limits the range, and there are no setting attributes.
        /// </summary>
        [ObservableProperty]
        private int jpegQuality = 100;
        #endregion

        #region 캡쳐위치변수혜;
        /// <summary>
        /// The default is Drag_Circle.
        /// </summary>
        [ObservableProperty]
        private EnumCaptureType selectedShapeCaptureType = EnumCaptureType.Drag_Circle;
        #endregion

        #region 저장경로 물어보기
        /// <summary>
        /// The default is false.
        /// </summary>
        [ObservableProperty]
        private bool allowAskDownloadPath = false;
        #endregion

        #region 일반 > 녹화설정 관련
        /// <summary>
        /// The default is MP4.
        /// </summary>
        [ObservableProperty]
        private EnumRecordingFormat recordingFormat = EnumRecordingFormat.MP4;

        /// <summary>
        /// The default is Medium.
        /// </summary>
        [ObservableProperty]
        private EnumMp4Quality qualityMp4 = EnumMp4Quality.Medium;

        /// <summary>
        /// The default is false.
        /// </summary>
        [ObservableProperty]
        private bool showMouse;

        /// <summary>
        /// The default is false, set explicitly.
        /// </summary>
        [ObservableProperty]
        private bool isAudio = false;

        /// <summary>
        /// The default is false, set explicitly.
        /// </summary>
        [ObservableProperty]
        private bool isMic = false;

        /// <summary>
        /// The default is an empty string rather than null.
        /// </summary>
        [ObservableProperty]
        private string audioDeviceName = string.Empty;

        /// <summary>
        /// The default is an empty string rather than null.
        /// </summary>
        [ObservableProperty]
        private string micDeviceName = string.Empty;
        #endregion

        #region 사각형 캡쳐위치
        /// <summary>
        /// Defaults to int.MinValue rather than 0, unlike the capture viewer position fields. C#
        /// int arithmetic is unchecked by default, so subtracting from this value wraps around to a
        /// large positive number.
        /// </summary>
        [ObservableProperty]
        private int sizeSpecifiedCaptureTop = int.MinValue;

        /// <summary>
        /// Also defaults to int.MinValue; the same wrap-around applies to any arithmetic done
        /// before checking the value.
        /// </summary>
        [ObservableProperty]
        private int sizeSpecifiedCaptureLeft = int.MinValue;

        /// <summary>
        /// The default is 200.
        /// </summary>
        [ObservableProperty]
        private int sizeSpecifiedCaptureWidth = 200;

        /// <summary>
        /// The default is 200, which together with the width gives a 200×200 default area.
        /// </summary>
        [ObservableProperty]
        private int sizeSpecifiedCaptureHeight = 200;
        #endregion

        #region 동영상캡쳐 캡쳐범위
        /// <summary>
        /// Follows the same int.MinValue default as the size-specified capture position, with the
        /// same wrap-around caveat.
        /// </summary>
        [ObservableProperty]
        private int videoCaptureTop = int.MinValue;

        /// <summary>
        /// Defaults to int.MinValue.
        /// </summary>
        [ObservableProperty]
        private int videoCaptureLeft = int.MinValue;

        /// <summary>
        /// The default is 200.
        /// </summary>
        [ObservableProperty]
        private int videoCaptureWidth = 200;

        /// <summary>
        /// The default is 200.
        /// </summary>
        [ObservableProperty]
        private int videoCaptureHeight = 200;
        #endregion

        #region 캡쳐결과화면
        /// <summary>
        /// Position and size fields in this group default to 0.
        /// </summary>
        [ObservableProperty]
        private int captureViewerTop;

        /// <summary>
        /// The default is 0.
        /// </summary>
        [ObservableProperty]
        private int captureViewerLeft;

        /// <summary>
        /// The default is 0.
        /// </summary>
        [ObservableProperty]
        private int captureViewerWidth;

        /// <summary>
        /// The default is 0.
        /// </summary>
        [ObservableProperty]
        private int captureViewerHeight;

        /// <summary>
        /// The property name keeps the field's spelling, "Maximun". The default is false.
        /// </summary>
        [ObservableProperty]
        private bool isMaximunSizeCaptureViewer;
        #endregion

        #region 녹화 결과 화면
        /// <summary>
        /// The default is 0.
        /// </summary>
        [ObservableProperty]
        private int videoLeft;

        /// <summary>
        /// The default is 0.
        /// </summary>
        [ObservableProperty]
        private int videoTop;

        /// <summary>
        /// The default is 800.
        /// </summary>
        [ObservableProperty]
        private int videoWidth = 800;

        /// <summary>
        /// The default is 600.
        /// </summary>
        [ObservableProperty]
        private int videoHeight = 600;
        #endregion

        #region 녹화 크기
        /// <summary>
        /// This is separate from VideoWidth above even though both default to 800; changing one
        /// does not change the other.
        /// </summary>
        [ObservableProperty]
        private int videoWidthResolution = 800;

        /// <summary>
        /// This is separate from VideoHeight even though both default to 600.
        /// </summary>
        [ObservableProperty]
        private int videoHeightResolution = 600;
        #endregion

        #region 캡쳐 툴 설정
        /// <summary>
        /// CreateDefault runs once per new instance in the field initializer. As with
        /// ListShowingMenu and the hotkey models, change notification fires only when the reference
        /// is replaced, not when members inside the nested object change.
        /// </summary>
        [ObservableProperty]
        private ToolPreferencesDataContext toolPreferences = ToolPreferencesDataContext.CreateDefault();
        #endregion

        /// <summary>
        /// 설정 버전-하위 대환대응
        /// </summary>
        public int ConfigVersion { get; set; } = 2;
    }
}
