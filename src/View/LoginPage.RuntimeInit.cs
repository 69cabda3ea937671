/*
 * Wires up the login page at runtime. Helper methods open embedded PNG resources as streams. Two
 * message handlers route a MessageModel either into the view model's download state or into
 * Messager. __InitComponentRuntime loads the page's XAML and binds each named element to its
 * field, so it has to run before any code reads those fields, which stay unassigned until their
 * lookup runs. A nested ChagesDetector class adds a helper that shows a loading dialog and can
 * then wait for a scaled number of milliseconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Timers;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuaveVan.Common;
using QuaveVan.Data;
using QuaveVan.Logic;
using QuaveVan.Model;
using JExtension;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using SQLite;
using Switch = Xamarin.Forms.Switch;

namespace QuaveVan.View;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LoginPage : ContentPage
{
    /// <summary>
    /// Each of these helpers resolves the assembly that holds this page's type and opens one
    /// embedded image by its manifest name. Every call returns a new stream, which the caller then
    /// owns.
    /// </summary>
    private Stream GetBackArrowImageStream()
    {
        // A manifest name is dotted as namespace, folder and file. Renaming or moving the PNG, or
        // taking it out of the embedded-resource build action, makes GetManifestResourceStream
        // return null instead of throwing.
        return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream("QuaveVan.Asset.BackArrow.png");
    }

    private Stream GetUploadButtonImageStream()
    {
        return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream("QuaveVan.Asset.UploadBtn.png");
    }

    private Stream GetSideToLoginImageStream()
    {
        return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream("QuaveVan.Asset.SideToLogin.png");
    }

    /// <summary>
    /// Unlike its siblings, this helper takes the resource name from App.OfflineBG. Whatever that
    /// string holds must match a manifest name exactly, case included, or the stream is null.
    /// </summary>
    private Stream GetOfflineBackgroundStream()
    {
        return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream(App.OfflineBG);
    }

    private Stream GetSectionBackButtonImageStream()
    {
        return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_SectionBackBtn.png");
    }

    private Stream GetLogoImageStream()
    {
        return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream("QuaveVan.Asset.Logo.png");
    }

    /// <summary>
    /// The file behind this resource name differs from the method name. The lookup is by the
    /// literal string, so the literal is what has to stay in sync with the asset.
    /// </summary>
    private Stream GetTopLogoImageStream()
    {
        return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream("QuaveVan.Asset.smartaa_TopLogo.png");
    }

    /// <summary>
    /// This helper also opens a file whose name differs from the method's own, so the string
    /// literal is what has to change if the asset is renamed.
    /// </summary>
    private Stream GetAdsLogoImageStream()
    {
        return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream("QuaveVan.Asset.LogoForTalriRo.png");
    }

    private Stream GetFingerprintButtonImageStream()
    {
        return IntrospectionExtensions.GetTypeInfo(GetType()).Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_FingerprintButton.png");
    }

    /// <summary>
    /// Copies a progress message into the shared view model and then hands its count and percentage
    /// to DoWork.
    /// </summary>
    private async void OnDownloadProgressMessage(MessageModel model, string args)
    {
        // The downloader flag, title and subtitle are all set before the await, so they already
        // hold the new values while DoWork runs.
        BaseVm.IsDownloaderOn = true;
        BaseVm.Title = model.Title;
        BaseVm.Lbl01 = model.SubTitle;
        // Because this method is async void, the sender cannot await it. Control returns to the
        // sender as soon as DoWork first yields, and later progress continues on its own.
        await DoWork(model.Count, model.Percentage);
    }

    /// <summary>
    /// Forwards the title, subtitle and count unchanged to Messager. The second handler argument
    /// plays no part in the result.
    /// </summary>
    private void OnMessagerMessage(MessageModel model, string args)
    {
        Messager(model.Title, model.SubTitle, model.Count);
    }

    private void __InitComponentRuntime()
    {
        // LoadFromXaml builds the visual tree and registers every x:Name in the page's name scope.
        // The FindByName lookups that follow only find elements once this call has run.
        this.LoadFromXaml(typeof(LoginPage));
        // Each FindByName<T> casts the element it finds to T. The type argument must match the
        // element type declared in the XAML, or the cast throws. A name absent from the XAML
        // leaves its field null.
        GFor_Parent = this.FindByName<Grid>("GFor_Parent");
        GFor_MainBg = this.FindByName<Grid>("GFor_MainBg");
        WebViewFor_PageBg = this.FindByName<WebView>("WebViewFor_PageBg");
        ImgFor_Ofline = this.FindByName<Image>("ImgFor_Ofline");
        GFor_Menu = this.FindByName<Grid>("GFor_Menu");
        FrmFor_SysInfoContainer = this.FindByName<Frame>("FrmFor_SysInfoContainer");
        GFor_SysInfoContainer = this.FindByName<Grid>("GFor_SysInfoContainer");
        ListViewFor_Menu = this.FindByName<ListView>("ListViewFor_Menu");
        GFor_MenuAppBar = this.FindByName<Grid>("GFor_MenuAppBar");
        SPnlFor_MenuToLogin = this.FindByName<StackLayout>("SPnlFor_MenuToLogin");
        ImgFor_MenuToLogin = this.FindByName<Image>("ImgFor_MenuToLogin");
        LblFor_VersionInMenu = this.FindByName<Label>("LblFor_VersionInMenu");
        SPanelFor_BtnFor_MenuUpload = this.FindByName<StackLayout>("SPanelFor_BtnFor_MenuUpload");
        ImgFor_MenuUpload = this.FindByName<Image>("ImgFor_MenuUpload");
        GFor_Main = this.FindByName<Grid>("GFor_Main");
        ImgFor_AntTopLogo = this.FindByName<Image>("ImgFor_AntTopLogo");
        LblFor_AppTitle = this.FindByName<Label>("LblFor_AppTitle");
        GFor_FormsWrapper = this.FindByName<Grid>("GFor_FormsWrapper");
        // Path is fully qualified because System.IO is imported, and a bare Path would refer to
        // System.IO.Path.
        PFor_Tablet = this.FindByName<Xamarin.Forms.Shapes.Path>("PFor_Tablet");
        PFor_Mobile = this.FindByName<Xamarin.Forms.Shapes.Path>("PFor_Mobile");
        LblFor_YourName = this.FindByName<Label>("LblFor_YourName");
        EntryFor_Username = this.FindByName<Entry>("EntryFor_Username");
        LblFor_Password = this.FindByName<Label>("LblFor_Password");
        EntryFor_Password = this.FindByName<Entry>("EntryFor_Password");
        SpnlFor_RememberMe = this.FindByName<StackLayout>("SpnlFor_RememberMe");
        LblFor_RememberMe = this.FindByName<Label>("LblFor_RememberMe");
        // Switch resolves through the alias at the top of the file to Xamarin.Forms.Switch.
        SwitchForRememberMe = this.FindByName<Switch>("SwitchForRememberMe");
        LblFor_GuestModeMessage = this.FindByName<Label>("LblFor_GuestModeMessage");
        // Despite its prefix, ImgFor_Login is looked up as a Grid, so any code using this field
        // gets Grid members, not Image ones.
        ImgFor_Login = this.FindByName<Grid>("ImgFor_Login");
        GFor_SmartLogin = this.FindByName<Grid>("GFor_SmartLogin");
        ImgFor_FingerLogin = this.FindByName<Image>("ImgFor_FingerLogin");
        ImgFor_AntBottomLogo = this.FindByName<Image>("ImgFor_AntBottomLogo");
        FrmFor_AppBar = this.FindByName<Frame>("FrmFor_AppBar");
        GFor_AppBar = this.FindByName<Grid>("GFor_AppBar");
        LblFor_TalriRo = this.FindByName<Label>("LblFor_TalriRo");
        ImgFor_Settings = this.FindByName<Image>("ImgFor_Settings");
        ImgFor_Upload = this.FindByName<Image>("ImgFor_Upload");
        // The Expander is fully qualified because its toolkit views namespace is not among the
        // imports.
        ExpanderFor_MiniMenu = this.FindByName<Xamarin.CommunityToolkit.UI.Views.Expander>("ExpanderFor_MiniMenu");
        GFor_For_MiniMenu = this.FindByName<Grid>("GFor_For_MiniMenu");
        GFor_ExpanderButton002 = this.FindByName<Grid>("GFor_ExpanderButton002");
        GFor_ExpanderButton001 = this.FindByName<Grid>("GFor_ExpanderButton001");
        GFor_ActivationProcess = this.FindByName<Grid>("GFor_ActivationProcess");
        FrmFor_Activation = this.FindByName<Frame>("FrmFor_Activation");
        GFor_Activation = this.FindByName<Grid>("GFor_Activation");
        GFor_ActivationTBar = this.FindByName<Grid>("GFor_ActivationTBar");
        GFor_ActivationTBarBg = this.FindByName<Grid>("GFor_ActivationTBarBg");
        BorderFor_Triangle = this.FindByName<BoxView>("BorderFor_Triangle");
        GFor_ActivationContainer = this.FindByName<Grid>("GFor_ActivationContainer");
        ImgFor_LogoInAccessMode = this.FindByName<Image>("ImgFor_LogoInAccessMode");
        BtnFor_ContinueAsGuest = this.FindByName<Button>("BtnFor_ContinueAsGuest");
        BtnFor_StartAsGuest = this.FindByName<Button>("BtnFor_StartAsGuest");
        BtnFor_GotoActivation = this.FindByName<Button>("BtnFor_GotoActivation");
        EntryFor_GuestEmail = this.FindByName<Entry>("EntryFor_GuestEmail");
        EntryFor_GuestFullName = this.FindByName<Entry>("EntryFor_GuestFullName");
        BtnFor_ContinueAsGuestInfo1 = this.FindByName<Image>("BtnFor_ContinueAsGuestInfo1");
        BtnFor_ContinueAsGuestInfo2 = this.FindByName<Image>("BtnFor_ContinueAsGuestInfo2");
        // The eight activation-code entries are bound one by one in numbered order from 001 to
        // 008. Each field maps to exactly one named Entry.
        EntryFor_ActivationCode001 = this.FindByName<Entry>("EntryFor_ActivationCode001");
        EntryFor_ActivationCode002 = this.FindByName<Entry>("EntryFor_ActivationCode002");
        EntryFor_ActivationCode003 = this.FindByName<Entry>("EntryFor_ActivationCode003");
        EntryFor_ActivationCode004 = this.FindByName<Entry>("EntryFor_ActivationCode004");
        EntryFor_ActivationCode005 = this.FindByName<Entry>("EntryFor_ActivationCode005");
        EntryFor_ActivationCode006 = this.FindByName<Entry>("EntryFor_ActivationCode006");
        EntryFor_ActivationCode007 = this.FindByName<Entry>("EntryFor_ActivationCode007");
        EntryFor_ActivationCode008 = this.FindByName<Entry>("EntryFor_ActivationCode008");
        // The keypad controls come in Frame and Label pairs, one pair per key: X, 0 through 9, A
        // through F, and the sign-in key. Each pair has to be bound together for the key to have
        // both its container and its text.
        FrmFor_XBtn = this.FindByName<Frame>("FrmFor_XBtn");
        LblFor_XBtn = this.FindByName<Label>("LblFor_XBtn");
        FrmFor_0Btn = this.FindByName<Frame>("FrmFor_0Btn");
        LblFor_0Btn = this.FindByName<Label>("LblFor_0Btn");
        FrmFor_1Btn = this.FindByName<Frame>("FrmFor_1Btn");
        LblFor_1Btn = this.FindByName<Label>("LblFor_1Btn");
        FrmFor_2Btn = this.FindByName<Frame>("FrmFor_2Btn");
        LblFor_2Btn = this.FindByName<Label>("LblFor_2Btn");
        FrmFor_3Btn = this.FindByName<Frame>("FrmFor_3Btn");
        LblFor_3Btn = this.FindByName<Label>("LblFor_3Btn");
        FrmFor_4Btn = this.FindByName<Frame>("FrmFor_4Btn");
        LblFor_4Btn = this.FindByName<Label>("LblFor_4Btn");
        FrmFor_5Btn = this.FindByName<Frame>("FrmFor_5Btn");
        LblFor_5Btn = this.FindByName<Label>("LblFor_5Btn");
        FrmFor_6Btn = this.FindByName<Frame>("FrmFor_6Btn");
        LblFor_6Btn = this.FindByName<Label>("LblFor_6Btn");
        FrmFor_7Btn = this.FindByName<Frame>("FrmFor_7Btn");
        LblFor_7Btn = this.FindByName<Label>("LblFor_7Btn");
        FrmFor_8Btn = this.FindByName<Frame>("FrmFor_8Btn");
        LblFor_8Btn = this.FindByName<Label>("LblFor_8Btn");
        FrmFor_9Btn = this.FindByName<Frame>("FrmFor_9Btn");
        LblFor_9Btn = this.FindByName<Label>("LblFor_9Btn");
        FrmFor_ABtn = this.FindByName<Frame>("FrmFor_ABtn");
        LblFor_ABtn = this.FindByName<Label>("LblFor_ABtn");
        FrmFor_BBtn = this.FindByName<Frame>("FrmFor_BBtn");
        LblFor_BBtn = this.FindByName<Label>("LblFor_BBtn");
        FrmFor_CBtn = this.FindByName<Frame>("FrmFor_CBtn");
        LblFor_CBtn = this.FindByName<Label>("LblFor_CBtn");
        FrmFor_DBtn = this.FindByName<Frame>("FrmFor_DBtn");
        LblFor_DBtn = this.FindByName<Label>("LblFor_DBtn");
        FrmFor_EBtn = this.FindByName<Frame>("FrmFor_EBtn");
        LblFor_EBtn = this.FindByName<Label>("LblFor_EBtn");
        FrmFor_FBtn = this.FindByName<Frame>("FrmFor_FBtn");
        LblFor_FBtn = this.FindByName<Label>("LblFor_FBtn");
        FrmFor_SignInBtn = this.FindByName<Frame>("FrmFor_SignInBtn");
        LblFor_SignInBtn = this.FindByName<Label>("LblFor_SignInBtn");
        BtnFor_ActivationBack = this.FindByName<Image>("BtnFor_ActivationBack");
        GFor_DisplayNamePopupBg = this.FindByName<Grid>("GFor_DisplayNamePopupBg");
        // GFor_DisplayNamePopUp is fetched as a Frame even though its prefix differs, and
        // GFor_DialogWindow and GFor_ExceptionPopup below follow the same pattern.
        GFor_DisplayNamePopUp = this.FindByName<Frame>("GFor_DisplayNamePopUp");
        LblFor_PopUpTitle = this.FindByName<Label>("LblFor_PopUpTitle");
        GFor_DisplayNamePopUpContainer = this.FindByName<Grid>("GFor_DisplayNamePopUpContainer");
        TbxFor_DisplayNamePopUp = this.FindByName<Entry>("TbxFor_DisplayNamePopUp");
        FrmFor_RecoveryModeContainer = this.FindByName<Frame>("FrmFor_RecoveryModeContainer");
        GFor_RecoveryModeContainer = this.FindByName<Grid>("GFor_RecoveryModeContainer");
        GFor_DialogWindowBg = this.FindByName<Grid>("GFor_DialogWindowBg");
        GFor_DialogWindow = this.FindByName<Frame>("GFor_DialogWindow");
        GFor_DialogWindowContainer = this.FindByName<Grid>("GFor_DialogWindowContainer");
        GFor_ExceptionPopupBg = this.FindByName<Grid>("GFor_ExceptionPopupBg");
        GFor_ExceptionPopup = this.FindByName<Frame>("GFor_ExceptionPopup");
        SPnlFor_ExceptionPopupTitle = this.FindByName<StackLayout>("SPnlFor_ExceptionPopupTitle");
        LblFor_ExceptionPopupTitle = this.FindByName<Label>("LblFor_ExceptionPopupTitle");
        GFor_ExceptionPopupContainer = this.FindByName<Grid>("GFor_ExceptionPopupContainer");
        TBlFor_ExceptionPopupContent002 = this.FindByName<Label>("TBlFor_ExceptionPopupContent002");
        GFor_ExceptionPopupButtons = this.FindByName<Grid>("GFor_ExceptionPopupButtons");
        BtnFor_ExceptionPopup_Continue = this.FindByName<Button>("BtnFor_ExceptionPopup_Continue");
        GFor_ProgressPopupBg = this.FindByName<Grid>("GFor_ProgressPopupBg");
        GFor_ProgressPopup = this.FindByName<Frame>("GFor_ProgressPopup");
        SPnlFor_ProgressPopupTitle = this.FindByName<StackLayout>("SPnlFor_ProgressPopupTitle");
        LblFor_ProgressPopupTitle = this.FindByName<Label>("LblFor_ProgressPopupTitle");
        GFor_ProgressPopupContainer = this.FindByName<Grid>("GFor_ProgressPopupContainer");
        LblFor_Progress = this.FindByName<Label>("LblFor_Progress");
        PBar = this.FindByName<ProgressBar>("PBar");
        TBlFor_ProgressPopupContent001 = this.FindByName<Label>("TBlFor_ProgressPopupContent001");
        FrameFor_Notify = this.FindByName<Frame>("FrameFor_Notify");
        LblFor_Notify = this.FindByName<Label>("LblFor_Notify");
        FrmFor_PrivacyPolicy = this.FindByName<Frame>("FrmFor_PrivacyPolicy");
        // Hr is the last named element bound. A new x:Name added to the XAML stays null in code
        // until a matching line is added here.
        Hr = this.FindByName<Frame>("Hr");
    }

    public partial class ChagesDetector
    {
        public ChagesDetector()
        {
        }

        /// <summary>
        /// Shows a loading dialog with the given text and, for a positive duration, holds the
        /// caller for that many units of ToleranceInMs.
        /// </summary>
        public async Task ShowCustomProgressMessage(string _theMessage, int nShowForSeconds)
        {
            // The message is padded with blank lines and followed by a wait prompt. For example,
            // "Syncing" becomes "\n\n Syncing \n\nPlease Wait". The dialog appears before any
            // waiting, and this method never dismisses it.
            DialogHelper.ShowLoading("\n\n " + _theMessage + " \n\nPlease Wait");
            // With zero or a negative count the method returns right after showing the dialog.
            // This also keeps negative delays away from Task.Delay, which rejects them apart from
            // -1.
            if (nShowForSeconds > 0)
            {
                // The delay scales linearly with the count. For a count of 3, the task waits 3 ×
                // ToleranceInMs milliseconds and only then completes for an awaiting caller.
                await Task.Delay(nShowForSeconds * ToleranceInMs);
            }
        }
    }
}
