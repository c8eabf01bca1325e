/*
 * Holds one machine's identity and control flag as bindable state. Each setter stores its backing
 * field and, except for the stop-reason timeout, raises PropertyChanged through OnPropertyChanged
 * so bound views refresh.
 */
using System.ComponentModel;

namespace PrileFen.VMs
{
    public class MachineVm : INotifyPropertyChanged
    {
        private int intId;

        public int Id
        {
            get
            {
                return intId;
            }

            set
            {
                // Raises PropertyChanged on every assignment, even when the new value equals the
                // old one.
                intId = value;
                OnPropertyChanged("Id");
            }
        }

        private string strShortName;

        public string ShortName
        {
            get 
            { 
                return strShortName; 
            }
            
            set 
            { 
                strShortName = value;
                OnPropertyChanged("ShortName");
            }
        }

        private string strLongName;

        public string LongName
        {
            get 
            { 
                return strLongName; 
            }

            set 
            { 
                strLongName = value;
                OnPropertyChanged("LongName");
            }
        }


        private int intTimerStopSeconds;
        public int StopReasonTimeOutSeconds
        {
            get
            {
                return intTimerStopSeconds;
            }

            set
            {
                // Unlike the other setters, this one raises no PropertyChanged, so bound views are
                // not told when it changes.
                intTimerStopSeconds = value;
            }
        }

        private bool _blnMachineControlEnabled;

        public bool MachineControlEnabled
        {
            get 
            { 
                return _blnMachineControlEnabled; 
            }

            set 
            { 
                _blnMachineControlEnabled = value;
                OnPropertyChanged("MachineControlEnabled");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The event is null while no handler is attached, so this check avoids invoking a null
            // delegate.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
