using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml.Linq;

namespace IXVEVO.BRCU
{
    /// <summary>
    /// Calls the recall web service and the product image service (PIDS) whose addresses are in
    /// App.config. In GUI mode this runs on a pool thread, so it touches no control or window.
    /// </summary>
    public class WebServices
    {
        private App _app;

        public WebServices(App app)
        {
            _app = app;
        }

        /// <summary>
        /// Asks the recall service for the state of each detected battery and stores the answers in
        /// the batteries. An empty slot is reset to Unknown with no URL and no end date. Returns
        /// false, with the reason in WebxStatus, when any call fails.
        /// </summary>
        public bool GetBatteryStatus(ref SystemInfo sysInfo)
        {
            try
            {
                string noBattery = _app.TranslatedMessages.Dictionary["NoBatteryDetected"].ToString();

                foreach (Battery battery in sysInfo.Batteries)
                {
                    RecallStateEnum recallState = RecallStateEnum.Unknown;
                    string orderReplacementURL = "";
                    DateTime? programEndDate = null;

                    if (battery.CTNumber != noBattery)
                    {
                        string url = ConfigurationManager.AppSettings["BatteryStatusServiceUrl"]
                                     + "?ct=" + Uri.EscapeDataString(battery.CTNumber)
                                     + "&serial=" + Uri.EscapeDataString(sysInfo.SerialNumber)
                                     + "&product=" + Uri.EscapeDataString(sysInfo.ProductNumber);

                        // <BatteryStatus RecallState=".." OrderReplacementURL=".." ProgramEndDate="yyyy-MM-dd"/>
                        XElement answer;
                        using (MemoryStream body = new MemoryStream(Download(url)))
                        {
                            answer = XElement.Load(body);
                        }
                        recallState = (RecallStateEnum)Enum.Parse(typeof(RecallStateEnum), (string)answer.Attribute("RecallState"));
                        orderReplacementURL = (string)answer.Attribute("OrderReplacementURL") ?? "";
                        string endDate = (string)answer.Attribute("ProgramEndDate");
                        if (!String.IsNullOrEmpty(endDate))
                        {
                            programEndDate = DateTime.ParseExact(endDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        }
                    }

                    battery.RecallState = recallState;
                    battery.OrderReplacementURL = orderReplacementURL;
                    battery.ProgramEndDate = programEndDate;
                }

                sysInfo.DateTimeChecked = DateTime.Now;
                sysInfo.DateChecked = sysInfo.DateTimeChecked.ToString();
                sysInfo.WebxStatus = "";
                return true;
            }
            catch (Exception ex)
            {
                sysInfo.WebxStatus = ex.Message;
                _app.ErrorLogger.Log("GetBatteryStatus", ex);
                return false;
            }
        }

        /// <summary>
        /// Saves the product's image from the PIDS service to a file in the temp folder and returns
        /// its full path. Throws when the image cannot be had.
        /// </summary>
        public string GetProductImageFileFromPIDS(string productNumber)
        {
            string url = ConfigurationManager.AppSettings["ProductImageServiceUrl"] + "?product=" + Uri.EscapeDataString(productNumber);
            byte[] image = Download(url);

            string filename = Path.GetTempFileName();
            File.WriteAllBytes(filename, image);
            return filename;
        }

        /// <summary>
        /// GET with the server certificate check applied to this request only.
        /// </summary>
        private byte[] Download(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            using (new ServerCertificateValidationScope(request, _app.ErrorLogger))
            using (WebResponse response = request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (MemoryStream body = new MemoryStream())
            {
                responseStream.CopyTo(body);
                return body.ToArray();
            }
        }
    }
}
