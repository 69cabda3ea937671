/*
 * Forwards notification messages to the page's Messager method. The handler takes a MessageModel
 * and a string, passes on only the model's Title, SubTitle and Count, and awaits that call.
 */
using QuaveVan.AppServices;
using QuaveVan.Common;
using QuaveVan.Common.Class;
using QuaveVan.Common.Events;
using QuaveVan.Common.Interface;
using QuaveVan.Common.Model;
using QuaveVan.Common.Model.APIValidatedModel;
using QuaveVan.Common.Model.Interface;
using QuaveVan.Common.Model.QuaveVanModel;
using QuaveVan.Common.Model.QuaveVanModel.ApiModel;
using QuaveVan.Common.ModelDisplay;
using QuaveVan.Common.ViewModel;
using QuaveVan.ConfigurationFiles;
using QuaveVan.Controller;
using QuaveVan.CustomRenderers;
using QuaveVan.DataAccess.Dbase;
using QuaveVan.DataSource;
using QuaveVan.Handler;
using QuaveVan.Helpers;
using QuaveVan.Model;
using QuaveVan.Model.CustomModel;
using QuaveVan.View.Layout;
using QuaveVan.View.Layout._2_ListLayout;
using QuaveVan.View.Layout.LayoutAndStack;
using QuaveVan.View.MessageDisplayerExtension;
using QuaveVan.View.MicroView.CustomPopUp;
using Newtonsoft.Json;
using SignaturePad.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static QuaveVan.AppServices.AppConstant;
using static QuaveVan.AppServices.StaticHelper;

namespace QuaveVan.View
    {
    public partial class SummaryPage : ContentPage
        {
        #region Sfdatas

        /// <summary>
        /// The args string is never read, so two notifications that differ only in args lead to
        /// identical Messager calls. Because the handler is async void, its invoker cannot await
        /// it, and control goes back to the invoker at the first incomplete await. A null model
        /// throws when Title is read, before Messager runs.
        /// </summary>
        private async void OnNotificationMessage(MessageModel model,string args)=>await Messager(model.Title, model.SubTitle,model.Count);

        #endregion        
        }
    }
