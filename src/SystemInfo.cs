/*
 * Gathers one notebook's identity and battery data and writes it out as an XML report. In live
 * mode, ReadSystemInfo loads the CASL interop assembly by reflection, then fills the private
 * fields with battery labels and serials, product name, SKU and serial, and a WMI BIOS battery
 * safety-mode value. When a registry test-mode switch is on, that hardware path is skipped: unit
 * records are read from a local XML file into a TestData list, and SetTestData copies one unit's
 * values into the same fields. Fallback texts such as "not detected" come from the localized
 * LocaleMessages dictionary. Most methods catch and log failures through the App's error logger
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using IXVEVO.BRCU.Utils;
using System.Management;

namespace IXVEVO.BRCU
{
    /// <summary>
    /// Class contains System Information data
    /// </summary>
    public class SystemInfo
    {
        #region members
        /// <summary>
        /// Product name, serial and SKU are set only by GetSystemInformation through out
        /// parameters, or by SetTestData; they stay null until then, and ToXMLFile substitutes the
        /// NotDetected text for null.
        /// </summary>
        private string _productName;
        private string _serialNumber;
        private string _productNumber;
        /// <summary>
        /// Counter that GetBatteryDataFromCASLXml increments once per battery whose label is not
        /// the NoBatteryDetected text; it is never reset here, so each hardware read adds to the
        /// current value.
        /// </summary>
        private int _numDetectedBatteries;
        private string _productImageFile;
        private string _dateChecked;
        private DateTime _datetimeChecked;
        /// <summary>
        /// While empty, ToXMLFile writes the full SystemInfo block; once it holds text, ToXMLFile
        /// writes only a WebServiceStatus element with that text.
        /// </summary>
        private string _webxStatus;
        /// <summary>
        /// Assigned only in GetTestData, so every member that reads it needs a successful test-mode
        /// load first.
        /// </summary>
        private TestData _testData;

        /// <summary>
        /// Slot 0 is the primary battery and slot 1 the secondary; both are created in the
        /// constructor, and the battery index passed to GetBatteryDataFromCASLXml must be 0 or 1.
        /// </summary>
        private Battery[] _battery = new Battery[2];
        private string _batterySafetyMode;

        /// <summary>
        /// Filled in the constructor with localized text for the four recall states; ToXMLFile
        /// indexes it directly, while GetRecallStatusDescription checks for the key first.
        /// </summary>
        Dictionary<RecallStateEnum, string> RecallStateDescription;
        
        #endregion

        #region properties

        /// <summary>
        /// Returns Product Name of the system
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
        }

        /// <summary>
        /// Returns Product Serial Number
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
        }

        /// <summary>
        /// Returns Product Number
        /// </summary>
        public string ProductNumber
        {
            get { return _productNumber; }
        }

        /// <summary>
        /// Returns the number of Valid Detected Batteries
        /// </summary>
        public int NumDetectedBatteries
        {
            get { return _numDetectedBatteries; }
            set { _numDetectedBatteries = value; }
        }

        /// <summary>
        /// Returns date when system information was checked
        /// </summary>
        public string DateChecked
        {
            get { return _dateChecked; }
            set { _dateChecked = value; }
        }

        /// <summary>
        /// Returns datetime when system information was checked
        /// </summary>
        public DateTime DateTimeChecked
        {
            get { return _datetimeChecked; }
            set { _datetimeChecked = value; }
        }

        /// <summary>
        /// Returns the product image file for the unit
        /// </summary>
        public string ProductImageFile
        {
            get { return _productImageFile; }
            set { _productImageFile = value; }
        }

        /// <summary>
        /// Supplies the localized dictionary, ErrorLogger, OutputPath and Shutdown used across this
        /// class.
        /// </summary>
        private App currentApp = null;

        /// <summary>
        /// Returns the primary battery
        /// </summary>
        public Battery PrimaryBattery
        {
            get { return _battery[0]; }
        }

        /// <summary>
        /// Returns the secondary battery
        /// </summary>
        public Battery SecondaryBattery
        {
            get { return _battery[1]; }
        }

        /// <summary>
        /// Returns all batteries
        /// </summary>
        public Battery[] Batteries
        {
            // Returns the internal array itself, so callers that replace an element change what
            // PrimaryBattery and SecondaryBattery return.
            get { return _battery; }
        }

        /// <summary>
        /// Returns the Webx status info
        /// </summary>
        public string WebxStatus
        {
            get { return _webxStatus; }
            set { _webxStatus = value; }
        }

        /// <summary>
        /// Returns the status of the Test Mode variable
        /// </summary>
        public bool TestModeActive
        {
            get; set;
        }

        /// <summary>
        /// Returns the status of the Test Data File Existence
        /// </summary>
        public bool TestDataExists
        {
            get; set;
        }

        /// <summary>
        /// Returns the unit test data array
        /// </summary>
        public List<UnitData> TestDataList
        {
            // Returns the live list held by TestData, so changes made through it are visible to
            // ClearTestData and AddUnitTestData.
            get { return _testData.UnitTestData; }
        }

        /// <summary>
        /// Returns the output filename from test data
        /// </summary>
        public string OutputFilename
        {
            get { return _testData.ResultFilename; }
        }

        /// <summary>
        /// Gets the Battery Safety Mode
        /// </summary>
        public string BatterySafetyMode
        {
            get { return _batterySafetyMode; }
        }

        #endregion

        #region private properties
        /// <summary>
        /// Localized string source taken from the App; every fallback and status text in this class
        /// is looked up here by key.
        /// </summary>
        private LocaleMessages loc;

        /// <summary>
        /// Returns the assembly instance of CASL library
        /// </summary>
        private Assembly CaslAssemblyInstance = null;
        #endregion

        #region public methods
        /// <summary>
        /// Constructor
        /// </summary>
        public SystemInfo(App _currentApp)
        {
            // If any lookup or construction below throws, the catch logs it and the remaining
            // steps are skipped, so later map entries, the batteries and the date fields keep
            // their defaults.
            try
            {
                currentApp = _currentApp;
                loc = currentApp.TranslatedMessages;

                RecallStateDescription = new Dictionary<RecallStateEnum, string>();
                RecallStateDescription[RecallStateEnum.Recall] = loc.Dictionary["RecallNeeded"].ToString();
                RecallStateDescription[RecallStateEnum.NoRecall] = loc.Dictionary["NoRecallNeeded"].ToString();
                RecallStateDescription[RecallStateEnum.Recalled] = loc.Dictionary["AlreadyRecalled"].ToString();
                RecallStateDescription[RecallStateEnum.Unknown] = loc.Dictionary["Unknown"].ToString();

                loc.Dictionary["NoBatteryDetected"].ToString();

                // Both Battery objects must exist before SetTestData or the CASL readers run,
                // because those methods write CTNumber and SerialNumber into these slots.
                _battery[0] = new Battery(loc);
                _battery[1] = new Battery(loc);

                _webxStatus = "";

                // The check time is taken once at construction; _dateChecked is its string form in
                // the current culture, and GetTestData copies it into every unit.
                _datetimeChecked = DateTime.Now;
                _dateChecked = _datetimeChecked.ToString();
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("SystemInfo", ex);
            }
        }

        /// <summary>
        /// Clears Test Data List in Collection
        /// </summary>
        public void ClearTestData() 
        {
            // Relies on GetTestData having created _testData; with no prior test-mode load the
            // field is null.
            _testData.ClearUnitTestData();
        }

        /// <summary>
        /// Adds an instance of test data to collection
        /// </summary>
        public void AddUnitTestData(UnitData unitData)
        {
            _testData.AddUnitTestData(unitData);
        }

        /// <summary>
        /// Short overload used for test units: it stores identity fields and CT labels, then still
        /// runs the live WMI safety-mode query through GetBatterySafetyMode.
        /// </summary>
        internal void SetTestData(int numDetectedBatteries, string productName,
                                      string productNumber, string serialNumber,
                                      string primaryCTLabel, string secondaryCTLabel)
        {
            _numDetectedBatteries = numDetectedBatteries;
            _productName = productName;
            _serialNumber = serialNumber;
            _productNumber = productNumber;

            // Writes into the Battery objects made in the constructor, so it depends on that
            // constructor having completed.
            _battery[0].CTNumber = primaryCTLabel;
            _battery[1].CTNumber = secondaryCTLabel;

            GetBatterySafetyMode();
        }

        /// <summary>
        /// Sets the local variables with the parsed xml data
        /// </summary>
        internal void SetTestData(int numDetectedBatteries, string productName,
                                      string productNumber, string serialNumber,
                                      string primaryCTLabel, string secondaryCTLabel,
                                      string dateChecked,
                                      string primaryBatterySerialNumber, DateTime? primaryProgramEndDate, RecallStateEnum primaryRecallStatus, string primaryURL,
                                      string secondaryBatterySerialNumber, DateTime? secondaryProgramEndDate, RecallStateEnum secondaryRecallStatus, string secondaryURL)
        {
            // The long overload reuses the short one first, so the safety-mode query runs before
            // the date and battery details below are applied.
            SetTestData(numDetectedBatteries, productName,
                                   productNumber, serialNumber,
                                   primaryCTLabel, secondaryCTLabel);
            // DateTime.Parse uses the current culture and has no catch here, so an unparseable
            // dateChecked throws to the caller after the fields above are already set.
            _datetimeChecked = DateTime.Parse(dateChecked);
            _dateChecked = dateChecked;

            _battery[0].SerialNumber = primaryBatterySerialNumber;
            _battery[0].ProgramEndDate = primaryProgramEndDate;
            _battery[0].RecallState = primaryRecallStatus;
            _battery[0].OrderReplacementURL = primaryURL;

            _battery[1].SerialNumber = secondaryBatterySerialNumber;
            _battery[1].ProgramEndDate = secondaryProgramEndDate;
            _battery[1].RecallState = secondaryRecallStatus;
            _battery[1].OrderReplacementURL = secondaryURL;

        }

        /// <summary>
        /// Loads CASL library
        /// </summary>
        internal bool LoadCaslAssembly()
        {
                // loadCasl starts true and is cleared when neither library location exists, so the
                // method returns true only when Assembly.LoadFrom ran.
                string filename = null;
                bool loadCasl = true;
                try
                {
                    filename = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);                    
                    if (Environment.Is64BitOperatingSystem)
                    {
                        // On 64-bit Windows the 32-bit Program Files folder is built from the
                        // system drive; for example a system directory of C:\Windows\system32
                        // gives C:\Program Files (x86).
                        filename = Path.GetPathRoot(Environment.SystemDirectory) + "Program Files (x86)";
                    }
                    
                    // The IXVEVO folder is tried before the MellaDor one; only the first one
                    // found is loaded.
                    if (File.Exists(filename + "\\IXVEVO\\Shared\\Net4.5\\Interop.hputilsLib.dll"))
                    {
                        filename += "\\IXVEVO\\Shared\\Net4.5\\Interop.hputilsLib.dll";
                    }
                    else if (File.Exists(filename + "\\MellaDor\\Shared\\Net4.5\\Interop.hputilsLib.dll"))
                    {
                        filename = filename + "\\MellaDor\\Shared\\Net4.5\\Interop.hputilsLib.dll";
                    }
                    else
                    {
                        loadCasl = false;
                    }                    

                    if(loadCasl)
                    {
                        CaslAssemblyInstance = Assembly.LoadFrom(filename);
                        if (CaslAssemblyInstance == null)
                        {
                            loadCasl = false;
                        }
                    }
                    return loadCasl;
                }
                catch (Exception ex)
                {
                    // Any exception from the path lookup or loading is logged, and false is
                    // returned so that ReadSystemInfo shows its requirements error.
                    currentApp.ErrorLogger.Log("LoadCaslAssembly", ex);
                    return false;
                }
        }

        /// <summary>
        /// Gets a casl Get command output
        /// </summary>
        /// <param name="caslCommand">The casl command</param>
        /// <returns>The command output</returns>
        internal object RunCaslGetCommand(string caslCommand)
        {
            object result = null;
            
            try
            {
                // With throwOnError false, a missing type yields null; CreateInstance then throws,
                // the catch logs it and the method returns null. CaslAssemblyInstance must already
                // be set by LoadCaslAssembly.
                Type cslClass = CaslAssemblyInstance.GetType("hputilsLib.CaslCommandClass", false);
                object caslClassInstance = Activator.CreateInstance(cslClass);
                MethodInfo cslGetMethod = cslClass.GetMethod("Get");
                
                // The second slot receives the Get method's output: reflection writes out or ref
                // parameter values back into the argument array, so the result is read from
                // methodArgs[1] after Invoke.
                object[] methodArgs = { caslCommand, new object() };
                cslGetMethod.Invoke(caslClassInstance, methodArgs);
                result = methodArgs[1];
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("RunCaslGetCommand", ex);
            }
            
            // Null means the command failed; callers that call ToString on the result or cast it
            // will throw and fall into their own catch.
            return result;
        }

        /// <summary>
        /// Gets a casl Execute command output
        /// </summary>
        /// <param name="caslCommand">The casl command</param>
        /// <returns>The command output</returns>
        internal object RunCaslExecuteCommand(string caslCommand, object commandParam)
        {
            object result = null;
            try
            {
                Type cslClass = CaslAssemblyInstance.GetType("hputilsLib.CaslCommandClass", false);
                object caslClassInstance = Activator.CreateInstance(cslClass);
                MethodInfo cslExecuteMethod = cslClass.GetMethod("Execute");
                
                // Same pattern as RunCaslGetCommand, with the command parameter in the middle slot
                // and the output written back into methodArgs[2].
                object[] methodArgs = { caslCommand, commandParam, new object() };
                cslExecuteMethod.Invoke(caslClassInstance, methodArgs);
                result = methodArgs[2];
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("RunCaslExecuteCommand", ex);
            }

            return result;
        }

        /// <summary>
        /// Gets battery information
        /// </summary>
        internal void GetBatteryInformation()
        {
            string primaryBatteryXmlData = null;
            try
            {
                // A failed query returns null, the bool cast then throws, and the catch below logs
                // it, so neither battery is read and the count is not changed.
                object supported = RunCaslGetCommand("Battery.Info.Supported");
                
                if ((bool)supported)
                {                    
                    // Each battery is fetched as XML and parsed immediately; the primary battery
                    // goes into slot 0 and the secondary into slot 1, each parse may raise the
                    // detected count.
                    GetBatteryDataFromCASL(0, out primaryBatteryXmlData);
                    GetBatteryDataFromCASLXml(0, primaryBatteryXmlData);

                    string secondaryBatteryXmlData = null;
                    GetBatteryDataFromCASL(1, out secondaryBatteryXmlData);
                    GetBatteryDataFromCASLXml(1, secondaryBatteryXmlData);
                }

            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("GetBatteryInformation", ex);
            }
        }

        /// <summary>
        /// Retrieves the battery ct number and serial number from the system
        /// </summary>
        internal void GetBatteryDataFromCASL(byte BatteryNum, out string xmlBatteryData)
        {   
            xmlBatteryData = null;
            string caslCommand = "Battery.Info";
            try
            {
                // The battery index is boxed as the Execute parameter; a null output makes
                // ToString throw, which leads to the fallback XML below.
                object caslOutput = RunCaslExecuteCommand(caslCommand, BatteryNum);

                xmlBatteryData = caslOutput.ToString();
            }
            catch (Exception ex)
            {
                xmlBatteryData = "<Data><CTLabel>" + loc.Dictionary["NoBatteryDetected"] + "</CTLabel>";
                xmlBatteryData = xmlBatteryData + "<SerialNumber>" + loc.Dictionary["NotDetected"] + "</SerialNumber></Data>";
                currentApp.ErrorLogger.Log("GetBatteryDataFromCASL", ex);
            }
        }

        /// <summary>
        /// Retrieves the battery ct number and serial number from the xml data
        /// </summary>
        private void GetBatteryDataFromCASLXml(int BatteryNum, string xmlBatteryData)
        {
            const string ctXmlTag = "CTLabel";
            const string snXmlTag = "SerialNumber";
            try
            {
                XmlDocument xd = new XmlDocument();
                // With no resolver, LoadXml fetches no external DTDs or entities while parsing the
                // CASL output.
                xd.XmlResolver = null;
                xd.LoadXml(xmlBatteryData);
                XmlNodeList ctNodeList = xd.GetElementsByTagName(ctXmlTag);
                XmlNodeList serialNumberNodeList = xd.GetElementsByTagName(snXmlTag);
                // Only the first matching element is used; if a tag is absent the list returns
                // null, InnerText throws, and the battery keeps its previous values.
                string ctLabel = ctNodeList[0].InnerText;
                string serialNumber = serialNumberNodeList[0].InnerText;
                // A battery counts as detected when its label differs from the localized
                // NoBatteryDetected text, as produced by the fallback in GetBatteryDataFromCASL.
                if (ctLabel != loc.Dictionary["NoBatteryDetected"].ToString())
                {
                   _numDetectedBatteries++;
                }
                _battery[BatteryNum].CTNumber = ctLabel;
                _battery[BatteryNum].SerialNumber = serialNumber;

            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("GetDataFromCASLXml", ex);
            }
        }

        /// <summary>
        /// Gets System Information from CASL
        /// </summary>
        internal void GetSystemInfoFromCASL(string commandName, out string resultData)
        {
            try
            {
                object resultValue = RunCaslGetCommand(commandName);
                // An empty result becomes the NotDetected text; a null result makes ToString throw
                // and the catch assigns the same text, so resultData is always set.
                resultData = string.IsNullOrEmpty(resultValue.ToString()) ? loc.Dictionary["NotDetected"].ToString() : resultValue.ToString();
            }
            catch (Exception ex)
            {
                resultData = loc.Dictionary["NotDetected"].ToString();
                currentApp.ErrorLogger.Log("GetSystemInfoFromCASL", ex); 
            }
        }

        /// <summary>
        /// Gets System Information from CASL
        /// </summary>
        internal void GetSystemInformation()
        {
            try
            {
                // The out arguments write straight into the backing fields, so each property
                // reflects its command's result or the NotDetected text.
                GetSystemInfoFromCASL("Platform.ModelName", out _productName);
                GetSystemInfoFromCASL("Platform.SKUNumber", out _productNumber);
                GetSystemInfoFromCASL("Platform.SerialNumber", out _serialNumber);
                // The product image path comes from the registry, not from CASL.
                _productImageFile = CommonUtils.GetProductImageFileFromRegistry();
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("GetSystemInformation", ex);
            }
        }

        internal void GetBatterySafetyMode()
        {
            try
            {
                // Preset to NotSupported so that this text stays if the WMI query below throws,
                // for example when the BIOS namespace is absent.
                _batterySafetyMode = loc.Dictionary["NotSupported"].ToString();
                string queryString = "select CurrentValue from HPBIOS_BIOSEnumeration where Name = 'Battery Safety Mode'";
                object resultValue = null;
                using (ManagementObjectSearcher query = new ManagementObjectSearcher(@"ROOT/IXVEVO/InstrumentedBIOS", queryString))
                {
                    // If several rows match, the loop keeps the value of the last one.
                    foreach (ManagementBaseObject objManagement in query.Get())
                    {
                        resultValue = objManagement["CurrentValue"];
                    }
                }

                // Maps the BIOS value to localized text: "Enable" gives Enabled, "Disable" gives
                // Disabled, and anything else, including no matching row (null), gives
                // SafetyModeUnknown.
                if (resultValue?.ToString() == "Enable")
                {
                    _batterySafetyMode = loc.Dictionary["Enabled"].ToString();
                }
                else if (resultValue?.ToString() == "Disable")
                {
                    _batterySafetyMode = loc.Dictionary["Disabled"].ToString();
                }
                else
                {
                    _batterySafetyMode = loc.Dictionary["SafetyModeUnknown"].ToString();
                }
            }
            catch(Exception ex)
            {
                currentApp.ErrorLogger.Log("GetBatterySafetyMode", ex);
            }
        }

        /// <summary>
        /// Check if test mode and retrieves data from test data xml file
        /// </summary>
        private bool RunningInTestMode()
        {
            // Reset first so that a registry read error leaves test mode off and the hardware path
            // runs.
            TestModeActive = false;
            try
            {
                string testMode = CommonUtils.GetTestModeFromRegistry();
                string testDataFile = "CTLabelTestData.xml";
                // The registry value is compared in lower case, so "ON" and "On" both enable test
                // mode. The data file is looked up relative to the current working directory.
                if (testMode != null && testMode.ToLower() == "on")
                {
                    TestModeActive = true;
                    if (File.Exists(testDataFile))
                    {
                        // TestDataExists is set only when the file exists; test mode stays active
                        // even if loading the file fails.
                        TestDataExists = GetTestData(testDataFile);
                    }
                }
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("RunningInTestMode", ex);
            }
            return TestModeActive;
        }

        /// <summary>
        /// Gets test data from xml file
        /// </summary>
        private bool GetTestData(string testDataFile)
        {
            Boolean result = false;
            try
            {
                // The root must be CTLabelTestData; any missing element or attribute below makes
                // Value throw, the catch logs it and false is returned.
                XElement xDoc = XDocument.Load(testDataFile).Element("CTLabelTestData");

                _testData = new TestData();
                // The Filename attribute gets an .xml extension, for example "run1" gives
                // "run1.xml".
                _testData.ResultFilename = xDoc.Attribute("Filename").Value + ".xml";

                XElement[] unitDataNodeArray = xDoc.Element("TestDataList").Elements("UnitData").ToArray<XElement>();

                String prodName = "Test Unit ";
                String prodNumber = "ABCDEFG#";
                int index = 1;
                foreach (XElement objectNode in unitDataNodeArray)
                {
                    UnitData unitData = new UnitData();
                    // Names and numbers are made from the 1-based index: index 1 gives "Test Unit
                    // 1" and "ABCDEFG#001", and index 12 gives "Test Unit 12" and "ABCDEFG#012".
                    unitData.ProductName = prodName + String.Format("{0:####}", index);
                    unitData.ProductNumber = prodNumber + String.Format("{0:000}", index);
                    unitData.SerialNumber = objectNode.Attribute("SerialNumber").Value;
                    unitData.PrimaryCTLabel = objectNode.Attribute("PrimaryCTLabel").Value;
                    unitData.SecondaryCTLabel = objectNode.Attribute("SecondaryCTLabel").Value;
                    // Test units carry no battery serials, so both are set to the NotDetected
                    // text.
                    unitData.PrimaryBatterySerialNumber = unitData.SecondaryBatterySerialNumber = loc.Dictionary["NotDetected"].ToString();
                    unitData.NumDetectedBatteries = 0;
                    unitData.DateChecked = _dateChecked;

                    // A label with visible text counts as a detected battery, and a blank label is
                    // replaced with the NoBatteryDetected text; for example Primary "X" and
                    // Secondary "" give a count of 1.
                    if (!String.IsNullOrEmpty(unitData.PrimaryCTLabel) && !String.IsNullOrWhiteSpace(unitData.PrimaryCTLabel))
                    {
                        unitData.NumDetectedBatteries++;
                    }
                    else 
                    {
                        unitData.PrimaryCTLabel = loc.Dictionary["NoBatteryDetected"].ToString();
                    }

                    if (!String.IsNullOrEmpty(unitData.SecondaryCTLabel) && !String.IsNullOrWhiteSpace(unitData.SecondaryCTLabel))
                    {
                        unitData.NumDetectedBatteries++;
                    }
                    else
                    {
                        unitData.SecondaryCTLabel = loc.Dictionary["NoBatteryDetected"].ToString();
                    }


                     _testData.AddUnitTestData(unitData);
                    index++;
                }
                // True only when the loop read at least one UnitData without error.
                result = _testData.UnitTestData.Count > 0;
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("GetTestData", ex);
            }
            return result;
        }

        /// <summary>
        /// Translates the results into a xml file
        /// </summary>
        public void ToXMLFile(string outputFilename = null)
        {
            try
            {                
                XmlDocument xmlSystemInfo = new XmlDocument();
                xmlSystemInfo.XmlResolver = null;
                XmlNode xmlSystemInfoRootNode = null;
                bool createFlag = false;

                // An existing output file is loaded, and the new element is appended under its
                // current root, so repeated calls build up one report.
                if (!String.IsNullOrEmpty(outputFilename) && File.Exists(outputFilename))
                {
                    xmlSystemInfo.Load(outputFilename);
                    xmlSystemInfoRootNode = xmlSystemInfo.DocumentElement;
                }
                else
                {
                    // A fresh root is created only here; createFlag records that it still has to
                    // be attached to the document before saving.
                    xmlSystemInfoRootNode = xmlSystemInfo.CreateElement("HPNotebookBatteryValidationUtility");
                    createFlag = true;
                }

                // An empty WebxStatus selects the full system report; otherwise only the web
                // service status element is written.
                if (string.IsNullOrEmpty(WebxStatus))
                {
                    XmlNode nodeSystemInfo = xmlSystemInfo.CreateElement("SystemInfo");
                    XmlNode nodeProductName = xmlSystemInfo.CreateElement("ProductName");
                    XmlNode nodeProductSerialNumber = xmlSystemInfo.CreateElement("ProductSerialNumber");
                    XmlNode nodeProductNumber = xmlSystemInfo.CreateElement("ProductNumber");
                    XmlNode nodeNumDetectedBatteries = xmlSystemInfo.CreateElement("NumBatteriesDetected");
                    XmlNode nodeDateChecked = xmlSystemInfo.CreateElement("DateChecked");
                    XmlNode nodeBatterySafetyMode = xmlSystemInfo.CreateElement("SafetyMode");
                    XmlNode nodePrimaryBatteryCTLabel = xmlSystemInfo.CreateElement("PrimaryBatteryCTNumber");
                    XmlNode nodePrimaryBatterySerialNumber = xmlSystemInfo.CreateElement("PrimaryBatterySerialNumber");
                    XmlNode nodePrimaryBatteryRecallStatus = xmlSystemInfo.CreateElement("PrimaryBatteryRecallStatus");
                    XmlNode nodePrimaryBatteryURL = xmlSystemInfo.CreateElement("PrimaryBatteryReplacementUrl");
                    XmlNode nodePrimaryBatteryProgramEndDate = xmlSystemInfo.CreateElement("PrimaryBatteryProgramEndDate");

                    XmlNode nodeSecondaryBatteryCTLabel = xmlSystemInfo.CreateElement("SecondaryBatteryCTNumber");
                    XmlNode nodeSecondaryBatterySerialNumber = xmlSystemInfo.CreateElement("SecondaryBatterySerialNumber");
                    XmlNode nodeSecondaryBatteryRecallStatus = xmlSystemInfo.CreateElement("SecondaryBatteryRecallStatus");
                    XmlNode nodeSecondaryBatteryURL = xmlSystemInfo.CreateElement("SecondaryBatteryReplacementUrl");
                    XmlNode nodeSecondaryBatteryProgramEndDate = xmlSystemInfo.CreateElement("SecondaryBatteryProgramEndDate");

                    // Null fields are written as the localized fallback texts, so no element is
                    // left empty except the URL and end-date fields.
                    nodeProductName.InnerText = this.ProductName == null ? loc.Dictionary["NotDetected"].ToString() : this.ProductName;
                    nodeProductSerialNumber.InnerText = this.SerialNumber == null ? loc.Dictionary["NotDetected"].ToString() : this.SerialNumber;
                    nodeProductNumber.InnerText = this.ProductNumber == null ? loc.Dictionary["NotDetected"].ToString() : this.ProductNumber;
                    nodeNumDetectedBatteries.InnerText = this.NumDetectedBatteries.ToString();
                    nodeDateChecked.InnerText = this.DateChecked.ToString();
                    nodeBatterySafetyMode.InnerText = BatterySafetyMode;
                    nodePrimaryBatteryCTLabel.InnerText = this.PrimaryBattery.CTNumber == null ? loc.Dictionary["NoBatteryDetected"].ToString() : this.PrimaryBattery.CTNumber;
                    nodePrimaryBatterySerialNumber.InnerText = this.PrimaryBattery.SerialNumber == null ? loc.Dictionary["NotDetected"].ToString() : this.PrimaryBattery.SerialNumber;
                    // A state missing from RecallStateDescription throws here, and the outer catch
                    // logs it before anything is saved.
                    nodePrimaryBatteryRecallStatus.InnerText = RecallStateDescription[this.PrimaryBattery.RecallState];
                    nodePrimaryBatteryURL.InnerText = this.PrimaryBattery.OrderReplacementURL;
                    // A missing end date is written as an empty string; otherwise the date is
                    // formatted in the current culture.
                    nodePrimaryBatteryProgramEndDate.InnerText = this.PrimaryBattery.ProgramEndDate == null ? "" : this.PrimaryBattery.ProgramEndDate.ToString();

                    nodeSecondaryBatteryCTLabel.InnerText = this.SecondaryBattery.CTNumber == null ? loc.Dictionary["NoBatteryDetected"].ToString() : this.SecondaryBattery.CTNumber;
                    nodeSecondaryBatterySerialNumber.InnerText = this.SecondaryBattery.SerialNumber == null ? loc.Dictionary["NotDetected"].ToString() : this.SecondaryBattery.SerialNumber;
                    nodeSecondaryBatteryRecallStatus.InnerText = RecallStateDescription[this.SecondaryBattery.RecallState];
                    nodeSecondaryBatteryURL.InnerText = this.SecondaryBattery.OrderReplacementURL;
                    nodeSecondaryBatteryProgramEndDate.InnerText = this.SecondaryBattery.ProgramEndDate == null ? "" : this.SecondaryBattery.ProgramEndDate.ToString();

                    // The append order fixes the element order in the output file.
                    nodeSystemInfo.AppendChild(nodeProductName);
                    nodeSystemInfo.AppendChild(nodeProductSerialNumber);
                    nodeSystemInfo.AppendChild(nodeProductNumber);
                    nodeSystemInfo.AppendChild(nodeNumDetectedBatteries);
                    nodeSystemInfo.AppendChild(nodeDateChecked);
                    nodeSystemInfo.AppendChild(nodeBatterySafetyMode);
                    nodeSystemInfo.AppendChild(nodePrimaryBatteryCTLabel);
                    nodeSystemInfo.AppendChild(nodePrimaryBatterySerialNumber);
                    nodeSystemInfo.AppendChild(nodePrimaryBatteryRecallStatus);
                    nodeSystemInfo.AppendChild(nodePrimaryBatteryURL);
                    nodeSystemInfo.AppendChild(nodePrimaryBatteryProgramEndDate);
                    nodeSystemInfo.AppendChild(nodeSecondaryBatteryCTLabel);
                    nodeSystemInfo.AppendChild(nodeSecondaryBatterySerialNumber);
                    nodeSystemInfo.AppendChild(nodeSecondaryBatteryRecallStatus);
                    nodeSystemInfo.AppendChild(nodeSecondaryBatteryURL);
                    nodeSystemInfo.AppendChild(nodeSecondaryBatteryProgramEndDate);

                    xmlSystemInfoRootNode.AppendChild(nodeSystemInfo);
                }
                else
                {
                    XmlNode nodeWebxTransactionStatus = xmlSystemInfo.CreateElement("WebServiceStatus");
                    nodeWebxTransactionStatus.InnerText = this.WebxStatus;
                    xmlSystemInfoRootNode.AppendChild(nodeWebxTransactionStatus);
                }

                if (createFlag)
                {
                    // An existing root from a loaded file is already attached, so only a newly
                    // created root is appended here.
                    xmlSystemInfo.AppendChild(xmlSystemInfoRootNode);
                }

                String filename = null;
                if (string.IsNullOrEmpty(outputFilename))
                {
                    // Without an explicit name, a timestamped name from GetFilename is used; an
                    // explicit name that does not exist yet is created as a new file.
                    filename = GetFilename();
                }
                else
                {
                    filename = outputFilename;
                }

                // Save overwrites any file at that path with the whole document, including the
                // content that was loaded earlier.
                xmlSystemInfo.Save(filename);
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("ToXMLFile", ex);
            }
        }

        /// <summary>
        /// Build a unique file name base on the following criteria:
        /// --> SerialNumber (when retrieved and valid) + "_" + time stamp + ".xml"
        /// --> otherwise "BatteryRecallValidationReport" + "_" + time stamp + ".xml"
        /// The name is placed in the output path when that directory exists.
        /// </summary>
        private string GetFilename()
        {
            string sn = "";
            string tempFilename = "BatteryRecallValidationReport";
            DateTime timeStamp = DateTime.Now;
            string resultDirectory = null;

            try
            {
                // The serial is used only when it is set, is not the NotDetected text and holds no
                // characters that are invalid in file names; otherwise the generic report name is
                // used.
                if (!String.IsNullOrEmpty(SerialNumber) && SerialNumber != loc.Dictionary["NotDetected"].ToString() && SerialNumber.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                {
                    sn = SerialNumber;
                }
                else
                {
                    sn = tempFilename;
                }
            }
            catch (Exception ex)
            {
                sn = tempFilename;
                currentApp.ErrorLogger.Log("GetFilename", ex);
            }

            // Appends a time stamp with hundredths of a second; for example serial ABC123 at
            // 14:03:07.45 gives "ABC123_140307-45.xml".
            sn = sn + "_" + timeStamp.ToString("HHmmss-ff") + ".xml";

            resultDirectory = currentApp.OutputPath;
            if (!string.IsNullOrEmpty(resultDirectory) && Directory.Exists(resultDirectory))
            {
                // A separator is added only when the path lacks a trailing slash or backslash; for
                // example "C:\out" gives "C:\out\ABC123_140307-45.xml". Without a valid directory
                // the bare name is relative to the working directory.
                bool suffixPresent = (resultDirectory.LastIndexOf(@"\") == (resultDirectory.Length - 1)) || (resultDirectory.LastIndexOf("/") == (resultDirectory.Length - 1));
                sn = resultDirectory + (suffixPresent ? "" : @"\") + sn;
            }
                
            return sn;
        }

        /// <summary>
        /// Entry point for reading a unit: test mode skips all hardware access, otherwise the CASL
        /// assembly must load before battery, system and safety-mode data are read, in that order.
        /// </summary>
        public void ReadSystemInfo()
        {
            try
            {
                if (!RunningInTestMode())
                {
                    if (LoadCaslAssembly())
                    {
                        GetBatteryInformation();
                        GetSystemInformation();
                        GetBatterySafetyMode();
                    }
                    else
                    {
                        // Without the CASL library the app shows a localized requirements error
                        // and shuts down instead of reporting empty data.
                        MessageBox.Show(loc.Dictionary["RequirementsError"].ToString(),
                                        loc.Dictionary["AppError"].ToString(),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                        currentApp.Shutdown();
                    }
                }
            }
            catch (Exception ex)
            {
                currentApp.ErrorLogger.Log("ReadSystemInfo", ex);
            }
        }

        /// <summary>
        /// Gets the Localized Message for given battery recall state
        /// </summary>
        /// <param name="recallState"></param>
        public string GetRecallStatusDescription(RecallStateEnum recallState)
        {
            // Returns null for a state that has no entry, instead of throwing like the direct
            // indexing in ToXMLFile.
            string result = null;

            if (RecallStateDescription.ContainsKey(recallState))
            {
                result = RecallStateDescription[recallState];
            }

            return result;
        }
        #endregion
    }
}
