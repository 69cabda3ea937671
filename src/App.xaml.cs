/*
 * Holds app-wide settings as static members and picks layout sizes for the current device when the
 * app is built. Other code reads these sizes, colours, endpoint strings and flags directly from
 * App. Many of them are set only in the constructor, so they have useful values only after App has
 * been created. The constructor first calls ProcessManager's connection check and build-number
 * lookup. It then branches on Device.Idiom and, inside that, on Device.RuntimePlatform to assign
 * sizes, and finally shows a LoginPage. OnStart repeats the connection check each time the app
 * starts.
 */
using Newtonsoft.Json.Linq;
using QuaveVan.Common;
using Plugin.Connectivity;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuaveVan.Model;
using Newtonsoft.Json;
using QuaveVan.View;
using System;
using System.Runtime.CompilerServices;
using static QuaveVan.Common.ProcessManager;
using Xamarin.Forms.Internals;

namespace QuaveVan
{
    public partial class App : Application
    {
        #region Properity
        /// <summary>
        /// IsVerifyMode starts as true, while the three SecureDFor constants are fixed integer
        /// codes, one each for dev, live and live-on-iOS.
        /// </summary>
        public static bool IsVerifyMode { get; set; } = true;
        public const int SecureDFor_Dev = 1045;
        public const int SecureDFor_Live = 1046;
        public const int SecureDFor_LiveForiOS = 1047;
        #endregion        
        public const bool HideServiceAddressMenuItem = false;
        public const string AutoLoginAs = "";
        public static bool IsEventModeOn { get; set; }
        public static bool IsEventModeMandatory { get; set; }
        public static bool IsFreeMode { get; set; } = true;
        public static bool IsConnected { get; set; }
        /// <summary>
        /// Size properties with no initializer stay 0 until the constructor sets them. Any value
        /// that the chosen idiom and platform branch does not assign keeps 0 for the life of the
        /// process.
        /// </summary>
        public static double LabelLargefontSize { get; set; }
        public static bool DeviceType { get; set; }
        public static bool IsOriantation { get; set; }
        /// <summary>
        /// Unlike the members around them, BackBtnHeight and BackBtnWidth are public static fields
        /// rather than properties. They are written only in the tablet branch of the constructor.
        /// </summary>
        public static double BackBtnHeight;
        public static double BackBtnWidth;
        public static double CurrentWidth { get; set; }
        public static double Moin25CurrentWidth { get; set; }
        public static double DemiDeCurrentHeight { get; set; }
        public static double CurrentHight { get; set; }
        public static double LabelfontSize { get; set; }
        public static double FontSizeForApps { get; set; }
        public static double ButtonFontSize { get; set; }
        public static double ButtonHeightRequest { get; set; }
        public static double ButtonWidthRequest { get; set; }
        public static double ButtonMicroFonSize { get; set; }
        public static double EntryLargeFontSize { get; set; }
        public static double EtryHeight { get; set; }
        public static double BtnYesHeight { get; set; } 
        public static double BtnYesWidth { get; set; }
        public static double BtnNoHeight { get; set; }
        public static double BtnNoWidth { get; set; }
        public static double BtnAllWidth { get; set; }
        public static double QBtnWidth { get; set; }
        public static double EditorLargeFontSize { get; set; }
        public static double BtnFor_Add_Height { get; set; }
        public static double WidhtFor_ActionIcon { get; set; }
        public static double HeightFor_Note { get; set; }
        public static double PhotoWidth { get; set; }
        public static double PhotoHeight { get; set; }
        public static double BtnFor_SettingHeight { get; set; }
        public static double BtnFor_SettingWidth { get; set; }
        #region URL
        public static readonly string UrlFor_Verify = "http://activation.vendor.example/api/";
        public static readonly string UrlFor_Demo = "http://203.0.113.13/sarmsdevws/api/";
        public static readonly string UrlFor_Tips = "https://www.vendor.example/idynamic/RecordingInfo.html";       
        #endregion
        #region UpdateUrl
        public static string Auto_UpdateChecker_iOS = "https://www.vendor.example/syleTro/iOS/Updater/auto_update.txt";
        public static string Installer_iOS = "itms-services://?action=download-manifest&url=https://www.vendor.example/syleTro/iOS/Updater/ManifestFor_Auditor.plist";
        public static string Auto_UpdateChecker_Android = "https://www.vendor.example/syleTro/Android/Updater/auto_update.txt";
        public static string Installer_Android = "https://www.vendor.example/syleTro/Android/Updater/auto_update.apk";
        public static string Auto_UpdateChecker_Windows = "https://www.vendor.example/syleTro/Windows/auto_update.txt";
        public static string Installer_Windows = "https://www.microsoft.com/store/apps/9nblggh4z6gp";
        #endregion

