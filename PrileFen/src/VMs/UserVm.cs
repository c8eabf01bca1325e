/*
 * Describes one user in a team-assignment view. Id, Login and LongName are the only properties
 * left for JSON, while IsMember, IsLeader and IsSynchronized are local state marked JsonIgnore.
 * The two role flags feed ImageRes, and each of their setters also notifies for ImageRes so the
 * bound icon follows them.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using PrileFen.Helpers;


namespace PrileFen.VMs
{
    public class UserVm : INotifyPropertyChanged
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

        /// <summary>
        /// Login and LongName start as empty strings, so they stay non-null until a null is
        /// assigned.
        /// </summary>
        private string _strLogin = "";
        public string Login
        {
            get
            {
                return _strLogin;
            }

            set
            {
                _strLogin = value;
                OnPropertyChanged("Login");
            }
        }

        private string _strLongName = "";
        public string LongName
        {
            get
            {
                return _strLongName;
            }

            set
            {
                _strLongName = value;
                OnPropertyChanged("LongName");
            }
        }


        private bool _blnIsMember;

        /// <summary>
        /// Because of JsonIgnore, Newtonsoft.Json neither writes nor reads this flag, so it stays
        /// false on a freshly deserialized user until it is set.
        /// </summary>
        [JsonIgnore]
        public bool IsMember
        {
            get 
            { 
                return _blnIsMember; 
            }

            set 
            { 
                _blnIsMember = value;
                OnPropertyChanged("IsMember");
                OnPropertyChanged("ImageRes");
            }
        }

        private bool _blnIsLeader;

        [JsonIgnore]
        public bool IsLeader
        {
            get 
            { 
                return _blnIsLeader; 
            }

            set 
            { 
                _blnIsLeader = value;
                OnPropertyChanged("IsLeader");
                OnPropertyChanged("ImageRes");
                
            }
        }

        [JsonIgnore]
        public ImageSource ImageRes
        {
            get
            {
                // Leader is checked first, so a user with both IsLeader and IsMember true shows
                // Leader.png. With both false, the result is NoUser.png.
                if (IsLeader)
                {
                    return Tools.ImagePathOnPlatform("Leader.png"); 
                }
                else if (IsMember)
                {
                    return Tools.ImagePathOnPlatform("Team.png");
                }
                else
                {
                    return Tools.ImagePathOnPlatform("NoUser.png"); 
                }
            }
        }

        private bool _blnIsSynchronized;

        [JsonIgnore]
        public bool IsSynchronized
        {
            get 
            { 
                return _blnIsSynchronized; 
            }

            set 
            { 
                // Unlike the role flags, this setter does not notify ImageRes, because the icon
                // does not depend on it.
                _blnIsSynchronized = value;
                OnPropertyChanged("IsSynchronized");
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
