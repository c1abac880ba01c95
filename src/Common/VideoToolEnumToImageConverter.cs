/*
 * Maps a recording-format or MP4-quality enum value to an image path string for WPF bindings.
 * Format images are fixed, while quality images get a language suffix derived from
 * Global.Instance.Culture. Any other input yields DependencyProperty.UnsetValue.
 */
using ezCapture.DataContext;
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;

namespace ezCapture.Common
{
    internal class VideoToolEnumToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumType = value.GetType();

            if (enumType == typeof(EnumRecordingFormat))
            {
                if (value is EnumRecordingFormat format)
                {
                    switch (format)
                    {
                        case EnumRecordingFormat.MP4:
                            return "/Resources/Images/menu-file-mp-4.png";
                        case EnumRecordingFormat.GIF:
                            return "/Resources/Images/menu-file-gif.png";
                    }
                }
            }
            else if (enumType == typeof(EnumMp4Quality))
            {
                var lang = GetLanguageSuffix();
                if (value is EnumMp4Quality quality)
                {
                    switch (quality)
                    {
                        case EnumMp4Quality.High:
                            return $"/Resources/Images/menu-hd-high-{lang}.png";
                        case EnumMp4Quality.Medium:
                            return $"/Resources/Images/menu-hd-medium-{lang}.png";
                        case EnumMp4Quality.Low:
                            return $"/Resources/Images/menu-hd-low-{lang}.png";
                    }
                }
            }

            // UnsetValue tells the binding that no value was produced, so a FallbackValue or the
            // property default applies; unlisted members and other types end here.
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Culture names must match exactly: ja-JP and zh-TW share "jptw", and any other name, such
        /// as en-GB, gets "en". For example, High under ja-JP gives
        /// /Resources/Images/menu-hd-high-jptw.png.
        /// </summary>
        private string GetLanguageSuffix()
        {
            return Global.Instance.Culture switch
            {
                "ko-KR" => "kr",
                "ja-JP" => "jptw",
                "zh-TW" => "jptw",
                "en-US" => "en",
                _ => "en",
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
