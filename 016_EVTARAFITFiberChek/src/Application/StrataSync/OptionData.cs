/*
 * Holds one option record as nine fields: a deployed flag and eight strings. The constructor turns
 * every null string argument into an empty string, so isEqual can call Equals on its own fields.
 * Only the deployed flag and the serial number have setters; the other fields are fixed at
 * construction.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public class OptionData
    {
        private Boolean _deployed;
        private String _serialNo;
        private String _securityKey;
        private String _cData;
        private String _type;
        private String _encryption;
        private String _expiryDate;
        private String _action;
        private String _name;

        public OptionData(Boolean deployed, String serialNo, String securityKey, String cData, String type, String encryption, String expiryDate, String action, String name)
        {
            _deployed = deployed;
            _serialNo = (serialNo != null) ? serialNo : "";
            _securityKey = (securityKey != null) ? securityKey : "";
            _cData = (cData != null) ? cData : "";
            _type = (type != null) ? type : "";
            _encryption = (encryption != null) ? encryption : "";
            _expiryDate = (expiryDate != null) ? expiryDate : "";
            _action = (action != null) ? action : "";
            _name = (name != null) ? name : "";
        }

        /// <summary>
        /// Compares all nine fields by value and returns false at the first difference.
        /// OptionDataList.find relies on this, whereas List Remove and IndexOf use default
        /// reference equality because Equals is not overridden here.
        /// </summary>
        public Boolean isEqual(OptionData optionData)
        {
            if (optionData == null)
            {
                return false;
            }
            // The same instance is equal without comparing any fields.
            if (this == optionData)
            {
                return true;
            }
            if (this._deployed != optionData.getDeployed())
            {
                return false;
            }
            // String Equals is ordinal and case-sensitive, so serial numbers that differ only in
            // letter case count as different.
            if (!this._serialNo.Equals(optionData.getSerialNo()))
            {
                return false;
            }
            if (!this._securityKey.Equals(optionData.getSecurityKey()))
            {
                return false;
            }
            if (!this._cData.Equals(optionData.getCData()))
            {
                return false;
            }
            if (!this._type.Equals(optionData.getType()))
            {
                return false;
            }
            if (!this._encryption.Equals(optionData.getEncryption()))
            {
                return false;
            }
            if (!this._expiryDate.Equals(optionData.getExpiryDate()))
            {
                return false;
            }
            if (!this._action.Equals(optionData.getAction()))
            {
                return false;
            }
            if (!this._name.Equals(optionData.getName()))
            {
                return false;
            }
            return true;
        }

        public Boolean getDeployed()
        {
            return _deployed;
        }

        public void setDeployed(Boolean value)
        {
            _deployed = value;
        }

        public String getSerialNo()
        {
            return _serialNo;
        }

        public void setSerialNo(String value)
        {
            _serialNo = value;
        }

        public String getSecurityKey()
        {
            return _securityKey;
        }

        public String getCData()
        {
            return _cData;
        }

        public String getType()
        {
            return _type;
        }

        public String getEncryption()
        {
            return _encryption;
        }

        public String getExpiryDate()
        {
            return _expiryDate;
        }

        public String getAction()
        {
            return _action;
        }

        public String getName()
        {
            return _name;
        }
    }
}
