/*
 * Holds the run-time values of one production order position: session, auto mode, whether a bundle
 * is at the conveyor, bundle counters, an expiry time, the current conveyor width and a default
 * joiner key. GalrevikProdOrderPosVm owns one instance in PosValues. It creates that instance at
 * construction and, since the property has no JsonIgnore, includes it in its JSON. Each setter
 * stores the value as given, with no range or consistency checks.
 */
using System;

namespace PrileFen.VMs
{
    public class GalrevikProdOrderPosValuesVm
    {
        private int _intPosId;
        public int PosId
        {
            get { return _intPosId; }
            set
            {
                _intPosId = value;
            }
        }

        private int _intSessionId;
        public int SessionId
        {
            get { return _intSessionId; }
            set
            {
                _intSessionId = value;
            }
        }

        private bool _blnAutoMode;
        public bool AutoMode
        {
            get { return _blnAutoMode; }
            set
            {
                _blnAutoMode = value;
            }
        }

        private bool _blnBundleAtConveyor;
        public bool BundleAtConveyor
        {
            get { return _blnBundleAtConveyor ; }
            set
            {
                _blnBundleAtConveyor = value;
            }
        }

        private int _intBundlesMovedSession;
        public int BundlesMovedSession
        {
            get { return _intBundlesMovedSession; }
            set
            {
                _intBundlesMovedSession = value;
            }
        }

        private int _intBundlesMovedTotal;
        public int BundlesMovedTotal
        {
            get { return _intBundlesMovedTotal; }
            set
            {
                _intBundlesMovedTotal = value;
            }
        }

        /// <summary>
        /// Defaults to the local time at construction, so a new instance carries that moment until
        /// Expired is set.
        /// </summary>
        private DateTime _datExpired = DateTime.Now;
        public DateTime Expired
        {
            get { return _datExpired; }
            set
            {
                _datExpired = value;
            }
        }

        /// <summary>
        /// Starts at zero until a value is assigned.
        /// </summary>
        private decimal _decConveyorWidthCurrentBundle = 0;
        public decimal ConveyorWidthCurrentBundle
        {
            get { return _decConveyorWidthCurrentBundle; }
            set
            {
                _decConveyorWidthCurrentBundle = value;
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so callers can use it without a null check
        /// until something assigns null.
        /// </summary>
        private string _strDefaultJoinerKey = "";
        public string DefaultJoinerKey
        {
            get { return _strDefaultJoinerKey; }
            set
            {
                _strDefaultJoinerKey = value;
            }
        }
    }
}
