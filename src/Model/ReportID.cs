using System;
using System.Text;

namespace IXVEVO.BRCU.Model
{
    /// <summary>
    /// The report ID that ties a printed or saved report to the check it came from.
    /// </summary>
    internal class ReportID
    {
        private SystemInfo _sysInfo;

        public ReportID(SystemInfo sysInfo)
        {
            _sysInfo = sysInfo;
        }

        /// <summary>
        /// Product serial number, product number, each battery's CT number and recall state and the
        /// time of the check (yyyyMMddHHmmss), joined with '|', as Base64 of the UTF-8 text.
        /// </summary>
        public string Encode()
        {
            string[] fields =
            {
                _sysInfo.SerialNumber,
                _sysInfo.ProductNumber,
                _sysInfo.PrimaryBattery.CTNumber,
                _sysInfo.PrimaryBattery.RecallState.ToString(),
                _sysInfo.SecondaryBattery.CTNumber,
                _sysInfo.SecondaryBattery.RecallState.ToString(),
                _sysInfo.DateTimeChecked.ToString("yyyyMMddHHmmss")
            };
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(String.Join("|", fields)));
        }
    }
}
