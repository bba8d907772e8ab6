/*
 * Window that sets its title from the caller and hands the report HTML to its viewer for display.
 */
using System.Windows;
using TELNELIX.DrawingValidation;

namespace TELNELIX.UI
{
    /// <summary>
    /// Interaction logic for SummaryReportWindow.xaml
    /// </summary>
    public partial class SummaryReportWindow : Window
    {
        public SummaryReportWindow(string title, string reportHTML)
        {
            InitializeComponent();

            Title = title;
            viewer.HTML = reportHTML;
        }
    }
}
