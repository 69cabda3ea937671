/*
 * Saves the answer to a level-3 survey question and then recomputes the state of its level-2 and
 * level-1 parents. It also holds the confirm-and-clear handlers for the answer input controls.
 * UpdateLSurvey_Level3 reads page state: the answer entry, the note entry, the pipe-joined photo
 * buffers _photoPaths, _photoNames and _photoNotes, and three base64 image fields. It merges these
 * into the row, writes the row to the local database, then walks up the hierarchy by link keys to
 * mark each parent as in progress or complete. It updates both the database and the matching items
 * in PageVm.SurveyLevelsList, and finally empties the page buffers so the next question starts
 * clean.
 */
using QuaveVan.Common;
using QuaveVan.Model;
using QuaveVan.ViewModel;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static QuaveVan.Model.NavParams;

namespace QuaveVan.View {
    public partial class SurveyLevel1 : ContentPage {
        /// <summary>
        /// Commits the on-screen answer into the given level-3 row; _Color becomes the row's
        /// CColor. Parents are found through link keys. The row's NLINK equals its level-2 parent's
        /// OriginNPK, and that parent's NLINK equals the level-1 row's OriginNPK.
        /// </summary>
        public async void UpdateLSurvey_Level3(SSurvey_LevelMerged _SL3_Current, string _Color) {
            // Any exception, including a failed database write or a parent lookup that finds
            // nothing, lands in the catch below as an alert. Because the buffer reset at the end
            // is skipped in that case, the photos and note stay on the page for another attempt.
            try {
                // This context is used for the parent-row updates further down and is disposed
                // when the method returns.
                using (LocalDB ctx = new LocalDB()) {
                    // Saving with an empty answer is refused here, before anything is merged or
                    // written.
                    if (EntrFor_Answer.Text == "") {
                        await DisplayAlert("Notice !...", "Please choose one of the answer and hit save button", "Ok");
                        return;
                    }

                    #region Any Photo or any attachment associated
                    // The whole attachment block, names, notes and base64 images included, runs
                    // only when at least one new photo path is buffered. Names or notes entered
                    // without a new path are therefore not merged.
                    if (!string.IsNullOrWhiteSpace(_photoPaths)) {
                        _SL3_Current.CPhotoShowHide = true;
                        // Incoming entries are pipe-separated. Each one carries a slot prefix
                        // saying which of the three photo positions it belongs to.
                        string[] Splt_CPhotoList = _photoPaths.Split('|');

                        // Merging only applies when the row already has stored paths. Otherwise
                        // the branch below takes the incoming string unchanged.
                        if (!string.IsNullOrWhiteSpace(_SL3_Current.CPhoto)) {
                            string[] SplID_CPhoto_Current = _SL3_Current.CPhoto.Split('|');
                            // A working copy of the stored entries, so a slot appended during this
                            // loop is found by later incoming entries for that same slot.
                            List<string> Cur_CPhotoList = new List<string>();
                            foreach (var photo in SplID_CPhoto_Current) {
                                Cur_CPhotoList.Add(photo);
                            }
                            // Each incoming entry is matched to a stored entry by its slot prefix
                            // ({-1-}, {-2-} or {-3-}). A match is swapped in place; a slot with no
                            // stored entry gets that incoming entry appended. Example: stored
                            // "{-1-}a|{-2-}b" and incoming "{-2-}c" gives "{-1-}a|{-2-}c". Stored
                            // "{-1-}a" and incoming "{-3-}c" gives "{-1-}a|{-3-}c".
                            foreach (var item in Splt_CPhotoList) {
                                // An incoming entry that carries none of the three prefixes
                                // matches no branch and is dropped.
                                if (item.StartsWith("{-1-}")) {
                                    var _NeededPhoto = Cur_CPhotoList.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                    if (!string.IsNullOrWhiteSpace(_NeededPhoto)) {
                                        // Replace swaps the stored entry text for the incoming
                                        // entry inside the joined string, which keeps the pipe
                                        // separators and the other slots in place.
                                        _SL3_Current.CPhoto = _SL3_Current.CPhoto.Replace(_NeededPhoto, item);
                                    } else {
                                        Cur_CPhotoList.Add(item);
                                        // The new slot is joined to the end with a pipe. Stored
                                        // "{-1-}a" plus incoming "{-2-}b" becomes "{-1-}a|{-2-}b".
                                        _SL3_Current.CPhoto = _SL3_Current.CPhoto + "|" + item;
                                    }

                                } else if (item.StartsWith("{-2-}")) {
                                    var _NeededPhoto = Cur_CPhotoList.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                    if (!string.IsNullOrWhiteSpace(_NeededPhoto)) {
                                        _SL3_Current.CPhoto = _SL3_Current.CPhoto.Replace(_NeededPhoto, item);
                                    } else {
                                        Cur_CPhotoList.Add(item);
                                        _SL3_Current.CPhoto = _SL3_Current.CPhoto + "|" + item;
                                    }
                                } else if (item.StartsWith("{-3-}")) {
                                    var _NeededPhoto = Cur_CPhotoList.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                    if (!string.IsNullOrWhiteSpace(_NeededPhoto)) {
                                        _SL3_Current.CPhoto = _SL3_Current.CPhoto.Replace(_NeededPhoto, item);
                                    } else {
                                        Cur_CPhotoList.Add(item);
                                        _SL3_Current.CPhoto = _SL3_Current.CPhoto + "|" + item;
                                    }
                                }
                            }
                        } else {
                            // No stored paths means the incoming buffer becomes the stored value
                            // as it is, prefixes included.
                            _SL3_Current.CPhoto = _photoPaths;
                        }

                        // Photo names use the same slot-prefix merge as the paths, so a name stays
                        // tied to the photo in the same slot.
                        if (!string.IsNullOrWhiteSpace(_photoNames)) {
                            string[] Splt_PhotoNamesList = _photoNames.Split('|');

                            // Merging happens only when names are already stored. When they are
                            // not, the incoming names are copied in whole further down.
                            if (!string.IsNullOrWhiteSpace(_SL3_Current.PhotoNames)) {
                                string[] SplID_PhotoNamesList = _SL3_Current.PhotoNames.Split('|');
                                List<string> Cur_PhotoNamesList = new List<string>();
                                foreach (var photo in SplID_PhotoNamesList) {
                                    Cur_PhotoNamesList.Add(photo);
                                }
                                foreach (var item in Splt_PhotoNamesList) {
                                    if (item.StartsWith("{-1-}")) {
                                        // The slot match works as for paths: the first stored name
                                        // with the same prefix is the one replaced.
                                        var _NeededPhoto = Cur_PhotoNamesList.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                        if (!string.IsNullOrWhiteSpace(_NeededPhoto)) {
                                            _SL3_Current.PhotoNames = _SL3_Current.PhotoNames.Replace(_NeededPhoto, item);
                                        } else {
                                            Cur_PhotoNamesList.Add(item);
                                            // A slot with no stored name gets the incoming name
                                            // appended after a pipe. Stored "{-1-}x" plus incoming
                                            // "{-3-}y" gives "{-1-}x|{-3-}y".
                                            _SL3_Current.PhotoNames = _SL3_Current.PhotoNames + "|" + item;
                                        }

                                    } else if (item.StartsWith("{-2-}")) {
                                        var _NeededPhoto = Cur_PhotoNamesList.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                        if (!string.IsNullOrWhiteSpace(_NeededPhoto)) {
                                            _SL3_Current.PhotoNames = _SL3_Current.PhotoNames.Replace(_NeededPhoto, item);
                                        } else {
                                            Cur_PhotoNamesList.Add(item);
                                            _SL3_Current.PhotoNames = _SL3_Current.PhotoNames + "|" + item;
                                        }
                                    } else if (item.StartsWith("{-3-}")) {
                                        var _NeededPhoto = Cur_PhotoNamesList.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                        if (!string.IsNullOrWhiteSpace(_NeededPhoto)) {
                                            _SL3_Current.PhotoNames = _SL3_Current.PhotoNames.Replace(_NeededPhoto, item);
                                        } else {
                                            Cur_PhotoNamesList.Add(item);
                                            _SL3_Current.PhotoNames = _SL3_Current.PhotoNames + "|" + item;
                                        }
                                    }
                                }
                            } else {
                                // With no stored names, the incoming pipe string is taken as it
                                // is.
                                _SL3_Current.PhotoNames = _photoNames;
                            }
                        }


                        // Photo notes go through the same per-slot merge, so a note retaken for
                        // slot 2 replaces only the slot-2 note.
                        if (!string.IsNullOrWhiteSpace(_photoNotes)) {
                            string[] Splt_PhotoNotesList = _photoNotes.Split('|');

                            if (!string.IsNullOrWhiteSpace(_SL3_Current.PhotoNotes)) {
                                string[] SplID_PhotoNotesList = _SL3_Current.PhotoNotes.Split('|');
                                List<string> Cur_PhotoNotesList = new List<string>();
                                foreach (var photo in SplID_PhotoNotesList) {
                                    Cur_PhotoNotesList.Add(photo);
                                }

                                foreach (var item in Splt_PhotoNotesList) {
                                    if (item.StartsWith("{-1-}")) {
                                        // Looks for the stored note in slot 1. When one exists it
                                        // is swapped for the incoming note, and the notes in the
                                        // other slots stay as they were.
                                        var _NeededPhoto = Cur_PhotoNotesList.Where(p => p.StartsWith("{-1-}")).FirstOrDefault();
                                        if (!string.IsNullOrWhiteSpace(_NeededPhoto)) {
                                            _SL3_Current.PhotoNotes = _SL3_Current.PhotoNotes.Replace(_NeededPhoto, item);
                                        } else {
                                            Cur_PhotoNotesList.Add(item);
                                            // A slot with no stored note gets the incoming note
                                            // added at the end.
                                            _SL3_Current.PhotoNotes = _SL3_Current.PhotoNotes + "|" + item;
                                        }

                                    } else if (item.StartsWith("{-2-}")) {
                                        var _NeededPhoto = Cur_PhotoNotesList.Where(p => p.StartsWith("{-2-}")).FirstOrDefault();
                                        if (!string.IsNullOrWhiteSpace(_NeededPhoto)) {
                                            _SL3_Current.PhotoNotes = _SL3_Current.PhotoNotes.Replace(_NeededPhoto, item);
                                        } else {
                                            Cur_PhotoNotesList.Add(item);
                                            _SL3_Current.PhotoNotes = _SL3_Current.PhotoNotes + "|" + item;
                                        }
                                    } else if (item.StartsWith("{-3-}")) {
                                        var _NeededPhoto = Cur_PhotoNotesList.Where(p => p.StartsWith("{-3-}")).FirstOrDefault();
                                        if (!string.IsNullOrWhiteSpace(_NeededPhoto)) {
                                            _SL3_Current.PhotoNotes = _SL3_Current.PhotoNotes.Replace(_NeededPhoto, item);
                                        } else {
                                            Cur_PhotoNotesList.Add(item);
                                            _SL3_Current.PhotoNotes = _SL3_Current.PhotoNotes + "|" + item;
                                        }
                                    }
                                }
                            } else {
                                // With no stored notes, the incoming pipe string is taken as it
                                // is.
                                _SL3_Current.PhotoNotes = _photoNotes;
                            }
                        }

                        // Each image is overwritten only when a new one is buffered. Slots that
                        // were not retaken keep the image saved earlier.
                        if (!string.IsNullOrWhiteSpace(Base64For_Img1)) {
                            _SL3_Current.Photo_Base64For_Img1 = Base64For_Img1;
                        }

                        if (!string.IsNullOrWhiteSpace(Base64For_Img2)) {
                            _SL3_Current.Photo_Base64For_Img2 = Base64For_Img2;
                        }

                        if (!string.IsNullOrWhiteSpace(Base64For_Img3)) {
                            _SL3_Current.Photo_Base64For_Img3 = Base64For_Img3;
                        }
                    }
                    #endregion

                    // From here the answer fields are written onto the row itself. The same values
                    // are copied later onto the matching list items.
                    _SL3_Current.CAnswer = EntrFor_Answer.Text;
                    _SL3_Current.FlagFor_CChoosenColor = true;
                    _SL3_Current.CChoosenColor = !string.IsNullOrWhiteSpace(ChoosenAnswerColor) ? ChoosenAnswerColor : "#F2FAAA";

                    // This assignment fixes the stored highlight. Question types 3, 4 and 5 always
                    // get "#F2FAAA", and every other type gets ChoosenAnswerColor. For example,
                    // type 4 stores "#F2FAAA", while type 1 with a chosen "#FF0000" stores
                    // "#FF0000".
                    _SL3_Current.CChoosenColor = (SelectedObj.NTYPE == 3 || SelectedObj.NTYPE == 4 || SelectedObj.NTYPE == 5) ? "#F2FAAA" : ChoosenAnswerColor;
                    _SL3_Current.CAnsverShowHide = true;
                    _SL3_Current.CNote = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? EntryFor_CNote.Text : "";
                    // The note panel is shown only when a non-blank note was typed. A
                    // whitespace-only note is stored as empty and hidden.
                    _SL3_Current.CNoteShowHide = !string.IsNullOrWhiteSpace(EntryFor_CNote.Text) ? true : false;
                    _SL3_Current.CColor = _Color;
                    _SL3_Current.FlagForBlack = false;
                    // The green flag is set only for question types 3 and 4, and the black and red
                    // flags are always cleared on save.
                    _SL3_Current.FlagForGreen = (SelectedObj.NTYPE == 3 || SelectedObj.NTYPE == 4) ? true : false;
                    _SL3_Current.FlagForRed = false;
                    _SL3_Current.lOKOn = false;


                    // The answered row is written through a separate database instance. Its
                    // parents are written through ctx below.
                    LocalDB db_obj = new LocalDB();
                    db_obj.UpdateSurvey_Levels(_SL3_Current);

                    // Finds the level-2 parent: the level-2 list item whose OriginNPK equals this
                    // row's NLINK.
                    SSurvey_LevelMerged _Sl2 = PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _SL3_Current.NLINK && p.SurveyLevel == 2).Select(p => p).FirstOrDefault();
                    // Finds the level-1 grandparent the same way, from the level-2 parent's NLINK.
                    SSurvey_LevelMerged _Sl1 = PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl2.NLINK && p.SurveyLevel == 1).Select(p => p).FirstOrDefault();
                    // Collects the level-2 parent's level-3 children still coloured "White",
                    // meaning not yet answered. Their count decides whether the parent is
                    // complete.
                    var _sl3_List_Pending = PageVm.SurveyLevelsList.Where(p => p.NLINK == _Sl2.OriginNPK && p.SurveyLevel == 3 && p.CColor == "White").Select(p => p).ToList();
                    // If even one sibling question is still open, both parents are marked in
                    // progress with App.Color002 and left expanded.
                    if (_sl3_List_Pending.Count() > 0) {
                        if (_Sl1 != null) {
                            _Sl1.CColor = App.Color002;
                            _Sl1.IsExpanded = true;
                            //Update level 1 in DB and model
                            ctx.UpdateSurvey_Levels(_Sl1);
                            // Select is lazy, so the property changes inside it happen only
                            // because FirstOrDefault enumerates. FirstOrDefault stops at the first
                            // match, so only that one item is changed.
                            PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl1.OriginNPK && p.SurveyLevel == 1).Select(p => { p.CColor = App.Color002; p.IsExpanded = true; return p; }).FirstOrDefault();
                        }
                        if (_Sl2 != null) {
                            _Sl2.FlagForRed = false;
                            _Sl2.IsExpanded = true;
                            _Sl2.CColor = App.Color002;
                            // Both flags stay off only for a level-2 row of type 1. Every other
                            // type shows them.
                            _Sl2.FlagForBlack = (_Sl2.NTYPE == 1) ? false : true;
                            _Sl2.FlagFor_CChoosenColor = (_Sl2.NTYPE == 1) ? false : true;

                            //Update level 2 in DB and model
                            ctx.UpdateSurvey_Levels(_Sl2);
                            // ToList forces the lazy Select over every matching item, so all
                            // level-2 items with this OriginNPK get the colour and expansion.
                            PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl2.OriginNPK && p.SurveyLevel == 2).Select(p => { p.CColor = App.Color002; p.IsExpanded = true; return p; }).ToList();
                        }

                    }
                    else {
                        // No open siblings remain, so the level-2 parent is marked complete,
                        // coloured App.Color001 and collapsed.
                        _Sl2.FlagForBlack = false;
                        _Sl2.IsExpanded = false;
                        _Sl2.IsCompleted = true;
                        _Sl2.FlagForRed = false;
                        _Sl2.FlagFor_CChoosenColor = (_Sl2.NTYPE == 1) ? false : true;
                        _Sl2.CColor = App.Color001;
                        //Update level 2 in DB and model
                        ctx.UpdateSurvey_Levels(_Sl2);
                        // Mirrors the completed state onto every level-2 list item with this
                        // OriginNPK. ToList is what runs the changes.
                        PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl2.OriginNPK && p.SurveyLevel == 2).Select(p => {
                            p.CColor = App.Color001;
                            p.IsCompleted = true;
                            p.IsExpanded = false;
                            return p;
                        }).ToList();
                    }
                    //Control the visibility depending on the list count
                    var _sl2_List_Pending = PageVm.SurveyLevelsList.Where(p => p.NLINK == _Sl1.OriginNPK && p.SurveyLevel == 2 && (p.CColor == "White" || p.CColor == App.Color002)).Select(p => p).ToList();
                    if (_sl2_List_Pending.Count() > 0) {
                        // One open level-2 row is enough to keep level 1 in progress and expanded.
                        _Sl1.CColor = App.Color002;
                        _Sl1.IsExpanded = true;
                        //Update in to DB and model
                        ctx.UpdateSurvey_Levels(_Sl1);
                        // FirstOrDefault runs the lazy Select, and only the first matching level-1
                        // item is changed.
                        PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl1.OriginNPK && p.SurveyLevel == 1).Select(p => { p.CColor = App.Color002; p.IsExpanded = true; return p; }).FirstOrDefault();
                    }
                    else {
                        //set the UI color
                        _Sl1.CColor = App.Color001;
                        // Every level-2 row under this grandparent is done, so level 1 is
                        // collapsed and marked complete.
                        _Sl1.IsExpanded = false;
                        _Sl1.IsCompleted = true;
                        //Update in to DB and model
                        ctx.UpdateSurvey_Levels(_Sl1);
                        // Copies the completed state to all matching level-1 items. Without ToList
                        // the Select would never run.
                        PageVm.SurveyLevelsList.Where(p => p.OriginNPK == _Sl1.OriginNPK && p.SurveyLevel == 1).Select(p => {
                            p.CColor = App.Color001;
                            p.IsExpanded = false;
                            p.IsCompleted = true;
                            return p;
                        }).ToList();
                    }
                    // Copies the saved answer, note, photo and flag values onto every list item
                    // with this row's NPK. These items are what the list displays, so they must
                    // agree with what was written to the database.
                    PageVm.SurveyLevelsList.Where(p => p.NPK == _SL3_Current.NPK).Select(p => {
                        p.CColor = App.Color001;
                        p.CAnswer = _SL3_Current.CAnswer;
                        p.CAnsverShowHide = _SL3_Current.CAnsverShowHide;
                        p.CChoosenColor = _SL3_Current.CChoosenColor;
                        p.FlagFor_CChoosenColor = true;
                        p.CNote = _SL3_Current.CNote;
                        p.CNoteShowHide = _SL3_Current.CNoteShowHide;
                        p.FlagForBlack = false;
                        p.FlagForRed = false;
                        p.CPhoto = _SL3_Current.CPhoto;
                        p.PhotoNames = _SL3_Current.PhotoNames;
                        p.PhotoNotes = _SL3_Current.PhotoNotes;
                        p.Photo_Base64For_Img1 = _SL3_Current.Photo_Base64For_Img1;
                        p.Photo_Base64For_Img2 = _SL3_Current.Photo_Base64For_Img2;
                        p.Photo_Base64For_Img3 = _SL3_Current.Photo_Base64For_Img3;
                        p.CPhotoShowHide = _SL3_Current.CPhotoShowHide;
                        p.lOKOn = false;
                        p.IsCompleted = true;
                        p.IsExpanded = false;
                        return p;
                    }).ToList();
                    //update to UI
                    int _index = PageVm.SurveyLevelsList.IndexOf(_SL3_Current);
                    PageVm.SurveyLevelsList.Remove(_SL3_Current); // Remove the existing item
                    // The row goes back at the same index, so the order is unchanged. If the
                    // collection raises change events, the remove and the insert are what make
                    // bound views redraw this row.
                    PageVm.SurveyLevelsList.Insert(_index, _SL3_Current);
                    // Refresh the binding contexts
                    this.BindingContext = PageVm;
                    // The note entry, photo buffers and base64 fields are page-level state shared
                    // across saves. Clearing them stops the next question from merging in this
                    // question's attachments.
                    EntryFor_CNote.Text = "";
                    _photoPaths = "";
                    _photoNotes = "";
                    _photoNames = "";
                    Base64For_Img1 = "";
                    Base64For_Img2 = "";
                    Base64For_Img3 = "";
                    ClearImages();
                }
            } catch (Exception ex) {
                // Only the exception message is shown. Database changes made before the failure
                // are not rolled back here.
                await DisplayAlert("Detail of error:", ex.Message, "Ok");
            }
        }

        #region TDatatype Events
        /// <summary>
        /// Each numbered clear button asks for confirmation before resetting anything. On YES it
        /// restores the default lookup colours and clears the selected answer, and on NO nothing
        /// changes.
        /// </summary>
        public async void BtnFor_Clear1_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                ClearSelectedAnswerAsync();
            }
        }
        /// <summary>
        /// Same confirm, reset colours and clear answer sequence as the first clear button, wired
        /// to the second answer slot.
        /// </summary>
        public async void BtnFor_Clear2_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                ClearSelectedAnswerAsync();
            }
        }
        /// <summary>
        /// Same confirm and reset sequence, wired to the third clear button.
        /// </summary>
        public async void BtnFor_Clear3_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                ClearSelectedAnswerAsync();
            }
        }
        /// <summary>
        /// Same confirm and reset sequence, wired to the fourth clear button.
        /// </summary>
        public async void BtnFor_Clear4_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                ClearSelectedAnswerAsync();
            }
        }
        /// <summary>
        /// Same confirm and reset sequence, wired to the fifth clear button.
        /// </summary>
        public async void BtnFor_Clear5_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                ClearSelectedAnswerAsync();
            }
        }
        /// <summary>
        /// Same confirm and reset sequence, wired to the sixth clear button.
        /// </summary>
        public async void BtnFor_Clear6_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                ClearSelectedAnswerAsync();
            }
        }
        /// <summary>
        /// Same confirm and reset sequence, wired to the seventh clear button.
        /// </summary>
        public async void BtnFor_Clear7_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                ClearSelectedAnswerAsync();
            }
        }
        /// <summary>
        /// Same confirm and reset sequence, wired to the eighth clear button.
        /// </summary>
        public async void BtnFor_Clear8_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                ClearSelectedAnswerAsync();
            }
        }
        /// <summary>
        /// Same confirm and reset sequence, wired to the ninth clear button.
        /// </summary>
        public async void BtnFor_Clear9_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                ClearSelectedAnswerAsync();
            }
        }
        /// <summary>
        /// Same confirm and reset sequence, wired to the tenth clear button.
        /// </summary>
        public async void BtnFor_Clear10_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                ClearSelectedAnswerAsync();
            }
        }
        /// <summary>
        /// After the shared reset, the date clear also shows the note panel, the date answer panel
        /// and the select-date button again so a new date can be picked.
        /// </summary>
        private async void BtnFor_SelectedDateClear_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                // The note panel is made visible before the answer is cleared. The date panel and
                // button are shown only after the clear call returns.
                SPanelFor_CNote.IsVisible = true;
                ClearSelectedAnswerAsync();
                SPanelFor_DateTypeAnswer.IsVisible = true;
                BtnFor_SelectTheDate.IsVisible = true;
            }
        }
        /// <summary>
        /// Clearing a text answer hides its own clear button and empties the displayed text. It
        /// then reopens the text popup with an empty notepad.
        /// </summary>
        private async void BtnFor_SelectedTextClear_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                ClearSelectedAnswerAsync();
                BtnFor_TextClear.IsVisible = false;
                BtnFor_TextType.Text = "";
                GFor_TextTypePopupBg.IsVisible = true;
                FrmFor_TextTypePopup.IsVisible = true;
                NotepadFor_TextType.Text = "";
                // Focus puts the cursor in the emptied notepad so the user can type the
                // replacement answer straight away.
                NotepadFor_TextType.Focus();
            }
        }
        /// <summary>
        /// Clearing a numeric answer shows the note panel again, hides the numeric clear button and
        /// empties the number entry.
        /// </summary>
        private async void BtnFor_SelectedNumericClear_Clicked(object sender, EventArgs e) {
            var answer = await DisplayAlert("Are you sure", "Would you like to clear answer", "YES", "NO");
            if (answer) {
                LookupBackgroundColor_Default();
                SPanelFor_CNote.IsVisible = true;
                ClearSelectedAnswerAsync();
                BtnFor_NumericClear.IsVisible = false;
                EntrFor_NumericType.Text = "";
            }
        }
        #endregion
    }
}
