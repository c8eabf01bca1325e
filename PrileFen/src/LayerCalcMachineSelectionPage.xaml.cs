using System;
using System.Collections.Generic;
using PrileFen.VMs;
using PrileFen.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrileFen.Properties;

namespace PrileFen
{
    /// <summary>Page zur Auswahl einer Maschine.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LayerCalcMachineSelectionPage : ContentPage
    {
        #region Private Felder

        /// <summary>LayerCalc-Manager</summary>
        private LayerCalcMgr _objMgr;

        /// <summary>Merker, ob die aktuelle Zeile gerade oder ungerade ist.</summary>
        private bool isRowEven;

        #endregion // Private Felder

        #region Konstruktoren und Destruktoren

        /// <summary>Standard-Konstruktor</summary>
        /// <param name="objMgr">LayerCalc-Manager</param>
        public LayerCalcMachineSelectionPage(LayerCalcMgr objMgr)
        {
            InitializeComponent();
            // The navigation bar back arrow is hidden as well, matching the blocked hardware
            // button.
            NavigationPage.SetHasBackButton(this, false);

            _objMgr = objMgr;
            BindingContext = objMgr;

            Title = Properties.Resources.LayerCalc;

            Appearing += LayerCalcMachineSelectionPage_Appearing;
            Disappearing += LayerCalcMachineSelectionPage_Disappearing;
        }

        /// <summary>Erneute Behandlung des BackButton blocken</summary>
        /// <returns><b>true</b>, wenn der weitere Ablauf blockiert werden soll</returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page closes only through a
            // tap on a machine or the cancel button.
            return true;
        }

        #endregion // Konstruktoren und Destruktoren

        #region Subroutinen

        /// <summary>Beim Zeigen der Seite die anzuzeigenden Maschinen holen.</summary>
        /// <param name="sender">Auslöser</param>
        /// <param name="e">EventArgs</param>
        private void LayerCalcMachineSelectionPage_Appearing(object sender, EventArgs e)
        {
            // Subscribed on every Appearing and removed on Disappearing, so the handler is
            // attached once while the page is visible; it must be in place before loadMachines
            // raises the event.
            _objMgr.MachinesFound += _objMgr_MachinesFound;
            _objMgr.loadMachines();
        }

        private void _objMgr_NoMachinesFound()
        {
        }

        /// <summary>Die gefundenen Maschinen in der Liste anzeigen.</summary>
        /// <param name="objMachines">Gefundene Maschinen</param>
        void _objMgr_MachinesFound(List<MachineVm> objMachines)
        {
            lvMachines.ItemsSource = objMachines;
        }

        /// <summary>Event abmelden</summary>
        /// <param name="sender">Auslöser</param>
        /// <param name="e">EventArgs</param>
        private void LayerCalcMachineSelectionPage_Disappearing(object sender, EventArgs e)
        {
            // Paired with the subscription in Appearing; without it each return to the page would
            // add another handler to the shared manager.
            _objMgr.MachinesFound -= _objMgr_MachinesFound;
        }

        /// <summary>Formatieren einer Zeile beim Erscheinen</summary>
        /// <param name="sender">Auslöser</param>
        /// <param name="e">EventArgs</param>
        private void Cell_OnAppearing(object sender, EventArgs e)
        {
            // Grid aller 2 Zeilen eingefaerben 
            isRowEven = ((System.Collections.IList)lvMachines.ItemsSource).IndexOf(((ViewCell)sender).BindingContext) % 2 == 1;
            if (isRowEven)
            {
                ViewCell cell = (ViewCell)sender;

                if (!ReferenceEquals(cell.View, null))
                {
                    cell.View.BackgroundColor = (Color)Application.Current.Resources["GridCellColorDefault"];
                }
            }
            else
            {
                ViewCell cell = (ViewCell)sender;

                if (!ReferenceEquals(cell.View, null))
                {
                    cell.View.BackgroundColor = (Color)Application.Current.Resources["GridCellColorAlternative"];
                }
            }
        }

        /// <summary>Gewählte Maschine übernehmen und Seite schließen</summary>
        /// <param name="sender">Auslöser</param>
        /// <param name="e">ItemTappedEventArgs</param>
        void lvMachines_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything other than a MachineVm leave the page open.
            if (!ReferenceEquals(e, null) && !ReferenceEquals(e.Item, null) && e.Item is MachineVm)
            {
                // Eintrag in den Settings aktualisieren
                if (Helpers.Settings.MachineId != ((MachineVm)e.Item).Id)
                {
                    Helpers.Settings.MachineId = ((MachineVm)e.Item).Id;
                    _objMgr.Machine = (MachineVm)e.Item;
                }

                // The returned task is not awaited, so the handler returns before the pop
                // animation finishes.
                Navigation.PopAsync(true);
            }
        }

        /// <summary>Schließen der Seite</summary>
        /// <param name="sender">Auslöser</param>
        /// <param name="e">EventArgs</param>
        void btnCancel_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync(true);
        }

        #endregion // Subroutinen
    }
}
