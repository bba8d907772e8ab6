/*
 * Shows an HTML report in a browser control and turns off the browser's context menu. When the
 * control loads, it removes the maximize box from its host window. The save-detailed-report button
 * is hidden if no callback has been set by then. Setting HTML navigates the browser at once when
 * the browser control exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using TELNELIX.DrawingValidation;
using TELNELIX.Utils;

namespace TELNELIX.UI
{
    /// <summary>
    /// Interaction logic for HTMLReportViewer.xaml
    /// </summary>
    public partial class HTMLReportViewer
    {
        /// <summary>
        /// Style index and maximize-box bit used with GetWindowLong and SetWindowLong.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        WebBrowserHostUIHandler _wbHandler;

        public string HTML { 
            get => _hTML;
            set
            {
                _hTML = value;
                // Navigates on every assignment, so a new report replaces the old one.
                if (browser != null) browser.NavigateToString(_hTML);
            }
        }
        private string _hTML;

        public Action SaveDetailedReportAction { get; set; }

        public HTMLReportViewer()
        {
            InitializeComponent();
            if (browser != null)
            {
                _wbHandler = new WebBrowserHostUIHandler(browser);
                _wbHandler.IsWebBrowserContextMenuEnabled = false;
            }


            if (HTML != null) browser.NavigateToString(HTML);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this)).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);
            // Clears only the maximize bit. For example, a style of 0x16CF0000 becomes 0x16CE0000.
            SetWindowLong(hwnd, GWL_STYLE, (int)(value & ~WS_MAXIMIZEBOX));

            // The callback must be assigned before Loaded, as DrawingValidator does, or the button
            // stays collapsed.
            if (SaveDetailedReportAction == null) btnSaveDetailedReport.Visibility = Visibility.Collapsed;
        }

        private void BtnSaveDetailedReport_Click(object sender, RoutedEventArgs e)
        {
            SaveDetailedReportAction();
        }
    }
}
