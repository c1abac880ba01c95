/*
 * Builds the display data for one capture-mode menu entry. The constructor maps a menu type to an
 * icon resource path, a localized label, and a tooltip made of a localized prefix followed by the
 * current hotkey from the shared settings singleton. Every property raises change notifications
 * through SetProperty, so bound views update. For the shape entry, the icon and tooltip follow the
 * shape currently selected in settings, and SetCaptureType re-reads that selection to refresh them
 * later.
 */
using ezCapture.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using Fenravik.Core.Wpf.Services;
using ezCapture.Service;
using ezCapture.Common;

namespace ezCapture.DataContext
{
    public class CaptureMenu : ObservableObject
    {
        /// <summary>
        /// Assigned only at the end of the constructor; SetCaptureType never changes it.
        /// </summary>
        private EnumUiMenuCaptureType type;
        public EnumUiMenuCaptureType Type { get => type; set => SetProperty(ref type, value); }

        private string iconPath;
        public string IconPath { get => iconPath; set => SetProperty(ref iconPath, value); }

        private string text;
        public string Text { get => text; set => SetProperty(ref text, value); }

        private string tooltipText;
        public string TooltipText { get => tooltipText; set => SetProperty(ref tooltipText, value); }

        /// <summary>
        /// The constructor sets this to false for every case, and nothing in this class sets it to
        /// true.
        /// </summary>
        private bool isNew;
        public bool IsNew { get => isNew; set => SetProperty(ref isNew, value); }

