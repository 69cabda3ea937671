/*
 * Part of the page class that holds a notification-banner animation, an embedded-image loader and
 * the wiring of named XAML elements to fields. Messager slides FrameFor_Notify in from the top or
 * bottom, keeps it up for the given delay, slides it back and hides it. Each step is awaited in
 * turn, so the banner stays up for about 1.8 seconds plus the delay. InitializeComponent loads the
 * page's XAML and fills every named-element field, so it must run before any of those fields is
 * used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using QuaveVan.API;
using QuaveVan.Controller;
using QuaveVan.Model;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaveVan.View {
    public partial class PreAndPostPage : ContentPage {
        /// <summary>
        /// Opens the embedded image resource from this type's assembly; the result is null if no
        /// resource has that name, and the caller owns and disposes the stream.
        /// </summary>
        private Stream GetFilterButtonStream()

            //It is the ImageSoruce for Filter Button [String List]
            => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.FilterBtn.png");

        private async void MessagingCenter_Subecribe_Messager(MessageModel model ,string args) => await Messager(model.Title, model.SubTitle, model.Count);

        private async Task Messager(bool _IsTop, bool _IsVisible, string _Color, string _Content, int _Milliseconds) {

            if (_IsTop == true) {
                FrameFor_Notify.VerticalOptions = LayoutOptions.StartAndExpand; //Define the Veritical Alignment of the 
                // The -300 top margin starts the banner above its slot; the 300-unit translation
                // below brings it back to a net offset of -300 + 300 = 0.
                FrameFor_Notify.Margin = new Thickness(0, -300, 0, 0);
                FrameFor_Notify.IsVisible = _IsVisible;
                FrameFor_Notify.BackgroundColor = Color.FromHex(_Color);
                LblFor_Notify.Text = _Content;

                await FrameFor_Notify.TranslateTo(0, 300, 900, Easing.CubicInOut);
                await Task.Delay(_Milliseconds);
                await FrameFor_Notify.TranslateTo(0, -300, 900, Easing.CubicInOut);
                // Hidden only after the slide-out finishes, so the exit animation is seen; if
                // _IsVisible was false the banner stayed hidden throughout.
                FrameFor_Notify.IsVisible = false;
            } else {
                //if _IsTop == false, the message will be appear from the Bottom

                FrameFor_Notify.VerticalOptions = LayoutOptions.EndAndExpand;
                FrameFor_Notify.Margin = new Thickness(0, 300, 0, 0);
                FrameFor_Notify.IsVisible = _IsVisible;
                FrameFor_Notify.BackgroundColor = Color.FromHex(_Color);
                LblFor_Notify.Text = _Content;

                // Leaves the banner 10 units lower than its laid-out spot; the slide-out then
                // moves it 300 units down before hiding it.
                await FrameFor_Notify.TranslateTo(0, 10, 900, Easing.CubicInOut);
                await Task.Delay(_Milliseconds);
                await FrameFor_Notify.TranslateTo(0, 300, 900, Easing.CubicInOut);
                FrameFor_Notify.IsVisible = false;
            }

        }

        #region Generated code - do not modify contents of this region
        /// <summary>
        /// LoadFromXaml must run first, because each FindByName call looks up an element by the
        /// x:Name that the loaded markup gives it.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(PreAndPostPage));
            GFor_Parent = this.FindByName<Grid>("GFor_Parent");
            GFor_Main = this.FindByName<Grid>("GFor_Main");
            GFor_Container = this.FindByName<Grid>("GFor_Container");
            SPanelFor_SubTitle = this.FindByName<StackLayout>("SPanelFor_SubTitle");
            LblFor_Title = this.FindByName<Label>("LblFor_Title");
            LblFor_SubTitle = this.FindByName<Label>("LblFor_SubTitle");
            ImageFor_AuditGuidance = this.FindByName<Image>("ImageFor_AuditGuidance");
            ListViewFor_PreAndPost = this.FindByName<ListView>("ListViewFor_PreAndPost");
            CustomDialog = this.FindByName<Grid>("CustomDialog");
            SPanelFor_Wrapper = this.FindByName<StackLayout>("SPanelFor_Wrapper");
            SPanelFor_TextEntry = this.FindByName<Grid>("SPanelFor_TextEntry");
            LblFor_TitleFor_TextEntry = this.FindByName<Label>("LblFor_TitleFor_TextEntry");
            EntryFor_TextEntry = this.FindByName<Entry>("EntryFor_TextEntry");
            SPanelFor_DateTime = this.FindByName<Grid>("SPanelFor_DateTime");
            LblFor_TitleFor_DateTime = this.FindByName<Label>("LblFor_TitleFor_DateTime");
            DPickerForPreQuestion = this.FindByName<DatePicker>("DPickerForPreQuestion");
            SPanelFor_Lookup = this.FindByName<StackLayout>("SPanelFor_Lookup");
            EntryFor_SearchLookup = this.FindByName<Entry>("EntryFor_SearchLookup");
            listViewFor_Lookup = this.FindByName<ListView>("listViewFor_Lookup");
            SPanelFor_NotePad = this.FindByName<Frame>("SPanelFor_NotePad");
            LblFor_TitleFor_NotePad = this.FindByName<Label>("LblFor_TitleFor_NotePad");
            EntryFor_NotePad = this.FindByName<Editor>("EntryFor_NotePad");
            SPnlFor_MultiSelectListView = this.FindByName<StackLayout>("SPnlFor_MultiSelectListView");
            ListviewFor_MultiSelect = this.FindByName<ListView>("ListviewFor_MultiSelect");
            GridFor_ImgProcess = this.FindByName<Grid>("GridFor_ImgProcess");
            Btn1 = this.FindByName<Button>("Btn1");
            Img1 = this.FindByName<Image>("Img1");
            tapImg1 = this.FindByName<TapGestureRecognizer>("tapImg1");
            SPnlFor_Btn1 = this.FindByName<StackLayout>("SPnlFor_Btn1");
            Btn1_TakeAPicture = this.FindByName<Button>("Btn1_TakeAPicture");
            Btn1_PickAPicture = this.FindByName<Button>("Btn1_PickAPicture");
            SPnlFor_ImageProcess = this.FindByName<StackLayout>("SPnlFor_ImageProcess");
            SPnlFor_Wrapper = this.FindByName<StackLayout>("SPnlFor_Wrapper");
            SPFor_ImgToZoomTitle = this.FindByName<StackLayout>("SPFor_ImgToZoomTitle");
            SpnlFor_Left = this.FindByName<StackLayout>("SpnlFor_Left");
            LblFor_ImageProcessTitle = this.FindByName<Label>("LblFor_ImageProcessTitle");
            SpnlFor_Right = this.FindByName<StackLayout>("SpnlFor_Right");
            GFor_ImgZoomAndNotes = this.FindByName<Grid>("GFor_ImgZoomAndNotes");
            ImgToZoom = this.FindByName<Image>("ImgToZoom");
            EditorFor_Img1Note = this.FindByName<Editor>("EditorFor_Img1Note");
            BtnFor_Delete = this.FindByName<Button>("BtnFor_Delete");
            BtnFor_Done = this.FindByName<Button>("BtnFor_Done");
            SPnlFor_ResponsiblePerson = this.FindByName<StackLayout>("SPnlFor_ResponsiblePerson");
            EntryFor_FullName = this.FindByName<Entry>("EntryFor_FullName");
            EntryFor_Role = this.FindByName<Entry>("EntryFor_Role");
            SPanelFor_TimePicker = this.FindByName<Grid>("SPanelFor_TimePicker");
            LblFor_TitleFor_TimePicker = this.FindByName<Label>("LblFor_TitleFor_TimePicker");
            TPickerFor_PreQuestion = this.FindByName<TimePicker>("TPickerFor_PreQuestion");
            SPanelFor_Buttons = this.FindByName<StackLayout>("SPanelFor_Buttons");
            BtnFor_DateNotApplicable = this.FindByName<Button>("BtnFor_DateNotApplicable");
            BtnFor_CustomDialog_Save = this.FindByName<Button>("BtnFor_CustomDialog_Save");
            FrmFor_AppBar = this.FindByName<Frame>("FrmFor_AppBar");
            GFor_AppBar = this.FindByName<Grid>("GFor_AppBar");
            ImgFor_Back = this.FindByName<Frame>("ImgFor_Back");
            BtnFor_AuditNoteAndPhoto = this.FindByName<Frame>("BtnFor_AuditNoteAndPhoto");
            ImgFor_Notification = this.FindByName<Image>("ImgFor_Notification");
            BtnFor_AllComplated = this.FindByName<Frame>("BtnFor_AllComplated");
            GFor_AuditNoteBg = this.FindByName<Grid>("GFor_AuditNoteBg");
            FrmFor_AuditNoteContainer = this.FindByName<Frame>("FrmFor_AuditNoteContainer");
            GFor_AuditNoteContainer = this.FindByName<Grid>("GFor_AuditNoteContainer");
            EditorFor_AuditNote = this.FindByName<Editor>("EditorFor_AuditNote");
            GFor_AuditPhoto = this.FindByName<Grid>("GFor_AuditPhoto");
            GFor_DisplayAuditPhoto = this.FindByName<Grid>("GFor_DisplayAuditPhoto");
            BtnFor_AuditPhotoandNoteClose = this.FindByName<Button>("BtnFor_AuditPhotoandNoteClose");
            FrmFor_ZoomedAuditPhoto = this.FindByName<Frame>("FrmFor_ZoomedAuditPhoto");
            GFor_ZoomedAuditPhoto = this.FindByName<Grid>("GFor_ZoomedAuditPhoto");
            FrameFor_Notify = this.FindByName<Frame>("FrameFor_Notify");
            LblFor_Notify = this.FindByName<Label>("LblFor_Notify");
            SPnlFor_ImageToDraw = this.FindByName<Grid>("SPnlFor_ImageToDraw");
            SPanelFor_ModelWindowTitle = this.FindByName<StackLayout>("SPanelFor_ModelWindowTitle");
            SPanelFor_LeftCol = this.FindByName<StackLayout>("SPanelFor_LeftCol");
            BtnFor_EditMobileMode = this.FindByName<Button>("BtnFor_EditMobileMode");
            BtnFor_Edit_TabletMode = this.FindByName<Button>("BtnFor_Edit_TabletMode");
            LblFor_ImageToDrawTitle = this.FindByName<Label>("LblFor_ImageToDrawTitle");
            SPanelFor_RightCol = this.FindByName<StackLayout>("SPanelFor_RightCol");
            BtnFor_DrawDone = this.FindByName<Button>("BtnFor_DrawDone");
            GFor_Image = this.FindByName<Grid>("GFor_Image");
            ImgToDraw = this.FindByName<Image>("ImgToDraw");
            GFor_DrawingSurface = this.FindByName<Grid>("GFor_DrawingSurface");
            CanvasView = this.FindByName<SKCanvasView>("CanvasView");
            Hr = this.FindByName<Frame>("Hr");
            GFor_Risk = this.FindByName<Grid>("GFor_Risk");
            LblFor_TitleOfSeverity = this.FindByName<Label>("LblFor_TitleOfSeverity");
            listViewFor_Severity = this.FindByName<ListView>("listViewFor_Severity");
            LblFor_TitleOfLikelihood = this.FindByName<Label>("LblFor_TitleOfLikelihood");
            listViewFor_Likelihood = this.FindByName<ListView>("listViewFor_Likelihood");
            FrameFor_RiskRateDisplay = this.FindByName<Frame>("FrameFor_RiskRateDisplay");
            LblFor_RiskRateDisplay = this.FindByName<Label>("LblFor_RiskRateDisplay");
            BtnFor_RiskAbandon = this.FindByName<Button>("BtnFor_RiskAbandon");
            BtnFor_RiskContinue = this.FindByName<Button>("BtnFor_RiskContinue");
        }
        #endregion
    }
}
