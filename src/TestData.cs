using System;
using System.Collections.Generic;

namespace IXVEVO.BRCU
{
    /// <summary>
    /// Represents the test mode unit data
    /// </summary>
    public class UnitData
    {
        public string ProductName { get; set; }
        public string SerialNumber { get; set; }
        public string ProductNumber { get; set; }
        public int NumDetectedBatteries { get; set; }
        public string DateChecked { get; set; }
        
        public string PrimaryCTLabel { get; set; }
        public string PrimaryBatterySerialNumber { get; set; }
        public RecallStateEnum PrimaryRecallStatus { get; set; }
        public string PrimaryURL { get; set; }
        public DateTime? PrimaryProgramEndDate { get; set; }

        public string SecondaryCTLabel { get; set; }
        public string SecondaryBatterySerialNumber { get; set; }
        public RecallStateEnum SecondaryRecallStatus { get; set; }
        public string SecondaryURL { get; set; }
        public DateTime? SecondaryProgramEndDate { get; set; }
        
    }

    /// <summary>
    /// Represents the Test mode Data
    /// </summary>
    public class TestData
    {
        public string ResultFilename { get; set; }
        public List<UnitData> UnitTestData { get; set; }

        public TestData()
        {
            UnitTestData = new List<UnitData>();
        }

        /// <summary>
        /// Adds an instance of test data to collection
        /// </summary>
        public void AddUnitTestData(UnitData unitData)
        {
            UnitTestData.Add(unitData);
        }

        /// <summary>
        /// Clears Test Data List in Collection
        /// </summary>
        public void ClearUnitTestData()
        {
            UnitTestData.Clear();
        }
    }
    
}
