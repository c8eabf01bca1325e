/*
 * Shows a list of production order positions and lets the user pick one or cancel. Tapping a
 * position writes its PosId to the shared LayerCalcMgr's OrderPosToLoadOnce and pops the page.
 * Cancel writes 0 and also pops. The hardware back press is swallowed and the navigation back
 * button hidden, so the page is left only through a tap or cancel. Rows get alternating colours as
 * their cells appear.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using PrileFen.Properties;
using PrileFen.VMs;
using Device = Xamarin.Forms.Device;

namespace PrileFen
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LayerCalcOrderPosSelectionPage : ContentPage
    {
        private LayerCalcMgr _objMgr;
        private bool isRowEven;
        /// <summary>
        /// Returning true consumes the hardware back press, so the page stays open until a row is
        /// tapped or Cancel is clicked.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// ItemsSource is set to objPositions, a List, which gives Cell_OnAppearing the IList it
        /// casts to when it looks up row indexes.
        /// </summary>
        public LayerCalcOrderPosSelectionPage(LayerCalcMgr objMgr, List<GalrevikProdOrderPosVm> objPositions)
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            _objMgr = objMgr;
            BindingContext = objMgr;

            Title = Properties.Resources.ProductionOrder;
            Appearing += LayerCalcOrderPosSelectionPage_Appearing;
            Disappearing += LayerCalcOrderPosSelectionPage_Disappearing;

            lvOrderPos.ItemsSource = objPositions;
        }

        private void LayerCalcOrderPosSelectionPage_Appearing(object sender, System.EventArgs e)
        {
            
        }

        private void LayerCalcOrderPosSelectionPage_Disappearing(object sender, System.EventArgs e)
        {
            
        }

        /// <summary>
        /// For a bound item missing from ItemsSource, IndexOf gives -1; -1 % 2 is -1, not 1, so
        /// that cell gets the alternative colour.
        /// </summary>
        private void Cell_OnAppearing(object sender, System.EventArgs e)
        {
            // The colour follows the item's index; the first row gets the alternative colour.
            isRowEven = ((System.Collections.IList)lvOrderPos.ItemsSource).IndexOf(((ViewCell)sender).BindingContext) % 2 == 1;
            if (isRowEven)
            {
                var viewCell = (ViewCell)sender;
                if (viewCell.View != null) 
                {
                    viewCell.View.BackgroundColor = (Color)Application.Current.Resources["GridCellColorDefault"];
                }
            }
            else
            {
                
                var viewCell = (ViewCell) sender;
                if (viewCell.View != null)
                {
                    viewCell.View.BackgroundColor = (Color) Application.Current.Resources["GridCellColorAlternative"];
                }
            }
        }
        

        private void lvOrderPos_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tapped item of any other type is ignored, and the page stays open.
            if (e != null && e.Item != null && e.Item is GalrevikProdOrderPosVm)
            {
                GalrevikProdOrderPosVm item = (GalrevikProdOrderPosVm) e.Item;
                _objMgr.OrderPosToLoadOnce = item.PosId;

                Navigation.PopAsync();
            }
        }

        private void btnCancel_Clicked(object sender, System.EventArgs e)
        {
            // Writing 0 overwrites any position stored by an earlier selection before the page
            // closes.
            _objMgr.OrderPosToLoadOnce = 0;

            Navigation.PopAsync();
        }
    }
}
