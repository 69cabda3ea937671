/*
 * Defines the page's parameterless constructor and a static factory for list cells, each showing
 * one bound text value in a grey horizontal strip inside a silver-outlined frame. The factory
 * keeps no state.
 */
using QuaveVan.DataModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    //[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyLevel1 : ContentPage
    {
        public SurveyLevel1()
        {
            // Loads the page's XAML layout; named elements exist only after this runs.
            InitializeComponent();
        }

        private static DataTemplate CreateItemTemplate()
        {
            // The lambda runs once per created cell, so every row gets its own views.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = App.LabelfontSize,
                    Margin = new Thickness(3),
                    TextColor = Color.Black
                };
                // Reads cDesc from each row's bound item.
                label.SetBinding(Label.TextProperty, new Binding("cDesc"));

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = new Color(0.8, 0.8, 0.8, 1),
                    Padding = new Thickness(1)
                };
                stack.Children.Add(label);

                var frame = new Frame
                {
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    OutlineColor = Color.Silver,
                    Padding = new Thickness(1),
                    Margin = new Thickness(1),
                    Content = stack
                };

                var cell = new ViewCell();
                // The frame wraps the whole row.
                cell.View = frame;
                return cell;
            });
        }
    }
}
