/*
 * Builds in code the visual tree for one list row showing a survey question: a rounded frame
 * holding a grid of four rows and three columns. A column of status icons sits on the left, the
 * question and answer text in the middle, OK and A buttons on the right, and a Yes/No/All strip
 * runs along the bottom. LoadDataTemplate creates a new ViewCell with its own name scope on every
 * call. It sets each element's fixed look, binds text, colors and visibility to properties of the
 * row's binding context, and wires the buttons' Clicked events to handlers on root. FindResource
 * supplies the icon font, looking in root's resources before the application's.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuaveVan.View {
    public partial class SurveyLevel1 : ContentPage {
        private sealed partial class QuestionCellTemplate {
            /// <summary>
            /// Each call returns a new ViewCell typed as object, and no element is shared between
            /// rows, so a binding or handler set here affects only this cell. The steps keep a
            /// fixed order: create and name the elements, configure each one and add it to its
            /// parent from the inside out, then put the grid in the frame and the frame in the
            /// cell.
            /// </summary>
            internal object LoadDataTemplate() {
                Frame frame;
                Grid grid;
                StackLayout stackLayout;
                StackLayout stackLayout1;
                Label label;
                Label label6;
                Label label7;
                Label label8;
                Label label9;
                Label label10;
                Label label2;
                // label3 and label4 are created here but never registered in the name scope below,
                // so unlike the named elements they cannot be found by name within the cell.
                Label label3 = new Label();
                Label label4 = new Label();
                Button button;
                Button button1;
                Button button2;
                Button button3;
                Button button4;
                ViewCell viewCell = new ViewCell();
                // The scope is attached to the ViewCell, so the names registered below belong to
                // this cell only. Because every call builds a new scope, each row can reuse the
                // same names without clashing.
                var nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);
                ((INameScope)nameScope).RegisterName("FrameFor_Template", frame = new Frame());
                ((INameScope)nameScope).RegisterName("GridForTemplate", grid = new Grid());
                ((INameScope)nameScope).RegisterName("SPanelFor_Icons", stackLayout = new StackLayout());
                ((INameScope)nameScope).RegisterName("LblFor_CheckBox", label = new Label());
                ((INameScope)nameScope).RegisterName("LblFor_Indent1", label6 = new Label());
                ((INameScope)nameScope).RegisterName("LblFor_Indent2", label7 = new Label());
                ((INameScope)nameScope).RegisterName("LblFor_Black", label8 = new Label());
                ((INameScope)nameScope).RegisterName("LblFor_AnswerColor", label9 = new Label());
                ((INameScope)nameScope).RegisterName("LblFor_NoteIcon", label10 = new Label());
                ((INameScope)nameScope).RegisterName("LblFor_PhotoIcon", label2 = new Label());
                ((INameScope)nameScope).RegisterName("BtnFor_Q", button = new Button());
                ((INameScope)nameScope).RegisterName("BtnFor_A", button1 = new Button());
                ((INameScope)nameScope).RegisterName("BtnYes", button2 = new Button());
                ((INameScope)nameScope).RegisterName("BtnNo", button3 = new Button());
                ((INameScope)nameScope).RegisterName("BtnFor_QAnswerAll", button4 = new Button());
                // stackLayout1, the bottom button strip, is also left out of the name scope.
                stackLayout1 = new StackLayout();
                // Clipping keeps children inside the frame's 6-unit rounded corners. With zero
                // padding the grid reaches the frame's edge, and the 4-unit margin on every side
                // leaves 4 + 4 = 8 units between the frames of two stacked rows.
                frame.SetValue(Layout.IsClippedToBoundsProperty, true);
                frame.SetValue(Frame.CornerRadiusProperty, 6f);
                frame.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                frame.SetValue(Frame.HasShadowProperty, false);
                frame.SetValue(Frame.OutlineColorProperty, Color.Transparent);
                frame.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(4d));
                frame.SetValue(Layout.PaddingProperty, new Thickness(0d));
                // The whole card's background comes from the row's CColor. The binding has no
                // Source, so it resolves against the cell's BindingContext, which every element
                // below inherits.
                frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding {Path = "CColor"});
                grid.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                grid.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                ((DefinitionCollection<RowDefinition>)grid.GetValue(Grid.RowDefinitionsProperty)).Add(new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("55")});
                ((DefinitionCollection<RowDefinition>)grid.GetValue(Grid.RowDefinitionsProperty)).Add(new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")});
                ((DefinitionCollection<RowDefinition>)grid.GetValue(Grid.RowDefinitionsProperty)).Add(new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")});
                ((DefinitionCollection<RowDefinition>)grid.GetValue(Grid.RowDefinitionsProperty)).Add(new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")});
                ((DefinitionCollection<ColumnDefinition>)grid.GetValue(Grid.ColumnDefinitionsProperty)).Add(new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")});
                ((DefinitionCollection<ColumnDefinition>)grid.GetValue(Grid.ColumnDefinitionsProperty)).Add(new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")});
                ((DefinitionCollection<ColumnDefinition>)grid.GetValue(Grid.ColumnDefinitionsProperty)).Add(new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")});
                // The icon stack spans all four rows, so it runs the card's full height. Its
                // 38-unit width request sets the width of the Auto first column.
                stackLayout.SetValue(Grid.RowProperty, 0);
                stackLayout.SetValue(Grid.ColumnProperty, 0);
                stackLayout.SetValue(Grid.RowSpanProperty, 4);
                stackLayout.SetValue(VisualElement.WidthRequestProperty, 38d);
                stackLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
                stackLayout.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                stackLayout.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                stackLayout.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0d));
                // Every icon label uses the same font resource, fetched through FindResource each
                // time. Margins are given as left, top, right, bottom, so (5, 8, 1, 3) leaves 8
                // units above the glyph and 5 to its left.
                label.SetValue(Label.FontFamilyProperty, FindResource("FontAwesome"));
                label.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(5d, 8d, 1d, 3d));
                label.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                label.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                // Both the glyph and its color come from the row item. If the IconColor path
                // cannot be resolved, the binding uses the fallback value "White". Visibility is
                // bound to LCAPTION, so this label shows only while that property is true.
                label.SetBinding(Label.TextColorProperty, new Binding {
                    FallbackValue = "White",
                    Path = "IconColor"
                });
                label.SetBinding(Label.TextProperty, new Binding {Path = "Icon"});
                label.SetValue(Label.FontSizeProperty, App.LabelfontSize);
                label.SetBinding(VisualElement.IsVisibleProperty, new Binding {Path = "LCAPTION"});
                // Icons are stacked top to bottom in the order they are added, so moving an Add
                // call reorders the icons.
                stackLayout.Children.Add(label);
                // The remaining icon labels have fixed glyphs and colors, and only their
                // visibility is bound, each to its own flag. A row can therefore show any
                // combination of them at once.
                label6.SetValue(Label.FontFamilyProperty, FindResource("FontAwesome"));
                label6.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(5d, 8d, 1d, 3d));
                label6.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                label6.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                label6.SetValue(Label.TextColorProperty, new Color(0d, 0d, 0d, 1d));
                label6.SetValue(Label.TextProperty, "\uf0fe");
                label6.SetValue(Label.FontSizeProperty, App.LabelfontSize);
                label6.SetBinding(VisualElement.IsVisibleProperty, new Binding {Path = "FlagForIndent1"});
                stackLayout.Children.Add(label6);
                label7.SetValue(Label.FontFamilyProperty, FindResource("FontAwesome"));
                // Same setup as the previous label except for a left margin of 10 instead of 5,
                // which places this glyph further right.
                label7.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(10d, 8d, 1d, 3d));
                label7.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                label7.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                label7.SetValue(Label.TextColorProperty, new Color(0d, 0d, 0d, 1d));
                label7.SetValue(Label.TextProperty, "\uf03c");
                label7.SetValue(Label.FontSizeProperty, App.LabelfontSize);
                label7.SetBinding(VisualElement.IsVisibleProperty, new Binding {Path = "FlagForIndent2"});
                stackLayout.Children.Add(label7);
                // This label and the next share the glyph, margins and layout. They differ only in
                // color: fixed black here, bound to CChoosenColor below. Their separate visibility
                // flags decide which of the two appears.
                label8.SetValue(Label.FontFamilyProperty, FindResource("FontAwesome"));
                label8.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(4d, 2d, 1d, 3d));
                label8.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                label8.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                label8.SetValue(Label.TextColorProperty, new Color(0d, 0d, 0d, 1d));
                label8.SetValue(Label.TextProperty, "\uf138");
                label8.SetValue(Label.FontSizeProperty, App.LabelfontSize);
                label8.SetBinding(VisualElement.IsVisibleProperty, new Binding {Path = "FlagForBlack"});
                stackLayout.Children.Add(label8);
                label9.SetValue(Label.FontFamilyProperty, FindResource("FontAwesome"));
                label9.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(4d, 2d, 1d, 3d));
                label9.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                label9.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                label9.SetBinding(Label.TextColorProperty, new Binding {Path = "CChoosenColor"});
                label9.SetValue(Label.TextProperty, "\uf138");
                label9.SetValue(Label.FontSizeProperty, App.LabelfontSize);
                label9.SetBinding(VisualElement.IsVisibleProperty, new Binding {Path = "FlagFor_CChoosenColor"});
                stackLayout.Children.Add(label9);
                // The last two indicators align to the start vertically instead of centering, and
                // have no top margin.
                label10.SetValue(Label.FontFamilyProperty, FindResource("FontAwesome"));
                label10.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(4d, 0d, 0d, 3d));
                label10.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                label10.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);
                label10.SetValue(Label.TextProperty, "\uf044");
                label10.SetValue(Label.TextColorProperty, Color.Black);
                label10.SetValue(Label.FontSizeProperty, App.LabelfontSize);
                label10.SetBinding(VisualElement.IsVisibleProperty, new Binding {Path = "CNoteShowHide"});
                stackLayout.Children.Add(label10);
                label2.SetValue(Label.FontFamilyProperty, FindResource("FontAwesome"));
                label2.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(4d, 0d, 0d, 3d));
                label2.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                label2.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);
                label2.SetValue(Label.TextProperty, "\uf03e");
                label2.SetValue(Label.TextColorProperty, Color.Black);
                label2.SetValue(Label.FontSizeProperty, App.LabelfontSize);
                label2.SetBinding(VisualElement.IsVisibleProperty, new Binding {Path = "CPhotoShowHide"});
                stackLayout.Children.Add(label2);
                // The icon stack is added to the grid only after all of its labels have been
                // added.
                grid.Children.Add(stackLayout);
                // The OK button and the A button below occupy the same grid area, column 2 across
                // all four rows. Both call BtnFor_QAnswer_Clicked, so a handler can tell them
                // apart only through the sender. Their bindings to lOKOn and lEAOn decide which
                // one is seen. If both are true, A is drawn over OK because it is added later.
                button.SetValue(Grid.RowProperty, 0);
                button.SetValue(Grid.RowSpanProperty, 4);
                button.SetValue(Grid.ColumnProperty, 2);
                button.SetValue(VisualElement.WidthRequestProperty, App.QBtnWidth);
                button.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0d));
                // Background and border use the same color, so the 1-unit border does not show as
                // a separate outline.
                button.SetValue(VisualElement.BackgroundColorProperty, new Color(0.6627451181411743d, 0.9921568632125854d, 0.545098066329956d, 1d));
                button.SetValue(Button.TextProperty, "OK");
                button.SetValue(Button.TextColorProperty, Color.Black);
                button.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                button.SetValue(Button.BorderRadiusProperty, 1);
                button.SetValue(Button.BorderWidthProperty, 1d);
                button.SetValue(Button.BorderColorProperty, new Color(0.6627451181411743d, 0.9921568632125854d, 0.545098066329956d, 1d));
                button.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                button.SetValue(Button.FontSizeProperty, App.ButtonMicroFonSize);
                button.SetValue(Button.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                button.SetBinding(VisualElement.IsVisibleProperty, new Binding {Path = "lOKOn"});
                // The handler belongs to root, not to this template. The sender is this button,
                // whose BindingContext is the row item inherited from the cell.
                button.Clicked += new EventHandler(root.BtnFor_QAnswer_Clicked);
                grid.Children.Add(button);
                button1.SetValue(Grid.RowProperty, 0);
                button1.SetValue(Grid.RowSpanProperty, 4);
                button1.SetValue(Grid.ColumnProperty, 2);
                button1.SetValue(VisualElement.WidthRequestProperty, App.QBtnWidth);
                button1.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0d));
                // The A button mirrors OK's layout but uses red for both background and border.
                button1.SetValue(VisualElement.BackgroundColorProperty, Color.Red);
                button1.SetValue(Button.TextProperty, "A");
                button1.SetValue(Button.TextColorProperty, Color.Black);
                button1.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                button1.SetValue(Button.BorderRadiusProperty, 1);
                button1.SetValue(Button.BorderWidthProperty, 1d);
                button1.SetValue(Button.BorderColorProperty, Color.Red);
                button1.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                button1.SetValue(Button.FontSizeProperty, App.ButtonMicroFonSize);
                button1.SetValue(Button.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                button1.SetBinding(VisualElement.IsVisibleProperty, new Binding {Path = "lEAOn"});
                button1.Clicked += new EventHandler(root.BtnFor_QAnswer_Clicked);
                grid.Children.Add(button1);
                // The question text sits in column 1 across rows 0 and 1, and wraps by word. When
                // the wrapped text needs more than the fixed 55-unit first row, the extra height
                // goes to the Auto second row that it also spans.
                label3.SetValue(Label.FontSizeProperty, App.LabelfontSize);
                label3.SetValue(Grid.RowProperty, 0);
                label3.SetValue(Grid.ColumnProperty, 1);
                label3.SetValue(Grid.RowSpanProperty, 2);
                label3.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(2d, 9d, 0d, 0d));
                label3.SetBinding(Label.TextProperty, new Binding {Path = "mdesc_long"});
                label3.SetValue(Label.TextColorProperty, Color.Black);
                label3.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("None"));
                label3.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.Fill);
                label3.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.Fill);
                label3.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                label3.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
                label3.SetValue(VisualElement.MinimumHeightRequestProperty, 60d);
                // The width request comes from App.Moin25CurrentWidth rather than from the star
                // column's share, so the width the text wraps to follows that value.
                label3.SetValue(VisualElement.WidthRequestProperty, App.Moin25CurrentWidth);
                label3.SetValue(Label.LineBreakModeProperty, LineBreakMode.WordWrap);
                grid.Children.Add(label3);
                label4.SetValue(Label.FontSizeProperty, App.LabelfontSize);
                label4.SetValue(Grid.RowProperty, 2);
                label4.SetValue(Grid.ColumnProperty, 1);
                label4.SetValue(Grid.RowSpanProperty, 2);
                // The answer text sits in rows 2 and 3. Its -4 top margin pulls it 4 units up
                // toward the question, and the left margin of 8 indents it from the question text.
                label4.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(8d, -4d, 0d, 2d));
                label4.SetBinding(Label.TextProperty, new Binding {Path = "CAnswer"});
                label4.SetValue(Label.TextColorProperty, Color.Black);
                label4.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                // Visibility is set once from the text "True" and is not bound, so this label
                // stays visible whatever the row's flags are.
                label4.SetValue(VisualElement.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
                label4.SetValue(VisualElement.MinimumHeightRequestProperty, 30d);
                label4.SetValue(VisualElement.WidthRequestProperty, App.Moin25CurrentWidth);
                grid.Children.Add(label4);
                // The strip lies in row 3 across all three columns, so it overlaps the icon
                // column, the answer label and the right-hand buttons. Because it is added to the
                // grid last, it is drawn above them. Its visibility is bound to LPROMPT, which
                // shows or hides all three of its buttons together.
                stackLayout1.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                stackLayout1.SetValue(Grid.RowProperty, 3);
                stackLayout1.SetValue(Grid.ColumnProperty, 0);
                stackLayout1.SetValue(Grid.ColumnSpanProperty, 3);
                stackLayout1.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                stackLayout1.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                stackLayout1.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(1d, 0d, 1d, 3d));
                stackLayout1.SetBinding(VisualElement.IsVisibleProperty, new Binding {Path = "LPROMPT"});
                // Yes and No take their backgrounds from the row (BtnYes_BGColor and
                // BtnNO_BGColor), so their colors follow the item, unlike the All button's fixed
                // color. Their widths, heights and font size come from static App values.
                button2.SetValue(Button.CornerRadiusProperty, 6);
                button2.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                button2.SetValue(VisualElement.WidthRequestProperty, App.BtnYesWidth);
                button2.SetBinding(VisualElement.BackgroundColorProperty, new Binding {Path = "BtnYes_BGColor"});
                button2.SetValue(VisualElement.HeightRequestProperty, App.BtnYesHeight);
                button2.SetValue(Button.FontSizeProperty, App.ButtonFontSize);
                button2.SetValue(Button.TextProperty, "Yes");
                button2.SetValue(Button.TextColorProperty, Color.White);
                // Each strip button calls its own handler on root, unlike OK and A, which share
                // one.
                button2.Clicked += new EventHandler(root.BtnYes_Clicked);
                stackLayout1.Children.Add(button2);
                button3.SetValue(Button.CornerRadiusProperty, 6);
                button3.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                button3.SetValue(VisualElement.WidthRequestProperty, App.BtnNoWidth);
                button3.SetBinding(VisualElement.BackgroundColorProperty, new Binding {Path = "BtnNO_BGColor"});
                button3.SetValue(VisualElement.HeightRequestProperty, App.BtnNoHeight);
                button3.SetValue(Button.FontSizeProperty, App.ButtonFontSize);
                button3.SetValue(Button.TextProperty, "No");
                button3.SetValue(Button.TextColorProperty, Color.White);
                button3.Clicked += new EventHandler(root.BtnNo_Clicked);
                stackLayout1.Children.Add(button3);
                // All borrows BtnNoHeight instead of a height of its own, so it matches the No
                // button. It is the only strip button whose visibility is bound, to
                // AnswerAll_IsOn.
                button4.SetValue(Button.CornerRadiusProperty, 6);
                button4.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                button4.SetValue(VisualElement.WidthRequestProperty, App.BtnAllWidth);
                button4.SetValue(VisualElement.BackgroundColorProperty, new Color(0.24705882370471954d, 0.09803921729326248d, 0.4117647111415863d, 1d));
                button4.SetValue(VisualElement.HeightRequestProperty, App.BtnNoHeight);
                button4.SetValue(Button.FontSizeProperty, App.ButtonFontSize);
                button4.SetValue(Button.TextProperty, "All");
                button4.SetValue(Button.TextColorProperty, Color.White);
                button4.Clicked += new EventHandler(root.BtnFor_QAnswerAll_Clicked);
                button4.SetBinding(VisualElement.IsVisibleProperty, new Binding {Path = "AnswerAll_IsOn"});
                stackLayout1.Children.Add(button4);
                // The strip joins the grid only after its three buttons are in it, and it is the
                // grid's last child.
                grid.Children.Add(stackLayout1);
                // The grid becomes the frame's content only after all its children are added. The
                // frame then becomes the cell's view, completing the tree that is returned.
                frame.SetValue(ContentView.ContentProperty, grid);
                viewCell.View = frame;
                return viewCell;
            }

            /// <summary>
            /// Looks up a resource by key in root's Resources first, so a page-level entry
            /// overrides an application-wide entry with the same key.
            /// </summary>
            private object FindResource(string key) {
                object value;
                if (root.Resources != null && root.Resources.TryGetValue(key, out value))
                    return value;
                // When root has no dictionary or lacks the key, the application dictionary is read
                // through its indexer rather than TryGetValue. A key missing from both
                // dictionaries therefore makes the indexer throw instead of returning null.
                return Application.Current.Resources[key];
            }
        }
    }
}
