/*
 * Carries a result id together with the errors reported for it.
 */
using System.Collections.Generic;

namespace PrileFen.VMs
{
    public class ResultItem
    {
        private int _intResultId;
        public int ResultId
        {
            get { return _intResultId;  }
            set
            {
                _intResultId = value;
            }
        }

        private List<ErrorItem> _lstErrors;
        public List<ErrorItem> Errors
        {
            // Creates the list on first read, so Errors never returns null, even after null is
            // assigned: the next get replaces it with a new empty list.
            get 
            {
                if (_lstErrors == null)
                {
                    _lstErrors = new List<ErrorItem>();
                }

                return _lstErrors; 
            }
            set
            {
                _lstErrors = value;
            }
        }
    }
}
