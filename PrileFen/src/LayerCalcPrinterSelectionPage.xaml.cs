/*
 * Lets the user pick the label printer for production order positions from the printers reported
 * by a LayerCalcMgr, and stores the choice in Settings. Each time the page appears it subscribes
 * to the manager's printer events and calls InstalledPrinters, and it removes those handlers when
 * it disappears, so handlers do not pile up across visits. The back button is disabled, so the
 * page is left by tapping a printer or pressing cancel, and both of these pop it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrileFen.Helpers;
using PrileFen.Properties;

namespace PrileFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LayerCalcPrinterSelectionPage : ContentPage
    {
        /// <summary>
        /// Shared manager that is also the binding context; its PrintersFound event fills the
        /// printer list.
        /// </summary>
        private LayerCalcMgr _objMgr;

        #region Properties

        /// <summary>
        /// determines if the row in a List ist even
        /// </summary>
        private bool isRowEven;

        #endregion
        #region Overrides

        /// <inheritdoc />
        /// <summary>
        /// Deactivate the back button.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

        #endregion
        #region Constructor

        public LayerCalcPrinterSelectionPage(LayerCalcMgr objMgr)
        {
            InitializeComponent();

            // Hides the back arrow in the navigation bar; together with OnBackButtonPressed
            // returning true, this keeps the user on the page until a printer is chosen or cancel
            // is pressed.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

            _objMgr = objMgr;
            BindingContext = objMgr;
            Title = Properties.Resources.PrinterSelection;
            Appearing += LayerCalcPrinterSelectionPage_Appearing;
            Disappearing += LayerCalcPrinterSelectionPage_Disappearing;
        }

        private void LayerCalcPrinterSelectionPage_Disappearing(object sender, EventArgs e)
        {
            _objMgr.PrintersFound -= _objMgr_PrintersFound;
            _objMgr.NoPrintersFound -= _objMgr_NoPrintersFound;
        }

        private void LayerCalcPrinterSelectionPage_Appearing(object sender, EventArgs e)
        {
            // Handlers are attached before the query so that a result raised by InstalledPrinters
            // reaches this page.
            _objMgr.PrintersFound += _objMgr_PrintersFound;
            _objMgr.NoPrintersFound += _objMgr_NoPrintersFound;

            _objMgr.InstalledPrinters();
        }

        private void _objMgr_NoPrintersFound()
        {
        }

        private void _objMgr_PrintersFound(List<string> objPrinters)
        {
            lvPrinters.ItemsSource = objPrinters;

            // A stored printer that is missing from the new list is replaced by the first listed
            // one, e.g. stored "A" with list ["B","C"] stores "B".
            if (!objPrinters.Contains(Settings.ProductionOrderPosLabelPrinter))
            {   // Last product printer does not exist anymore
                Settings.ProductionOrderPosLabelPrinter = objPrinters[0];
            }
        }

        /// <summary>
        /// Stores the tapped printer and returns to the previous page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvPrinters_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Taps on items that are not strings leave both the setting and the page unchanged.
            if (e != null && e.Item != null && e.Item is string)
            {
                Settings.ProductionOrderPosLabelPrinter = (string) e.Item;

                Navigation.PopAsync();
            }
        }

        private void Cell_OnAppearing(object sender, EventArgs e)
        {
            // The colour follows the item's index; the first row gets the alternative colour.
            isRowEven = ((System.Collections.IList)lvPrinters.ItemsSource).IndexOf(((ViewCell)sender).BindingContext) % 2 == 1;
            // Index 3 gives 3 % 2 == 1, so isRowEven is true and the row gets the default colour;
            // index 0 and other even indexes get the alternative colour.
            if (isRowEven)
            {
                var cell = (ViewCell)sender;
                if (cell.View != null)
                {
                    cell.View.BackgroundColor = (Color)Application.Current.Resources["GridCellColorDefault"];
                }
            }
            else
            {
                var cell = (ViewCell)sender;
                if (cell.View != null)
                {
                    cell.View.BackgroundColor = (Color)Application.Current.Resources["GridCellColorAlternative"];
                }
            }
        }

        #endregion
        #region Events
        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            // Leaves Settings untouched, so the earlier printer choice stays in effect.
            Navigation.PopAsync();
        }

        #endregion
    }
}
