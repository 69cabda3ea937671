/*
 * Gives visual feedback on the login keypad by flashing the frame of a tapped key to a gray shade
 * and then setting it back to silver. A single handler takes the key as a string and picks the
 * matching frame from sixteen keys: the digits 0 to 9 and the letters A to F. It hands each colour
 * step to ProcessManager.ChangeBackgroundColorTo. The two steps for a key are awaited in turn, so
 * the return step starts only after the first one finishes.
 */
using System;
using QuaveVan.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dyn = QuaveVan.Common.Dynamicsettings;
using Newtonsoft.Json.Linq;

namespace QuaveVan.View
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Because this is async void, callers cannot await it, and the call returns to them at the
        /// first await. A second tap on the same key can therefore start a new flash while the
        /// first is still awaiting. Only _TappedKey chooses the frame; sender and args are not
        /// read.
        /// </summary>
        async void OnLblTappedXAsync(object sender, EventArgs args, string _TappedKey)
        {
            // This colour is built on each call from the hex string, and every key flashes to the
            // same shade.
            var defSelectionColor = Color.FromHex("#a49a9d");
            // Matching is exact and case-sensitive. A lowercase letter, any other string or null
            // matches no case, and the method ends without changing any frame.
            switch (_TappedKey)
            {
                // Every case follows one pattern. It steps to the selection shade with CubicOut
                // and 150, then to Color.Silver with SinOut and 100. Adding a key means adding a
                // case that names its own frame.
                case "1":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_1Btn, defSelectionColor, 150, Easing.CubicOut);
                    // The frame ends on Silver whatever colour it had before the tap, so Silver is
                    // in effect the resting colour for every key here.
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_1Btn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "2":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_2Btn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_2Btn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "3":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_3Btn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_3Btn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "4":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_4Btn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_4Btn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "5":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_5Btn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_5Btn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "6":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_6Btn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_6Btn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "7":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_7Btn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_7Btn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "8":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_8Btn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_8Btn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "9":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_9Btn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_9Btn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "A":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_ABtn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_ABtn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "B":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_BBtn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_BBtn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "C":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_CBtn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_CBtn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "D":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_DBtn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_DBtn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "E":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_EBtn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_EBtn, Color.Silver, 100, Easing.SinOut);
                    break;
                case "F":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_FBtn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_FBtn, Color.Silver, 100, Easing.SinOut);
                    break;
                // Zero is matched last, after the letters. Case order does not change which frame
                // is chosen, because every label is distinct.
                case "0":
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_0Btn, defSelectionColor, 150, Easing.CubicOut);
                    await ProcessManager.ChangeBackgroundColorTo(FrmFor_0Btn, Color.Silver, 100, Easing.SinOut);
                    break;
            }
        }
    }
}
