/*
 * Builds, in code, the row template for the page's question list. Each row is a ViewCell holding a
 * rounded frame with a four-row, three-column grid. FindStaticResource supplies the icon font,
 * looked up first in the page's resources and then in the application's. Most visuals are bound by
 * path to the row's binding context, so the item decides colours, icon visibility, question text,
 * answer and which buttons show. Button clicks go to the page's own handlers, and named elements
 * are registered in a per-cell name scope after the tree is built.
 */
using QuaveVan.Model;
using QuaveVan.ViewModel;
using QuaveVan.dbase;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// Looks up a key in the page's dictionary first and only on a miss in the application's,
        /// so a page-level entry with the same key wins. Returns null when neither holds the key.
        /// Callers cast with as, so they also get null when the value has another type.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// The returned template runs its factory each time the list needs a new row, so every cell
        /// gets its own control tree, name scope and event subscriptions.
        /// </summary>
        private DataTemplate CreateQuestionTemplate()
        {
            return new DataTemplate(() =>
            {
                // Read once per cell. If the key is missing or its value is not a string,
                // fontAwesome is null and the icon labels get a null FontFamily.
                var fontAwesome = FindStaticResource("FontAwesome") as string;

                var cell = new ViewCell();
                // A separate name scope per cell lets every row register the same names without
                // clashing with other rows or with the page.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                // Registers an element under a name in this cell's scope. It copies the name into
                // StyleId only when none is set, so an existing StyleId is kept.
                void Register(string name, Element element)
                {
                    ((INameScope)nameScope).RegisterName(name, element);
                    if (element.StyleId == null)
                        element.StyleId = name;
                }

                var frameForTemplate = new Frame
                {
                    IsClippedToBounds = true,
                    CornerRadius = 6f,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    BorderColor = Color.Transparent,
                    Padding = new Thickness(0),
                    Margin = new Thickness(4)
                };
                // Binding paths given without a source resolve against the cell's binding context,
                // which is the list item. Here the item's CColor sets the card background.
                frameForTemplate.SetBinding(VisualElement.BackgroundColorProperty, "CColor");

                var gridForTemplate = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The grid copies the frame's HeightRequest, and the icon panel and both quick
                // buttons copy it too, so one height set on the frame flows to all of them. While
                // it keeps its default of -1, no explicit height is requested.
                gridForTemplate.SetBinding(VisualElement.HeightRequestProperty, new Binding("HeightRequest", source: frameForTemplate));
                // There are four Auto rows: the description goes in row 0, the answer in row 1 and
                // the prompt buttons in row 3. The columns hold icons (Auto), text (Star, taking
                // the remaining width) and quick buttons (Auto).
                gridForTemplate.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridForTemplate.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridForTemplate.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridForTemplate.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                gridForTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                gridForTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                gridForTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Icon column
                var sPanelForIcons = new StackLayout
                {
                    WidthRequest = 45d,
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 9, 0, 9)
                };
                // Spans all four rows of column 0 and is requested 45 wide, so the icons stack
                // beside the whole question.
                Grid.SetRow(sPanelForIcons, 0);
                Grid.SetColumn(sPanelForIcons, 0);
                Grid.SetRowSpan(sPanelForIcons, 4);
                sPanelForIcons.SetBinding(VisualElement.HeightRequestProperty, new Binding("HeightRequest", source: gridForTemplate));

                var lblForCheckBox = new Label
                {
                    FontFamily = fontAwesome,
                    Margin = new Thickness(5, 8, 2, 3),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = App.LabelfontSize
                };
                // FallbackValue applies only when the IconColor path cannot be resolved on the
                // item. The label shows only while LCAPTION is true.
                lblForCheckBox.SetBinding(Label.TextColorProperty, new Binding("IconColor") { FallbackValue = "White" });
                lblForCheckBox.SetBinding(Label.TextProperty, "Icon");
                lblForCheckBox.SetBinding(VisualElement.IsVisibleProperty, "LCAPTION");
                sPanelForIcons.Children.Add(lblForCheckBox);

                // Each fixed icon below has its own visibility flag, so any combination can show,
                // stacked top to bottom in the order they are added.
                var lblForIndent1 = new Label
                {
                    FontFamily = fontAwesome,
                    Margin = new Thickness(5, 8, 2, 3),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.Black,
                    Text = "\uF0FE",
                    FontSize = App.LabelfontSize
                };
                lblForIndent1.SetBinding(VisualElement.IsVisibleProperty, "FlagForIndent1");
                sPanelForIcons.Children.Add(lblForIndent1);

                var lblForIndent2 = new Label
                {
                    FontFamily = fontAwesome,
                    Margin = new Thickness(10, 8, 2, 3),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.Black,
                    Text = "\uF03C",
                    FontSize = App.LabelfontSize
                };
                lblForIndent2.SetBinding(VisualElement.IsVisibleProperty, "FlagForIndent2");
                sPanelForIcons.Children.Add(lblForIndent2);

                var lblForBlack = new Label
                {
                    FontFamily = fontAwesome,
                    Margin = new Thickness(4, 2, 2, 3),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.Black,
                    Text = "\uF138",
                    FontSize = App.LabelfontSize
                };
                lblForBlack.SetBinding(VisualElement.IsVisibleProperty, "FlagForBlack");
                sPanelForIcons.Children.Add(lblForBlack);

                // Uses the same glyph as lblForBlack but takes its colour from CChoosenColor
                // instead of black, and it is shown under its own flag.
                var lblForAnswerColor = new Label
                {
                    FontFamily = fontAwesome,
                    Margin = new Thickness(4, 2, 2, 3),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = "\uF138",
                    FontSize = App.LabelfontSize
                };
                lblForAnswerColor.SetBinding(Label.TextColorProperty, "CChoosenColor");
                lblForAnswerColor.SetBinding(VisualElement.IsVisibleProperty, "FlagFor_CChoosenColor");
                sPanelForIcons.Children.Add(lblForAnswerColor);

                // The note and photo icons are gray and aligned to the start rather than centred.
                // Each is shown by its own flag.
                var lblForNoteIcon = new Label
                {
                    FontFamily = fontAwesome,
                    Margin = new Thickness(4, 0, 0, 3),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Text = "\uF044",
                    TextColor = Color.Gray,
                    FontSize = App.LabelfontSize
                };
                lblForNoteIcon.SetBinding(VisualElement.IsVisibleProperty, "CNoteShowHide");
                sPanelForIcons.Children.Add(lblForNoteIcon);

                var lblForPhotoIcon = new Label
                {
                    FontFamily = fontAwesome,
                    Margin = new Thickness(4, 0, 0, 3),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Text = "\uF03E",
                    TextColor = Color.Gray,
                    FontSize = App.LabelfontSize
                };
                lblForPhotoIcon.SetBinding(VisualElement.IsVisibleProperty, "CPhotoShowHide");
                sPanelForIcons.Children.Add(lblForPhotoIcon);

                gridForTemplate.Children.Add(sPanelForIcons);

                // Quick answer buttons
                var btnForQ = new Button
                {
                    WidthRequest = App.QBtnWidth,
                    Margin = new Thickness(0, 1),
                    BorderColor = Color.FromHex("#A9FD8B"),
                    BackgroundColor = Color.FromHex("#A9FD8B"),
                    Text = "OK",
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BorderWidth = 1d,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    FontSize = App.ButtonMicroFonSize,
                    FontAttributes = FontAttributes.Bold
                };
                // Both quick buttons sit in the same cell, column 2 spanning rows 0 to 3. lOKOn
                // and lEAOn choose which shows, and if both are true the A button, added later, is
                // drawn over OK.
                Grid.SetRow(btnForQ, 0);
                Grid.SetRowSpan(btnForQ, 4);
                Grid.SetColumn(btnForQ, 2);
                btnForQ.SetBinding(VisualElement.HeightRequestProperty, new Binding("HeightRequest", source: frameForTemplate));
                // Both buttons use one handler, which receives the clicked button as sender.
                btnForQ.Clicked += BtnFor_QAnswer_Clicked;
                btnForQ.SetBinding(VisualElement.IsVisibleProperty, "lOKOn");
                gridForTemplate.Children.Add(btnForQ);

                var btnForA = new Button
                {
                    WidthRequest = App.QBtnWidth,
                    Margin = new Thickness(0, 1),
                    BorderColor = Color.Red,
                    BackgroundColor = Color.Red,
                    Text = "A",
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BorderWidth = 1d,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    FontSize = App.ButtonMicroFonSize,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetRow(btnForA, 0);
                Grid.SetRowSpan(btnForA, 4);
                Grid.SetColumn(btnForA, 2);
                btnForA.SetBinding(VisualElement.HeightRequestProperty, new Binding("HeightRequest", source: frameForTemplate));
                btnForA.Clicked += BtnFor_QAnswer_Clicked;
                btnForA.SetBinding(VisualElement.IsVisibleProperty, "lEAOn");
                gridForTemplate.Children.Add(btnForA);

                // Question text and answer
                var lblDescription = new Label
                {
                    FontSize = App.LabelfontSize,
                    Margin = new Thickness(3, 7, 0, 0),
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.None,
                    HorizontalOptions = LayoutOptions.Fill,
                    WidthRequest = App.Moin25CurrentWidth
                };
                // Sits in row 0 of the Star column. The WidthRequest from App.Moin25CurrentWidth
                // is the requested width for both text labels.
                Grid.SetRow(lblDescription, 0);
                Grid.SetColumn(lblDescription, 1);
                lblDescription.SetBinding(Label.TextProperty, "mdesc_long");
                gridForTemplate.Children.Add(lblDescription);

                var lblAnswer = new Label
                {
                    FontSize = App.LabelfontSize,
                    Margin = new Thickness(11, 0, 0, 0),
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    IsVisible = true,
                    WidthRequest = App.Moin25CurrentWidth
                };
                Grid.SetRow(lblAnswer, 1);
                Grid.SetColumn(lblAnswer, 1);
                // Bold answer text in row 1, indented 11 from the left. It is always visible, so
                // it shows blank when CAnswer is empty or null.
                lblAnswer.SetBinding(Label.TextProperty, "CAnswer");
                gridForTemplate.Children.Add(lblAnswer);

                // Yes / No / All prompt
                var sPanelForPrompt = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(1, 0, 1, 3)
                };
                // Sits in row 3 and spans all three columns, so it overlaps the icon panel and
                // quick buttons, which span rows 0 to 3. Because it is added after them, it draws
                // on top. Its visibility follows LPROMPT, and hiding it hides Yes, No and All
                // together.
                Grid.SetRow(sPanelForPrompt, 3);
                Grid.SetColumn(sPanelForPrompt, 0);
                Grid.SetColumnSpan(sPanelForPrompt, 3);
                sPanelForPrompt.SetBinding(VisualElement.IsVisibleProperty, "LPROMPT");

                var btnYes = new Button
                {
                    CornerRadius = 18,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = App.BtnYesWidth,
                    HeightRequest = App.BtnYesHeight,
                    FontSize = App.ButtonFontSize,
                    Text = "Yes",
                    TextColor = Color.White
                };
                // Yes and No take their background colours from the item, while All has a fixed
                // colour.
                btnYes.SetBinding(VisualElement.BackgroundColorProperty, "BtnYes_BGColor");
                btnYes.Clicked += BtnYes_Clicked;
                sPanelForPrompt.Children.Add(btnYes);

                var btnNo = new Button
                {
                    CornerRadius = 18,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = App.BtnNoWidth,
                    HeightRequest = App.BtnNoHeight,
                    FontSize = App.ButtonFontSize,
                    Text = "No",
                    TextColor = Color.White
                };
                btnNo.SetBinding(VisualElement.BackgroundColorProperty, "BtnNO_BGColor");
                btnNo.Clicked += BtnNo_Clicked;
                sPanelForPrompt.Children.Add(btnNo);

                // All reuses BtnNoHeight, so it matches the No button's height. It appears only
                // while AnswerAll_IsOn is true.
                var btnForQAnswerAll = new Button
                {
                    CornerRadius = 18,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = App.BtnAllWidth,
                    BackgroundColor = Color.FromHex("#3F1969"),
                    HeightRequest = App.BtnNoHeight,
                    FontSize = App.ButtonFontSize,
                    Text = "All",
                    TextColor = Color.White
                };
                btnForQAnswerAll.Clicked += BtnFor_QAnswerAll_Clicked;
                btnForQAnswerAll.SetBinding(VisualElement.IsVisibleProperty, "AnswerAll_IsOn");
                sPanelForPrompt.Children.Add(btnForQAnswerAll);

                gridForTemplate.Children.Add(sPanelForPrompt);

                // Attaches the finished tree: the grid goes inside the frame, and the frame
                // becomes the cell's view.
                frameForTemplate.Content = gridForTemplate;
                cell.View = frameForTemplate;

                // Registers fifteen elements by name in this cell's scope. lblDescription,
                // lblAnswer and sPanelForPrompt are not registered, and each StyleId is set to its
                // name unless it is already set.
                Register("FrameFor_Template", frameForTemplate);
                Register("GridForTemplate", gridForTemplate);
                Register("SPanelFor_Icons", sPanelForIcons);
                Register("LblFor_CheckBox", lblForCheckBox);
                Register("LblFor_Indent1", lblForIndent1);
                Register("LblFor_Indent2", lblForIndent2);
                Register("LblFor_Black", lblForBlack);
                Register("LblFor_AnswerColor", lblForAnswerColor);
                Register("LblFor_NoteIcon", lblForNoteIcon);
                Register("LblFor_PhotoIcon", lblForPhotoIcon);
                Register("BtnFor_Q", btnForQ);
                Register("BtnFor_A", btnForA);
                Register("BtnYes", btnYes);
                Register("BtnNo", btnNo);
                Register("BtnFor_QAnswerAll", btnForQAnswerAll);

                // Each call returns a new cell whose bindings take effect once the list sets its
                // binding context.
                return cell;
            });
        }
    }
}
