/*
 * Declares one parameterless method that hides the keyboard.
 */
namespace QuaveVan.Interfaces
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
