/*
 * Holds one error as a number string and a description text. It is plain data with no checks, and
 * ResultItem collects these in its Errors list.
 */
namespace PrileFen.VMs
{
    public class ErrorItem
    {
        private string _strNo;
        public string No
        {
            get { return _strNo;  }
            set
            {
                _strNo = value;
            }
        }

        private string _strDescription;
        public string Description
        {
            get { return _strDescription; }
            set
            {
                _strDescription = value;
            }
        }
    }
}