        /// <summary>
        /// The constructor arguments are days, hours, minutes and seconds, so this span is 0 days,
        /// 0 hours, 24 minutes and 0 seconds, which is 24 minutes in all.
        /// </summary>
        public static TimeSpan TSFor_AutoLogOut = new TimeSpan(0, 0, 24, 0);
        public static bool IsTimerOn { get; set; } = false;
        public static bool IsInAudit { get; set; } = false;
        public static int ImageCompressionLevel = 75;
        public static Plugin.Media.Abstractions.PhotoSize ImagePhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium;
        /// <summary>
        /// MinWebApiVersion is a plain integer threshold, and VersionNumber_OnClient starts empty.
        /// Neither is read or set by the code here.
        /// </summary>
        public static int MinWebApiVersion = 1059;
        public static string VersionNumber_OnClient = "";
        public static string AppTitle ="Auditor";
        public static string OverrideActionBy= "";
        public static string WebServiceUrl = "";
        /// <summary>
        /// WebServiceUrl and WebServiceUrl_Beta both start empty and are mutable. They have no
        /// value until other code assigns one.
        /// </summary>
        public static string WebServiceUrl_Beta { get; set; } = "";
        public static double HugeSize { get; set; } = 36;
        public static double LabelMicrofontSize { get; set; } = 16;    
        public static string ChromeColor { get; set; } = "#1D2024";    
        public static string AppBarBackground { get; set; } = "#FB8506";        
        public static string BackgroundColor { get; set; } = "#1D2024";
        public static string Logo = "QuaveVan.Asset.Logo.png";
        public static string MainPage_Image = "QuaveVan.Asset.MainPage.png";
        public static string OfflineBG = "QuaveVan.Asset.ImgFor_OfflineBg_Standart.png";
        public static string Coppyright = "Copyright Contoso Systems 2022. All right reserved.";     
        /// <summary>
        /// The ten ColorNNN properties hold hex colour strings, stored as text rather than Color
        /// values, so readers must parse them before use.
        /// </summary>
        public static string Color001 { get; set; } = "#cafdb8";       
        public static string Color002 { get; set; } = "#ffe2ad";      
        public static string Color003 { get; set; } = "#D28FE9";   
        public static string Color004 { get; set; } = "#B8E4FD";
        public static string Color005 { get; set; } = "#FDB8C8";
        public static string Color006 { get; set; } = "#FDF5B8";
        public static string Color007 { get; set; } = "#B8FDE9";
        public static string Color008 { get; set; } = "#D6B8FD";
        public static string Color009 { get; set; } = "#FDD0B8";
        public static string Color010 { get; set; } = "#C8C8C8";

