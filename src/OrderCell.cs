/*
 * Builds one list row as a grid with two equal columns. The customer name spans the top row, and
 * the order number and red status share the bottom row. Each label binds to an OrderCellViewModel
 * property and takes the ListText style from the app resources. The row's Delete context action
 * posts a message carrying its view model.
 */
using Xamarin.Forms;

namespace ScanOrders
{
    /// <summary>
    /// Row of the order list: customer name, order number and upload status, with a Delete
    /// context action that OrderListPage handles through MessagingCenter.
    /// </summary>
    public class OrderCell : ViewCell
    {
        const int _fontsize = 14;

        public OrderCell()
        {
            Label cusnmeLabel = new Label();
            cusnmeLabel.SetBinding(Label.TextProperty, "Cusnme");
            cusnmeLabel.Style = (Style)Application.Current.Resources["ListText"];
            cusnmeLabel.FontAttributes = FontAttributes.Bold;

            Label ordernoLabel = new Label();
            ordernoLabel.SetBinding(Label.TextProperty, "Orderno");
            ordernoLabel.Style = (Style)Application.Current.Resources["ListText"];

            Label statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, "UploadStatus");
            statusLabel.Style = (Style)Application.Current.Resources["ListText"];
            statusLabel.TextColor = Color.Red;
            statusLabel.HorizontalTextAlignment = TextAlignment.End;

            // These local values take precedence over any font size that the ListText style sets,
            // as do the bold text and red colour above.
            cusnmeLabel.FontSize = _fontsize;
            ordernoLabel.FontSize = _fontsize;
            statusLabel.FontSize = _fontsize;

            Grid myParent = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)}
                }
            };
            // Children.Add takes the column first, then the row: (0,0) is the top row, while (0,1)
            // and (1,1) are the two halves of the bottom row.
            myParent.Children.Add(cusnmeLabel, 0, 0);
            Grid.SetColumnSpan(cusnmeLabel, 2);
            myParent.Children.Add(ordernoLabel, 0, 1);
            myParent.Children.Add(statusLabel, 1, 1);
            myParent.Padding = new Thickness(3, 3, 3, 3);
            View = myParent;

            MenuItem deleteAction = new MenuItem { Text = "Delete", IsDestructive = true };
            deleteAction.Clicked += (sender, e) =>
            {
                // Assumes the BindingContext is an OrderCellViewModel; any subscriber to "Delete"
                // with that sender type receives this row.
                MessagingCenter.Send((OrderCellViewModel)BindingContext, "Delete");
            };
            ContextActions.Add(deleteAction);
        }
    }
}
