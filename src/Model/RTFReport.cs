/*
 * Builds a localized report from an RTF template, fills its placeholder fields with translated
 * labels and system data, and exposes the result as two read-only RichTextBox controls. The
 * constructor fills a placeholder-to-text map from the app's translated messages and the given
 * SystemInfo, then calls _generateReport. That method loads the same template into both boxes and
 * swaps each whole-run placeholder for its mapped text. Save and Print both work from the first
 * box, while the second box serves only for display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;

namespace IXVEVO.BRCU.Model
{
    /// <summary>
    /// This class is for generating a report in Rich Text Format in a WPF RichTextBox control.
    /// </summary>
    internal class RTFReport
    {
        /// <summary>
        /// Keys are the bracketed placeholder strings as they appear in the template; values are
        /// their replacement text. Mixed-case keys hold labels and upper-case keys hold values, and
        /// because keys are case-sensitive "[Date_Checked]" and "[DATE_CHECKED]" are separate
        /// entries.
        /// </summary>
        private Dictionary<string, string> _reportProperties;

        /// <summary>
        /// A property that provides the RTF report in a WPF RichTextBox control format.
        /// This copy is used for saving and printing.
        /// </summary>
        public RichTextBox GetRichTextBoxReport { get; private set; }

        /// <summary>
        /// A second copy of the report in a WPF RichTextBox control, for display in the UI.
        /// </summary>
        public RichTextBox GetRichTextBoxReportUI { get; private set; }


        /// <summary>
        /// The sysInfo class provides the criteria for replacing the report common fields
        /// with the appropriate content for this class.
        /// </summary>
        public RTFReport(SystemInfo sysInfo)
        {
            _reportProperties = new Dictionary<string, string>();

            DateTime now = DateTime.Now;

            // Label entries come from the application's translated messages, so the report's
            // captions follow the loaded locale.
            LocaleMessages msgFile = ((App)Application.Current).TranslatedMessages;
            _reportProperties.Add("[HP_Battery_Program_Validation_Test_Log]", msgFile.Dictionary["HP_Battery_Program_Validation_Test_Log"].ToString());
            _reportProperties.Add("[Date_Checked]", msgFile.Dictionary["Date_Checked"].ToString());
            _reportProperties.Add("[Product_Name]", msgFile.Dictionary["Product_Name"].ToString());
            _reportProperties.Add("[Product_Serial_Number]", msgFile.Dictionary["Product_Serial_Number"].ToString());
            _reportProperties.Add("[Product_Number]", msgFile.Dictionary["Product_Number"].ToString());
            _reportProperties.Add("[Battery_Safety_Mode]", msgFile.Dictionary["Battery_Safety_Mode"].ToString());
            _reportProperties.Add("[Batteries_Detected]", msgFile.Dictionary["Batteries_Detected"].ToString());
            _reportProperties.Add("[Primary_Battery_CT_Number]", msgFile.Dictionary["Primary_Battery_CT_Number"].ToString());
            _reportProperties.Add("[Primary_Battery_Recall_Status]", msgFile.Dictionary["Primary_Battery_Recall_Status"].ToString());
            _reportProperties.Add("[Secondary_Battery_CT_Number]", msgFile.Dictionary["Secondary_Battery_CT_Number"].ToString());
            _reportProperties.Add("[Secondary_Battery_Recall_Status]", msgFile.Dictionary["Secondary_Battery_Recall_Status"].ToString());
            _reportProperties.Add("[Report_ID]", msgFile.Dictionary["Report_ID"].ToString());
            // The date uses the current culture's short format and is taken when the object is
            // built, not when it is saved or printed.
            _reportProperties.Add("[DATE_CHECKED]", now.ToShortDateString());
            _reportProperties.Add("[PRODUCT_NAME]", sysInfo.ProductName);
            _reportProperties.Add("[PRODUCT_SERIAL_NUMBER]", sysInfo.SerialNumber);
            _reportProperties.Add("[PRODUCT_NUMBER]", sysInfo.ProductNumber);
            _reportProperties.Add("[BATTERY_SAFETY_MODE]", sysInfo.BatterySafetyMode);
            // Dictionary.Add throws on a duplicate key, so any new placeholder needs a distinct
            // key.
            _reportProperties.Add("[BATTERIES_DETECTED]", sysInfo.NumDetectedBatteries.ToString());
            _reportProperties.Add("[PRIMARY_BATTERY_CT_NUMBER]", sysInfo.PrimaryBattery.CTNumber);
            _reportProperties.Add("[PRIMARY_BATTERY_RECALL_STATUS]", sysInfo.GetRecallStatusDescription(sysInfo.PrimaryBattery.RecallState));
            _reportProperties.Add("[SECONDARY_BATTERY_CT_NUMBER]", sysInfo.SecondaryBattery.CTNumber);
            _reportProperties.Add("[SECONDARY_BATTERY_RECALL_STATUS]", sysInfo.GetRecallStatusDescription(sysInfo.SecondaryBattery.RecallState));

            // The ID is derived from the same SystemInfo and stored as its encoded string.
            ReportID id = new ReportID(sysInfo);

            string reportID = id.Encode();

            _reportProperties.Add("[REPORT_ID]", reportID);

           
            // Generation must come after the map is complete, because ReplaceText reads it.
            _generateReport();
        }

        /// <summary>
        /// Saves the file to an RTF document with optional output path parameter.
        /// </summary>
        public void Save(string outputPath = null)
        {
            RichTextBox reportToSave = GetRichTextBoxReport;

            reportToSave.Margin = new Thickness(10);
            // The localized title doubles as the base of the file name.
            string outputFileName = _reportProperties["[HP_Battery_Program_Validation_Test_Log]"];
            string fullyQualifiedOutputFile = null;

            if (!string.IsNullOrEmpty(outputPath))
            {
                // For example, with outputPath "C:\out" at 14:05:09.37 the file becomes
                // C:\out\<title>_14050937.rtf, since "ff" adds hundredths of a second.
                fullyQualifiedOutputFile = outputPath + "\\" + outputFileName + "_" + DateTime.Now.ToString("HHmmssff") + ".rtf";
            }
            else
            {
                // With no path the user is asked, starting in the Documents folder with the title
                // as the suggested name.
                SaveFileDialog dlg = new SaveFileDialog()
                {
                    DefaultExt = "*.rtf",
                    Filter = "RTF Files (*.rtf)|*.rtf",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    FileName = outputFileName
                };
                bool? result = dlg.ShowDialog(Application.Current.MainWindow);

                // Cancel yields false, which leaves the path null, so nothing is written.
                if (result is bool && result == true)
                {
                    fullyQualifiedOutputFile = dlg.FileName;
                }
            }

            if (!string.IsNullOrEmpty(fullyQualifiedOutputFile))
            {
                // FileMode.Create overwrites any existing file of that name.
                FileStream outputStream = new FileStream(fullyQualifiedOutputFile, FileMode.Create, FileAccess.Write);

                // Selecting everything makes the Selection span the whole document, so Save writes
                // the full report as RTF.
                reportToSave.SelectAll();
                reportToSave.Selection.Save(outputStream, DataFormats.Rtf, true);

                outputStream.Close();
            }
        }

        /// <summary>
        /// Shows the print dialog.
        /// </summary>
        public void Print()
        {
            GetRichTextBoxReport.Margin = new Thickness(10);
            var dialog = new System.Windows.Controls.PrintDialog();
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                // The control is printed as a visual, and the title is used as the print job
                // description.
                dialog.PrintVisual(GetRichTextBoxReport, _reportProperties["[HP_Battery_Program_Validation_Test_Log]"]);
            }
        }


        #region Private methods

        private void _generateReport()
        {
            string rtfReport = RTFReportTemplate.GetTemplate();
            GetRichTextBoxReport = new RichTextBox();
            GetRichTextBoxReportUI = new RichTextBox();

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(rtfReport)))
            {
                // The stream is rewound before each load because the first load reads it to the
                // end; without the second reset the UI box would load nothing.
                stream.Position = 0;
                // Selecting all before Load makes the loaded RTF replace the box's entire content.
                GetRichTextBoxReport.SelectAll();
                GetRichTextBoxReport.Selection.Load(stream, DataFormats.Rtf);
                stream.Position = 0;
                GetRichTextBoxReportUI.SelectAll();
                GetRichTextBoxReportUI.Selection.Load(stream, DataFormats.Rtf);
            }

            // Each box owns its own FlowDocument, so the replacement has to run once per box.
            ReplaceText(GetRichTextBoxReport.Document);
            ReplaceText(GetRichTextBoxReportUI.Document);

            GetRichTextBoxReport.BorderThickness = new Thickness(0);
            // Read-only keeps users from editing the text that is shown, saved or printed.
            GetRichTextBoxReport.IsReadOnly = true;
            GetRichTextBoxReportUI.BorderThickness = new Thickness(0);
            GetRichTextBoxReportUI.IsReadOnly = true;
        }


        private void ReplaceText(FlowDocument document)
        {
            // The runs are collected with ToList before any edits, because setting Run.Text
            // changes the content that the lazy pointer walk is traversing. A run is replaced only
            // when its entire text equals a key, for example "[PRODUCT_NAME]" becomes
            // sysInfo.ProductName. A placeholder split across runs, or one sharing a run with
            // other text, stays unchanged.
            foreach (Run run in GetRunsAndParagraphs(document).ToList())
                if (_reportProperties.ContainsKey(run.Text))
                {
                    run.Text = _reportProperties[run.Text];
                }
        }


        private IEnumerable<Run> GetRunsAndParagraphs(FlowDocument doc)
        {
            // The loop visits every context position from start to end inclusive, and it stops
            // when GetNextContextPosition returns null past the end.
            for (var position = doc.ContentStart;
                position != null && position.CompareTo(doc.ContentEnd) <= 0;
                position = position.GetNextContextPosition(LogicalDirection.Forward))
            {
                // A pointer just before a closing tag has that element as its Parent, so each Run
                // is yielded exactly once, at its end. Other elements are skipped.
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
                {
                    Run run = position.Parent as Run;
                    if (run != null)
                    {
                        yield return run;
                    }
                }
            }
        }

        #endregion
    }
}
