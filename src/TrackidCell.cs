/*
 * Builds a list cell for one TrackidCellViewModel: a quantity entry spanning the left column, with
 * availability, name, price, description and plant and sell dates to its right. Text comes from
 * bindings on the cell's binding context, and the typed quantity is bound to QtyStr. Tapping the
 * cell focuses the entry. Focused marks CellItem as focused, and Unfocused clears that mark and
 * calls SaveIt unless the entry still reports focus. Both handlers use CellItem, so
 * OnBindingContextChanged must have set it from a non-null context before the entry gets focus.
 */
using Xamarin.Forms;

namespace ScanOrders
{
    public class TrackidCell : ViewCell
    {
        /// <summary>
        /// Holds the row's view model with a null default; the focus handlers read it, while the
        /// bindings read the binding context.
        /// </summary>
        public static readonly BindableProperty CellItemProperty =
          BindableProperty.Create("CellItem", typeof(TrackidCellViewModel),
              typeof(TrackidCell), null, BindingMode.OneWay);

        /// <summary>
        /// Public, unlike the other fields, so code outside the cell can reach the quantity entry.
        /// </summary>
        public MyEntryField QtyEntry;
        Label AvailLabel;
        Label PltnmeLabel;
        Label CatPrcLabel;
        Label DescrLabel;
        Label PlantdateLabel;
        Label SelldateLabel;
        Label PlantdateValue;
        Label SelldateValue;

        TapGestureRecognizer _itemTapped;

        const int _fontsize = 12;
        const int _fieldpad = 8;

        public TrackidCellViewModel CellItem
        {
            get { return ((TrackidCellViewModel)GetValue(CellItemProperty)); }
            set {
                SetValue(CellItemProperty, value);
            }
        }

