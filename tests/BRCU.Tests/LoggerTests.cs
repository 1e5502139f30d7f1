/*
 * Checks that plain messages and exceptions reach the log file under local application data once
 * the loggers that took them are garbage collected and finalized. Entries from two separate Logger
 * instances must end up in the same file, under elements named by their first argument.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace IXVEVO.BRCU.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LogIsSavedWithMessagesAndErrorsFromEachLoggerWhenTheyAreCollected()
        {
            string logFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                             + @"\IXVEVO\IXVEVO Battery Recall Utility" + @"\ErrorLogger.log";

            // The loggers are made only on this thread, so after Join no local of the test method
            // still refers to them and the collection below can reclaim them.
            Thread worker = new Thread(() =>
            {
                Logger logger = new Logger();
                logger.Log("ReadSystemInfo", "device library not found");
                try
                {
                    throw new FileNotFoundException("casl.xml is missing");
                }
                catch (Exception ex)
                {
                    logger.Log("LoadCaslAssembly", ex);
                }
                new Logger().Log("ToXMLFile", "written by a second logger");
            });
            worker.Start();
            worker.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            XElement log = XDocument.Parse(File.ReadAllText(logFile)).Root;
            Assert.Equal("device library not found", log.Element("ReadSystemInfo").Element("LogMessage").Value);
            XElement error = log.Element("LoadCaslAssembly");
            Assert.Equal("casl.xml is missing", error.Element("ErrorMessage").Value);
            Assert.Equal("0x80070002", error.Element("Errorcode").Value);
            Assert.Contains("LoggerTests", error.Element("Stack").Value);
            Assert.Equal("written by a second logger", log.Element("ToXMLFile").Element("LogMessage").Value);
        }
    }
}
