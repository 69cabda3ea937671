// Stand-in for Xamarin.CommunityToolkit's Popup and its ShowPopupAsync extension. There is no renderer:
// a shown popup is listed in Popup.Shown until Dismiss(result) closes it and completes ShowPopupAsync.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : VisualElement
    {
        static readonly List<Popup> shown = new List<Popup>();

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup),
            propertyChanged: (b, o, n) => { if (n != null) ((View)n).Parent = (Popup)b; });

        TaskCompletionSource<object> result;

        /// <summary>The popups shown and not yet dismissed, oldest first.</summary>
        public static IReadOnlyList<Popup> Shown => shown;

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public void Dismiss(object result)
        {
            shown.Remove(this);
            this.result?.TrySetResult(result);
        }

        internal Task<object> Show(Page page)
        {
            Parent = page;
            result = new TaskCompletionSource<object>();
            shown.Add(this);
            return result.Task;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null)
                SetInheritedBindingContext(Content, BindingContext);
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class PopupExtensions
    {
        /// <summary>Shows the popup over the page; completes with the result given to Dismiss.</summary>
        public static Task<object> ShowPopupAsync(this Page page, Popup popup) => popup.Show(page);
    }
}
