/*
 * Loads its XAML-defined content in the constructor and adds no logic of its own, so its
 * appearance and any bindings come entirely from the markup.
 */
using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ezCapture.Common;
using Fenravik.Core.Services;
using Fenravik.Core.Enums;
using WpfSize = System.Windows.Size;

namespace ezCapture.View
{
    /// <summary>
    /// CaptureCustomCircleWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CaptureCustomCircleWindow : Window
    {
        public CaptureCustomCircleWindow()
        {
            InitializeComponent();
        }
    }
}
