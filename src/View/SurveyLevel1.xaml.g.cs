using System;
using System.Collections.Generic;
using System.Linq;
using QuaveVan.Common;
using QuaveVan.Model;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using Xamarin.Forms;
using System.IO;

using System.Reflection;

namespace QuaveVan.View
{
	public partial class SurveyLevel1 : ContentPage
	{
        /// <summary>
        /// Toggle the tapped ListviewFor_MultiSelect item and refresh the answer text
        /// Show and hide save button base on selected items
        /// Must run when the operation for ListviewFor_MultiSelect complete
        /// </summary>
        private void MethodFor_ListviewFor_MultiSelect_ItemSelected(SelectableData<Model.Lweb_audit_setup_lookup> _selectedLookup)
        {
            try
            {
                if (_selectedLookup.Data.IsSelected)
                {
                    var _ItemToMove = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>()
                  .Where(p => p.Data.caption == _selectedLookup.Data.caption).Select(p =>
                  {
                      p.Selected = false; p.Data.IsSelected = false; return p;
                  })
                      .FirstOrDefault();

                    var index = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().IndexOf(_ItemToMove);

                    ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().Remove(_ItemToMove);

                    ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().Insert(index, _ItemToMove);
                    ListviewFor_MultiSelect.BindingContext = MultiSelectlist;
                    ListviewFor_MultiSelect.ItemsSource = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList();
                }
                else
                {
                    var _ItemToMove = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>()
                        .Where(p => p.Data.caption == _selectedLookup.Data.caption).Select(p => { p.Selected = true; p.Data.IsSelected = true; return p; })
                        .FirstOrDefault();

                    var index = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().IndexOf(_ItemToMove);

                    ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().Remove(_ItemToMove);

                    ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().Insert(index, _ItemToMove);
                    ListviewFor_MultiSelect.BindingContext = MultiSelectlist;
                    ListviewFor_MultiSelect.ItemsSource = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList();
                }


                if (ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList()
                    .Where(p => p.Selected).Count() > 0)
                {
                    BtnFor_CustomDialog_Save.IsVisible = true;
                    EntrFor_Answer.Text = string.Join("-", ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>()
                        .Where(p => p.Selected).Select(p => p.Data.caption).ToList());
                }
                else
                {
                    BtnFor_CustomDialog_Save.IsVisible = false;
                    EntrFor_Answer.Text = "";
                }


                ListviewFor_MultiSelect.SelectedItem = null;

            }
            catch (Exception ex)
            {
                using (FileHelper fh = new FileHelper()) { fh.WriteText(ex.Message, "PreAndPostPage/MethodFor_ListviewFor_MultiSelect_ItemSelected"); };
            }
        }

        /// <summary>
        /// Abandon the other popup,the mean is disable the other option
        /// Revert the ListviewFor_MultiSelect item base on the item selected status
        /// </summary>
        private void BtnFor_PopUpForOther_Abandon_Clicked(object sender, EventArgs e)
        {
            try
            {
                GFor_Other.IsVisible = false;
                GFor_PopupForOtherBg.IsVisible = false;
                LblFor_PopUpTitle.Text = "Message";

                ListviewFor_MultiSelect.SelectedItem = null;
                new KeyboardManager().HideKeyboard();

                if (((sender as Image).BindingContext as string) == "ListviewFor_MultiSelect")
                {
                    var _ItemToMove = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>()
                           .Where(p => p.Data.caption == "Other").Select(p => { p.Selected = false; p.Data.IsSelected = false; return p; })
                           .FirstOrDefault();

                    var index = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().IndexOf(_ItemToMove);

                    ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().Remove(_ItemToMove);

                    ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().Insert(index, _ItemToMove);
                    ListviewFor_MultiSelect.BindingContext = MultiSelectlist;
                    ListviewFor_MultiSelect.ItemsSource = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList();
                }


            }
            catch (Exception ex)
            {
                using (FileHelper fh = new FileHelper()) { fh.WriteText(ex.Message, "Survey_Level1/BtnFor_PopUpForOther_Abandon_Clicked"); };
                GFor_PopupForOtherBg.IsVisible = false;
                GFor_Other.IsVisible = false;
            }
        }

