/*
 * Models one stop reason in a selectable list. Id and Description are bindable, while IsSelected
 * and the look derived from it, BgColor and TxtBold, are kept out of JSON by JsonIgnore. Setting
 * IsSelected notifies for all three, so a bound row restyles at once.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Xamarin.Forms;


namespace PrileFen.VMs
{
    public class StopReasonVm : INotifyPropertyChanged
    {
        private int _intId;
        public int Id
        {
            get
            {
                return _intId;
            }

            set
            {
                _intId = value;
                OnPropertyChanged("Id");
            }
        }

        private string _strDescription;
        public string Description
        {
            get
            {
                return _strDescription;
            }

            set
            {
                _strDescription = value;
                OnPropertyChanged("Description");
            }
        }

        private bool _blnIsSelected;

        [JsonIgnore]
        public bool IsSelected
        {
            get 
            { 
                return _blnIsSelected; 
            }

            set 
            { 
                _blnIsSelected = value;
                OnPropertyChanged("IsSelected");
                // BgColor and TxtBold are computed from IsSelected and have no setters, so they
                // only refresh through these notifications.
                OnPropertyChanged("BgColor");
                OnPropertyChanged("TxtBold");
            }
        }

        [JsonIgnore]
        public Color BgColor
        {
            get
            {
                // Unselected rows keep this first colour; only a selected row swaps in the second
                // one below.
                Color clr = Color.FromHex("00000000");

                if(IsSelected == true)
                {
                    clr = Color.FromHex("C0FF8000");
                }

                return clr;
            }
        }

        [JsonIgnore]
        public FontAttributes TxtBold
        {
            get
            {
                // Selected rows are bold; all others use no font attributes.
                FontAttributes attr = FontAttributes.None;

                if (IsSelected == true)
                {
                    attr = FontAttributes.Bold;
                }

                return attr;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
