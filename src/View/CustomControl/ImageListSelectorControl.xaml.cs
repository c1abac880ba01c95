/*
 * Code-behind for a list of captured results that follows the shared capture store held by
 * CaptureService.Instance. When an item is added to the store, the list selects it. The menu,
 * button, mouse and key handlers each take the CaptureResultContext from the sender's DataContext
 * and pass it to CaptureService to copy, save, edit, remove or clear. Image search uploads the
 * capture first and then opens the returned address in a browser. Removals and clears change the
 * shared collection, not the list control.
 */
using ezCapture.Common;
using ezCapture.DataContext;
using ezCapture.Enums;
using ezCapture.Service;
using Fenravik.Core.Enums;
using Fenravik.Core.Helper;
using Fenravik.Core.Services;
using Fenravik.Core.Wpf.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace ezCapture.View.CustomControl
{
    /// <summary>
    /// ImageListSelectorControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ImageListSelectorControl : System.Windows.Controls.UserControl
    {
        public ImageListSelectorControl()
        {
            InitializeComponent();
            // The store is a shared singleton collection, so each instance of this control reacts
            // to every capture added to it.
            CaptureService.Instance.StoreCapture.CollectionChanged += StoreCapture_CollectionChanged;
        }

        #region Event

        private void StoreCapture_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Failures are swallowed so that a change to the store never throws back into the code
            // that changed the collection.
            try
            {
                // Only additions are handled, and only the first entry of NewItems is selected;
                // removals, resets and moves are ignored here.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    CaptureResultContext newImage = e.NewItems[0] as CaptureResultContext;

                    // Clearing the selection first makes the next assignment a real change, even
                    // when newImage was already selected.
                    lbCaptureResult.SelectedItem = null;
                    lbCaptureResult.SelectedItem = newImage;
                    scroll.ScrollToTop();
                }
            }
            catch
            { }
        }

        #endregion

        #region MenuItem Event

        private void MenuItemCopy_Click(object sender, RoutedEventArgs e)
        {
            CaptureResultContext img = ((sender as System.Windows.Controls.MenuItem).DataContext as CaptureResultContext);
            // The clipboard gets the result of ApplyBorderIfNeeded rather than the stored capture
            // directly.
            var copyImage = CaptureService.Instance.ApplyBorderIfNeeded(img);
            CaptureService.Instance.CopyClipboardImage(copyImage, true);
        }

        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            CaptureResultContext img = ((sender as System.Windows.Controls.MenuItem).DataContext as CaptureResultContext);
            CaptureService.Instance.StoreCapture.Remove(img);
        }

        private void MenuItemSave_Click(object sender, RoutedEventArgs e)
        {
            CaptureResultContext img = ((sender as System.Windows.Controls.MenuItem).DataContext as CaptureResultContext);
            var saveImage = CaptureService.Instance.ApplyBorderIfNeeded(img);
            // The name joins a fixed prefix with the capture time as
            // year_monthday_hourminutesecond, so two captures taken in the same second get the
            // same name.
            CaptureService.Instance.SaveImage(saveImage, "Capture_" + img.CaptureDtm.ToString("yyyy_MMdd_HHmmss"), true);
        }

        private void MenuItemEdit_Click(object sender, RoutedEventArgs e)
        {
            CaptureResultContext img = (sender as System.Windows.Controls.MenuItem).DataContext as CaptureResultContext;
            // Edit and Play both open the same capture view for the chosen item.
            CaptureService.Instance.OpenCaptureView(img);
        }

        private async void cmSearchGoogle_Click(object sender, RoutedEventArgs e)
        {
            CaptureResultContext img = (sender as System.Windows.Controls.MenuItem).DataContext as CaptureResultContext;
            await SearchGoogleImageAsync(img);
        }


        private async void btnGoogleSearch_Click(object sender, RoutedEventArgs e)
        {
            CaptureResultContext img = (sender as System.Windows.Controls.Button).DataContext as CaptureResultContext;
            await SearchGoogleImageAsync(img);
        }

        /// <summary>
        /// Uploads the capture under the name clientId_captureName.png, then opens a Google Lens
        /// search for the uploaded address. An empty address from the upload stops the flow here.
        /// Any exception is swallowed, so a failed search shows the user nothing.
        /// </summary>
        private async Task SearchGoogleImageAsync(CaptureResultContext img)
        {
            try
            {
                var clientId = (await ClientHelper.TryGetClientMetadataAsync()).ClientId; // 파일 업로드 메타데이터 생성

                var fileName = clientId + "_" + img.Name + ".png";

                var url = await FileUploadHelper.UploadCaptureAsync(img.CaptureSource, fileName, UploadFileSender.AppLogApi);
                if (string.IsNullOrEmpty(url)) return;

                string googleImageSearchUrl = $"https://lens.google.com/uploadbyurl?url={url}";

                UtilMng.Instance.OpenBrowser(googleImageSearchUrl);
            }
            catch (Exception)
            {}
        }

        private void MenuItemPlay_Click(object sender, RoutedEventArgs e)
        {
            CaptureResultContext img = ((sender as System.Windows.Controls.MenuItem).DataContext as CaptureResultContext);
            CaptureService.Instance.OpenCaptureView(img);
        }

        private void MenuItemOpenFileLocation_Click(object sender, RoutedEventArgs e)
        {
            var img = (sender as System.Windows.Controls.MenuItem).DataContext as CaptureResultContext;
            // A capture with no saved path does nothing; the null-conditional also covers a sender
            // whose DataContext is not a capture.
            if (string.IsNullOrEmpty(img?.SavedFilePath)) return;

            // Wait is checked before File.Exists, so a result still marked Wait gets this message
            // even if a file already exists at its path.
            if (img.CaptureResultType == EnumCaptureResultType.Wait)
            {
                // 병합 중.
                var msgWin = new CustomMessageBoxWindow(img.Name + " " + CoreLanguageManager.Instance.GetLocalizedString("Message_VideoFile_Merging"), CustomMessageBoxWindow.MessageBoxMode.Ok)
                {
                    Width = 600
                };
                msgWin.ShowDialog();
            }
            else if (File.Exists(img.SavedFilePath))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = "/select,\"" + img.SavedFilePath + "\"",  // 파일 경로를 전달하고 탐색기에서 선택된 상태로 열기
                    UseShellExecute = true  // 기본 프로세스를 사용하여 explorer.exe 실행
                });
            }
            else
            {
                // The expected path comes before the localized text so the user can see which file
                // was not found.
                var msgWin = new CustomMessageBoxWindow(img.SavedFilePath + " " + CoreLanguageManager.Instance.GetLocalizedString("Message_FileNotFound"), CustomMessageBoxWindow.MessageBoxMode.Ok)
                {
                    Width = 600
                };
                msgWin.ShowDialog();
            }
        }

        private void MenuItemClear_Click(object sender, RoutedEventArgs e)
        {
            CaptureService.Instance.StoreCapture.Clear();
        }

        #endregion
        #region ClickEvent
        private void CaptureImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double or later click opens the view; when the sender is not a Border, img
            // stays null and null is passed on.
            if (e.ClickCount >= 2)
            {
                CaptureResultContext img = null;
                var border = sender as System.Windows.Controls.Border;
                if (border != null)
                {
                    img = border.DataContext as CaptureResultContext;
                }
                CaptureService.Instance.OpenCaptureView(img);
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Space removes the selected capture from the shared store; with nothing selected, the
            // pattern match fails and nothing is removed.
            if (e.Key == System.Windows.Input.Key.Space)
            {
                if (lbCaptureResult.SelectedItem is CaptureResultContext resultContext)
                {
                    CaptureService.Instance.StoreCapture.Remove(resultContext);
                }
            }
        }
        #endregion

    }
}
