/*
 * One click handler serves two roles, chosen by the button's current text. In the "Finish" role it
 * restores switched-off prompts for one service address, resets the pre/post questions that carry
 * a given colour, and replaces the main page. Otherwise it confirms an abandon, clears the form,
 * and relabels the button "Finish" so the next click takes the finish path.
 */
using Acr.UserDialogs;
using QuaveVan.Common;
using QuaveVan.Model;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static QuaveVan.Common.enums;

namespace QuaveVan.View
{
    public partial class HazardHunter : ContentPage
    {
       
        private async void btnDeclinePrintOption_Clicked(object sender, EventArgs e)
        {
            // The button text is the only state that picks the branch; the abandon path sets it to
            // "Finish" when it ends.
            if (BtnFor_Abandon.Text == "Finish")
            {
                using (QuaveVan.Common.LocalDB _DBase = new QuaveVan.Common.LocalDB())
                {
                    ServiceSetting serviceSetting = _DBase.GetServiceAdress();
                    // The prompt restore runs only when a service setting exists and its address,
                    // lowercased, contains this substring.
                    if (serviceSetting != null && serviceSetting.Address.ToLower().Contains("brightoakhomes"))
                    {
                        // This selects items whose default prompt flag is true but whose current
                        // flag is false. Each one is reset to its default and saved.
                        var switchedOffPrompts = items.HHunterList.Where(p => p.Def_LPROMPT && p.LPROMPT == false).ToList();
                        if (switchedOffPrompts.Count() > 0)
                        {
                            foreach (var item in switchedOffPrompts)
                            {
                                item.LPROMPT = item.Def_LPROMPT;
                                _DBase.UpdateSurvey_Level1(item);
                            }
                        }
                     
                    }
                }

                ListViewFor_Focus.SelectedItem = null;
                ListViewFor_Responsible.SelectedItem = null;
                ListViewFor_Priority.SelectedItem = null;
                using (LocalDB _DBase = new LocalDB())
                {
                    // Select changes each matching question in place, setting its colour to "Red"
                    // and its answer to empty. ToList runs those changes before the updates save
                    // each question.
                    var answeredQuestions = _DBase.GetAllPrePostQuestions().Where(p => p.color == "#a9d668").Select(p =>
                    {
                        p.color = "Red";
                        p.CAnswer = "";
                        return p;
                    }).ToList(); ;
                    if (answeredQuestions.Count > 0)
                    {
                        foreach (var item in answeredQuestions)
                        {
                            _DBase.UpdatePrePostQuestion(item);
                        }
                    }
                }
                // The return stops the abandon prompt below from appearing after the page is
                // replaced.
                Application.Current.MainPage = new PreAndPostPage(false, 0);
                return;
            }

            // Choosing "No" leaves every field and the button text unchanged.
            var result = await DisplayAlert("Abandon", "\nAre you sure as all information will be lost?", "Yes", "No");
            if (result)
            {
                BtnFor_Focus.Text = "Focus";

                BtnFor_Responsible.Text = "Responsible";
                FrameFor_Note.BorderColor = Color.FromHex("#B899A3");
                EntryFor_CNote.Text = string.Empty;

                BtnFor_Priority.Text = "Priority";
                LblFor_CheckBoxIcon.Text = "";
                SPnlFor_CheckBox.BackgroundColor = Color.FromHex("#91d891");
                FrameFor_ActionComplateNote.BorderColor = Color.FromHex("#B899A3");
                EntryFor_ActionComplateNote.Text = string.Empty;
                EntryFor_WithWho.Text = string.Empty;
                //for status popup
                LblFor_DiaogTitle.Text = "";
                LblFor_DiaogContent.Text = "";

                // Each of the three image slots is cleared and hidden, and its button is shown
                // again.
                Img1.Source = null; Img1.IsVisible = false;
                Btn1.IsVisible = true;
                Img2.Source = null; Img2.IsVisible = false;
                Btn2.IsVisible = true;
                Img3.Source = null; Img3.IsVisible = false;
                Btn3.IsVisible = true;
                BtnFor_Save.IsVisible = false;
                BtnFor_Abandon.Text = "Finish";
            }
        }
    }
}
