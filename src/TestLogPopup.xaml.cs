/*
 * Popup that displays a system report. SetReportData must run before the StackPanel's Loaded
 * event, because that handler inserts the report's RichTextBox and resizes columns in its tables.
 * Print and Save forward to the same report object, and Close only collapses the control.
 */
using IXVEVO.BRCU.Model;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IXVEVO.BRCU
{
    public partial class TestLogPopup : ContentControl
    {
        /// <summary>
        /// Read when the control is constructed, so Application.Current must be an App.
        /// </summary>
        private LocaleMessages loc = (Application.Current as App).TranslatedMessages;
        private RTFReport _rtfReport;

        public TestLogPopup()
        {
            InitializeComponent();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Uses _rtfReport without a check, so SetReportData must have been called first; the
            // same holds for Save.
            _rtfReport.Print();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            _rtfReport.Save(null);
        }

        private void BtnPrintText_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as TextBlock).Text = loc.Dictionary["Print"].ToString();
        }

        private void BtnSaveText_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as TextBlock).Text = loc.Dictionary["Save"].ToString();
        }

        private void BtnCloseDialog_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        public void SetReportData(SystemInfo systemInfo)
        {
            // Only the first call builds the report; later calls leave the existing report in
            // place.
            if (_rtfReport == null)
            {
                _rtfReport = new RTFReport(systemInfo);
            }
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            StackPanel sp = sender as StackPanel;

            // Gọi hàm tạo UI cho Rich TextBox và thêm vào StackPanel
            RichTextBox richText = _rtfReport.GetRichTextBoxReportUI;
            sp.Children.Add(richText);

            // Chỉnh lại Gridlength: cột chứa nội dung của bảng thành Auto
            Block[] blocks = richText.Document.Blocks.ToArray();
            // Expects blocks 1, 3 and 5 to be tables with at least two, three and one columns;
            // otherwise the cast or the index fails.
            TableColumn[] columns1 = (blocks[1] as Table).Columns.ToArray();
            // Auto width sizes these columns to their content.
            columns1[1].Width = new GridLength(0, GridUnitType.Auto);
            TableColumn[] columns2 = (blocks[3] as Table).Columns.ToArray();
            columns2[0].Width = new GridLength(0, GridUnitType.Auto);
            columns2[2].Width = new GridLength(0, GridUnitType.Auto);
            TableColumn[] columns3 = (blocks[5] as Table).Columns.ToArray();
            columns3[0].Width = new GridLength(0, GridUnitType.Auto);
        }
      

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            ScrollViewer scrollviewer = sender as ScrollViewer;
            // Scrolling right first and then to the top leaves the view at the top-right corner.
            scrollviewer.ScrollToRightEnd();
            scrollviewer.ScrollToTop();
            scrollviewer.UpdateLayout();
        }
    }
}
