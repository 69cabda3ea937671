/*
 * Shows and hides the loading indicator through the UserDialogs singleton, and joins a title and
 * message into one text.
 */
using Acr.UserDialogs;

namespace QuaveVan.Common
{
    /// <summary>
    /// Shows and hides the busy indicator.
    /// </summary>
    public static class DialogHelper
    {
        public static void ShowLoading(string title)
        {
            UserDialogs.Instance.ShowLoading(title);
        }

        public static void ShowLoading(string title, string message)
        {
            // Title and message go on two lines. "Saving" and "Please wait" show as "Saving", a
            // line break, then "Please wait". An empty or null title shows the message alone.
            ShowLoading(string.IsNullOrEmpty(title) ? message : title + "\n" + message);
        }

        public static void HideLoading()
        {
            UserDialogs.Instance.HideLoading();
        }
    }
}