        /// <summary>
        /// The order of steps matters here. Flags and the connection and build checks come first,
        /// the size statics are filled in next, and the login page is created last, so that page is
        /// built after the sizes it may read have been set.
        /// </summary>
        public App()
        {
            InitializeComponent();
            // This turns on the experimental Shapes and Brush features before any page is created,
            // since they must be enabled before pages that use them are built.
            Device.SetFlags(new string[] { "Shapes_Experimental", "Brush_Experimental" });
  
            ProcessManager.CheckConnection();
            ProcessManager.GetBuildNumber();
           
            // Only TargetIdiom.Tablet has its own branch. Every other idiom, such as phone or
            // desktop, falls into the default branch and gets its larger values.
            switch (Device.Idiom)                                           
            {
                // The tablet branch sets some values more than once. Where a value is assigned
                // again, the later assignment wins, and the platform switch below can then
                // override values set before it.
                case TargetIdiom.Tablet:
                    EditorLargeFontSize = 22;
                    LabelLargefontSize = 16;
                    FontSizeForApps = 16;
                    BtnFor_SettingHeight = 37;
                    BtnFor_SettingWidth = 30;
                    PhotoHeight = 460;
                    PhotoWidth = 320;
                    EtryHeight = 40;
                    BtnYesHeight = 35;
                    BtnNoHeight = 35;
                    BtnYesWidth = 120;
                    BtnNoWidth = 120;
                    QBtnWidth = 40;
                    DeviceType = true;
                    BackBtnHeight = 30;BackBtnWidth = 60 ;
                    ButtonWidthRequest = 140;
                    EtryHeight = 40;
                    BtnNoHeight = 35;
                    BtnYesWidth = 120;
                    BtnNoWidth = 120;
                    QBtnWidth = 40;
                    BtnAllWidth = 80;
                    DeviceType = true;    
                    // The inner switch adjusts the tablet values per platform. On a platform
                    // matching none of the cases, the common tablet values above remain, and
                    // CurrentWidth and CurrentHight keep whatever they held before.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            BtnAllWidth = 70;                              
                            LabelfontSize = 16;
                            ButtonFontSize = 15;
                            ButtonHeightRequest = 47;
                            ButtonMicroFonSize = 12;     
                            EntryLargeFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry));                          
                            WidhtFor_ActionIcon = 26;
                            HeightFor_Note = 42;
                            CurrentHight = 582;
                            CurrentWidth = 322;
                            // With CurrentWidth set to 322 just above, Moin25CurrentWidth becomes
                            // 322 - 60 = 262. DemiDeCurrentHeight copies CurrentHight, giving 582.
                            Moin25CurrentWidth = CurrentWidth - 60;
                            DemiDeCurrentHeight = CurrentHight;
                            break;
                        case Device.Android:
                            // Android replaces the tablet FontSizeForApps of 16 with 18. It also
                            // raises BtnNoHeight from 35 to 40 while leaving BtnYesHeight at 35.
                            FontSizeForApps = 18;
                            LabelfontSize = 16;
                            ButtonFontSize = 15;
                            ButtonHeightRequest = 47;
                            ButtonMicroFonSize = 12;
                            EntryLargeFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry));
                            WidhtFor_ActionIcon = 26;
                            HeightFor_Note = 60;
                            BtnNoHeight = 40;
                            BtnYesWidth = 120;
                            BtnNoWidth = 120;
                            CurrentHight = 580;
                            CurrentWidth = 320;
                            // Android subtracts 30 instead of 60, so 320 - 30 = 290.
                            // DemiDeCurrentHeight then becomes 580.
                            Moin25CurrentWidth = CurrentWidth - 30;
                            DemiDeCurrentHeight = CurrentHight;
                            break;
                        // This case compares against the literal string "Windows". It matches only
                        // when Device.RuntimePlatform reports exactly that text.
                        case "Windows":
                            // On Windows the label, button and micro-button sizes come from the
                            // platform's named sizes rather than from fixed numbers. The entry
                            // font size, by contrast, is fixed at 22.
                            LabelfontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                            ButtonFontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));                            
                            EntryLargeFontSize = 22;
                            ButtonHeightRequest = 42;
                            ButtonMicroFonSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));                           
                            WidhtFor_ActionIcon = 26;
                            DemiDeCurrentHeight = 300;
                            HeightFor_Note = 60;
                            // This branch does not set CurrentWidth, so the result depends on
                            // CurrentWidth's earlier value. That value is 0 on a first
                            // construction, which gives -60.
                            Moin25CurrentWidth = CurrentWidth - 60;
                            break;
                        default:
                            break;
                    }
                    break;

                // The default idiom branch sets every size it uses before its platform switch. It
                // gives CurrentHight 560 and CurrentWidth 580.
                default:
                    LabelLargefontSize = 28;
                    FontSizeForApps = 27;
                    BtnFor_SettingHeight = 48;
                    BtnFor_SettingWidth = 44;
                    PhotoHeight = 1024;
                    PhotoWidth = 768;
                    EtryHeight = 60;
                    BtnYesHeight = 55;
                    BtnNoHeight = 55;
                    BtnYesWidth = 180;
                    BtnNoWidth = 180;
                    QBtnWidth = 67;
                    BtnAllWidth = 180;
                    // These font sizes use the platform's Large named size for each control type.
                    // The actual point values therefore differ by platform and are not fixed here.
                    LabelfontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                    ButtonFontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
                    ButtonHeightRequest = 67;
                    ButtonWidthRequest = 220;
                    ButtonMicroFonSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
                    EntryLargeFontSize = Device.GetNamedSize(NamedSize.Large, typeof(Entry));
                    EditorLargeFontSize = Device.GetNamedSize(NamedSize.Large, typeof(Editor));
                    WidhtFor_ActionIcon = 54;
                    HeightFor_Note = 250;
                    CurrentHight = 560;
                    CurrentWidth = 580;
                    // Here Moin25CurrentWidth = 580 - 3 = 577. On Windows the switch below later
                    // changes it to 580 - 10 = 570.
                    Moin25CurrentWidth = CurrentWidth - 3;

                    // Only DemiDeCurrentHeight and a few font values vary by platform in this
                    // branch. A platform that matches no case leaves DemiDeCurrentHeight unset by
                    // this branch.
                    switch (Device.RuntimePlatform)
                    {               
                        case Device.iOS:
                            // On iOS DemiDeCurrentHeight = 560 - 300 = 260. iOS also overrides the
                            // Large named label size with a fixed 25.
                            DemiDeCurrentHeight = CurrentHight - 300;
                            LabelfontSize = 25;
                            break;
                        case Device.Android:
                            // Android lowers FontSizeForApps from 27 to 22. It gets the same 260
                            // for DemiDeCurrentHeight as iOS does.
                            FontSizeForApps = 22;
                            DemiDeCurrentHeight = CurrentHight - 300;
                            break;
                        case "Windows":
                            // On Windows DemiDeCurrentHeight is the full 560 rather than being
                            // reduced by 300.
                            DemiDeCurrentHeight = CurrentHight;                           
                            Moin25CurrentWidth = CurrentWidth - 10;
                            break;           
                        default:
                            break;
                    }                  
                    break;
            }
            // The login page is created after every size static is assigned, so it reads the
            // values already set for this idiom and platform.
            MainPage = new LoginPage();
        }

        /// <summary>
        /// The connection check runs again here, on top of the call in the constructor. As a result
        /// it runs both when App is constructed and when the app starts.
        /// </summary>
        protected override void OnStart()
        {  
            ProcessManager.CheckConnection();                
        }

        protected override void OnSleep()
        {                             
        }

        protected override void OnResume()
        {                 
        }             
    }
}
