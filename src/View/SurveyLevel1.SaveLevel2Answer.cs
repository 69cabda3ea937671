/*
 * Merges the photo paths, names and notes captured for a level-2 survey answer into the record's
 * pipe-separated strings, saves the answer, then sets the colour and state of its level-1 parent,
 * saves that, and refreshes the on-page list. The page's pending fields _photoPaths, _photoNames,
 * _photoNotes and Base64For_Img1 to Base64For_Img3 are read first, merged slot by slot into the
 * record, and emptied at the end. They must be filled before this method runs. The level-2 row is
 * written through LocalDB before the parent's state is decided, and the parent is written after
 * it. Any exception ends the method and its message is shown in an alert.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuaveVan.Common;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;

using QuaveVan.Model;
using QuaveVan.ViewModel;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Newtonsoft.Json;
using System.Linq.Expressions;
using Plugin.Settings.Abstractions;
using static Plugin.Settings.CrossSettings;
using Plugin.Settings;

namespace QuaveVan.View
{
    public partial class SurveyLevel1 : ContentPage
    {
        /// <summary>
        /// Takes the level-2 row being answered and the colour to give to its matching level-1
        /// entries. Being async void, it cannot be awaited by callers, and exceptions thrown in its
        /// body are handled here rather than passed back.
        /// </summary>
        public async void UpdateLSurvey_Level2(SSurvey_LevelMerged _SL2, string _Color)
        {
            try
            {
                // The connection is used by both UpdateSurvey_Levels calls below, and the using
                // block disposes it even when a step throws.
                using (var db = new LocalDB())
                {
                    // Photo data is merged only when new paths are pending. Names, notes and
                    // Base64 images are nested under this check, so they are ignored when no path
                    // was captured, even if they are set.
                    if (!string.IsNullOrWhiteSpace(_photoPaths))
                    {
                        _SL2.CPhotoShowHide = true;

                        // Regex.Split on an escaped pipe splits on each literal '|' and keeps
                        // empty entries, so "a||b" gives three parts.
                        string[] photoPaths = Regex.Split(_photoPaths, @"\|");


                        if (!string.IsNullOrWhiteSpace(_SL2.CPhoto))
                        {
                            // Each entry carries a slot tag {-1-}, {-2-} or {-3-}, and an incoming
                            // entry replaces the stored entry with the same tag. Example: stored
                            // "{-1-}a.jpg|{-2-}b.jpg" with incoming "{-2-}c.jpg|{-3-}d.jpg". The
                            // {-2-} replace gives "{-1-}a.jpg|{-2-}c.jpg", then {-3-} is appended
                            // to give "{-1-}a.jpg|{-2-}c.jpg|{-3-}d.jpg".
                            string[] CombinePhotopaths = Regex.Split(_SL2.CPhoto, @"\|");

                            // The list is the lookup for stored tags. It gains entries only when
                            // one is appended, so after a replacement it still holds the stored
                            // entry's old text.
                            List<string> CombinePhotopaths_List = new List<string>();
                            foreach (var item in CombinePhotopaths)
                            {
                                CombinePhotopaths_List.Add(item);
                            }

                            // Incoming entries without one of the three slot tags match no branch
                            // and are left out of the merge.
                            foreach (var item in photoPaths)
                            {
                                if (item.StartsWith("{-1-}"))
                                {
                                    // FirstOrDefault returns null when no stored entry has the
                                    // tag, which leads to the append branch. When several stored
                                    // entries share the tag, only the first is used.
                                    var CombinePhotopaths_List2 = CombinePhotopaths_List.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                    if (!string.IsNullOrWhiteSpace(CombinePhotopaths_List2))
                                    {
                                        // string.Replace swaps every occurrence of the stored
                                        // entry's text anywhere in CPhoto, not only the entry at
                                        // that slot's position.
                                        _SL2.CPhoto = _SL2.CPhoto.Replace(CombinePhotopaths_List2, item);
                                    }
                                    else
                                    {
                                        // When the stored string has no entry for this slot, the
                                        // incoming entry is appended to the stored string and to
                                        // the list.
                                        CombinePhotopaths_List.Add(item);
                                        _SL2.CPhoto = _SL2.CPhoto + "|" + item;
                                    }
                                }
                                else if (item.StartsWith("{-2-}"))
                                {
                                    var CombinePhotopaths_List2 = CombinePhotopaths_List.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                    if (!string.IsNullOrWhiteSpace(CombinePhotopaths_List2))
                                    {
                                        _SL2.CPhoto = _SL2.CPhoto.Replace(CombinePhotopaths_List2, item);
                                    }
                                    else
                                    {
                                        CombinePhotopaths_List.Add(item);
                                        _SL2.CPhoto = _SL2.CPhoto + "|" + item;
                                    }
                                }
                                else if (item.StartsWith("{-3-}"))
                                {
                                    var CombinePhotopaths_List2 = CombinePhotopaths_List.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                    if (!string.IsNullOrWhiteSpace(CombinePhotopaths_List2))
                                    {
                                        _SL2.CPhoto = _SL2.CPhoto.Replace(CombinePhotopaths_List2, item);
                                    }
                                    else
                                    {
                                        CombinePhotopaths_List.Add(item);
                                        _SL2.CPhoto = _SL2.CPhoto + "|" + item;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With nothing stored yet, the whole incoming string is taken as it
                            // is, including any untagged entries.
                            _SL2.CPhoto = _photoPaths;
                        }



                        // Names merge by the same replace-or-append rule as paths. When no names
                        // are pending, the stored names stay unchanged.
                        if (!string.IsNullOrWhiteSpace(_photoNames))
                        {
                            string[] photoNames = Regex.Split(_photoNames, @"\|");


                            if (!string.IsNullOrWhiteSpace(_SL2.PhotoNames))
                            {
                                string[] CombinephotoNames = Regex.Split(_SL2.PhotoNames, @"\|");

                                List<string> SL2PhotoNames_List = new List<string>();
                                foreach (var item in CombinephotoNames)
                                {
                                    SL2PhotoNames_List.Add(item);
                                }

                                foreach (var item in photoNames)
                                {
                                    // Same slot matching as for paths: the stored entry with this
                                    // tag is replaced, or the incoming name is appended.
                                    if (item.StartsWith("{-1-}"))
                                    {
                                        var SL2PhotoNames_List2 = SL2PhotoNames_List.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                        if (!string.IsNullOrWhiteSpace(SL2PhotoNames_List2))
                                        {
                                            _SL2.PhotoNames = _SL2.PhotoNames.Replace(SL2PhotoNames_List2, item);
                                        }
                                        else
                                        {
                                            SL2PhotoNames_List.Add(item);
                                            _SL2.PhotoNames = _SL2.PhotoNames + "|" + item;
                                        }
                                    }
                                    else if (item.StartsWith("{-2-}"))
                                    {
                                        var SL2PhotoNames_List2 = SL2PhotoNames_List.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                        if (!string.IsNullOrWhiteSpace(SL2PhotoNames_List2))
                                        {
                                            _SL2.PhotoNames = _SL2.PhotoNames.Replace(SL2PhotoNames_List2, item);
                                        }
                                        else
                                        {
                                            SL2PhotoNames_List.Add(item);
                                            _SL2.PhotoNames = _SL2.PhotoNames + "|" + item;
                                        }
                                    }
                                    else if (item.StartsWith("{-3-}"))
                                    {
                                        var SL2PhotoNames_List2 = SL2PhotoNames_List.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                        if (!string.IsNullOrWhiteSpace(SL2PhotoNames_List2))
                                        {
                                            _SL2.PhotoNames = _SL2.PhotoNames.Replace(SL2PhotoNames_List2, item);
                                        }
                                        else
                                        {
                                            SL2PhotoNames_List.Add(item);
                                            _SL2.PhotoNames = _SL2.PhotoNames + "|" + item;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No names stored yet, so the pending names become the whole
                                // value.
                                _SL2.PhotoNames = _photoNames;
                            }
                        }



                        // Notes follow the same replace-or-append rule, applied to PhotoNotes.
                        if (!string.IsNullOrWhiteSpace(_photoNotes))
                        {
                            string[] photoNotes = Regex.Split(_photoNotes, @"\|");


                            if (!string.IsNullOrWhiteSpace(_SL2.PhotoNotes))
                            {
                                string[] CombinephotoNotes = Regex.Split(_SL2.PhotoNotes, @"\|");

                                List<string> SL2PhotoNotes_List = new List<string>();
                                foreach (var item in CombinephotoNotes)
                                {
                                    SL2PhotoNotes_List.Add(item);
                                }

                                foreach (var item in photoNotes)
                                {
                                    // Same slot matching as for paths: the stored entry with this
                                    // tag is replaced, or the incoming note is appended.
                                    if (item.StartsWith("{-1-}"))
                                    {
                                        var storedNoteEntry = SL2PhotoNotes_List.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();

                                        if (!string.IsNullOrWhiteSpace(storedNoteEntry))
                                        {
                                            _SL2.PhotoNotes = _SL2.PhotoNotes.Replace(storedNoteEntry, item);
                                        }
                                        else
                                        {
                                            SL2PhotoNotes_List.Add(item);
                                            _SL2.PhotoNotes = _SL2.PhotoNotes + "|" + item;
                                        }
                                    }
                                    else if (item.StartsWith("{-2-}"))
                                    {
                                        var storedNoteEntry = SL2PhotoNotes_List.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();

                                        if (!string.IsNullOrWhiteSpace(storedNoteEntry))
                                        {
                                            _SL2.PhotoNotes = _SL2.PhotoNotes.Replace(storedNoteEntry, item);
                                        }
                                        else
                                        {
                                            SL2PhotoNotes_List.Add(item);
                                            _SL2.PhotoNotes = _SL2.PhotoNotes + "|" + item;
                                        }
                                    }
                                    else if (item.StartsWith("{-3-}"))
                                    {
                                        var storedNoteEntry = SL2PhotoNotes_List.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();

                                        if (!string.IsNullOrWhiteSpace(storedNoteEntry))
                                        {
                                            _SL2.PhotoNotes = _SL2.PhotoNotes.Replace(storedNoteEntry, item);
                                        }
                                        else
                                        {
                                            SL2PhotoNotes_List.Add(item);
                                            _SL2.PhotoNotes = _SL2.PhotoNotes + "|" + item;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No notes stored yet, so the pending notes become the whole
                                // value.
                                _SL2.PhotoNotes = _photoNotes;
                            }
                        }



                        // Each Base64 image overwrites its stored value only when a new one is
                        // pending. A blank pending slot keeps the image saved earlier.
                        if (!string.IsNullOrWhiteSpace(Base64For_Img1))
                        {
                            _SL2.Photo_Base64For_Img1 = Base64For_Img1;
                        }
                        if (!string.IsNullOrWhiteSpace(Base64For_Img2))
                        {
                            _SL2.Photo_Base64For_Img2 = Base64For_Img2;
                        }
                        if (!string.IsNullOrWhiteSpace(Base64For_Img3))
                        {
                            _SL2.Photo_Base64For_Img3 = Base64For_Img3;
                        }
                    }

                    // From here the fields are set whether or not photos were pending. The answer
                    // text is taken from the entry as it is.
                    _SL2.CAnswer = EntrFor_Answer.Text;
                    _SL2.CChoosenColor = !string.IsNullOrWhiteSpace(NavParams.ChoosenAnswerColor) ? NavParams.ChoosenAnswerColor : "#F2FAAA";
                    // This second assignment is the colour that is kept. Types 4, 5 and 6 get
                    // "#F2FAAA", and every other type takes NavParams.ChoosenAnswerColor as it is.
                    _SL2.CChoosenColor = SelectedObj.NTYPE == 4 || SelectedObj.NTYPE == 5 || SelectedObj.NTYPE == 6 ? "#F2FAAA" : NavParams.ChoosenAnswerColor;
                    _SL2.CAnsverShowHide = true;
                    _SL2.CNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "";
                    // The note is shown only when the entry held non-blank text. A blank or null
                    // entry is stored as an empty string.
                    _SL2.CNoteShowHide = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? true : false;
                    _SL2.CColor = App.Color001;
                    _SL2.FlagForBlack = false;
                    // The green flag is set for types 4 and 5 only. Type 6 shares the fixed colour
                    // above but not the flag.
                    _SL2.FlagForGreen = SelectedObj.NTYPE == 4 || SelectedObj.NTYPE == 5 ? true : false;
                    _SL2.FlagForRed = false;

                    // lOKOn is cleared on the level-2 row here and on the mirrored level-1 entries
                    // below.
                    _SL2.lOKOn = false;

                    // The level-2 row is saved before the parent is looked up, so its answer is
                    // already in the database if a later step throws.
                    db.UpdateSurvey_Levels(_SL2);

                    // The parent is the level-1 entry whose OriginNPK equals this row's NLINK. If
                    // none exists, parentSl1 is null and the next use of it throws, which ends in
                    // the alert below.
                    var parentSl1 = PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _SL2.NLINK && p.SurveyLevel == 1).Select(p => p).FirstOrDefault();

                    // A sibling level-2 entry still coloured "White" counts as unanswered, so the
                    // parent stays expanded with Color002. Otherwise the parent is collapsed,
                    // marked complete and given Color001.
                    if (PageVm.SurveyLevelsList.Where(p => p.NLINK == _SL2.NLINK && p.SurveyLevel == 2 && p.CColor == "White").Select(p => p).ToList().Count() > 0)
                    {
                        parentSl1.CColor = App.Color002;
                        parentSl1.IsExpanded = true;

                        // Select with a side-effecting lambda runs only when ToList enumerates it.
                        // ToList is what applies the colour to every matching level-1 entry,
                        // including any that share parentSl1's OriginNPK.
                        PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _SL2.NLINK && p.SurveyLevel == 1).Select(p => { p.CColor = App.Color002; return p; }).ToList();
                    }
                    else
                    {
                        parentSl1.IsExpanded = false;
                        parentSl1.IsCompleted = true;
                        parentSl1.CColor = App.Color001;
                        // Same forced enumeration as above, here applying Color001 to every
                        // matching level-1 entry.
                        PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _SL2.NLINK && p.SurveyLevel == 1).Select(p => { p.CColor = App.Color001; return p; }).ToList();
                    }

                    // The parent is written in both branches, after its colour and state are set.
                    db.UpdateSurvey_Levels(parentSl1);

                    // Level-1 entries sharing this row's OriginNPK copy its answer, note, flags
                    // and photo data, and take the passed-in colour. These changes touch only the
                    // in-memory list here, and ToList again forces the lambda to run.
                    PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _SL2.OriginNPK && p.SurveyLevel == 1).Select(p => {

                        p.CColor = _Color;
                        p.CAnswer = _SL2.CAnswer;
                        p.CAnsverShowHide = _SL2.CAnsverShowHide;
                        p.CChoosenColor = _SL2.CChoosenColor;
                        p.CNote = _SL2.CNote;
                        p.CNoteShowHide = _SL2.CNoteShowHide;
                        p.FlagForBlack = false;
                        p.FlagForGreen = _SL2.FlagForGreen;
                        p.FlagForRed = false;
                        p.CPhoto = _SL2.CPhoto;
                        p.PhotoNames = _SL2.PhotoNames;
                        p.PhotoNotes = _SL2.PhotoNotes;

                        p.Photo_Base64For_Img1 = _SL2.Photo_Base64For_Img1;
                        p.Photo_Base64For_Img2 = _SL2.Photo_Base64For_Img2;
                        p.Photo_Base64For_Img3 = _SL2.Photo_Base64For_Img3;
                        p.CPhotoShowHide = _SL2.CPhotoShowHide;

                        p.lOKOn = false;
                        p.IsCompleted = true;
                        p.IsExpanded = true;

                        return p; }).ToList();

                    // Removing the row and inserting it at the same index keeps its place while
                    // the list records a removal and an insertion. If _SL2 is not in the list,
                    // IndexOf gives -1 and Insert throws, which ends in the alert below.
                    var index = PageVm.SurveyLevelsList.IndexOf(_SL2);

                    PageVm.SurveyLevelsList.Remove(_SL2);
                    PageVm.SurveyLevelsList.Insert(index: index, item: _SL2 );

                    this.BindingContext = PageVm;

                    // The note entry is emptied only after both saves and all list updates have
                    // succeeded.
                    EntryFor_CNote.Text = "";


                    // These resets run only when nothing above threw. On an exception they are
                    // skipped, so the pending photo data stays in the fields.
                    _photoPaths = "";
                    _photoNotes = "";
                    _photoNames = "";

                    Base64For_Img1 = "";
                    Base64For_Img2 = "";
                    Base64For_Img3 = "";

                    // ClearImages is called last, after the pending fields are already empty.
                    ClearImages();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. The level-2 row may already be saved if the
                // failure came after the first UpdateSurvey_Levels call.
                await DisplayAlert("Detail of error:", ex.Message, "Ok");
            }
        }
    }
}
