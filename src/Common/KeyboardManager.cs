/*
 * Hides the on-screen keyboard through the platform IKeyboardHelper resolved from
 * DependencyService.
 */
using QuaveVan.Interfaces;
using Xamarin.Forms;

namespace QuaveVan.Common
{
    public class KeyboardManager : IKeyboardHelper
    {
        IKeyboardHelper keyboardHelper = DependencyService.Get<IKeyboardHelper>();

        public void HideKeyboard()
        {
            keyboardHelper.HideKeyboard();
        }
    }
}
