// Stand-in for Syncfusion's SfListView (Syncfusion.ListView.XForms), which NuGet does not serve here.
// It shows ItemsSource through ItemTemplate in GridLayout.SpanCount columns, binds each item's view to
// its item and raises ItemTapped on a tap; only the members the app's XAML and code use.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// Rebuilds its whole grid from ItemsSource each time that property is set, one row per
    /// SpanCount items.
    /// </summary>
    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public class GridLayout
    {
        public int SpanCount { get; set; } = 1;
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class SfListView : ContentView
    {
        private IEnumerable _objItemsSource;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public double GroupHeaderSize { get; set; }
        public double ItemSize { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public GridLayout LayoutManager { get; set; } = new GridLayout();
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return _objItemsSource; }
            set
            {
                // Only this setter redraws: later collection changes, or ItemTemplate and
                // SpanCount set afterwards, stay unseen, unlike Syncfusion's SfListView, which
                // follows collection changes.
                _objItemsSource = value;
                ShowItems();
            }
        }

        private void ShowItems()
        {
            Grid grid = new Grid();
            int intSpan = Math.Max(1, LayoutManager.SpanCount);
            for (int c = 0; c < intSpan; c++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            int i = 0;
            if (_objItemsSource != null && ItemTemplate != null)
            {
                foreach (object item in _objItemsSource)
                {
                    if (i % intSpan == 0)
                    {
                        grid.RowDefinitions.Add(new RowDefinition { Height = ItemSize > 0 ? new GridLength(ItemSize) : GridLength.Auto });
                    }

                    View view = ((ViewCell)ItemTemplate.CreateContent()).View;
                    view.BindingContext = item;
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.Tapped += (s, e) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
                    view.GestureRecognizers.Add(tap);

                    Grid.SetRow(view, i / intSpan);
                    Grid.SetColumn(view, i % intSpan);
                    grid.Children.Add(view);
                    i++;
                }
            }

            Content = new ScrollView { Content = grid };
        }
    }
}
