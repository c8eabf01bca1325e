/*
 * Login page that blocks back navigation and lets the user pick users and shifts held by a shared
 * manager object, enabling OK only when the manager reports the current team as available. Manager
 * events are attached when the page appears and detached when it disappears, so the page reacts
 * only while shown. After each user tap or shift button press the item goes to the manager, then
 * the OK button and info label are refreshed. A successful login pops the page.
 */
using Syncfusion.ListView.XForms;
using PrileFen.VMs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrileFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LayerCalcLoginPage : ContentPage
    {
        /// <summary>
        /// Returning true consumes the back press, so the page cannot be left without logging in.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        private LayerCalcMgr _objMgr;

        public LayerCalcLoginPage(LayerCalcMgr objMgr)
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            _objMgr = objMgr;
            Title = Properties.Resources.Login;
            this.Appearing += LayerCalcLoginPage_Appearing;
            this.Disappearing += LayerCalcLoginPage_Disappearing;
        }

        private void LayerCalcLoginPage_Appearing(object sender, System.EventArgs e)
        {
            // Handlers are attached before loadUsers runs, so a UserLoaded raised by that call is
            // not missed.
            _objMgr.UserLoaded += _objMgr_UserLoaded;
            _objMgr.LoginSuccessful += _objMgr_LoginSuccessful;
            checkButtons();
            _objMgr.loadShifts();
            ShowInfoText();

            // Shifts are bound right after loading, while users are bound only in the UserLoaded
            // handler.
            lvShifts.ItemsSource = _objMgr.Shifts;
            _objMgr.loadUsers();
        }

        private void _objMgr_LoginSuccessful()
        {
            Navigation.PopAsync(true);
        }

        private void LayerCalcLoginPage_Disappearing(object sender, System.EventArgs e)
        {
            _objMgr.UserLoaded -= _objMgr_UserLoaded;
            _objMgr.LoginSuccessful -= _objMgr_LoginSuccessful;
        }

        private void _objMgr_UserLoaded()
        {
            lvUsers.ItemsSource = _objMgr.Users;
        }

        async void btnOk_Clicked(object sender, System.EventArgs e)
        {
            if (_objMgr != null)
            {
                _objMgr.LoginSession();
            }
        }

        private void LvUsers_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Taps on items that are not UserVm are ignored.
            if (e.ItemData != null && e.ItemData is PrileFen.VMs.UserVm)
            {
                UserVm user = (UserVm)e.ItemData;
                _objMgr.UserClicked(user);
                checkButtons();
                ShowInfoText();
            }
        }

        void checkButtons()
        {
            this.btnOk.IsEnabled = _objMgr.IsCurrentTeamAvailable();
        }

        void btnShift_Clicked(object sender, System.EventArgs e)
        {
            // The shift comes from the pressed button's BindingContext, and other senders are
            // ignored.
            if ((sender is Button) && ((Button)sender).BindingContext is ShiftVm)
            {
                ShiftVm shift = (ShiftVm)((Button)sender).BindingContext;
                _objMgr.ShiftClicked(shift);
                checkButtons();
                ShowInfoText();
            }
        }

        void ShowInfoText()
        {
            lblInfo.Text = _objMgr.InfoText;
        }
    }
}
