/*
 * Lets the user pick a UI language from a list of cultures, and can be left only by tapping a
 * language or cancelling, since back navigation is blocked. Each time the page appears it rebinds
 * the list. Tapping a culture saves its name, applies it to the resources culture and pops the
 * page. Rows alternate background colors through a flag shared across all cell appearances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrileFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LayerCalcLanguageSelectionPage : ContentPage
    {
        private List<CultureInfo> _objLanguages;
        private bool isRowEven;

        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        public LayerCalcLanguageSelectionPage(List<CultureInfo> objLanguages)
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            _objLanguages = objLanguages;
            Appearing += LayerCalcLanguageSelectionPage_Appearing;
        }

        private void LayerCalcLanguageSelectionPage_Appearing(object sender, EventArgs e)
        {
            if (_objLanguages != null)
            {
                // Clearing ItemsSource first forces the list to rebind even when the same list
                // instance is assigned again.
                lvLanguages.ItemsSource = null;
                lvLanguages.ItemsSource = _objLanguages;
            }
        }

        private void lvLanguages_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e != null && e.Item != null)
            {
                if (e.Item is CultureInfo)
                {
                    Helpers.Settings.Language = ((CultureInfo)e.Item).Name;

                    try
                    {
                        // An invalid saved name throws here and is swallowed, leaving the setting
                        // stored but the resources culture unchanged.
                        Properties.Resources.Culture = new CultureInfo(Helpers.Settings.Language);
                    }
                    catch (Exception) { }

                    Navigation.PopAsync();
                }
            }
        }

        private void Cell_OnAppearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                // The flag flips only when a color is assigned; a cell already showing the color
                // this branch skips keeps it and leaves the flag as it is.
                if (isRowEven)
                {
                    if (viewCell.View.BackgroundColor != (Color)Application.Current.Resources["GridCellColorAlternative"])
                    {
                        viewCell.View.BackgroundColor = (Color)Application.Current.Resources["GridCellColorDefault"];
                        isRowEven = false;
                    }
                }
                else
                {
                    if (viewCell.View.BackgroundColor != (Color)Application.Current.Resources["GridCellColorDefault"])
                    {
                        viewCell.View.BackgroundColor = (Color)Application.Current.Resources["GridCellColorAlternative"];
                        isRowEven = true;
                    }
                }
            }
        }

        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
