/*
 * Turns a tapped survey summary row into an answer dialog for that SSurvey_LevelMerged item. The
 * handler keeps the item in SelectedObj, binds it to CustomDialog and writes its level and link
 * keys into NavParams. It then hides the list and page headers and shows the dialog. Next it
 * branches on SurveyLevel (2 or 3), then on FlagForRed, then on NTYPE, filling the matching answer
 * panel, choice entries, note and photo slots from the stored answer. All branches share two
 * conventions: ten CMULTIn / cmultiN_color option pairs matched against CAnswer by plain string
 * equality, and pipe-separated photo and note strings whose items carry a five-character slot tag
 * from {-1-} to {-3-}.
 */
using System;
using QuaveVan.Model;
using Acr.UserDialogs;
using System.Text.RegularExpressions;
using QuaveVan.Class;
using QuaveVan.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using SQLite;
using QuaveVan.Util;
using QuaveVan.Model.Sqlite;
using Newtonsoft.Json;

namespace QuaveVan.View
{
    public partial class SummaryPage : ContentPage
    {
        /// <summary>
        /// Runs on each selection change of the summary list. It is async void only so the level-3
        /// choice path can await a page pop; every other path finishes synchronously.
        /// </summary>
        async void SummaryListView_ItemTapped(object sender, SelectedItemChangedEventArgs e)
	    {
	        // A null selection leaves the page exactly as it was, with no dialog shown and no
	        // NavParams changed.
	        if (e.SelectedItem != null)
	        {
	        	// SelectedObj is a page-level field, so the row stays available to the dialog
	        	// after this handler returns. The cast expects the list to hold
	        	// SSurvey_LevelMerged rows.
	        	SelectedObj = e.SelectedItem as SSurvey_LevelMerged;
	        	// SLvl is set from the row's own level before any branching. The level-3
	        	// navigation path further down overwrites it with 3 before leaving the page.
	        	NavParams.SLvl = this.SelectedObj.SurveyLevel;
	        	// BindingContext 설정
	        	CustomDialog.BindingContext = SelectedObj;

	            // The date/subject and prepared-by header panels are hidden while the dialog is
	            // open.
	            SPanelFor_DateAndSubject.IsVisible = false;
	            SPanelFor_PreparedBy.IsVisible = false;

	            // The page's action buttons (upload, continue, audit note and photo) are hidden so
	            // that only the dialog's own buttons are on screen.
	            GridFor_HorizontalButtons.IsVisible = false;
	            BtnFor_Upload.IsVisible = false;
	            BtnFor_Continue.IsVisible = false;
	            BtnFor_AuditNoteAndPhoto.IsVisible = false;

	            // The question text comes from CDESC. BtnFor_Modify is made visible for every row,
	            // whatever its level or type.
	            SPanelFor_SelectedQuestion.IsVisible = true;
	            EntryFor_Question.Text = SelectedObj.CDESC;
	            BtnFor_Modify.IsVisible = true;


				// Each of the ten option strings is trimmed at the end, and a null or blank one
				// becomes "". This lets the later equality checks against CAnswer succeed when
				// options were stored padded: CMULTI1 "Yes   " becomes "Yes" and then equals a
				// CAnswer of "Yes". It also means the later TrimEnd() calls on the options never
				// see null. CAnswer itself is not trimmed, so a padded answer such as "Yes "
				// matches no option.
				this.SelectedObj.CMULTI1 = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI1) ? this.SelectedObj.CMULTI1.TrimEnd() : "";
				this.SelectedObj.CMULTI2 = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI2) ? this.SelectedObj.CMULTI2.TrimEnd() : "";
				this.SelectedObj.CMULTI3 = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI3) ? this.SelectedObj.CMULTI3.TrimEnd() : "";
				this.SelectedObj.CMULTI4 = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI4) ? this.SelectedObj.CMULTI4.TrimEnd() : "";
				this.SelectedObj.CMULTI5 = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI5) ? this.SelectedObj.CMULTI5.TrimEnd() : "";
				this.SelectedObj.CMULTI6 = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI6) ? this.SelectedObj.CMULTI6.TrimEnd() : "";
				this.SelectedObj.CMULTI7 = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI7) ? this.SelectedObj.CMULTI7.TrimEnd() : "";
				this.SelectedObj.CMULTI8 = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI8) ? this.SelectedObj.CMULTI8.TrimEnd() : "";
				this.SelectedObj.CMULTI9 = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI9) ? this.SelectedObj.CMULTI9.TrimEnd() : "";
				this.SelectedObj.CMULTI10 = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI10) ? this.SelectedObj.CMULTI10.TrimEnd() : "";

				// The summary list is hidden and the dialog overlay shown in its place. Nothing in
				// this handler makes the list visible again.
				listViewFor_Slevel1.IsVisible = false;

				CustomDialog.IsVisible = true;

				// All three typed-answer panels start hidden, so the only one left visible is the
				// one a later NTYPE case turns on. A level or type with no matching case shows
				// none of them.
				SPanelFor_TextTypeAnswer.IsVisible = false;
	            SPanelFor_NumericTypeAnswer.IsVisible = false;
	            SPanelFor_AnsweredDate.IsVisible = false;

	            // Abandon, the note panel, the button strip and the three photo buttons all start
	            // visible. Photo parsing below hides Btn1 to Btn3 for each slot that already holds
	            // an image.
	            BtnFor_CustomDialog_Abandon.IsVisible = true;
	            SPanelFor_CNote.IsVisible = true;

	            SViewFor_Buttons.IsVisible = true;
	            GridFor_Buttons.IsVisible = true;
	            SPnlFor_Image.IsVisible = true;
	            Btn1.IsVisible = true;
	            Btn2.IsVisible = true;
	            Btn3.IsVisible = true;

	            FrmFor_AppBar.IsVisible = false;

				// Only levels 2 and 3 restore answers. Any other level falls to the default case
				// and keeps the bare dialog built above.
				switch (SelectedObj.SurveyLevel)
				{
	            case 2:
					// At level 2, the row's NLINK is stored as the level-1 key and its own
					// OriginNPK as the level-2 key.
					NavParams.SL1_NPK = this.SelectedObj.NLINK;
					NavParams.SL2_NPK = this.SelectedObj.OriginNPK;

	            	// 질문지의 2레벨, 오디트 일때 답변을 다시 확인하고 바꿀수 있게 수정
	            	if(this.SelectedObj.FlagForRed)
	            	{
						// In the flagged level-2 path, the whole restore, photos included, depends
						// on a non-blank CAnswer. A flagged row with no answer gets an empty
						// dialog and still skips the NTYPE switch because of the break below.
						if (!string.IsNullOrWhiteSpace(this.SelectedObj.CAnswer))
						{
							this.EntrFor_Answer.Text = this.SelectedObj.CAnswer;
							this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
							this.BtnFor_Modify.IsVisible = true;

							// Options are compared in order from 1 to 10, and the first equal one
							// wins. If two options share the answer text, only the lower-numbered
							// entry is filled. Because CAnswer is non-blank here, an option
							// normalised to "" never matches, so a matched entry's panel always
							// ends up visible. When nothing matches, no entry is shown and
							// NavParams.ChoosenAnswerColor keeps whatever value it held before.
							if (this.SelectedObj.CMULTI1 == this.SelectedObj.CAnswer)
							{
								// The matched option's color string is kept in NavParams and also
								// parsed with Color.FromHex to tint the entry.
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti1_color;

								LookupEntry1.Text = this.SelectedObj.CMULTI1;
								LookupEntry1.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti1_color);
								SPanelFor_LookupEntry1.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI1);
							}
							else if (this.SelectedObj.CMULTI2 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti2_color;
								LookupEntry2.Text = this.SelectedObj.CMULTI2;
								LookupEntry2.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti2_color);
								SPanelFor_LookupEntry2.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI2);
							}
							else if (this.SelectedObj.CMULTI3 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti3_color;
								LookupEntry3.Text = this.SelectedObj.CMULTI3;
								LookupEntry3.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti3_color);
								SPanelFor_LookupEntry3.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI3);
							}
							else if (this.SelectedObj.CMULTI4 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti4_color;
								LookupEntry4.Text = this.SelectedObj.CMULTI4;
								LookupEntry4.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti4_color);
								SPanelFor_LookupEntry4.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI4);
							}
							else if (this.SelectedObj.CMULTI5 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti5_color;
								LookupEntry5.Text = this.SelectedObj.CMULTI5;
								LookupEntry5.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti5_color);
								SPanelFor_LookupEntry5.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI5);
							}
							else if (this.SelectedObj.CMULTI6 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti6_color;
								LookupEntry6.Text = this.SelectedObj.CMULTI6;
								LookupEntry6.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti6_color);
								SPanelFor_LookupEntry6.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI6);
							}
							else if (this.SelectedObj.CMULTI7 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti7_color;
								LookupEntry7.Text = this.SelectedObj.CMULTI7;
								LookupEntry7.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti7_color);
								SPanelFor_LookupEntry7.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI7);
							}
							else if (this.SelectedObj.CMULTI8 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti8_color;
								LookupEntry8.Text = this.SelectedObj.CMULTI8;
								LookupEntry8.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti8_color);
								SPanelFor_LookupEntry8.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI8);
							}
							else if (this.SelectedObj.CMULTI9 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti9_color;
								LookupEntry9.Text = this.SelectedObj.CMULTI9;
								LookupEntry9.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti9_color);
								SPanelFor_LookupEntry9.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI9);
							}
							else if (this.SelectedObj.CMULTI10 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti10_color;
								LookupEntry10.Text = this.SelectedObj.CMULTI10;
								LookupEntry10.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti10_color);
								SPanelFor_LookupEntry10.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI10);
							}


							// Photo notes are read only when a photo string exists. Both strings
							// are split on a literal pipe, and Substring(5) strips the
							// five-character slot tag from each item. Items without one of the
							// three tags are ignored, and a repeated tag overwrites the earlier
							// value for that slot.
							if (!string.IsNullOrWhiteSpace(this.SelectedObj.CPhoto))
							{
								if (!string.IsNullOrWhiteSpace(this.SelectedObj.PhotoNotes))
								{
									foreach (var item in Regex.Split(this.SelectedObj.PhotoNotes, @"\|"))
									{
										// The note tags are tested as an else-if chain and the
										// photo tags as separate ifs. Because the three tags are
										// mutually exclusive prefixes, each item still lands in at
										// most one slot.
										if (item.StartsWith("{-1-}"))
										{
											this.EditorFor_Img1Note.Text = item.Substring(5);
										}
										else if (item.StartsWith("{-2-}"))
										{
											this.EditorFor_Img2Note.Text = item.Substring(5);
										}
										else if (item.StartsWith("{-3-}"))
										{
											this.EditorFor_Img3Note.Text = item.Substring(5);
										}
									}
								}

								// Example: "{-1-}a.jpg|{-3-}c.jpg" loads Img1 and Img3 from those
								// file paths and hides Btn1 and Btn3. Img2 is left untouched, and
								// Btn2 stays visible from the defaults above.
								foreach (var item in Regex.Split(this.SelectedObj.CPhoto, @"\|"))
								{
									if (item.StartsWith("{-1-}"))
									{
										Img1.IsVisible = true;
										Img1.Source = ImageSource.FromFile(item.Substring(5));
										Btn1.IsVisible = false;
									}

									if (item.StartsWith("{-2-}"))
									{
										Img2.IsVisible = true;
										Img2.Source = ImageSource.FromFile(item.Substring(5));
										Btn2.IsVisible = false;
									}

									if (item.StartsWith("{-3-}"))
									{
										Img3.IsVisible = true;
										Img3.Source = ImageSource.FromFile(item.Substring(5));
										Btn3.IsVisible = false;
									}
								}
							}
						}

	            		// This break leaves the SurveyLevel switch, not only the if block. Flagged
	            		// level-2 rows therefore never reach the NTYPE switch or its
	            		// OnSizeAllocated call.
	            		break;
	            	}

					// Unflagged level-2 rows branch on NTYPE: 4 shows the text panel, 5 the
					// numeric panel, 6 the date panel, and 8 the choice entries. Type 1 only
					// repeats the panel hiding, and any other value does nothing further.
					switch (Convert.ToInt32(SelectedObj.NTYPE))
					{
                    case 4: // 질문지의 2레벨, 오디트 일때 text 답변을 다시 확인하고 바꿀수 있게 수정
                        // The text, numeric and date cases share one shape. They restore the
                        // stored answer, note and photos only when CAnswer is non-blank, then show
                        // their panel and the note panel and call HideAswerButtons. The note is
                        // copied as stored, without the blank-to-"" fallback that the choice paths
                        // use.
                        if (!string.IsNullOrWhiteSpace(this.SelectedObj.CAnswer))
						{
							this.EntrFor_TextType.Text = this.SelectedObj.CAnswer;
							this.EntryFor_CNote.Text = this.SelectedObj.CNote;
							if (!string.IsNullOrWhiteSpace(this.SelectedObj.CPhoto))
							{
								// In these typed paths, photos go through
								// MethodForSelectedPhotoReSet with the raw CPhoto string instead
								// of the inline tag parsing used for flagged rows.
								MethodForSelectedPhotoReSet(this.SelectedObj.CPhoto);
							}
						}

						SPanelFor_TextTypeAnswer.IsVisible = true;
						SPanelFor_CNote.IsVisible = true;

						HideAswerButtons();

	                    break;
					case 5: // 질문지의 2레벨, 오디트 일때 숫자 답변을 다시 확인하고 바꿀수 있게 수정
						if (!string.IsNullOrWhiteSpace(this.SelectedObj.CAnswer))
						{
							// The numeric answer is placed into the entry as the stored string,
							// with no number parsing on the way in.
							this.EntrFor_NumericType.Text = this.SelectedObj.CAnswer;
							this.EntryFor_CNote.Text = this.SelectedObj.CNote;
							if (!string.IsNullOrWhiteSpace(this.SelectedObj.CPhoto))
							{
								MethodForSelectedPhotoReSet(this.SelectedObj.CPhoto);
							}
						}

						SPanelFor_NumericTypeAnswer.IsVisible = true;
						SPanelFor_CNote.IsVisible = true;

						HideAswerButtons();

	                    break;
					case 6: // 질문지의 2레벨, 오디트 일때 날짜 답변을 다시 확인하고 바꿀수 있게 수정
						if (!string.IsNullOrWhiteSpace(this.SelectedObj.CAnswer))
						{
							// The date answer becomes the button's text unparsed, so CAnswer
							// appears in whatever format it was saved.
							this.BtnFor_SelectedDate.Text = this.SelectedObj.CAnswer;
							this.EntryFor_CNote.Text = this.SelectedObj.CNote;
							if (!string.IsNullOrWhiteSpace(this.SelectedObj.CPhoto))
							{
								MethodForSelectedPhotoReSet(this.SelectedObj.CPhoto);
							}
						}

						SPanelFor_AnsweredDate.IsVisible = true;
						SPanelFor_CNote.IsVisible = true;

						HideAswerButtons();
						break;

					case 1:
					case 8:

	                    // These three hides repeat the defaults set above. For NTYPE 1 at this
	                    // level they are all that runs, because everything after them is limited
	                    // to NTYPE 8.
	                    SPanelFor_TextTypeAnswer.IsVisible = false;
						SPanelFor_NumericTypeAnswer.IsVisible = false;
						SPanelFor_AnsweredDate.IsVisible = false;

	                    if(Convert.ToInt32(SelectedObj.NTYPE)==8)
	                    {
	                    	// An answered choice question shows the single matching option through
	                    	// LetLookupEntryTrueFalse, called with that option's index from 1 to
	                    	// 10. An unanswered one lists every enabled option instead.
	                    	if (!string.IsNullOrWhiteSpace(this.SelectedObj.CAnswer))
							{
								if (this.SelectedObj.CMULTI1 == this.SelectedObj.CAnswer)
								{
									NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti1_color;
									LookupEntry1.Text = this.SelectedObj.CMULTI1;
									LookupEntry1.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti1_color);
									// This note assignment with a blank fallback is overwritten by
									// the raw CNote after the chain finishes.
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(1, true, false);
								}
								else if (this.SelectedObj.CMULTI2 == this.SelectedObj.CAnswer)
								{
									NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti2_color;
									LookupEntry2.Text = this.SelectedObj.CMULTI2;
									LookupEntry2.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti2_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(2, true, false);
								}
								else if (this.SelectedObj.CMULTI3 == this.SelectedObj.CAnswer)
								{
									NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti3_color;
									LookupEntry3.Text = this.SelectedObj.CMULTI3;
									LookupEntry3.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti3_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(3, true, false);
								}
								else if (this.SelectedObj.CMULTI4 == this.SelectedObj.CAnswer)
								{
									NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti4_color;
									LookupEntry4.Text = this.SelectedObj.CMULTI4;
									LookupEntry4.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti4_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(4, true, false);
								}
								else if (this.SelectedObj.CMULTI5 == this.SelectedObj.CAnswer)
								{
									NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti5_color;
									LookupEntry5.Text = this.SelectedObj.CMULTI5;
									LookupEntry5.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti5_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(5, true, false);
								}
								else if (this.SelectedObj.CMULTI6 == this.SelectedObj.CAnswer)
								{
									NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti6_color;
									LookupEntry6.Text = this.SelectedObj.CMULTI6;
									LookupEntry6.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti6_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(6, true, false);
								}
								else if (this.SelectedObj.CMULTI7 == this.SelectedObj.CAnswer)
								{
									NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti7_color;
									LookupEntry7.Text = this.SelectedObj.CMULTI7;
									LookupEntry7.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti7_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(7, true, false);
								}
								else if (this.SelectedObj.CMULTI8 == this.SelectedObj.CAnswer)
								{
									NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti8_color;
									LookupEntry8.Text = this.SelectedObj.CMULTI8;
									LookupEntry8.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti8_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(8, true, false);
								}
								else if (this.SelectedObj.CMULTI9 == this.SelectedObj.CAnswer)
								{
									NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti9_color;
									LookupEntry9.Text = this.SelectedObj.CMULTI9;
									LookupEntry9.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti9_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(9, true, false);
								}
								else if (this.SelectedObj.CMULTI10 == this.SelectedObj.CAnswer)
								{
									NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti10_color;
									LookupEntry10.Text = this.SelectedObj.CMULTI10;
									LookupEntry10.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti10_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(10, true, false);
								}

								if (!string.IsNullOrWhiteSpace(this.SelectedObj.CPhoto))
								{
									MethodForSelectedPhotoReSet(this.SelectedObj.CPhoto);
								}

								// EntrFor_Answer is filled after the choice chain, as in the
								// level-3 unflagged path.
								this.EntrFor_Answer.Text = this.SelectedObj.CAnswer;
								this.EntryFor_CNote.Text = this.SelectedObj.CNote;
									
								listViewFor_Slevel1.IsVisible = false;

							}
							else
							{
								// Each option entry is shown only when its lmultiN_anson value
								// equals true, and its panel mirrors the entry. Text and color are
								// assigned even to hidden entries. TrimEnd here runs on strings
								// already normalised to non-null above.
								this.LookupEntry1.IsVisible = this.SelectedObj.lmulti1_anson == true;
								this.LookupEntry1.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti1_color);
								this.LookupEntry1.Text = this.SelectedObj.CMULTI1.TrimEnd();
								this.SPanelFor_LookupEntry1.IsVisible = LookupEntry1.IsVisible;

								this.LookupEntry2.IsVisible = this.SelectedObj.lmulti2_anson == true;
								this.LookupEntry2.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti2_color);
								this.LookupEntry2.Text = this.SelectedObj.CMULTI2.TrimEnd();
								this.SPanelFor_LookupEntry2.IsVisible = LookupEntry2.IsVisible;

								this.LookupEntry3.IsVisible = this.SelectedObj.lmulti3_anson == true;
								this.LookupEntry3.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti3_color);
								this.LookupEntry3.Text = this.SelectedObj.CMULTI3.TrimEnd();
								this.SPanelFor_LookupEntry3.IsVisible = LookupEntry3.IsVisible;

								this.LookupEntry4.IsVisible = this.SelectedObj.lmulti4_anson == true;
								this.LookupEntry4.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti4_color);
								this.LookupEntry4.Text = this.SelectedObj.CMULTI4.TrimEnd();
								this.SPanelFor_LookupEntry4.IsVisible = LookupEntry4.IsVisible;

								this.LookupEntry5.IsVisible = this.SelectedObj.lmulti5_anson == true;
								this.LookupEntry5.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti5_color);
								this.LookupEntry5.Text = this.SelectedObj.CMULTI5.TrimEnd();
								this.SPanelFor_LookupEntry5.IsVisible = LookupEntry5.IsVisible;

								this.LookupEntry6.IsVisible = this.SelectedObj.lmulti6_anson == true;
								this.LookupEntry6.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti6_color);
								this.LookupEntry6.Text = this.SelectedObj.CMULTI6.TrimEnd();
								this.SPanelFor_LookupEntry6.IsVisible = LookupEntry6.IsVisible;

								this.LookupEntry7.IsVisible = this.SelectedObj.lmulti7_anson == true;
								this.LookupEntry7.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti7_color);
								this.LookupEntry7.Text = this.SelectedObj.CMULTI7.TrimEnd();
								this.SPanelFor_LookupEntry7.IsVisible = LookupEntry7.IsVisible;

								this.LookupEntry8.IsVisible = this.SelectedObj.lmulti8_anson == true;
								this.LookupEntry8.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti8_color);
								this.LookupEntry8.Text = this.SelectedObj.CMULTI8.TrimEnd();
								this.SPanelFor_LookupEntry8.IsVisible = LookupEntry8.IsVisible;

								this.LookupEntry9.IsVisible = this.SelectedObj.lmulti9_anson == true;
								this.LookupEntry9.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti9_color);
								this.LookupEntry9.Text = this.SelectedObj.CMULTI9.TrimEnd();
								this.SPanelFor_LookupEntry9.IsVisible = LookupEntry9.IsVisible;

								this.LookupEntry10.IsVisible = this.SelectedObj.lmulti10_anson == true;
								this.LookupEntry10.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti10_color);
								this.LookupEntry10.Text = this.SelectedObj.CMULTI10.TrimEnd();
								this.SPanelFor_LookupEntry10.IsVisible = LookupEntry10.IsVisible;
							}

							// Layout is re-run with the app's stored width and height after the
							// entries change visibility. At level 2 this happens only for NTYPE 8,
							// whereas level 3 calls it after its whole NTYPE switch.
							this.OnSizeAllocated(App.CurrentWidth, App.CurrentHight);
						}

						break;
					}

	                break;
	            case 3:

					// Level 3 stores the row's own OriginNPK as the level-3 key and its NLINK as
					// the level-2 key, the same pattern as level 2 shifted one step down.
					NavParams.SL3_NPK = this.SelectedObj.OriginNPK;
					NavParams.SL2_NPK = this.SelectedObj.NLINK;

	            	// 질문지의 3레벨, 오디트 일때 답변을 다시 확인하고 바꿀수 있게 수정
	            	if(this.SelectedObj.FlagForRed)
	            	{
						// Unlike level 2, the photo and photo-note restore below sits outside the
						// CAnswer check. A flagged level-3 row with photos but no answer still
						// shows its images.
						if (!string.IsNullOrWhiteSpace(this.SelectedObj.CAnswer))
						{
							this.EntrFor_Answer.Text = this.SelectedObj.CAnswer;
							this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
							this.BtnFor_Modify.IsVisible = true;

							// This is the same first-match option lookup as the flagged level-2
							// path. Keep the two in step when changing either one.
							if (this.SelectedObj.CMULTI1 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti1_color;
								LookupEntry1.Text = this.SelectedObj.CMULTI1;
								LookupEntry1.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti1_color);
								SPanelFor_LookupEntry1.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI1);
							}
							else if (this.SelectedObj.CMULTI2 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti2_color;
								LookupEntry2.Text = this.SelectedObj.CMULTI2;
								LookupEntry2.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti2_color);
								SPanelFor_LookupEntry2.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI2);
							}
							else if (this.SelectedObj.CMULTI3 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti3_color;
								LookupEntry3.Text = this.SelectedObj.CMULTI3;
								LookupEntry3.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti3_color);
								SPanelFor_LookupEntry3.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI3);
							}
							else if (this.SelectedObj.CMULTI4 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti4_color;
								LookupEntry4.Text = this.SelectedObj.CMULTI4;
								LookupEntry4.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti4_color);
								SPanelFor_LookupEntry4.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI4);
							}
							else if (this.SelectedObj.CMULTI5 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti5_color;
								LookupEntry5.Text = this.SelectedObj.CMULTI5;
								LookupEntry5.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti5_color);
								SPanelFor_LookupEntry5.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI5);
							}
							else if (this.SelectedObj.CMULTI6 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti6_color;
								LookupEntry6.Text = this.SelectedObj.CMULTI6;
								LookupEntry6.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti6_color);
								SPanelFor_LookupEntry6.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI6);
							}
							else if (this.SelectedObj.CMULTI7 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti7_color;
								LookupEntry7.Text = this.SelectedObj.CMULTI7;
								LookupEntry7.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti7_color);
								SPanelFor_LookupEntry7.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI7);
							}
							else if (this.SelectedObj.CMULTI8 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti8_color;
								LookupEntry8.Text = this.SelectedObj.CMULTI8;
								LookupEntry8.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti8_color);
								SPanelFor_LookupEntry8.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI8);
							}
							else if (this.SelectedObj.CMULTI9 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti9_color;
								LookupEntry9.Text = this.SelectedObj.CMULTI9;
								LookupEntry9.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti9_color);
								SPanelFor_LookupEntry9.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI9);
							}
							else if (this.SelectedObj.CMULTI10 == this.SelectedObj.CAnswer)
							{
								NavParams.ChoosenAnswerColor = this.SelectedObj.cmulti10_color;
								LookupEntry10.Text = this.SelectedObj.CMULTI10;
								LookupEntry10.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti10_color);
								SPanelFor_LookupEntry10.IsVisible = !string.IsNullOrWhiteSpace(this.SelectedObj.CMULTI10);
							}
						}

						// Uses the same tag parsing as the flagged level-2 path. For example, a
						// PhotoNotes item "{-2-}cracked" puts "cracked" into EditorFor_Img2Note.
						if (!string.IsNullOrWhiteSpace(this.SelectedObj.CPhoto))
						{
							if (!string.IsNullOrWhiteSpace(this.SelectedObj.PhotoNotes))
							{
								foreach (var item in Regex.Split(this.SelectedObj.PhotoNotes, @"\|"))
								{
									if (item.StartsWith("{-1-}"))
									{
										this.EditorFor_Img1Note.Text = item.Substring(5);
									}
									else if (item.StartsWith("{-2-}"))
									{
										this.EditorFor_Img2Note.Text = item.Substring(5);
									}
									else if (item.StartsWith("{-3-}"))
									{
										this.EditorFor_Img3Note.Text = item.Substring(5);
									}
								}
							}

							foreach (var item in Regex.Split(this.SelectedObj.CPhoto, @"\|"))
							{
								if (item.StartsWith("{-1-}"))
								{
									Img1.IsVisible = true;
									Img1.Source = ImageSource.FromFile(item.Substring(5));
									Btn1.IsVisible = false;
								}

								if (item.StartsWith("{-2-}"))
								{
									Img2.IsVisible = true;
									Img2.Source = ImageSource.FromFile(item.Substring(5));
									Btn2.IsVisible = false;
								}

								if (item.StartsWith("{-3-}"))
								{
									Img3.IsVisible = true;
									Img3.Source = ImageSource.FromFile(item.Substring(5));
									Btn3.IsVisible = false;
								}
							}
						}
	            		// Leaves the SurveyLevel switch, so flagged level-3 rows skip the NTYPE
	            		// switch and the layout call that follows it.
	            		break;
	            	}

					// At level 3 the type codes are 3 for text, 4 for numeric, 5 for date, and 1
					// or 7 for choice. Each typed code, and the choice code 7, is one lower than
					// the level-2 code for the same panel.
					switch (Convert.ToInt32(SelectedObj.NTYPE))
					{
					case 3: // 질문지의 3레벨, 오디트 일때 text 답변을 다시 확인하고 바꿀수 있게 수정
						SPanelFor_TextTypeAnswer.IsVisible = true;
						SPanelFor_CNote.IsVisible = true;

						HideAswerButtons();

						if (!string.IsNullOrWhiteSpace(this.SelectedObj.CAnswer))
						{
							this.EntrFor_TextType.Text = this.SelectedObj.CAnswer;
							this.EntryFor_CNote.Text = this.SelectedObj.CNote;
							if (!string.IsNullOrWhiteSpace(this.SelectedObj.CPhoto))
							{
								MethodForSelectedPhotoReSet(this.SelectedObj.CPhoto);
							}
						}

	                    break;
					case 4: // 질문지의 3레벨, 오디트 일때 숫자 답변을 다시 확인하고 바꿀수 있게 수정
						SPanelFor_NumericTypeAnswer.IsVisible = true;
						SPanelFor_CNote.IsVisible = true;

						HideAswerButtons();

						if (!string.IsNullOrWhiteSpace(this.SelectedObj.CAnswer))
						{
							this.EntrFor_NumericType.Text = this.SelectedObj.CAnswer;
							this.EntryFor_CNote.Text = this.SelectedObj.CNote;
							if (!string.IsNullOrWhiteSpace(this.SelectedObj.CPhoto))
							{
								MethodForSelectedPhotoReSet(this.SelectedObj.CPhoto);
							}
						}
	                    break;
					case 5: // 질문지의 3레벨, 오디트 일때 날짜 답변을 다시 확인하고 바꿀수 있게 수정
						// As at level 2, the date answer is shown as raw button text, and the
						// panels are made visible after the answer is restored.
						if (!string.IsNullOrWhiteSpace(this.SelectedObj.CAnswer))
						{
							this.BtnFor_SelectedDate.Text = this.SelectedObj.CAnswer;
							this.EntryFor_CNote.Text = this.SelectedObj.CNote;
							if (!string.IsNullOrWhiteSpace(this.SelectedObj.CPhoto))
							{
								MethodForSelectedPhotoReSet(this.SelectedObj.CPhoto);
							}
						}

						SPanelFor_AnsweredDate.IsVisible = true;
						SPanelFor_CNote.IsVisible = true;

						HideAswerButtons();

	                    break;
					case 1:
					case 7:
						SPanelFor_TextTypeAnswer.IsVisible = false;
						SPanelFor_NumericTypeAnswer.IsVisible = false;
						
						// An answered choice row restores only the matching option entry. An
						// unanswered one lists every enabled option.
						if (!string.IsNullOrWhiteSpace(this.SelectedObj.CAnswer))
						{
							if(SelectedObj.FlagForRed)
							{
								// This path replaces the dialog with an ActionPage for the row.
								// SLvl and SLNpk carry the level and the row's OriginNPK, the new
								// page is inserted beneath this one, and this one is popped, so
								// Back does not return here. The return skips the layout call at
								// the end.
								NavParams.SLvl = 3;
								NavParams.SLNpk = (e.SelectedItem as SSurvey_LevelMerged).OriginNPK;
								Navigation.InsertPageBefore(new ActionPage("SummeryPage", ""), this);
								await Navigation.PopAsync();
								return;
							}
							else
							{
								// Unlike the level-2 choice chain, this one never writes
								// NavParams.ChoosenAnswerColor, so that value stays as an earlier
								// dialog left it.
								if (this.SelectedObj.CMULTI1 == this.SelectedObj.CAnswer)
								{
									LookupEntry1.Text = this.SelectedObj.CMULTI1;
									LookupEntry1.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti1_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(1, true, false);
								}
								else if (this.SelectedObj.CMULTI2 == this.SelectedObj.CAnswer)
								{
									LookupEntry2.Text = this.SelectedObj.CMULTI2;
									LookupEntry2.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti2_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(2, true, false);
								}
								else if (this.SelectedObj.CMULTI3 == this.SelectedObj.CAnswer)
								{
									LookupEntry3.Text = this.SelectedObj.CMULTI3;
									LookupEntry3.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti3_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(3, true, false);
								}
								else if (this.SelectedObj.CMULTI4 == this.SelectedObj.CAnswer)
								{
									LookupEntry4.Text = this.SelectedObj.CMULTI4;
									LookupEntry4.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti4_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(4, true, false);
								}
								else if (this.SelectedObj.CMULTI5 == this.SelectedObj.CAnswer)
								{
									LookupEntry5.Text = this.SelectedObj.CMULTI5;
									LookupEntry5.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti5_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(5, true, false);
								}
								else if (this.SelectedObj.CMULTI6 == this.SelectedObj.CAnswer)
								{
									LookupEntry6.Text = this.SelectedObj.CMULTI6;
									LookupEntry6.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti6_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(6, true, false);
								}
								else if (this.SelectedObj.CMULTI7 == this.SelectedObj.CAnswer)
								{
									LookupEntry7.Text = this.SelectedObj.CMULTI7;
									LookupEntry7.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti7_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(7, true, false);
								}
								else if (this.SelectedObj.CMULTI8 == this.SelectedObj.CAnswer)
								{
									LookupEntry8.Text = this.SelectedObj.CMULTI8;
									LookupEntry8.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti8_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(8, true, false);
								}
								else if (this.SelectedObj.CMULTI9 == this.SelectedObj.CAnswer)
								{
									LookupEntry9.Text = this.SelectedObj.CMULTI9;
									LookupEntry9.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti9_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(9, true, false);
								}
								else if (this.SelectedObj.CMULTI10 == this.SelectedObj.CAnswer)
								{
									LookupEntry10.Text = this.SelectedObj.CMULTI10;
									LookupEntry10.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti10_color);
									this.EntryFor_CNote.Text = !string.IsNullOrWhiteSpace(this.SelectedObj.CNote) ? this.SelectedObj.CNote : "";
									LetLookupEntryTrueFalse(10, true, false);
								}
								
								// The answer entry is filled from the stored answer, and CNote
								// becomes the note just displayed.
								this.EntrFor_Answer.Text = this.SelectedObj.CAnswer;
								this.SelectedObj.CNote = this.EntryFor_CNote.Text;

								if (!string.IsNullOrWhiteSpace(this.SelectedObj.CPhoto))
								{
									MethodForSelectedPhotoReSet(this.SelectedObj.CPhoto);
								}

								// The button strip and Abandon are set visible again after
								// LetLookupEntryTrueFalse and the photo reset have run.
								GridFor_Buttons.IsVisible = true;
								BtnFor_CustomDialog_Abandon.IsVisible = true;
							}
						}
						else
						{
							// This is the same unanswered listing as level 2, except the text is
							// set before the background color. Visibility still comes only from
							// lmultiN_anson being true.
							this.LookupEntry1.IsVisible = this.SelectedObj.lmulti1_anson == true;
							this.LookupEntry1.Text = this.SelectedObj.CMULTI1.TrimEnd();
							this.LookupEntry1.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti1_color);
							this.SPanelFor_LookupEntry1.IsVisible = LookupEntry1.IsVisible;

							this.LookupEntry2.IsVisible = this.SelectedObj.lmulti2_anson == true;
							this.LookupEntry2.Text = this.SelectedObj.CMULTI2.TrimEnd();
							this.LookupEntry2.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti2_color);
							this.SPanelFor_LookupEntry2.IsVisible = LookupEntry2.IsVisible;

							this.LookupEntry3.IsVisible = this.SelectedObj.lmulti3_anson == true;
							this.LookupEntry3.Text = this.SelectedObj.CMULTI3.TrimEnd();
							this.LookupEntry3.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti3_color);
							this.SPanelFor_LookupEntry3.IsVisible = LookupEntry3.IsVisible;

							this.LookupEntry4.IsVisible = this.SelectedObj.lmulti4_anson == true;
							this.LookupEntry4.Text = this.SelectedObj.CMULTI4.TrimEnd();
							this.LookupEntry4.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti4_color);
							this.SPanelFor_LookupEntry4.IsVisible = LookupEntry4.IsVisible;

							this.LookupEntry5.IsVisible = this.SelectedObj.lmulti5_anson == true;
							this.LookupEntry5.Text = this.SelectedObj.CMULTI5.TrimEnd();
							this.LookupEntry5.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti5_color);
							this.SPanelFor_LookupEntry5.IsVisible = LookupEntry5.IsVisible;

							this.LookupEntry6.IsVisible = this.SelectedObj.lmulti6_anson == true;
							this.LookupEntry6.Text = this.SelectedObj.CMULTI6.TrimEnd();
							this.LookupEntry6.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti6_color);
							this.SPanelFor_LookupEntry6.IsVisible = LookupEntry6.IsVisible;

							this.LookupEntry7.IsVisible = this.SelectedObj.lmulti7_anson == true;
							this.LookupEntry7.Text = this.SelectedObj.CMULTI7.TrimEnd();
							this.LookupEntry7.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti7_color);
							this.SPanelFor_LookupEntry7.IsVisible = LookupEntry7.IsVisible;

							this.LookupEntry8.IsVisible = this.SelectedObj.lmulti8_anson == true;
							this.LookupEntry8.Text = this.SelectedObj.CMULTI8.TrimEnd();
							this.LookupEntry8.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti8_color);
							this.SPanelFor_LookupEntry8.IsVisible = LookupEntry8.IsVisible;

							this.LookupEntry9.IsVisible = this.SelectedObj.lmulti9_anson == true;
							this.LookupEntry9.Text = this.SelectedObj.CMULTI9.TrimEnd();
							this.LookupEntry9.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti9_color);
							this.SPanelFor_LookupEntry9.IsVisible = LookupEntry9.IsVisible;

							this.LookupEntry10.IsVisible = this.SelectedObj.lmulti10_anson == true;
							this.LookupEntry10.Text = this.SelectedObj.CMULTI10.TrimEnd();
							this.LookupEntry10.BackgroundColor = Color.FromHex(this.SelectedObj.cmulti10_color);
							this.SPanelFor_LookupEntry10.IsVisible = LookupEntry10.IsVisible;

						}

						break;
					}

					// Re-runs layout with App.CurrentWidth and App.CurrentHight for every
					// unflagged level-3 row that did not navigate away, after its panels and
					// entries have changed visibility.
					this.OnSizeAllocated(App.CurrentWidth, App.CurrentHight);

	                break;
	            // Rows of any other level keep only the common setup: the question text, note
	            // panel, buttons and photo buttons, with no answer restored and no NavParams keys
	            // set beyond SLvl.
	            default:
	                break;
	            }
	        }
	    }
    }
}
