// Stand-in for Xamarin.CommunityToolkit's Expander: a header that opens and closes the content below it.
// Drawn by the plain Xamarin.Forms stack layout it derives from, so it needs no renderer.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).Replace((View)o, (View)n, 0));

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).Replace((View)o, (View)n, ((Expander)b).Header == null ? 0 : 1));

        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Expander)b).ShowContent());

        readonly TapGestureRecognizer headerTap = new TapGestureRecognizer();

        public Expander()
        {
            Spacing = 0;
            headerTap.Tapped += (s, e) => IsExpanded = !IsExpanded;
        }

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

        // Tapping the header toggles the content; the content is shown only while expanded.
        void Replace(View oldView, View newView, int index)
        {
            if (oldView != null)
            {
                Children.Remove(oldView);
                oldView.GestureRecognizers.Remove(headerTap);
            }
            if (newView == null)
                return;
            Children.Insert(index, newView);
            if (newView == Header)
                newView.GestureRecognizers.Add(headerTap);
            ShowContent();
        }

        /// <summary>
        /// Opening and closing here only switch the content's IsVisible at once, with no animation,
        /// unlike the toolkit's Expander, which animates the content's height over
        /// ExpandAnimationLength and CollapseAnimationLength.
        /// </summary>
        void ShowContent()
        {
            if (Content != null)
                Content.IsVisible = IsExpanded;
        }
    }
}
