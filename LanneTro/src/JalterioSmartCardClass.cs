namespace LanneTro
{
    /// <summary>
    /// Wrapper over the COM smart card object; its results are passed through unchanged.
    /// </summary>
    public class JalterioSmartCardClass
    {
        private JRSYSMSCRYPTOLib.jalterioSmartCardClass _jalterioSmartCardObj;

        public JalterioSmartCardClass()
        {
            _jalterioSmartCardObj = new JRSYSMSCRYPTOLib.jalterioSmartCardClass();
        }

        public string GetMoicaSmartCardID()
        {
            return _jalterioSmartCardObj.GetMoicaSmartCardID();
        }

        /// <summary>
        /// Meant only for display or troubleshooting; the text format may change, so do not parse
        /// it.
        /// </summary>
        public string ListSmartCardReaderWithStatus()
        {
            // returns a CString containg information about all installed smart card readers as well as the status of their cards if any
            // the content returned is only for informational purposes
            // it is informational and subject to change at anytime; therefore, it should not be relied upon by calling applications
            // (it could,however, be used by an application for troubleshooting or assistance returning helpful hints to a user having difficulty)
            //
            // Examples include:
            // "No smart card readers currently detected!"
            // "SCM Microsystems..., has no card currently present!"
            // "SCM Microsystems..., card present: UnknownCard"
            // "SCM Microsystems..., status unavailable!"
            // "ListSmartCardReaderWithStatus: Cannot list smart card readers: jalterioCardAPI.dll not initialized or problem ocurred"
            return _jalterioSmartCardObj.ListSmartCardReaderWithStatus();
        }

        public bool IsGCACardPresent()
        {
            // Returns only whether a card is present; use GetMoicaSmartCardID to identify it.
            return _jalterioSmartCardObj.IsGCACardPresent();
        }
    }
}
