/*
 * Represents one selectable shift in a bindable list. No picks which icon set applies, IsSelected
 * switches between the plain and the selected icon, and ImageRes derives the image from both on
 * each read. Changing IsSelected raises notifications for itself and for ImageRes, so a bound
 * image refreshes even though ImageRes has no setter.
 */
using System.ComponentModel;
using Xamarin.Forms;
using PrileFen.Helpers;

namespace PrileFen.VMs
{
    public class ShiftVm : INotifyPropertyChanged
    {
        private int _intNo;
        public int No
        {
            get
            {
                return _intNo;
            }

            set
            {
                _intNo = value;
                OnPropertyChanged("No");
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so a binding shows nothing until a shift
        /// name is assigned.
        /// </summary>
        private string _strShift = "";
        public string Shift
        {
            get
            {
                return _strShift;
            }

            set
            {
                _strShift = value;
                OnPropertyChanged("Shift");
            }
        }

        private bool _blnIsSelected;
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
                // ImageRes is computed from IsSelected and has no setter, so this extra
                // notification is the only thing that tells bound views to re-read it.
                OnPropertyChanged("ImageRes");
            }
        }

        public ImageSource ImageRes
        {
            get
            {
                // For example, No = 2 with IsSelected true yields DaySelected.png, and with
                // IsSelected false yields Day.png.
                if (IsSelected == true)
                {
                    switch (No)
                    {
                        case 1:
                            return Tools.ImagePathOnPlatform("MorningSelected.png");
                        case 2:
                            return Tools.ImagePathOnPlatform("DaySelected.png");
                        case 3:
                            return Tools.ImagePathOnPlatform("NightSelected.png");
                        // Any No outside 1 to 3, including the unassigned default 0, falls back to
                        // the morning image; the unselected branch below does the same.
                        default:
                            return Tools.ImagePathOnPlatform("MorningSelected.png");
                    }
                }
                else
                {
                    switch (No)
                    {
                        case 1:
                            return Tools.ImagePathOnPlatform("Morning.png");
                        case 2:
                            return Tools.ImagePathOnPlatform("Day.png");
                        case 3:
                            return Tools.ImagePathOnPlatform("Night.png");
                        default:
                            return Tools.ImagePathOnPlatform("Morning.png");
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
