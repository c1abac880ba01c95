namespace Fenravik.Core.Enums { public enum TriggerSourceEnum { Tray, Hotkey, Manual } }
