// Stand-in for Acr.UserDialogs: the loading indicator that the app's DialogHelper shows and hides.
// There is no screen here, so it keeps the state for the host or a test to read.
namespace Acr.UserDialogs
{
    public sealed class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>True between ShowLoading and HideLoading.</summary>
        public bool IsLoading { get; private set; }

        /// <summary>The title of the indicator last shown.</summary>
        public string LoadingTitle { get; private set; }

        public void ShowLoading(string title)
        {
            LoadingTitle = title;
            IsLoading = true;
        }

        public void HideLoading() => IsLoading = false;
    }
}
