/*
 * A toggle button that holds two image slots as dependency properties, one for the default state
 * and one for the checked state, so a style or template can bind to them.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ezCapture.View.CustomControl
{
    public class ImageToggleButton : ToggleButton
    {
        /// <summary>
        /// Registered without metadata, so the value is null until it is set.
        /// </summary>
        public static readonly DependencyProperty DefaultImageProperty =
            DependencyProperty.Register("DefaultImage", typeof(ImageSource), typeof(ImageToggleButton));

        public static readonly DependencyProperty CheckedImageProperty =
            DependencyProperty.Register("CheckedImage", typeof(ImageSource), typeof(ImageToggleButton));

        /// <summary>
        /// Pointing the default style key at this type makes WPF look for a theme style keyed by
        /// ImageToggleButton instead of using ToggleButton's style.
        /// </summary>
        static ImageToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageToggleButton),
                new FrameworkPropertyMetadata(typeof(ImageToggleButton)));
        }

        public ImageSource DefaultImage
        {
            get { return (ImageSource)GetValue(DefaultImageProperty); }
            set { SetValue(DefaultImageProperty, value); }
        }

        public ImageSource CheckedImage
        {
            get { return (ImageSource)GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }
    }
}
