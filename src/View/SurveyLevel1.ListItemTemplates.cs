/*
 * Builds, in code, the three list templates that SurveyLevel1 uses: one for name rows, one for
 * caption rows and one for group headers. Each template wraps a factory lambda that runs once for
 * every cell the list creates, so each row gets its own controls, bindings and name scope. The two
 * row templates stack a background image and a switch-plus-label strip in the same grid cell and
 * bind the switch to the item's Selected value. Only the caption template also sends switch
 * changes to the page's Switchfor_CheckBox_Toggled handler.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace QuaveVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// Returns the template for rows whose text comes from Data.Name. Nothing is built here;
        /// the lambda below runs each time the list needs a new cell.
        /// </summary>
        private DataTemplate CreateNameItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // A single star row and column, so the image and the stack below are both placed
                // in cell 0,0 and overlap instead of sitting side by side.
                Grid _grid1 = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };

                // The 55 height request gives each row its visible height, since the grid's one
                // row has no fixed size of its own.
                Image _image1 = new Image
                {
                    Source = "Img_ListviewItemBg.png",
                    Aspect = Aspect.AspectFill,
                    Margin = new Thickness(2, 5, 2, 5),
                    HeightRequest = 55,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };

                StackLayout _stack1 = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(8),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(15, 0, 0, 0)
                };

                // The StyleId matches the name registered in the cell's name scope further down.
                Switch _switch1 = new Switch
                {
                    StyleId = "Switchfor_CheckBox",
                    HeightRequest = 35,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 3, 0, 0)
                };
                // The path is read from each row's BindingContext. IsToggled binds two-way by
                // default, so tapping the switch writes back to the item's Selected.
                _switch1.SetBinding(Switch.IsToggledProperty, "Selected");

                Label _label1 = new Label
                {
                    HeightRequest = 35,
                    FontSize = App.LabelfontSize,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
                    HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Start"),
                    TextColor = Color.White,
                    Margin = new Thickness(5)
                };
                // The path goes through the item's Data object. If Data is null, the binding
                // resolves to nothing and the label stays blank.
                _label1.SetBinding(Label.TextProperty, "Data.Name");

                _stack1.Children.Add(_switch1);
                _stack1.Children.Add(_label1);

                // Children added first are drawn underneath, so the image must be added before the
                // stack or it would cover the switch and label.
                _grid1.Children.Add(_image1, 0, 0);  // row 0 col 0
                _grid1.Children.Add(_stack1, 0, 0);  // row 0 col 0
                var root = new ViewCell();
                // A fresh scope for every cell, so the same name can be registered in every row
                // without clashing with other rows.
                Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(root, nameScope);
                nameScope.RegisterName("Switchfor_CheckBox", _switch1);
                root.View = _grid1;
                return root;
            });
        }

        /// <summary>
        /// Same layout as the name template, but for rows showing Data.caption, with a Toggled
        /// handler attached.
        /// </summary>
        private DataTemplate CreateCaptionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // An Auto row, unlike the star row in the name template, sizes itself to the
                // 55-high image.
                Grid _grid1 = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } },
                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };

                Image _image1 = new Image
                {
                    StyleId = "ImgFor_TopItmBg",
                    Source = "Img_ListviewItemBg.png",
                    Aspect = Aspect.AspectFill,
                    Margin = new Thickness(2, 5, 2, 5),
                    HeightRequest = 55,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                StackLayout _stack1 = new StackLayout
                {
                    StyleId = "GF_t",
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(8),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                Switch _switch1 = new Switch
                {
                    StyleId = "Switchfor_CheckBox",
                    HeightRequest = 35,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 3, 0, 0)
                };
                // The handler is attached before the binding is set. So Toggled also fires when
                // the binding applies a true Selected to a new or reused cell, not only when the
                // user taps.
                _switch1.Toggled += Switchfor_CheckBox_Toggled;
                _switch1.SetBinding(Switch.IsToggledProperty, "Selected");


                Label _label1 = new Label
                {
                    HeightRequest = 35,
                    FontSize = App.LabelfontSize,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.White,
                    Margin = new Thickness(5)
                };
                // Binding paths are case-sensitive, so this needs a lowercase caption property on
                // Data.
                _label1.SetBinding(Label.TextProperty, "Data.caption");

                _stack1.Children.Add(_switch1);
                _stack1.Children.Add(_label1);

                _grid1.Children.Add(_image1, 0, 0);  // row 0 col 0
                _grid1.Children.Add(_stack1, 0, 0);  // row 0 col 0
                var root = new ViewCell();
                Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(root, nameScope);
                // All three named controls are registered in this cell's own scope.
                nameScope.RegisterName("ImgFor_TopItmBg", _image1);
                nameScope.RegisterName("GF_t", _stack1);
                nameScope.RegisterName("Switchfor_CheckBox", _switch1);
                root.View = _grid1;
                return root;
            });
        }

        /// <summary>
        /// Returns the group header template. It binds to the group object's cDesc text and its
        /// Color for the background.
        /// </summary>
        private DataTemplate CreateHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                Label _label1 = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = App.LabelfontSize,
                    Margin = new Thickness(4),
                    TextColor = Color.Black
                };
                _label1.SetBinding(Label.TextProperty, "cDesc");

                // Padding 0 on the frame leaves the inner stack's padding of 7 as the only
                // spacing, and clipping keeps that content inside the rounded corners.
                Frame _frame1 = new Frame
                {
                    HasShadow = false,
                    IsClippedToBounds = true,
                    CornerRadius = 6,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    OutlineColor = Color.Silver,
                    Padding = new Thickness(0),
                    Margin = new Thickness(5),
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Padding = new Thickness(7),
                        Children = { _label1 }
                    }
                };
                // Binding the frame's background to Color lets each group supply its own header
                // color.
                _frame1.SetBinding(VisualElement.BackgroundColorProperty, "Color");

                var root = new ViewCell();
                // The cell gets a name scope like the row templates, although no names are
                // registered in it.
                Xamarin.Forms.Internals.NameScope.SetNameScope(root, new Xamarin.Forms.Internals.NameScope());
                root.View = _frame1;
                return root;
            });
        }
    }
}
