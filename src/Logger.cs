/*
 * Collects message and exception entries as XML elements in one static document shared by every
 * Logger instance, and writes that document to a file under the local application data folder when
 * an instance is finalized. The first instance creates the folder, deletes any earlier log file
 * and builds the root element; later instances attach to that root. Each Log call appends one
 * element, named after the given method name, beneath the root.
 */
using System;
using System.IO;
using System.Xml;

namespace IXVEVO.BRCU
{
    public class Logger
    {
        private static XmlDocument xmlLog = null;
        private XmlNode rootNode;

        private string filepath = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\IXVEVO\IXVEVO Battery Recall Utility";
        private string filename = @"\ErrorLogger.log";

        public Logger()
        {

            if (Logger.xmlLog == null)
            {
                //create log file folder if doesn't exist
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }

                //delete log before create new one.
                if (File.Exists(filepath + filename))
                {
                    File.Delete(filepath + filename);
                }

                //Create log file
                Logger.xmlLog = new XmlDocument();
                this.rootNode = Logger.xmlLog.CreateElement("HPNotebookBatteryValidationUtility-Errorlogger");
                Logger.xmlLog.AppendChild(this.rootNode);
            }
            // Instances created after the first reach this line without building anything, and
            // take the root element the first instance created.
            this.rootNode = Logger.xmlLog.DocumentElement;
        }

        /// <summary>
        /// Every finalized instance saves the whole shared document over the same file, so the last
        /// save holds all entries logged up to then.
        /// </summary>
        ~Logger()
        {
            if (Logger.xmlLog != null)
            {
                Logger.xmlLog.Save(filepath + filename);
            }
        }

        public void Log(string methodName, string message)
        {
            // The method name becomes an element name, so it must be a valid XML name or
            // CreateElement throws.
            XmlNode MethodNode = Logger.xmlLog.CreateElement(methodName);
            XmlNode LogMessage = Logger.xmlLog.CreateElement("LogMessage");
            LogMessage.InnerText = String.IsNullOrEmpty(message) ? "" : message;

            MethodNode.AppendChild(LogMessage);
            this.rootNode.AppendChild(MethodNode);
        }

        public void Log(string methodName, Exception exception)
        {
            XmlNode MethodNode = Logger.xmlLog.CreateElement(methodName);
            XmlNode ErrorMessage = Logger.xmlLog.CreateElement("ErrorMessage");
            XmlNode ErrorCode = Logger.xmlLog.CreateElement("Errorcode");
            XmlNode ErrorCodeStack = Logger.xmlLog.CreateElement("Stack");
            ErrorMessage.InnerText = (exception == null ? "unavailable" : exception.Message);
            // Formats HResult as hexadecimal with at least four digits, e.g. -2147024894 becomes
            // 0x80070002.
            ErrorCode.InnerText = (exception == null ? "unavailable" : "0x" + exception.HResult.ToString("X4"));
            ErrorCodeStack.InnerText = (exception == null ? "unavailable" : exception.StackTrace);

            MethodNode.AppendChild(ErrorMessage);
            MethodNode.AppendChild(ErrorCode);
            MethodNode.AppendChild(ErrorCodeStack);
            this.rootNode.AppendChild(MethodNode);
        }
    }
}