        /// <summary>
        /// Add entered other and make it selected when continue btn clicked
        /// Must check using empty or not
        /// </summary>
        private void BtnFor_PopUpForOther_Continue_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(TbxFor_Other.Text))
                {

                    if (((sender as Image).BindingContext as string) == "ListviewFor_MultiSelect")
                    {

                        new KeyboardManager().HideKeyboard();
                        var _data = CustomDialog.BindingContext as SSurvey_LevelMerged;
                        _data.cMultiSelectOptions = _data.cMultiSelectOptions.TrimEnd().EndsWith("|") ? _data.cMultiSelectOptions + "|" + TbxFor_Other.Text : _data.cMultiSelectOptions + "|" + TbxFor_Other.Text;

                        using (var _localDB = new LocalDB())
                        {
                            if (_data.SurveyLevel == 2)
                            {
                                _localDB.UpdateSurvey_Level2(_data);
                            }
                            else
                            {
                                _localDB.UpdateSurvey_Level3(_data);
                            }
                        }

                        MultiSelectlist.Add(new SelectableData<Lweb_audit_setup_lookup>()
                        {
                            Data = new Lweb_audit_setup_lookup()
                            {
                                npk = _data.NPK,
                                OriginNpk = _data.OriginNPK,
                                question_link = _data.OriginNPK,
                                IsSelected = true,
                                caption = TbxFor_Other.Text,
                                IsOther = false,
                                IsWipeble = true,
                                tupdate_dtime = DateTime.Now
                            }.Clone(),
                            Selected = true
                        });

                        var _ItemToMove = MultiSelectlist.Where(p => p.Data.caption == "Other").FirstOrDefault();

                        if (_ItemToMove != null)
                        {
                            MultiSelectlist.RemoveAt(MultiSelectlist.IndexOf(_ItemToMove));
                        }

                        MultiSelectlist = MultiSelectlist.OrderBy(p => p.Data.caption).ToList();

                        _ItemToMove.Selected = false;
                        _ItemToMove.Data.IsSelected = false;
                        MultiSelectlist.Add(_ItemToMove);

                        ListviewFor_MultiSelect.ItemsSource = null;
                        ListviewFor_MultiSelect.BindingContext = MultiSelectlist;
                        ListviewFor_MultiSelect.ItemsSource = MultiSelectlist;

                        var _selectedLookup = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>()
                       .Where(p => p.Data.caption == TbxFor_Other.Text).FirstOrDefault();


                        var index = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().IndexOf(_selectedLookup);

                        ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().Remove(_selectedLookup);

                        ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>().ToList().Insert(index, _selectedLookup);

                        ListviewFor_MultiSelect.ItemsSource = ListviewFor_MultiSelect.ItemsSource;

                        EntrFor_Answer.Text = string.Join("-", ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>()
                                    .Where(p => p.Selected).Select(p => p.Data.caption).ToList());
                        ListviewFor_MultiSelect.SelectedItem = null;
                    }

                    GFor_PopupForOtherBg.IsVisible = false;
                    GFor_Other.IsVisible = false;
                    TbxFor_Other.Text = "";
                    LblFor_PopUpTitle.Text = "Message";
                    BtnFor_CustomDialog_Save.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                using (FileHelper fh = new FileHelper()) { fh.WriteText(ex.Message, "SurveyLevel1/BtnFor_PopUpForOther_Continue_Clicked"); };

                GFor_PopupForOtherBg.IsVisible = false;
                GFor_Other.IsVisible = false;
            }
        }


        /// <summary>
        /// Join the selected ListviewFor_MultiSelect items by "|",caption for other items and npk for the rest
        /// </summary>
        private void MethodFor_IsOtherProcess(string _NewVal)
        {
            try
            {
                var SelectedList = ListviewFor_MultiSelect.ItemsSource.OfType<SelectableData<Model.Lweb_audit_setup_lookup>>()
                        .Where(p => p.Selected).ToList();

                if (SelectedList.Count() > 0)
                {
                    string LookupNPKTEMP = "";

                    foreach (var item in SelectedList)
                    {
                        if (item.Data.IsOther)
                        {
                            LookupNPKTEMP = !string.IsNullOrWhiteSpace(LookupNPKTEMP) ? LookupNPKTEMP + "|" + item.Data.caption : item.Data.caption.ToString();
                        }
                        else
                        {
                            LookupNPKTEMP = !string.IsNullOrWhiteSpace(LookupNPKTEMP) ? LookupNPKTEMP + "|" + item.Data.npk.ToString() : item.Data.npk.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                using (FileHelper fh = new FileHelper()) { fh.WriteText(ex.Message, "Survey_Level1/MethodFor_SelectedQuestionTapped"); };
            }
        }


        /// <summary>
        /// Show or Hide the other option,when the option is tapped
        /// </summary>
        private void MultiSelectListViewItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender is SelectableData<Lweb_audit_setup_lookup>)
                {
                    var customlist = sender as SelectableData<Lweb_audit_setup_lookup>;
                    if (customlist.Data.IsOther)
                    {
                        GFor_PopupForOtherBg.IsVisible = true;
                        GFor_Other.IsVisible = true;

                        TbxFor_Other.Keyboard = Keyboard.Create(KeyboardFlags.None);
                        GFor_Other.BindingContext = customlist;

                        BtnFor_PopUpForOther_Continue.BindingContext = "ListviewFor_MultiSelect";
                        BtnFor_PopUpForOther_Abandon.BindingContext = "ListviewFor_MultiSelect";

                        BtnFor_PopUpForOther_Abandon.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_PopUpAbandon.png"));
                        BtnFor_PopUpForOther_Continue.Source = ImageSource.FromStream(() => GetType().GetTypeInfo().Assembly.GetManifestResourceStream("QuaveVan.Asset.ImgFor_PopUpComplete.png"));
                    }
                    else
                    {
                        MethodFor_ListviewFor_MultiSelect_ItemSelected(customlist);
                    }
                }

            }
            catch (Exception ex)
            {
                using (FileHelper fh = new FileHelper()) { fh.WriteText(ex.Message, "Survey_Level1/ListviewFor_MultiSelect_ItemSelected"); };
            }
        }
    }
}
