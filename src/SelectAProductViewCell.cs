/*
 * Builds a one-row list cell that shows a product's server id, description and "Left" count side
 * by side in a 1:2:1 grid. The labels bind by path to the binding context the list gives the cell.
 * OnBindingContextChanged also copies that context into CellItem for code that reads it, and
 * blanks the labels when the context is removed.
 */
using Xamarin.Forms;
using ScanOrders.PlantsLib;

namespace ScanOrders
{
	public class SelectAProductViewCell : ViewCell
	{
        /// <summary>
        /// Holds the row's Product with a null default; the label bindings do not read it.
        /// </summary>
        public static readonly BindableProperty CellItemProperty =
          BindableProperty.Create("CellItem", typeof(Product),
              typeof(SelectAProductViewCell), null, BindingMode.OneWay);

        Label ProductLabel;
        Label ProddescLabel;
        Label AvailLabel;
        const int _fontsize = 14;

        public Product CellItem
        {
            get { return ((Product)GetValue(CellItemProperty)); }
            set { SetValue(CellItemProperty, value); }
        }

        /// <summary>
        /// The labels keep their bindings for the cell's whole life, so a reused cell only needs a
        /// new binding context to show a different product.
        /// </summary>
        public SelectAProductViewCell ()
        {
            ProductLabel = new Label ();
			ProductLabel.SetBinding (Label.TextProperty, "ServerProductId");
			ProductLabel.FontSize = _fontsize;
			ProductLabel.LineBreakMode = LineBreakMode.NoWrap;
			ProductLabel.VerticalTextAlignment = TextAlignment.Center;
            ProductLabel.HorizontalTextAlignment = TextAlignment.End;
			ProductLabel.WidthRequest = 75;
			ProductLabel.Style = (Style)Application.Current.Resources["ListText"];

			ProddescLabel = new Label ();
			ProddescLabel.SetBinding (Label.TextProperty, "ProdDescr");
			ProddescLabel.LineBreakMode = LineBreakMode.NoWrap;
			ProddescLabel.VerticalTextAlignment = TextAlignment.Center;
			ProddescLabel.Style = (Style)Application.Current.Resources["ListText"];

            AvailLabel = new Label();
            // N0 rounds to a whole number and adds group separators, so 1234.5 shows as "1,235" in
            // an en-US culture.
            AvailLabel.SetBinding(Label.TextProperty, new Binding ("Left", stringFormat: "{0:N0}"));
			AvailLabel.HorizontalTextAlignment = TextAlignment.End;
			AvailLabel.VerticalTextAlignment = TextAlignment.Center;
			AvailLabel.Style = (Style)Application.Current.Resources["ListText"];
			AvailLabel.Margin = new Thickness (0, 0, 3, 0);

            // ProddescLabel and AvailLabel get their font size only here.
            ProductLabel.FontSize = _fontsize;
            ProddescLabel.FontSize = _fontsize;
            AvailLabel.FontSize = _fontsize;

            // With three star columns of weight 1, 2 and 1, a 400-unit-wide row splits about 100,
            // 200 and 100, less column spacing.
            Grid myParent = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)}
                }
            };

            // The padding keeps the description 5 units clear of the id and count on each side.
            ContentView descrView = new ContentView
            {
                Padding = new Thickness(5, 0, 5, 0) ,
				Content = ProddescLabel
            };

            myParent.Children.Add(ProductLabel, 0, 0);
			myParent.Children.Add(descrView, 1, 0);
			myParent.Children.Add(AvailLabel, 2, 0);
            myParent.RowSpacing = 2;

            View = myParent;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                // The context must be a Product or a subclass; any other type makes this cast
                // throw.
                CellItem = (Product)BindingContext;
            }
            else
            {
                // A reused cell with no context has its text blanked so it does not keep showing
                // the previous product; ClearValue keeps the bindings for the next one.
                CellItem = null;
                ProductLabel.ClearValue(Label.TextProperty);
                ProddescLabel.ClearValue(Label.TextProperty);
                AvailLabel.ClearValue(Label.TextProperty);
            }
        }
    }
}
