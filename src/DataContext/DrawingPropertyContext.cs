/*
 * Holds the current drawing style (mosaic strength, line color, corner radius, line thickness,
 * opacity and text formatting) as bindable properties. LineColor, CornerRadius and LineThickness
 * also report each change, with its old and new value, through PropertyDataChanged so a listener
 * can record it for undo and redo. Setting SkipUndoRedo to true suppresses those reports.
 */
using System;
using ezCapture.Common;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using ezCapture.Enums;

namespace ezCapture.DataContext
{
    public class DrawingPropertyContext : ObservableObject
    {
        private EnumMosaicStrength mosaicStrength;
        public EnumMosaicStrength MosaicStrength
        {
            get => mosaicStrength;
            set => SetProperty(ref mosaicStrength, value);
        }
        private SolidColorBrush lineColor;
        public SolidColorBrush LineColor
        {
            get => lineColor;
            // There is no equality check, so every set is reported, even one with an unchanged
            // colour. The listener receives the passed brush, but the field stores what
            // ConvertStringToSolidColorBrush returns for the colour's string form. value must not
            // be null, because its Color is read.
            set
            {
                if (SkipUndoRedo == false)
                {
                    OnPropertyDataChanged(nameof(LineColor), lineColor, value);
                }

                SetProperty(ref lineColor, UtilMng.Instance.ConvertStringToSolidColorBrush(value.Color.ToString()));
            }
        }

        private double cornerRadius = 0;
        public double CornerRadius
        {
            get => cornerRadius;
            set
            {
                // Clamped before the comparison: 150 becomes 100, so setting 150 when the radius
                // is already 100 returns early and reports nothing.
                value = Math.Max(0, Math.Min(100, value));

                if (cornerRadius == value) return;

                if (SkipUndoRedo == false)
                {
                    OnPropertyDataChanged(nameof(CornerRadius), cornerRadius, value);
                }

                SetProperty(ref cornerRadius, value);
            }
        }

        private double lineThickness;
        public double LineThickness
        {
            get => lineThickness;
            set
            {
                // Unlike CornerRadius, no range is enforced here; only an unchanged value is
                // skipped.
                if (lineThickness == value) return;

                if (SkipUndoRedo == false)
                {
                    OnPropertyDataChanged(nameof(LineThickness), lineThickness, value);
                }

                SetProperty(ref lineThickness, value);
            }
        }

        private float opacity;
        public float Opacity
        {
            get => opacity;
            set => SetProperty(ref opacity, value);
        }

        private double textFontSize;
        public double TextFontSize
        {
            get => textFontSize;
            set => SetProperty(ref textFontSize, value);
        }

        private SolidColorBrush textForeColor;
        public SolidColorBrush TextForeColor
        {
            get => textForeColor;
            set => SetProperty(ref textForeColor, value);
        }

        private bool isTextItalic;
        public bool IsTextItalic
        {
            get => isTextItalic;
            set => SetProperty(ref isTextItalic, value);
        }

        private bool isTextBold;
        public bool IsTextBold
        {
            get => isTextBold;
            set => SetProperty(ref isTextBold, value);
        }

        private bool isTextUnderLine;
        public bool IsTextUnderLine
        {
            get => isTextUnderLine;
            set => SetProperty(ref isTextUnderLine, value);
        }


        /// <summary>
        /// This is a field, not a property, so toggling it raises no notification; it stays in
        /// effect until it is set back to false.
        /// </summary>
        public bool SkipUndoRedo = false;      // DataContext 내용을 Undo/Redo 안하도록 하는 Flag

        public delegate void PropertyChangedDelegate(string name, object oldVal, object newVal);
        public event PropertyChangedDelegate? PropertyDataChanged;

        /// <summary>
        /// This is called before SetProperty, so a handler still reads the old value from the
        /// property.
        /// </summary>
        protected void OnPropertyDataChanged(string name, object oldVal, object newVal)
        {
            PropertyDataChanged?.Invoke(name, oldVal, newVal);
        }
    }
}