        /// <summary>
        /// Each listed menu type fills IconPath, Text and TooltipText from fixed resource paths,
        /// language keys and the matching hotkey in SettingMng.Instance.Setting, and sets IsNew to
        /// false. A value with no case leaves the three strings null and IsNew false. The tooltip
        /// is built once here, so a hotkey changed afterwards is not reflected until the properties
        /// are set again.
        /// </summary>
        public CaptureMenu(EnumUiMenuCaptureType type)
        {
            switch (type)
            {
                case EnumUiMenuCaptureType.FullScreen:
                    {
                        IconPath = "/Resources/Images/gnb-fullscreen.png";
                        Text = CoreLanguageManager.Instance.GetLocalizedString(
                            "EnumCaptureType_FullScreen");
                        // The hotkey's ToDisplayString text is appended directly to the localized
                        // prefix, with no separator added here.
                        TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                            "MainWindow_ToolTip_FullScreen")
                            + SettingMng.Instance.Setting.HotkeyCaptureFullScreen.ToDisplayString();
                        IsNew = false;
                        break;
                    }
                case EnumUiMenuCaptureType.Window:
                    {
                        IconPath = "/Resources/Images/gnb-window.png";
                        Text = CoreLanguageManager.Instance.GetLocalizedString(
                            "EnumCaptureType_Window");
                        TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                            "MainWindow_ToolTip_Window")
                            + SettingMng.Instance.Setting.HotkeyCaptureWindow.ToDisplayString();
                        IsNew = false;
                        break;
                    }
                case EnumUiMenuCaptureType.UnitArea:
                    {
                        IconPath = "/Resources/Images/gnb-unit.png";
                        Text = CoreLanguageManager.Instance.GetLocalizedString(
                            "EnumCaptureType_UnitArea");
                        TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                            "MainWindow_ToolTip_UnitArea")
                            + SettingMng.Instance.Setting.HotkeyCaptureUnitArea.ToDisplayString();
                        IsNew = false;
                        break;
                    }
                // The label for CustomSize comes from the Drag_Rect language key rather than from
                // a key named after the case.
                case EnumUiMenuCaptureType.CustomSize:
                    {
                        IconPath = "/Resources/Images/gnb-easy.png";
                        Text = CoreLanguageManager.Instance.GetLocalizedString(
                            "EnumCaptureType_Drag_Rect");
                        TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                            "MainWindow_ToolTip_CustomSize")
                            + SettingMng.Instance.Setting.HotkeyCaptureCustomSize.ToDisplayString();
                        IsNew = false;
                        break;
                    }
                case EnumUiMenuCaptureType.SizeSpecified:
                    {
                        IconPath = "/Resources/Images/gnb-sizeing.png";
                        Text = CoreLanguageManager.Instance.GetLocalizedString(
                            "EnumCaptureType_SizeSpecified");
                        TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                            "MainWindow_ToolTip_SizeSpecified")
                            + SettingMng.Instance.Setting.HotkeyCaptureSpecifiedSize.ToDisplayString();
                        IsNew = false;
                        break;
                    }
                case EnumUiMenuCaptureType.Scroll:
                    {
                        IconPath = "/Resources/Images/gnb-scroll.png";
                        Text = CoreLanguageManager.Instance.GetLocalizedString(
                            "EnumCaptureType_Scroll");
                        TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                            "MainWindow_ToolTip_Scroll")
                            + SettingMng.Instance.Setting.HotkeyCaptureScroll.ToDisplayString();
                        IsNew = false;
                        break;
                    }
                case EnumUiMenuCaptureType.Video:
                    {
                        IconPath = "/Resources/Images/gnb-video.png";
                        Text = CoreLanguageManager.Instance.GetLocalizedString(
                            "EnumCaptureType_Video");
                        TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                            "MainWindow_ToolTip_Video")
                            + SettingMng.Instance.Setting.HotkeyCaptureVideo.ToDisplayString();
                        IsNew = false;
                        break;
                    }
                // The circle and round entries use the same language keys, hotkeys and icons that
                // the ShapeCapture case chooses between below.
                case EnumUiMenuCaptureType.Drag_Circle:
                    {
                        IconPath = "/Resources/Images/ico-circle.png";
                        Text = CoreLanguageManager.Instance.GetLocalizedString(
                            "EnumCaptureType_Drag_Circle");
                        TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                            "MainWindow_ToolTip_DragCircle")
                            + Service.SettingMng.Instance.Setting.HotkeyCaptureCircle.ToDisplayString();
                        IsNew = false;
                        break;
                    }
                case EnumUiMenuCaptureType.Drag_Round:
                    {
                        IconPath = "/Resources/Images/ico-round.png";
                        Text = CoreLanguageManager.Instance.GetLocalizedString(
                            "EnumCaptureType_Drag_Round");
                        TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                            "MainWindow_ToolTip_DragRound")
                            + SettingMng.Instance.Setting.HotkeyCaptureRound.ToDisplayString();
                        IsNew = false;
                        break;
                    }
                // ShapeCapture is a single entry that stands for whichever shape is selected in
                // settings. Its label is fixed, while its icon and tooltip follow
                // SelectedShapeCaptureType. If that setting is neither Drag_Circle nor Drag_Round,
                // IconPath and TooltipText stay null.
                case EnumUiMenuCaptureType.ShapeCapture:
                    {
                        switch (Service.SettingMng.Instance.Setting.SelectedShapeCaptureType)
                        {
                            case EnumCaptureType.Drag_Circle:
                                {
                                    TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                                        "MainWindow_ToolTip_DragCircle")
                                        + Service.SettingMng.Instance.Setting.HotkeyCaptureCircle.ToDisplayString();
                                    IconPath = "/Resources/Images/ico-circle.png";
                                    break;
                                }
                            case EnumCaptureType.Drag_Round:
                                {
                                    TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                                        "MainWindow_ToolTip_DragRound")
                                        + Service.SettingMng.Instance.Setting.HotkeyCaptureRound.ToDisplayString();
                                    IconPath = "/Resources/Images/ico-round.png";
                                    break;
                                }
                        }
                        Text = CoreLanguageManager.Instance.GetLocalizedString("EnumCaptureType_Shape");
                        IsNew = false;
                        break;
                    }
            }
            // Type is stored after the switch, so it is assigned even for values the switch does
            // not handle.
            this.Type = type;
        }

        /// <summary>
        /// Refreshes the shape entry after the selected shape or its hotkey changes in settings.
        /// The check is on the argument, not on this instance's Type: any value other than
        /// ShapeCapture does nothing, and Type and Text are never changed here. Because the setters
        /// go through SetProperty, bound icon and tooltip views update. If the selected shape is
        /// neither circle nor round, the previous icon and tooltip are kept.
        /// </summary>
        public void SetCaptureType(EnumUiMenuCaptureType type)
        {
            if (type == EnumUiMenuCaptureType.ShapeCapture)
            {
                // This mirrors the ShapeCapture branch of the constructor, so both must be changed
                // together to keep the icon and tooltip consistent however the entry was last set.
                switch (Service.SettingMng.Instance.Setting.SelectedShapeCaptureType)
                {
                    case EnumCaptureType.Drag_Circle:
                        {
                            TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                                "MainWindow_ToolTip_DragCircle")
                                + Service.SettingMng.Instance.Setting.HotkeyCaptureCircle.ToDisplayString();
                            IconPath = "/Resources/Images/ico-circle.png";
                            break;
                        }
                    case EnumCaptureType.Drag_Round:
                        {
                            TooltipText = CoreLanguageManager.Instance.GetLocalizedString(
                                "MainWindow_ToolTip_DragRound")
                                + Service.SettingMng.Instance.Setting.HotkeyCaptureRound.ToDisplayString();
                            IconPath = "/Resources/Images/ico-round.png";
                            break;
                        }
                }
            }
        }
    }
}
