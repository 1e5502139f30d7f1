/*
 * Holds the detected identity and recall status of one battery as plain settable values, starting
 * with localized placeholder text until real values are assigned.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.BRCU
{
    public class Battery
    {
        private string _ctNumber;
        private string _serialNumber;
        private string _orderReplacementURL;
        private DateTime? _programEndDate;
        private RecallStateEnum _recallState;


        /// <summary>
        /// Reads the "NoBatteryDetected" and "NotDetected" entries from the given dictionary, so
        /// both keys must exist; ProgramEndDate stays null and RecallState keeps the enum's default
        /// until they are set.
        /// </summary>
        public Battery(LocaleMessages loc)
        {
            _ctNumber = loc.Dictionary["NoBatteryDetected"].ToString();
            _serialNumber = loc.Dictionary["NotDetected"].ToString();
            _orderReplacementURL = "";
        }

        public string CTNumber
        {
            get { return _ctNumber; }
            set { _ctNumber = value; }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        public String OrderReplacementURL
        {
            get { return _orderReplacementURL; }
            set { _orderReplacementURL = value; }
        }

        public DateTime? ProgramEndDate
        {
            get { return _programEndDate; }
            set { _programEndDate = value; }
        }

        public RecallStateEnum RecallState
        {
            get { return _recallState; }
            set { _recallState = value; }
        }
    }
}