        public TrackidCell()
        {
            QtyEntry = new MyEntryField();
            // Entry.Text binds two-way by default, so typed text is written back to QtyStr as well
            // as read from it.
            QtyEntry.SetBinding (Entry.TextProperty, new Binding ("QtyStr"));
            QtyEntry.HorizontalTextAlignment = TextAlignment.End;
            QtyEntry.Keyboard = Keyboard.Numeric;
            QtyEntry.VerticalOptions = LayoutOptions.CenterAndExpand;
            // The entry's background follows the view model's EntryBackgroundColor, so the view
            // model sets how each row's entry looks.
            QtyEntry.SetBinding(Entry.BackgroundColorProperty, "EntryBackgroundColor");
            QtyEntry.Focused += onFocus;
            QtyEntry.Unfocused += SaveValue;

            AvailLabel = new Label();
            // "#,0" adds group separators and shows zero as "0", so 1234 becomes "1,234" in an
            // en-US culture.
            AvailLabel.SetBinding(Label.TextProperty, new Binding("Forsale", stringFormat: "{0:#,0}"));
            AvailLabel.HorizontalTextAlignment = TextAlignment.End;
            AvailLabel.VerticalTextAlignment = TextAlignment.Center;
            AvailLabel.BackgroundColor = Xamarin.Forms.Color.FromHex("EEEEEE");
            AvailLabel.Style = (Style)Application.Current.Resources["ListText"];
            AvailLabel.FontAttributes = FontAttributes.Bold;

            PltnmeLabel = new Label();
            PltnmeLabel.SetBinding(Label.TextProperty, "Pltnme");
            PltnmeLabel.FontSize = _fontsize;
            PltnmeLabel.LineBreakMode = LineBreakMode.NoWrap;
            PltnmeLabel.VerticalTextAlignment = TextAlignment.Center;
            PltnmeLabel.HorizontalTextAlignment = TextAlignment.Start;
            PltnmeLabel.BackgroundColor = Xamarin.Forms.Color.FromHex("EEEEEE");
            PltnmeLabel.Style = (Style)Application.Current.Resources["ListText"];

            DescrLabel = new Label();
            DescrLabel.SetBinding(Label.TextProperty, "ProdDescr");
            DescrLabel.FontSize = _fontsize;
            DescrLabel.LineBreakMode = LineBreakMode.NoWrap;
            DescrLabel.VerticalTextAlignment = TextAlignment.Center;
            DescrLabel.HorizontalTextAlignment = TextAlignment.Start;
            DescrLabel.BackgroundColor = Xamarin.Forms.Color.FromHex("EEEEEE");
            DescrLabel.Style = (Style)Application.Current.Resources["ListText"];

            CatPrcLabel = new Label();
            CatPrcLabel.SetBinding(Label.TextProperty, "CatPrc");
 
            CatPrcLabel.FontSize = _fontsize;
            CatPrcLabel.LineBreakMode = LineBreakMode.NoWrap;
            CatPrcLabel.WidthRequest = 250;
            CatPrcLabel.VerticalTextAlignment = TextAlignment.Center;
            CatPrcLabel.HorizontalTextAlignment = TextAlignment.End;
            CatPrcLabel.BackgroundColor = Xamarin.Forms.Color.FromHex("EEEEEE");
            CatPrcLabel.Style = (Style)Application.Current.Resources["ListText"];

            PlantdateLabel = new Label();
            // The two date captions are fixed text with no binding, unlike the values next to
            // them.
            PlantdateLabel.Text = "Plant Dte:";
            PlantdateLabel.LineBreakMode = LineBreakMode.NoWrap;
            PlantdateLabel.WidthRequest = 250;
            PlantdateLabel.VerticalTextAlignment = TextAlignment.Center;
            PlantdateLabel.HorizontalTextAlignment = TextAlignment.End;
            PlantdateLabel.BackgroundColor = Xamarin.Forms.Color.FromHex("EEEEEE");
            PlantdateLabel.Style = (Style)Application.Current.Resources["ListText"];

            SelldateLabel = new Label();
            SelldateLabel.Text = "Sell Dte:";
            SelldateLabel.LineBreakMode = LineBreakMode.NoWrap;
            SelldateLabel.WidthRequest = 250;
            SelldateLabel.VerticalTextAlignment = TextAlignment.Center;
            SelldateLabel.HorizontalTextAlignment = TextAlignment.End;
            SelldateLabel.BackgroundColor = Xamarin.Forms.Color.FromHex("EEEEEE");
            SelldateLabel.Style = (Style)Application.Current.Resources["ListText"];

            PlantdateValue = new Label();
            PlantdateValue.SetBinding(Label.TextProperty, "Plantdate");
            PlantdateValue.LineBreakMode = LineBreakMode.NoWrap;
            PlantdateValue.WidthRequest = 250;
            PlantdateValue.VerticalTextAlignment = TextAlignment.Center;
            PlantdateValue.HorizontalTextAlignment = TextAlignment.Center;
            PlantdateValue.BackgroundColor = Xamarin.Forms.Color.FromHex("EEEEEE");
            PlantdateValue.Style = (Style)Application.Current.Resources["ListText"];

             SelldateValue = new Label();
            SelldateValue.SetBinding(Label.TextProperty, "Selldate");
            SelldateValue.LineBreakMode = LineBreakMode.NoWrap;
            SelldateValue.WidthRequest = 250;
            SelldateValue.VerticalTextAlignment = TextAlignment.Center;
            SelldateValue.HorizontalTextAlignment = TextAlignment.Center;
            SelldateValue.BackgroundColor = Xamarin.Forms.Color.FromHex("EEEEEE");
            SelldateValue.Style = (Style)Application.Current.Resources["ListText"];

           // These sizes are set after each label's Style, so they override any font size the
           // ListText style gives. The earlier FontSize lines are replaced here.
           AvailLabel.FontSize = _fontsize;
            PltnmeLabel.FontSize = _fontsize;
            CatPrcLabel.FontSize = _fontsize;
            DescrLabel.FontSize = _fontsize;
            PlantdateLabel.FontSize = _fontsize;
            SelldateLabel.FontSize = _fontsize;
            PlantdateValue.FontSize = _fontsize;
            SelldateValue.FontSize = _fontsize;
            QtyEntry.FontSize = 17;

            // Five equal star columns give each about 100 units in a 500-unit row, before column
            // spacing.
            Grid myParent = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)}
                }
            };

            // The entry sits in column 0 and spans the first two rows, so its height matches the
            // name and price rows beside it.
            myParent.Children.Add(QtyEntry, 0, 0);
            Grid.SetRowSpan(QtyEntry, 2);
            myParent.Children.Add(AvailLabel, 1, 0);
            // Name and description each span columns 2 to 4, next to the availability and price in
            // column 1.
            myParent.Children.Add (PltnmeLabel, 2, 0 );
            Grid.SetColumnSpan(PltnmeLabel, 3);
            myParent.Children.Add(CatPrcLabel, 1, 1);
            myParent.Children.Add (DescrLabel, 2, 1);  
            Grid.SetColumnSpan(DescrLabel, 3);

            // The caption and value pairs for the plant and sell dates sit in the third row,
            // across columns 1 to 4.
            myParent.Children.Add(PlantdateLabel, 1,2);
            myParent.Children.Add(PlantdateValue, 2,2);
            myParent.Children.Add(SelldateLabel, 3,2);
            myParent.Children.Add(SelldateValue, 4,2);

            // The grid gets 3 units of padding above and below, and 2 units between its rows.
            myParent.Padding = new Thickness(0, 3, 0, 3);
            myParent.RowSpacing = 2;

            View = myParent;

            // This shouldn't be needed, but the Unfocus event doesn't seem to fire unless this event 
            // handler is added.

            Tapped += (sender, e) =>
            {
                // Focusing the entry raises its Focused event, so onFocus marks CellItem as
                // focused.
                QtyEntry.Focus();
            };

            // This is a hack, but otherwise clicking the label leaves no indication that a focus event
            // has taken place.
 
            _itemTapped = new TapGestureRecognizer();
            // The handler does nothing; only the presence of the recognizer on the labels below
            // matters.
            _itemTapped.Tapped += (sender, e) =>
            {
            };

            // All five labels share this one recognizer; AvailLabel, CatPrcLabel and
            // PlantdateLabel get none.
            PltnmeLabel.GestureRecognizers.Add(_itemTapped);
            DescrLabel.GestureRecognizers.Add(_itemTapped);
            PlantdateValue.GestureRecognizers.Add(_itemTapped);
            SelldateLabel.GestureRecognizers.Add(_itemTapped);
            SelldateValue.GestureRecognizers.Add(_itemTapped);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                // The context must be a TrackidCellViewModel or a subclass; any other type makes
                // this cast throw.
                CellItem = (TrackidCellViewModel)BindingContext;
            }
            else
            {
                // With no context there is nothing to bind, so the visible values are blanked by
                // hand to stop a reused cell from showing the previous row's values; ClearValue
                // keeps the bindings for the next row, and the captions stay.
                CellItem = null;
                AvailLabel.ClearValue(Label.TextProperty);
                PltnmeLabel.ClearValue(Label.TextProperty);
                CatPrcLabel.ClearValue(Label.TextProperty);
                DescrLabel.ClearValue(Label.TextProperty);
                PlantdateValue.ClearValue(Label.TextProperty);
                SelldateValue.ClearValue(Label.TextProperty);
                // The entry is emptied by setting its Text, not by ClearValue as the labels are.
                QtyEntry.Text = "";
            }
        }

        /// <summary>
        /// Runs on the entry's Focused event and only sets the flag; CellItem must be non-null
        /// here.
        /// </summary>
        public void onFocus (object sender, FocusEventArgs e)
        {
            CellItem.IsFocused = true;
        }

        /// <summary>
        /// The flag is cleared on every Unfocused event, but SaveIt runs only if the entry no
        /// longer reports focus when this handler runs. For example, after the user types 12 and
        /// taps elsewhere, QtyStr already holds "12" through the binding, and SaveIt is then
        /// called.
        /// </summary>
        public void SaveValue(object sender, FocusEventArgs e) // In a Unfocus event handler
        {
            CellItem.IsFocused = false;
            if (!QtyEntry.IsFocused)
            {
                CellItem.SaveIt();
            }
        }
    }
}
