namespace IXVEVO.BRCU.Model
{
    /// <summary>
    /// The RTF text that RTFReport loads and fills in. Loaded by WPF, its blocks are: 0 the title
    /// paragraph; 1 a table of 2 columns (label, value); 2 an empty paragraph; 3 a table of 3
    /// columns (label, gap, value); 4 an empty paragraph; 5 a table of 2 columns (label, value).
    /// TestLogPopup sizes the columns by these indexes. Each placeholder stands alone in its cell
    /// or paragraph with no formatting change inside it, so it is one Run.
    /// </summary>
    internal static class RTFReportTemplate
    {
        private const string Template =
            @"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0\fswiss Arial;}}" + "\r\n" +
            @"\pard\f0\fs32\b [HP_Battery_Program_Validation_Test_Log]\b0\fs20\par" + "\r\n" +
            @"\trowd\trgaph100\cellx3200\cellx8000" + "\r\n" +
            @"\pard\intbl\b [Date_Checked]\b0\cell [DATE_CHECKED]\cell\row" + "\r\n" +
            @"\trowd\trgaph100\cellx3200\cellx8000" + "\r\n" +
            @"\pard\intbl\b [Report_ID]\b0\cell [REPORT_ID]\cell\row" + "\r\n" +
            @"\pard\par" + "\r\n" +
            @"\trowd\trgaph100\cellx3200\cellx3600\cellx8000" + "\r\n" +
            @"\pard\intbl\b [Product_Name]\b0\cell\cell [PRODUCT_NAME]\cell\row" + "\r\n" +
            @"\trowd\trgaph100\cellx3200\cellx3600\cellx8000" + "\r\n" +
            @"\pard\intbl\b [Product_Serial_Number]\b0\cell\cell [PRODUCT_SERIAL_NUMBER]\cell\row" + "\r\n" +
            @"\trowd\trgaph100\cellx3200\cellx3600\cellx8000" + "\r\n" +
            @"\pard\intbl\b [Product_Number]\b0\cell\cell [PRODUCT_NUMBER]\cell\row" + "\r\n" +
            @"\trowd\trgaph100\cellx3200\cellx3600\cellx8000" + "\r\n" +
            @"\pard\intbl\b [Battery_Safety_Mode]\b0\cell\cell [BATTERY_SAFETY_MODE]\cell\row" + "\r\n" +
            @"\trowd\trgaph100\cellx3200\cellx3600\cellx8000" + "\r\n" +
            @"\pard\intbl\b [Batteries_Detected]\b0\cell\cell [BATTERIES_DETECTED]\cell\row" + "\r\n" +
            @"\pard\par" + "\r\n" +
            @"\trowd\trgaph100\cellx3200\cellx8000" + "\r\n" +
            @"\pard\intbl\b [Primary_Battery_CT_Number]\b0\cell [PRIMARY_BATTERY_CT_NUMBER]\cell\row" + "\r\n" +
            @"\trowd\trgaph100\cellx3200\cellx8000" + "\r\n" +
            @"\pard\intbl\b [Primary_Battery_Recall_Status]\b0\cell [PRIMARY_BATTERY_RECALL_STATUS]\cell\row" + "\r\n" +
            @"\trowd\trgaph100\cellx3200\cellx8000" + "\r\n" +
            @"\pard\intbl\b [Secondary_Battery_CT_Number]\b0\cell [SECONDARY_BATTERY_CT_NUMBER]\cell\row" + "\r\n" +
            @"\trowd\trgaph100\cellx3200\cellx8000" + "\r\n" +
            @"\pard\intbl\b [Secondary_Battery_Recall_Status]\b0\cell [SECONDARY_BATTERY_RECALL_STATUS]\cell\row" + "\r\n" +
            @"}";

        public static string GetTemplate()
        {
            return Template;
        }
    }
}
