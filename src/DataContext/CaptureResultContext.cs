/*
 * Holds one capture's result: its name and time, the captured bitmap, position and size, corner
 * radius, capture and result types, trigger source, and saved path. Only CaptureType,
 * CaptureResultType and SavedFilePath raise change notifications through SetProperty. The rest are
 * plain auto-properties, so bound views do not see later changes to them.
 */
using System;
using ezCapture.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using Fenravik.Core.Enums;
using System.Windows.Media.Imaging;

namespace ezCapture.DataContext
{
    public class CaptureResultContext : ObservableObject
    {
        public string Name { get; set; }
        public DateTime CaptureDtm { get; set; }
        public BitmapSource CaptureSource { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public double Radius { get; set; } //in pixels
        /// <summary>
        /// Null means no percentage is set. This class keeps it separate from Radius and does not
        /// derive one from the other.
        /// </summary>
        public int? RadiusPercentage { get; set; } //in percent
        private EnumCaptureType captureType;
        public EnumCaptureType CaptureType
        {
            get => captureType;
            set => SetProperty(ref captureType, value);
        }
        private EnumCaptureResultType captureResultType;
        public EnumCaptureResultType CaptureResultType {
            get
            {
                return captureResultType;
            }
            set
            {
                SetProperty(ref captureResultType, value);
            }
        }
        public TriggerSourceEnum TriggerSource { get; set; }
        private string savedFilePath;
        public string SavedFilePath {
            get
            {
                return savedFilePath;
            }
            set
            {
                SetProperty(ref savedFilePath, value);
            }
        }

    }
}
