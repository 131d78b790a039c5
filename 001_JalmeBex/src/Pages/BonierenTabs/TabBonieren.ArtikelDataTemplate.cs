/*
 * Builds, in code, the list cell for one bound item. The cell is a two-column grid with three
 * layers stacked in the order they are added. The bottom layer draws thin divider lines. The
 * middle layer shows labels bound to the item's properties. The top layer is a row of transparent
 * tap areas that forward taps to handlers on the page held in root. The converters come from
 * root's resources, or else from the application's, so root must be set before LoadDataTemplate
 * runs.
 */
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeBex.Pages.BonierenTabs {
	public partial class TabBonieren : ContentPage {
		private sealed partial class ArtikelDataTemplate {
		internal object[] parentValues;
		/// <summary>
		/// Page that supplies resources and tap handlers; a null value makes FindResource and the
		/// handler wiring throw NullReferenceException.
		/// </summary>
		internal TabBonieren root;

			/// <summary>
			/// Each call builds a new element tree, so no two cells share labels or gesture
			/// recognizers; the ViewCell is returned typed as object.
			/// </summary>
			internal object LoadDataTemplate() {
				// Computed once and reused for every label that uses the medium font size.
				double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
				// All converters are resolved before any view is built, so a missing key fails
				// here, before half a cell exists.
				IValueConverter boolInverter = (IValueConverter)FindResource("BoolInverter");
				IValueConverter stornoFarbe = (IValueConverter)FindResource("StornoFarbe");
				IValueConverter toCurrency = (IValueConverter)FindResource("ToCurreny");

				Grid grid = new Grid();
				// Column 0 takes whatever width is left (star) and column 1 sizes to content; only
				// content is placed in column 0, while background and tap layers span both.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				// Added to the grid first, so it is drawn beneath the content and the tap layer.
				StackLayout background = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetColumnSpan(background, 2);
				background.Children.Add(new BoxView {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Color.Transparent
				});
				// The 1-unit WhiteSmoke boxes form vertical divider lines, and the two
				// FillAndExpand boxes share the leftover width. The trailing 48-unit box mirrors
				// the 50-unit menu area, so the lines fall near the borders between the tap areas.
				background.Children.Add(new BoxView {
					WidthRequest = 1d,
					HorizontalOptions = LayoutOptions.End,
					BackgroundColor = Color.WhiteSmoke
				});
				background.Children.Add(new BoxView {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Color.Transparent
				});
				background.Children.Add(new BoxView {
					WidthRequest = 1d,
					BackgroundColor = Color.WhiteSmoke
				});
				background.Children.Add(new BoxView {
					WidthRequest = 48d,
					BackgroundColor = Color.Transparent
				});
				grid.Children.Add(background);

				StackLayout content = new StackLayout {
					VerticalOptions = LayoutOptions.FillAndExpand,
					Margin = new Thickness(0d, 5d, 0d, 5d)
				};
				Grid.SetColumn(content, 0);

				StackLayout infoPanel = new StackLayout {
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.End
				};
				// Visibility is BonInfoArt passed through the BoolInverter resource, while
				// infoPriceLabel binds the same property unconverted.
				infoPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BonInfoArt", converter: boolInverter));

				StackLayout quantityPanel = new StackLayout {
					WidthRequest = 50d,
					Orientation = StackOrientation.Vertical,
					Padding = new Thickness(0d)
				};

				Label quantityLabel = new Label {
					BackgroundColor = Color.Transparent,
					FontSize = mediumSize,
					Margin = new Thickness(0d)
				};
				quantityLabel.SetBinding(Label.TextProperty, new Binding("Menge", BindingMode.OneWay));
				// The quantity, "x ", price and article labels all take their colour from Menge
				// via StornoFarbe, so they recolour together whenever Menge changes.
				quantityLabel.SetBinding(Label.TextColorProperty, new Binding("Menge", converter: stornoFarbe));
				quantityPanel.Children.Add(quantityLabel);

				Label timesLabel = new Label {
					BackgroundColor = Color.Transparent,
					Text = "x ",
					FontSize = mediumSize,
					Margin = new Thickness(0d)
				};
				timesLabel.SetBinding(Label.TextColorProperty, new Binding("Menge", converter: stornoFarbe));
				quantityPanel.Children.Add(timesLabel);

				infoPanel.Children.Add(quantityPanel);

				Label priceLabel = new Label {
					BackgroundColor = Color.Transparent,
					FontSize = mediumSize,
					VerticalOptions = LayoutOptions.End,
					VerticalTextAlignment = TextAlignment.End,
					LineBreakMode = LineBreakMode.TailTruncation
				};
				// Text goes through the ToCurreny converter, whereas infoPriceLabel shows the raw
				// PreisBonieren value.
				priceLabel.SetBinding(Label.TextProperty, new Binding("PreisBonieren", converter: toCurrency));
				priceLabel.SetBinding(Label.TextColorProperty, new Binding("Menge", converter: stornoFarbe));
				infoPanel.Children.Add(priceLabel);

				Label werWoLabel = new Label {
					BackgroundColor = Color.Transparent,
					VerticalTextAlignment = TextAlignment.End,
					VerticalOptions = LayoutOptions.End,
					HorizontalTextAlignment = TextAlignment.End,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					LineBreakMode = LineBreakMode.TailTruncation,
					Margin = new Thickness(0d, 0d, 5d, 0d)
				};
				werWoLabel.SetBinding(Label.TextProperty, new Binding("WerWoText"));
				infoPanel.Children.Add(werWoLabel);

				content.Children.Add(infoPanel);

				StackLayout articlePanel = new StackLayout {
					Orientation = StackOrientation.Vertical
				};

				Label artLabel = new Label {
					BackgroundColor = Color.Transparent,
					VerticalOptions = LayoutOptions.Start,
					VerticalTextAlignment = TextAlignment.Start,
					FontAttributes = FontAttributes.Bold,
					FontSize = mediumSize
				};
				artLabel.SetBinding(Label.TextProperty, new Binding("ArtText"));
				artLabel.SetBinding(Label.TextColorProperty, new Binding("Menge", converter: stornoFarbe));
				articlePanel.Children.Add(artLabel);

				Label infoPriceLabel = new Label {
					BackgroundColor = Color.Transparent,
					FontAttributes = FontAttributes.Bold,
					FontSize = mediumSize,
					VerticalOptions = LayoutOptions.End,
					VerticalTextAlignment = TextAlignment.End,
					LineBreakMode = LineBreakMode.TailTruncation
				};
				infoPriceLabel.SetBinding(Label.TextProperty, new Binding("PreisBonieren"));
				infoPriceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BonInfoArt"));
				articlePanel.Children.Add(infoPriceLabel);

				Label zubereitungLabel = new Label {
					BackgroundColor = Color.Transparent,
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.End,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					LineBreakMode = LineBreakMode.TailTruncation,
					Margin = new Thickness(0d, 0d, 5d, 0d)
				};
				zubereitungLabel.SetBinding(Label.TextProperty, new Binding("ZubereitungsText"));
				articlePanel.Children.Add(zubereitungLabel);

				content.Children.Add(articlePanel);
				grid.Children.Add(content);

				// Added last, so it lies on top of the whole row and receives taps anywhere on it;
				// its transparent boxes still take gestures because each carries its own
				// recognizer.
				StackLayout tapPanel = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(0d),
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetColumnSpan(tapPanel, 2);

				BoxView plusArea = new BoxView {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Color.Transparent
				};
				TapGestureRecognizer plusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				// The page's handler receives the tapped BoxView as sender, whose inherited
				// BindingContext is the row's item.
				plusTap.Tapped += root.Plus_Clicked;
				plusArea.GestureRecognizers.Add(plusTap);
				tapPanel.Children.Add(plusArea);

				BoxView minusArea = new BoxView {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Color.Transparent
				};
				TapGestureRecognizer minusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				minusTap.Tapped += root.Minus_Clicked;
				minusArea.GestureRecognizers.Add(minusTap);
				tapPanel.Children.Add(minusArea);

				BoxView menueArea = new BoxView {
					WidthRequest = 50d,
					BackgroundColor = Color.Transparent
				};
				TapGestureRecognizer menueTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				menueTap.Tapped += root.Menue_Clicked;
				menueArea.GestureRecognizers.Add(menueTap);
				tapPanel.Children.Add(menueArea);

				grid.Children.Add(tapPanel);

				// The grid is wrapped in a ViewCell because list views need a Cell as the template
				// result.
				ViewCell cell = new ViewCell();
				cell.View = grid;
				return cell;
			}

			/// <summary>
			/// Page resources are checked first, so they override application-wide entries with the
			/// same key. The fallback indexer throws KeyNotFoundException if neither dictionary
			/// holds the key.
			/// </summary>
			private object FindResource(string key) {
				if (root.Resources != null && root.Resources.TryGetValue(key, out object value)) {
					return value;
				}
				return Application.Current.Resources[key];
			}
		}
	}
}
