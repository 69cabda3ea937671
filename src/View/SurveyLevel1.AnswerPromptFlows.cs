/*
 * Drives the answer dialogs of the survey page and saves their results.
 * LookupBackgroundColor_Default resets the custom dialog from the row bound to
 * CustomDialog.BindingContext, so that context must be set before it runs. AnswerProcess is the
 * entry point for the answer buttons: it picks one of six flows, each working on SelectedObj and
 * shared page fields such as answerPrompt, bTimerOnProcess, the photo fields and PageVm. Flow 3
 * stores a new ReuseableAnswerPrompt in answerPrompt, and flows 4 to 6 show their dialogs through
 * whatever that field holds. QuickUpdateForSL2 and NotApplicableChecker write finished answers to
 * LocalDB and to the in-memory list, then check overall completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaveVan.Common;
using QuaveVan.Model;
using Xamarin.Forms;

namespace QuaveVan.View
{
	public partial class SurveyLevel1 : ContentPage
	{		
		#region Method:_

		#region Method:Costume Dialog & Related

		/// <summary>
		/// Returns the dialog to its blank state for the bound row. It clears the typed answer,
		/// note and warnings and hides every clear button. It shows only the lookup panels the row
		/// enables, then opens the input panel that matches the question type. It casts
		/// CustomDialog.BindingContext to SSurvey_LevelMerged, so a context of any other type
		/// leaves sSurvey_level null and the first property read throws.
		/// </summary>
		public void LookupBackgroundColor_Default()
		{
			var sSurvey_level = CustomDialog.BindingContext as SSurvey_LevelMerged;

			EntrFor_Answer.Text = string.Empty;
			EntryFor_CNote.Text = string.Empty;
			LblFor_NotifyFor_TextType.IsVisible = false;
			LblFor_NotifyFor_NumericType.IsVisible = false;

			// This default colour is also the fallback background for each lookup entry whose row
			// colour is null.
			NavParams.ChoosenAnswerColor = "#F2FAAA";

			SPanelFor_CNote.IsVisible = false;
			BtnFor_CustomDialog_Save.IsVisible = false;
			BtnFor_Clear1.IsVisible = false;			

			// A lookup panel shows only when its flag is true and its label has visible text. For
			// example, lmulti1_anson true with CMULTI1 "Yes" shows the panel with "Yes", while
			// CMULTI1 "   " hides it. A hidden panel gets empty text, so a label from an earlier
			// row never stays in the entry.
			SPanelFor_LookupEntry1.IsVisible = (sSurvey_level.lmulti1_anson == true) && (!string.IsNullOrWhiteSpace(sSurvey_level.CMULTI1)) ? true : false;
			LookupEntry1.Text = SPanelFor_LookupEntry1.IsVisible ? sSurvey_level.CMULTI1 : "";
			// The ?? fallback applies only to a null colour; any non-null string is passed to
			// Color.FromHex as it is.
			LookupEntry1.BackgroundColor = Color.FromHex(sSurvey_level.cmulti1_color??"#F2FAAA"); 

			BtnFor_Clear2.IsVisible = false;
			SPanelFor_LookupEntry2.IsVisible = (sSurvey_level.lmulti2_anson == true) && (!string.IsNullOrWhiteSpace(sSurvey_level.CMULTI2)) ? true : false;
			LookupEntry2.Text = SPanelFor_LookupEntry2.IsVisible ? sSurvey_level.CMULTI2 : "";
			LookupEntry2.BackgroundColor = Color.FromHex(sSurvey_level.cmulti2_color??"#F2FAAA");

			BtnFor_Clear3.IsVisible = false;
			SPanelFor_LookupEntry3.IsVisible = (sSurvey_level.lmulti3_anson == true) && (!string.IsNullOrWhiteSpace(sSurvey_level.CMULTI3)) ? true : false;
			LookupEntry3.Text = SPanelFor_LookupEntry3.IsVisible ? sSurvey_level.CMULTI3 : "";
			LookupEntry3.BackgroundColor = Color.FromHex(sSurvey_level.cmulti3_color??"#F2FAAA");

			BtnFor_Clear4.IsVisible = false;
			SPanelFor_LookupEntry4.IsVisible = (sSurvey_level.lmulti4_anson == true) && (!string.IsNullOrWhiteSpace(sSurvey_level.CMULTI4)) ? true : false;
			LookupEntry4.Text = SPanelFor_LookupEntry4.IsVisible ? sSurvey_level.CMULTI4 : "";
			LookupEntry4.BackgroundColor = Color.FromHex(sSurvey_level.cmulti4_color??"#F2FAAA");

			BtnFor_Clear5.IsVisible = false;
			SPanelFor_LookupEntry5.IsVisible = (sSurvey_level.lmulti5_anson == true) && (!string.IsNullOrWhiteSpace(sSurvey_level.CMULTI5)) ? true : false;
			LookupEntry5.Text = SPanelFor_LookupEntry5.IsVisible ? sSurvey_level.CMULTI5 : "";
			LookupEntry5.BackgroundColor = Color.FromHex(sSurvey_level.cmulti5_color??"#F2FAAA");

			BtnFor_Clear6.IsVisible = false;
			SPanelFor_LookupEntry6.IsVisible = (sSurvey_level.lmulti6_anson == true) && (!string.IsNullOrWhiteSpace(sSurvey_level.CMULTI6)) ? true : false;
			LookupEntry6.Text = SPanelFor_LookupEntry6.IsVisible ? sSurvey_level.CMULTI6 : "";
			LookupEntry6.BackgroundColor = Color.FromHex(sSurvey_level.cmulti6_color??"#F2FAAA");

			BtnFor_Clear7.IsVisible = false;
			SPanelFor_LookupEntry7.IsVisible = (sSurvey_level.lmulti7_anson == true) && (!string.IsNullOrWhiteSpace(sSurvey_level.CMULTI7)) ? true : false;
			LookupEntry7.Text = SPanelFor_LookupEntry7.IsVisible ? sSurvey_level.CMULTI7 : "";
			LookupEntry7.BackgroundColor = Color.FromHex(sSurvey_level.cmulti7_color??"#F2FAAA");

			BtnFor_Clear8.IsVisible = false;
			SPanelFor_LookupEntry8.IsVisible = (sSurvey_level.lmulti8_anson == true) && (!string.IsNullOrWhiteSpace(sSurvey_level.CMULTI8)) ? true : false;
			LookupEntry8.Text = SPanelFor_LookupEntry8.IsVisible ? sSurvey_level.CMULTI8 : "";
			LookupEntry8.BackgroundColor = Color.FromHex(sSurvey_level.cmulti8_color??"#F2FAAA");

			BtnFor_Clear9.IsVisible = false;
			SPanelFor_LookupEntry9.IsVisible = (sSurvey_level.lmulti9_anson == true) && (!string.IsNullOrWhiteSpace(sSurvey_level.CMULTI9)) ? true : false;
			LookupEntry9.Text = SPanelFor_LookupEntry9.IsVisible ? sSurvey_level.CMULTI9 : "";
			LookupEntry9.BackgroundColor = Color.FromHex(sSurvey_level.cmulti9_color??"#F2FAAA");

			BtnFor_Clear10.IsVisible = false;
			SPanelFor_LookupEntry10.IsVisible = (sSurvey_level.lmulti10_anson == true) && (!string.IsNullOrWhiteSpace(sSurvey_level.CMULTI10)) ? true : false;
			LookupEntry10.Text = SPanelFor_LookupEntry10.IsVisible ? sSurvey_level.CMULTI10 : "";
			LookupEntry10.BackgroundColor = Color.FromHex(sSurvey_level.cmulti10_color??"#F2FAAA");

			BtnFor_TextClear.IsVisible = false;
			BtnFor_TextType.Text = "";

			BtnFor_NumericClear.IsVisible = false;
			EntrFor_NumericType.Text = "";
						
			// Date, multi-select and risk-matrix inputs return to their prompts and hidden panels,
			// and the picker date moves to the current time, so no earlier answer is carried into
			// the next question.
			BtnFor_SelectedDate.Text = "";
			SPanelFor_AnsweredDate.IsVisible = false;
			DPickerForQuestion.IsVisible = false;
			DPickerForQuestion.Date = System.DateTime.Now;			

			BtnFor_SelectedMultiSelectList.Text = "Click here to Select";
			SPanelFor_AnsweredMultiSelectList.IsVisible = false;
			SPnlFor_MultiSelectListView.IsVisible = false;

			BtnFor_SelectedRiskMatrix.Text = "Click here to Select";
			SPanelFor_AnsweredRiskMatrix.IsVisible = false;
			PageVm.IsRiskMatrixOn = false;
			// Type codes differ by level. Level-2 rows use 4, 5 and 6 for text, numeric and date,
			// and other levels use 3, 4 and 5. Code 9 is multi-select at every level. Code 8 at
			// level 2 and code 7 elsewhere hide the image, button and answer panels. NTYPE is a
			// string: Convert.ToInt32 turns null into 0, which falls to default, and throws on
			// text that is not a number.
			if (sSurvey_level.SurveyLevel == 2)
			{
				switch (Convert.ToInt32(sSurvey_level.NTYPE))
				{
					case 4:
						SPanelFor_TextTypeAnswer.IsVisible = true;
						HideAswerButtons();
						break;
					case 5:
						SPanelFor_NumericTypeAnswer.IsVisible = true;
						HideAswerButtons();
						break;
					case 6:
						SPanelFor_DateTypeAnswer.IsVisible = true;
						HideAswerButtons();
						break;
					case 8:
						SPnlFor_Image.IsVisible = false;
						SPnlFor_Btn1.IsVisible = false;
						SPnlFor_Btn2.IsVisible = false;
						SPnlFor_Btn3.IsVisible = false;
						SPanelFor_TextTypeAnswer.IsVisible = false;
						SPanelFor_NumericTypeAnswer.IsVisible = false;
						SPanelFor_DateTypeAnswer.IsVisible = false;
						SPanelFor_AnsweredMultiSelectList.IsVisible = false;
						break;
					case 9:
						SPanelFor_AnsweredMultiSelectList.IsVisible = true;
						HideAswerButtons();
						break;
					// Unlisted codes open no input panel and do not call HideAswerButtons, so the
					// answer buttons keep their current visibility.
					default:
						break;
				}
			}
			else
			{
				switch (Convert.ToInt32(sSurvey_level.NTYPE))
				{
					case 3:
						SPanelFor_TextTypeAnswer.IsVisible = true;
						HideAswerButtons();
						break;
					case 4:
						SPanelFor_NumericTypeAnswer.IsVisible = true;
						HideAswerButtons();
						break;
					case 5:
						SPanelFor_DateTypeAnswer.IsVisible = true;
						HideAswerButtons();
						break;
					case 7:
						SPnlFor_Image.IsVisible = false;
						SPnlFor_Btn1.IsVisible = false;
						SPnlFor_Btn2.IsVisible = false;
						SPnlFor_Btn3.IsVisible = false;
						SPanelFor_TextTypeAnswer.IsVisible = false;
						SPanelFor_NumericTypeAnswer.IsVisible = false;
						SPanelFor_NumericTypeAnswer.IsVisible = false;
						SPanelFor_AnsweredMultiSelectList.IsVisible = false;
						break;
					case 9:
						SPanelFor_AnsweredMultiSelectList.IsVisible = true;
						HideAswerButtons();
						break;
					default:
						break;
				}
			}

						
			// Photo paths, names, notes and base64 images are emptied so the next row's evidence
			// starts with no images from this one.
			_photoPaths = "";
			_photoNotes = "";
			_photoNames = "";
			Base64For_Img1 = "";
			Base64For_Img2 = "";
			Base64For_Img3 = "";
		}
		#endregion

		#region Public Method
		/// <summary>
		/// Loads every survey level of the current audit (NavParams.AuditNpk) from the local
		/// database, sorted by Index in ascending order.
		/// </summary>
		public IEnumerable<SSurvey_LevelMerged> GetExpanded_SurveyLevels()
		{
			using(LocalDB _LocalDB = new LocalDB())
			{
				return _LocalDB.GetAllSurvey_LevelsByAuditNpk(NavParams.AuditNpk).OrderBy(p => p.Index);    
			}
		}

		public async void CheckAppSetting(int? npk, int? nToken)
		{
		}

		#endregion

		/// <summary>
		/// Finds the level-1 row whose OriginNPK equals NavParams.SL1_NPK among the list's current
		/// items, scrolls to it without animation and opens it. Rows with LPROMPT go through the
		/// prompt handler and the rest through the tap handler. Both receive "FromActionOrSummery".
		/// It returns true only when such a row was found; otherwise nothing scrolls and false is
		/// returned.
		/// </summary>
		private bool MethodForScrollToSL1ThanExpand()
		{
			bool _isLastSelectedSL1Exists = false;
			var SL1AsParent = listViewFor_Slevels.ItemsSource.OfType<SSurvey_LevelMerged>().Where(P=> P.OriginNPK == NavParams.SL1_NPK && P.SurveyLevel == 1 ).FirstOrDefault();
			if (SL1AsParent != null)
			{
				listViewFor_Slevels.ScrollTo(SL1AsParent, position: ScrollToPosition.MakeVisible, animated: false);
				_isLastSelectedSL1Exists = true;
				if (SL1AsParent.LPROMPT)
				{
					// The handler runs on the calling thread up to its first await, and the rest
					// continues without blocking this method.
					YesButtonClickedAsync(SL1AsParent, "FromActionOrSummery");
				}
				else
				{
					ListViewFor_Slevels_TappedAsync(SL1AsParent, "FromActionOrSummery");
				}
			}
			return _isLastSelectedSL1Exists;
		}
		#region Method:Main Entry
		/// <summary>
		/// _answerNum picks the flow: 1 main answer, 2 comment, 3 answer confirmation, 4 evidence,
		/// 5 action plan and 6 follow-up. Any other number does nothing. TurnToTrue only sets the
		/// Yes/No colours in flow 1. Because the method is async void, callers cannot await it or
		/// catch its exceptions.
		/// </summary>
		async void AnswerProcess(int _answerNum, bool TurnToTrue, bool TurnToFalse)
		{
			// On iOS a numeric answer is converted before any flow runs. Text that is not a number
			// stops here, so none of the flows below run.
			if (Device.RuntimePlatform == Device.iOS)
			{
                if (AnsweringFor == "Numeric answer")
                { 
                    // The check applies only while AnsweringFor is "Numeric answer". A null entry
                    // is let through, so "12.5" and null continue while "abc" returns.
                    if (EntrFor_NumericType.Text != null && !decimal.TryParse(EntrFor_NumericType.Text, out var ans)) return;
				}
			}					        
   
			switch (_answerNum)
			{
				// Each gated flow starts with Utils.DynamicQuesMakerAsync for its own label, and
				// nothing in the flow runs unless that returns true.
				case 1:
					PageVm.IsRiskMatrixOn = false;
					if (await Utils.DynamicQuesMakerAsync(this, "Main Answer"))
					{ 
					 
						CustomDialog.BindingContext = SelectedObj;
						CustomDialog.IsVisible = true;
						Btn_Save.IsVisible = false;
						Btn_OK.IsVisible = true;
						Btn_Cancel.IsVisible = true;


						LookupSetter(SelectedObj);
						// Types "2" and "3" load the saved multi-select answer before the Yes/No
						// colours are chosen.
						if (new string[] { "2", "3" }.Contains(SelectedObj.NTYPE))
						{
							GetMyMultiSelectAnswer();
						}
						// When an answer exists, or IsMultiLookupNull returns true, the saved
						// choice is shown: TurnToTrue paints Yes green and No white, otherwise No
						// red and Yes white. Save is then made visible.
						if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswerText)|| IsMultiLookupNull(SelectedObj))
						{
							if (TurnToTrue)
								
							{
								BtnFor_CustomDialog_Yes.BackgroundColor = Color.GreenYellow;
								BtnFor_CustomDialog_No.BackgroundColor = Color.White;
							}
							else
							{
								BtnFor_CustomDialog_No.BackgroundColor = Color.Red;
								BtnFor_CustomDialog_Yes.BackgroundColor = Color.White;
							}					
							
							BtnFor_CustomDialog_Save.IsVisible = true;
						}
						// An answered type 2 or 3 row with lultos_anson false is saved at once
						// through QuickUpdateForSL2. That call sets SelectedObj to null, which is
						// why the note copy below checks for null.
						if (!string.IsNullOrWhiteSpace(SelectedObj.CAnswerText) && ((SelectedObj.NTYPE == "2") || (SelectedObj.NTYPE == "3")) && (SelectedObj.lultos_anson == false))
						{
							QuickUpdateForSL2(SelectedObj);    
						}	
						if (SelectedObj != null)
							SelectedObj.CNote = EntryFor_CNote.Text;
					}			 								
					break;
				// Opens the dialog in comment mode. The row's current note is loaded into the note
				// entry, the note panel and Save are shown, and the dialog is bound to the row.
				case 2:
					if (await Utils.DynamicQuesMakerAsync(this, "Comment"))
					{ 	
						EntryFor_CNote.Text = SelectedObj.CNote;
						SPanelFor_CNote.IsVisible = true;
						BtnFor_CustomDialog_Save.IsVisible = true;

						CustomDialog.BindingContext = SelectedObj;
						CustomDialog.IsVisible = true;

						Btn_Save.IsVisible = false;
						Btn_OK.IsVisible = true;
						Btn_Cancel.IsVisible = true;


						LookupSetter(SelectedObj);
					}
					break;
				// Both branches build the texts from SelectedObj. For CCategory "Fire",
				// CSubCategory "Exits", QuestionNo 3 and CQuestion "Doors clear?", CategoryName
				// becomes "Fire  :Sub-category (Exits)" (two spaces) and QuestionName becomes
				// "Question no 3:Doors clear?".
				case 3:
					if (SelectedObj.SurveyLevel == 2)
					{
						CAnnotation = SelectedObj.CAnnotation;
						CAnswerText = SelectedObj.CAnswer;
						CategoryName = String.Concat(SelectedObj.CCategory, " ", " :Sub-category (", SelectedObj.CSubCategory, ")");
						QuestionName = String.Concat("Question no ", SelectedObj.QuestionNo, ":", SelectedObj.CQuestion);
					}
					else
					{
						var QSurvey_Level2 = await GetSurvey_Level2Async(CNPK, Ctoken);

						var sSurvey_level2 = SelectedObj;

						CAnnotation = SelectedObj.CAnnotation;
						CAnswerText = SelectedObj.CAnswer;
						CategoryName = String.Concat(sSurvey_level2.CCategory, " ", " :Sub-category (", sSurvey_level2.CSubCategory, ")");
						QuestionName = String.Concat("Question no ", sSurvey_level2.QuestionNo, ":", sSurvey_level2.CQuestion);
					}

					// An anonymous object acts as the prompt's view model, carrying display texts,
					// layout switches and font sizes.
					Jarzamala = new
					{
						DisplayName = CategoryName,
						ManualLetter = CAnnotation,
						DisplayText = QuestionName,
						DisplayAnswerInLeft = true,
						DisplayAnswerInUp = false,
						DisplayAnswerInDown = false,
						IsClickable = false,
						answerFontsze = 20,
						CAnswer = CAnswerText,
						ImageFor3rdRowFirstColumnMultiCards = "hand.png",
						CPaddingLeftOfTopQuestion = 10,
						LocationStack_FontSize = 20,
						ContinueOnFalse = true
					};

					// Flow 3 stores a new ReuseableAnswerPrompt in answerPrompt each time it runs,
					// and flows 4 to 6 show their dialogs through this same field.
					answerPrompt = new ReuseableAnswerPrompt();
					var answerResult = await answerPrompt.ShowDialogAsync(p =>
					{
						p.Title = "Answer Dialog";
						p.Visibile();
						p.SetViewModel(Jarzamala);
						p.SetOkText("YES, IT'S THE ANSWER");
						p.SetCancelText("NO, EDIT IT");
					});


					// Only a result equal to true confirms the answer; any other result takes the
					// else branch.
					if (answerResult == true)
					{
						// The global timer is started once. The flag is set after the first start,
						// so later flows skip the call.
						if (bTimerOnProcess == false)
						{
							await IncreaseMyGlobalTimerAsync();
							bTimerOnProcess = true;
						}

						// The block runs when either counter is zero, and it always raises both
						// counters by one. When both start at 0 they become 1, so the
						// first-closure branch runs. If QuestionClosedPermited was 3 and
						// ClosedQuestionNo 0, they become 4 and 1, and the else branch just
						// scrolls to the remembered level-1 row.
						if ((QuestionClosedPermited == 0) || (ClosedQuestionNo == 0))
						{
							FLowDirectionSL1();
							ClosedQuestionNo++;
							QuestionClosedPermited++;

							if (QuestionClosedPermited == 1)
							{
							
								// The message is sent without awaiting, and the send result is
								// discarded. Prefixing each lookup with "" turns a null message
								// into empty text before the two parts are joined.
								_ =  Utils.SendResultAsync(String.Concat("" + GetSyletroMessage("SSSFR"), "" + GetSyletroMessage("SSSTO")));
								
								await Task.Delay(100);
								// For question 1 the remembered level-1 key is set first and then
								// scrolled to, and ClosedQuestionNo is forced to 2. For question 2
								// the scroll uses the key already stored, and the key is replaced
								// only when no row matched; no second scroll follows. Other
								// question numbers do nothing here.
								switch (QuestionNo)
								{
									case 1:
										NavParams.SL1_NPK = OriginNPK;
										MethodForScrollToSL1ThanExpand();
										ClosedQuestionNo = 2;
										break;
									case 2:
										var isSuccessfullScroll = MethodForScrollToSL1ThanExpand();
										if (false==isSuccessfullScroll)
										NavParams.SL1_NPK = OriginNPK;
										break;
								}
							}
							else
							{
								
								bool _isLastSelectedSL1Exists = MethodForScrollToSL1ThanExpand();

							}							
						}
					}
					else
					{
						// Rejecting the answer also starts the timer if needed, then clears the
						// annotation, category, sub-category and question texts.
						if (bTimerOnProcess == false)
						{
							await IncreaseMyGlobalTimerAsync();
							bTimerOnProcess = true;
						}
						CAnnotation = "";
						CCategory = "";
						CSubCategory = "";
						CQuestion = "";
					}						
					break;
				// Builds up to three evidence images for the selected row. Each slot holds either
				// an existing file path or the camera placeholder. When a slot's file is missing,
				// that slot's URL and name are cleared on SelectedObj. Photo notes are read from
				// the first item of imgList.
				case 4:
					if (await Utils.DynamicQuesMakerAsync(this, "Evidence"))
					{ 
						if (bTimerOnProcess == false)
						{
							await IncreaseMyGlobalTimerAsync();
							bTimerOnProcess = true;
						}
						var QSurvey_Level2 = await GetSurvey_Level2Async(CNPK, Ctoken);
						var sSurvey_level2 = SelectedObj;

						PhotoSelectionvisibilityCondition = false;

						var ImagesList = new List<string>();
						string _img1 = null;
						string _img2 = null;
						string _img3 = null;
						string _pic1Note = null;
						string _pic2Note = null;
						string _pic3Note = null;

						// _photoPaths keeps slot 1's path as read, even if the file turns out to
						// be missing and the row's field is cleared.
						_photoPaths = SelectedObj.CSurveyPhotoUrl1;
						if (!string.IsNullOrWhiteSpace(_photoPaths))
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_photoPaths))
								{
									_img1 = _photoPaths;
								}
								else
								{
									_img1 = @"Images\cameraMediumm.png";
									SelectedObj.CSurveyPhotoUrl1 = null;
									SelectedObj.CPhotoName1 = null;
								}
							}						

							if (imgList.ElementAt(0).CPhotoNote1 is null)
							{
								_pic1Note = "";
							}
							else
							{
								_pic1Note = imgList.ElementAt(0).CPhotoNote1;
							}
						}
						else
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_img1))
								{
									_img1 = _photoPaths;
								}
								else
								{
									_img1 = @"Images\cameraMediumm.png";
									SelectedObj.CSurveyPhotoUrl1 = null;
									SelectedObj.CPhotoName1 = null;
								}
							}						

							_pic1Note = "";
						}

						// Joining with two '|' separators yields at least three parts after Split,
						// so ElementAt(1) and ElementAt(2) exist. For example, "a.jpg", null and
						// "c.jpg" join to "a.jpg||c.jpg" and split to "a.jpg", "" and "c.jpg", so
						// slot 2 takes the blank-path branch.
						_photoPaths = _photoPaths + "|" + SelectedObj.CSurveyPhotoUrl2 + "|" + SelectedObj.CSurveyPhotoUrl3;
						var WholePhotoPath = _photoPaths.Split('|');
						for (int i = 0; i < WholePhotoPath.Length; i++)
						{
							string x = WholePhotoPath[i].Trim();
							ImagesList.Add(x);
						}
						_img2 = (ImagesList.ElementAt(1));
						// Img2 and Img3 are shown only when their files exist, and are hidden when
						// a placeholder takes their place.
						if (!string.IsNullOrWhiteSpace(_img2))
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_img2))
								{
									_img2 = _img2;
									Img2.IsVisible = true;
								}
								else
								{
									_img2 = @"Images\cameraMediumm.png";
									Img2.IsVisible = false;
									SelectedObj.CSurveyPhotoUrl2 = null;
									SelectedObj.CPhotoName2 = null;
								}
							}						

							if (imgList.ElementAt(0).CPhotoNote2 is null)
							{
								_pic2Note = "";
							}
							else
							{
								_pic2Note = imgList.ElementAt(0).CPhotoNote2;
							}
						}
						else
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_img2))
								{
									_img2 = _img2;
									Img2.IsVisible = true;
								}
								else
								{
									_img2 = @"Images\cameraMediumm.png";
									Img2.IsVisible = false;
									SelectedObj.CSurveyPhotoUrl2 = null;
									SelectedObj.CPhotoName2 = null;
								}
							}						
							_pic2Note = "";
						}

						_img3 = (ImagesList.ElementAt(2));
						if (!string.IsNullOrWhiteSpace(_img3))
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_img3))
								{
									_img3 = _img3;
									Img3.IsVisible = true;
								}
								else
								{
									_img3 = @"Images\cameraMediumm.png";
									Img3.IsVisible = false;
									SelectedObj.CSurveyPhotoUrl3 = null;
									SelectedObj.CPhotoName3 = null;
								}
							}						

							if (imgList.ElementAt(0).CPhotoNote3 is null)
							{
								_pic3Note = "";
							}
							else
							{
								_pic3Note = imgList.ElementAt(0).CPhotoNote3;
							}
						}
						else
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_img3))
								{
									_img3 = _img3;
									Img3.IsVisible = true;
								}
								else
								{
									_img3 = @"Images\cameraMediumm.png";
									Img3.IsVisible = false;
									SelectedObj.CSurveyPhotoUrl3 = null;
									SelectedObj.CPhotoName3 = null;
								}
							}						

							_pic3Note = "";
						}

						CategoryName = String.Concat(SelectedObj.CCategory, " ", " :Sub-category (", SelectedObj.CSubCategory, ")");
						// The evidence view model puts the explanatory text above the question and
						// fills three image cells plus a fourth "none.png" cell with the matching
						// notes.
						Jarzamala = new
						{
							DisplayName = CategoryName,
							DisplayText = String.Concat("Question no ", SelectedObj.QuestionNo, ":", SelectedObj.CQuestion),
							DisplayAnswerInLeft = false,
							DisplayAnswerInUp = true,
							DisplayAnswerInDown = false,
							IsClickable = false,
							answerFontsze = 20,
							CAnswer = "Optional requirement:An evidence is an image that clearly demonstrate an assessment on your answer.This will inform your customer on some additional important points considered as opened risk",
							ImageFor1stRow1stColumnMultiCards = _img1,
							ImageFor1stRow2ndColumnMultiCards = _img2,
							ImageFor1stRow3rdColumnMultiCards = _img3,
							ImageFor1stRow4thColumnMultiCards = "none.png",
							ImageNote1 = _pic1Note,
							ImageNote2 = _pic2Note,
							ImageNote3 = _pic3Note,
							CPaddingLeftOfTopQuestion = 10,
							LocationStack_FontSize = 21
						};   

						var result = await answerPrompt.ShowDialogAsync(p =>
						{
							p.Title = "Evidence Dialog";
							p.IsBusyFRL = false;
							p.Visibile();
							p.SetViewModel(Jarzamala);
							p.SetOkText("Images are ok");
							p.SetCancelText("Take or choose from device");
						});
						// AnsweringFor changes only after the dialog closes. Because it is no
						// longer "Numeric answer", the iOS numeric check at the top of this method
						// is skipped on the next call.
						AnsweringFor = "Descriptive answer";
					}	
					break;
				case 5:
					// Row NPK 2110 takes a separate branch. It skips the DynamicQuesMakerAsync
					// gate and the timer, reads photos from SelectedObj instead of a child row,
					// and shows its dialog without setting a view model in that call.
					if (SelectedObj.NPK != 2110)
					{
						if (await Utils.DynamicQuesMakerAsync(this, "Action plan"))
						{ 
							if (bTimerOnProcess == false)
							{
								await IncreaseMyGlobalTimerAsync();
								bTimerOnProcess = true;
							}
							SPTitleNote.IsVisible = false;
							SPTitleImage.IsVisible = false;
							var QSurvey_Level2 = await GetSurvey_Level2Async(CNPK, Ctoken);
							var sSurvey_level2 = SelectedObj;
							CAnnotation = sSurvey_level2.CAnnotation;
							CAnswerText = sSurvey_level2.CAnswer;

							// Child rows are SSurveyLevelsList entries whose ParentNpk is the
							// selected row's NPK, and the last match supplies the photos and note.
							// PhotoSelectionvisibilityCondition records whether such a child
							// exists.
							var _sSurvey_level3 = SSurveyLevelsList.Where(p => p.ParentNpk == SelectedObj.NPK);
							var sSurvey_level3 = _sSurvey_level3.LastOrDefault();

							if (sSurvey_level3 != null)
							{
								PhotoSelectionvisibilityCondition = true;
							}
							else
							{
								PhotoSelectionvisibilityCondition = false;
							}

							CategoryName = String.Concat(sSurvey_level2.CCategory, " ", " :Sub-category (", sSurvey_level2.CSubCategory, ")");
							QuestionName = String.Concat("Question no ", sSurvey_level2.QuestionNo, ":", sSurvey_level2.CQuestion);

							// Start Photo                        
							var ImagesList = new List<string>();
							string _img1 = null;
							string _img2 = null;
							string _img3 = null;
							string _pic1Note = null;
							string _pic2Note = null;
							string _pic3Note = null;

							_photoPaths = sSurvey_level3.CSurveyPhotoUrl1;
							if (!string.IsNullOrWhiteSpace(_photoPaths))
							{
								using (FileHelper objFH = new FileHelper())
								{
									if (objFH.Exists(_photoPaths))
									{
										_img1 = _photoPaths;
									}
									else
									{
										_img1 = @"Images\cameraMediumm.png";
										sSurvey_level3.CSurveyPhotoUrl1 = null;
										sSurvey_level3.CPhotoName1 = null;
									}
								}							

								// A null CPhotoNote1 is read as an empty note.
								objSurvey_Level3DetailsWeb.PhotoNote1 = (sSurvey_level3.CPhotoNote1 ?? "").Trim();
								// Whether a note is shown depends on the parent row's slot-1 URL,
								// while the note text comes from the child row.
								if (sSurvey_level2.CSurveyPhotoUrl1 is null)
								{
									_pic1Note = "";
								}
								else
								{
									_pic1Note = (sSurvey_level3.CPhotoNote1 ?? "").Trim();
								}
							}
							else
							{
								using (FileHelper objFH = new FileHelper())
								{
									if (objFH.Exists(_img1))
									{
										_img1 = _photoPaths;
									}
									else
									{
										_img1 = @"Images\cameraMediumm.png";
										sSurvey_level3.CSurveyPhotoUrl1 = null;
										sSurvey_level3.CPhotoName1 = null;
									}
								}							

								_pic1Note = "";
							}

							// The path string is rebuilt after the slot-1 check, so a missing
							// slot-1 file leaves an empty first part, as in "|b.jpg|c.jpg".
							_photoPaths = sSurvey_level3.CSurveyPhotoUrl1 + "|" + sSurvey_level3.CSurveyPhotoUrl2 + "|" + sSurvey_level3.CSurveyPhotoUrl3;
							var WholePhotoPath = _photoPaths.Split('|');
							for (int i = 0; i < WholePhotoPath.Length; i++)
							{
								string x = WholePhotoPath[i].Trim();
								ImagesList.Add(x);
							}
							_img2 = (ImagesList.ElementAt(1));
							if (!string.IsNullOrWhiteSpace(_img2))
							{
								using (FileHelper objFH = new FileHelper())
								{
									if (objFH.Exists(_img2))
									{
										_img2 = _img2;
										Img2.IsVisible = true;
									}
									else
									{
										// A missing file in slots 2 and 3 clears the fields on
										// the child row the paths were read from.
										_img2 = @"Images\cameraMediumm.png";
										Img2.IsVisible = false;
										sSurvey_level3.CSurveyPhotoUrl2 = null;
										sSurvey_level3.CPhotoName2 = null;
									}
								}							

								// The slot-2 note follows the same rule: the parent's URL decides
								// and the child supplies the text. The slot-3 check below instead
								// looks at the child's own URL after any clearing.
								if (sSurvey_level2.CSurveyPhotoUrl2 is null)
								{
									_pic2Note = "";
								}
								else
								{
									_pic2Note = sSurvey_level3.CPhotoNote2.Trim();
								}
							}
							else
							{
								using (FileHelper objFH = new FileHelper())
								{
									if (objFH.Exists(_img2))
									{
										_img2 = _img2;
										Img2.IsVisible = true;
									}
									else
									{
										_img2 = @"Images\cameraMediumm.png";
										Img2.IsVisible = false;
										sSurvey_level3.CSurveyPhotoUrl2 = null;
										sSurvey_level3.CPhotoName2 = null;
									}
								}							

								_pic2Note = "";
							}

							_img3 = (ImagesList.ElementAt(2));
							if (!string.IsNullOrWhiteSpace(_img3))
							{
								using (FileHelper objFH = new FileHelper())
								{
									if (objFH.Exists(_img3))
									{
										_img3 = _img3;
										Img3.IsVisible = true;
									}
									else
									{
										_img3 = @"Images\cameraMediumm.png";
										Img3.IsVisible = false;
										sSurvey_level3.CSurveyPhotoUrl3 = null;
										sSurvey_level3.CPhotoName3 = null;
									}
								}							

								if (sSurvey_level3.CSurveyPhotoUrl3 is null)
								{
									_pic3Note = "";
								}
								else
								{
									_pic3Note = sSurvey_level3.CPhotoNote3;
								}
							}
							else
							{
								using (FileHelper objFH = new FileHelper())
								{
									if (objFH.Exists(_img3))
									{
										_img3 = _img3;
										Img3.IsVisible = true;
									}
									else
									{
										_img3 = @"Images\cameraMediumm.png";
										Img3.IsVisible = false;
										sSurvey_level3.CSurveyPhotoUrl3 = null;
										sSurvey_level3.CPhotoName3 = null;
									}
								}							

								_pic3Note = "";
							}

							// ImageTaken receives the joined string, separators included, such as
							// "a.jpg||c.jpg". The three notes replace any value set earlier.
							objSurvey_Level3DetailsWeb.ImageTaken = _photoPaths;
							objSurvey_Level3DetailsWeb.PhotoNote1 = _pic1Note;
							objSurvey_Level3DetailsWeb.PhotoNote2 = _pic2Note;
							objSurvey_Level3DetailsWeb.PhotoNote3 = _pic3Note;
							// End                       
							objSurvey_Level3DetailsWeb.SLevelNote = sSurvey_level3.CNote;
							objSurvey_Level3DetailsWeb.MainPhotoIsVisible = true;
							objSurvey_Level3DetailsWeb.CPaddingLeftOfTopQuestion = 10;
							objSurvey_Level3DetailsWeb.DisplayText = String.Concat("Question no ", sSurvey_level2.QuestionNo, ":", sSurvey_level2.CQuestion);							
							// The filled details object is handed to the page view model before
							// the actions dialog opens.
							PageVm.Survey_Level3 = objSurvey_Level3DetailsWeb;

							var result = await answerPrompt.ShowDialogAsync(p =>
							{
								p.Title = "Actions Dialog";
								p.Visibile();
								p.SetViewModel(Jarzamala1);
								p.SetOkText("All Done!");
								p.SetCancelText("TODO:'Add action' or 'Choose evidence'");
							});


							// Once the dialog closes, the title panels are hidden, the question
							// texts are cleared and AnsweringFor moves to "EvidenceFor".
							SPTitleNote.IsVisible = false;
							SPTitleImage.IsVisible = false;
							CAnnotation = "";
							CCategory = "";
							CSubCategory = "";
							CQuestion = "";							
							AnsweringFor = "EvidenceFor";
						}
					}
					else
					{
						SPTitleNote.IsVisible = false;
						SPTitleImage.IsVisible = false;
						var QSurvey_Level2 = await GetSurvey_Level2Async(CNPK, Ctoken);
						var sSurvey_level2 = SelectedObj;
						CAnnotation = sSurvey_level2.CAnnotation;
						CAnswerText = sSurvey_level2.CAnswer;
						CategoryName = String.Concat(sSurvey_level2.CCategory, " ", " :Sub-category (", sSurvey_level2.CSubCategory, ")");
						QuestionName = String.Concat("Question no ", sSurvey_level2.QuestionNo, ":", sSurvey_level2.CQuestion);

						// Start Photo      
						PhotoSelectionvisibilityCondition = false;

						var ImagesList = new List<string>();
						string _img1 = null;
						string _img2 = null;
						string _img3 = null;
						string _pic1Note = null;
						string _pic2Note = null;
						string _pic3Note = null;

						_photoPaths = SelectedObj.CSurveyPhotoUrl1;
						if (!string.IsNullOrWhiteSpace(_photoPaths))
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_photoPaths))
								{
									_img1 = _photoPaths;
								}
								else
								{
									_img1 = @"Images\cameraMediumm.png";
									SelectedObj.CSurveyPhotoUrl1 = null;
									SelectedObj.CPhotoName1 = null;
								}
							}						

							// CPhotoNote1 is trimmed whenever slot 1 has a path, and a null note is
							// read as empty.
							objSurvey_Level3DetailsWeb.PhotoNote1 = (SelectedObj.CPhotoNote1 ?? "").Trim();
							if (SelectedObj.CSurveyPhotoUrl1 is null)
							{
								_pic1Note = "";
							}
							else
							{
								_pic1Note = (SelectedObj.CPhotoNote1 ?? "").Trim();
							}
						}
						else
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_img1))
								{
									_img1 = _photoPaths;
								}
								else
								{
									_img1 = @"Images\cameraMediumm.png";
									SelectedObj.CSurveyPhotoUrl1 = null;
									SelectedObj.CPhotoName1 = null;
								}
							}						

							_pic1Note = "";
						}

						// In this branch the path string is built from SelectedObj's fields after
						// slot 1 may have been cleared, so a missing first file gives an empty
						// first part.
						_photoPaths = SelectedObj.CSurveyPhotoUrl1 + "|" + SelectedObj.CSurveyPhotoUrl2 + "|" + SelectedObj.CSurveyPhotoUrl3;
						var WholePhotoPath = _photoPaths.Split('|');
						for (int i = 0; i < WholePhotoPath.Length; i++)
						{
							string x = WholePhotoPath[i].Trim();
							ImagesList.Add(x);
						}
						_img2 = (ImagesList.ElementAt(1));
						if (!string.IsNullOrWhiteSpace(_img2))
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_img2))
								{
									_img2 = _img2;
									Img2.IsVisible = true;
								}
								else
								{
									_img2 = @"Images\cameraMediumm.png";
									Img2.IsVisible = false;
									SelectedObj.CSurveyPhotoUrl2 = null;
									SelectedObj.CPhotoName2 = null;
								}
							}						

							if (SelectedObj.CSurveyPhotoUrl2 is null)
							{
								_pic2Note = "";
							}
							else
							{
								_pic2Note = SelectedObj.CPhotoNote2.Trim();
							}
						}
						else
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_img2))
								{
									_img2 = _img2;
									Img2.IsVisible = true;
								}
								else
								{
									_img2 = @"Images\cameraMediumm.png";
									Img2.IsVisible = false;
									SelectedObj.CSurveyPhotoUrl2 = null;
									SelectedObj.CPhotoName2 = null;
								}
							}						

							_pic2Note = "";
						}

						_img3 = (ImagesList.ElementAt(2));
						if (!string.IsNullOrWhiteSpace(_img3))
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_img3))
								{
									_img3 = _img3;
									Img3.IsVisible = true;
								}
								else
								{
									_img3 = @"Images\cameraMediumm.png";
									Img3.IsVisible = false;
									SelectedObj.CSurveyPhotoUrl3 = null;
									SelectedObj.CPhotoName3 = null;
								}
							}						

							if (SelectedObj.CSurveyPhotoUrl3 is null)
							{
								_pic3Note = "";
							}
							else
							{
								_pic3Note = SelectedObj.CPhotoNote3;
							}
						}
						else
						{
							using (FileHelper objFH = new FileHelper())
							{
								if (objFH.Exists(_img3))
								{
									_img3 = _img3;
									Img3.IsVisible = true;
								}
								else
								{
									_img3 = @"Images\cameraMediumm.png";
									Img3.IsVisible = false;
									SelectedObj.CSurveyPhotoUrl3 = null;
									SelectedObj.CPhotoName3 = null;
								}
							}						

							_pic3Note = "";
						}

						objSurvey_Level3DetailsWeb.ImageTaken = _photoPaths;
						objSurvey_Level3DetailsWeb.PhotoNote1 = _pic1Note;
						objSurvey_Level3DetailsWeb.PhotoNote2 = _pic2Note;
						objSurvey_Level3DetailsWeb.PhotoNote3 = _pic3Note;
						// End                       

						objSurvey_Level3DetailsWeb.PhotoNote1 = _pic1Note;
						objSurvey_Level3DetailsWeb.MainPhotoIsVisible = true;
						objSurvey_Level3DetailsWeb.CPaddingLeftOfTopQuestion = 10;
						objSurvey_Level3DetailsWeb.DisplayText = String.Concat("Question no ", SelectedObj.QuestionNo, ":", SelectedObj.CQuestion);
						PageVm.Survey_Level3 = objSurvey_Level3DetailsWeb;

						var result = await answerPrompt.ShowDialogAsync(p =>
						{
							p.Title = "Annotation Dialog";
							p.Visibile();
							p.SetOkText("All Done!");
							p.SetCancelText("TODO ADD MORE EVIDENCE");
						});
 
						SPTitleNote.IsVisible = false;
						SPTitleImage.IsVisible = false;
						CAnnotation = "";
						CCategory = "";
						CSubCategory = "";
						CQuestion = "";
						AnsweringFor = "EvidenceFor";
					}				
					break;
				// Shows the row's recommendation and the person responsible in a read-only dialog.
				// A null CResponsiblePerson leaves just "Man in charge: ".
				case 6:
					if (await Utils.DynamicQuesMakerAsync(this, "Follow up"))
					{ 
						if (bTimerOnProcess == false)
						{
							await IncreaseMyGlobalTimerAsync();
							bTimerOnProcess = true;
						}

						var QSurvey_Level2 = await GetSurvey_Level2Async(CNPK, Ctoken);
						var sSurvey_Level2 = SelectedObj;
						CRecommendation = sSurvey_Level2.CRecommendation;
						CAnnotation = sSurvey_Level2.CAnnotation;
						CResponsiblePerson = sSurvey_Level2.CResponsiblePerson;

						CategoryName = String.Concat(sSurvey_Level2.CCategory, " ", " :Sub-category (", sSurvey_Level2.CSubCategory, ")");
						QuestionName = String.Concat("Question no ", sSurvey_Level2.QuestionNo, ":", sSurvey_Level2.CQuestion); ;

						Jarzamala = new
						{
							DisplayName = CategoryName,
							ManualLetter = CAnnotation,
							DisplayText = QuestionName,
							DisplayAnswerInLeft = false,
							DisplayAnswerInUp = true,
							DisplayAnswerInDown = false,
							IsClickable = false,
							answerFontsze = 20,
							CAnswer = CRecommendation,
							CResponsiblePerson = "Man in charge: " + CResponsiblePerson,
							ImageFor1stRow1stColumnMultiCards = "none.png",
							CPaddingLeftOfTopQuestion = 10,
							LocationStack_FontSize = 20
						};
						var result = await answerPrompt.ShowDialogAsync(p =>
						{
							p.Title = "Recommendation Dialog";
							p.Visibile();
							p.SetViewModel(Jarzamala);
							p.SetOkText("Consider it");
							p.SetCancelText("TODO: put in action plan");
						});

						SPTitleNote.IsVisible = false;
						SPTitleImage.IsVisible = false;
						CAnnotation = "";
						CCategory = "";
						CSubCategory = "";
						CQuestion = "";
						AnsweringFor = "EvidenceFor";
					}					
					break;
				default:
					break;

			}
		}

		/// <summary>
		/// Uploads a photo only when the file exists and the platform is iOS, Android, Windows or
		/// UWP. It returns "Success" when UploadImage reports "Success" and "Fail" for any other
		/// reply or any exception. A missing file or another platform returns an empty string.
		/// </summary>
		public async Task<string> PhotoUploader(string _Path, string _Name)
		{
			string cResult = string.Empty;
			try
			{
				using (FileHelper Fio = new FileHelper())
				{
					if (Fio.Exists(_Path))
					{
						switch (Device.RuntimePlatform)
						{
							case "iOS":
							case "Android":
							case "Windows":
							case Device.UWP:
								if (await UploadImage(new FileHelper().GetStream(_Path), _Name) == "Success")
								{
									cResult = "Success";
								}
								else
								{
									cResult = "Fail";
								}
								break;
						}
					}
				}
			}
			catch (Exception)
			{
				cResult = "Fail";
			}
			return cResult;
		}
		#endregion

		#region TEST
		/// <summary>
		/// Every answer control gets the page width minus 170, and the text and numeric entries get
		/// 3 less. For example, a width of 400 gives 230 and 227. The chained assignment also
		/// stores the value on a new ViewModelForWidth that is not kept.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			double WW = new ViewModelForWidth().Width_ = width - 170;
			EntrFor_Answer.WidthRequest = WW;
			SPanelFor_LookupEntry1.WidthRequest = WW;
			LookupEntry1.WidthRequest = WW;
			SPanelFor_LookupEntry2.WidthRequest = WW;
			LookupEntry2.WidthRequest = WW;
			SPanelFor_LookupEntry3.WidthRequest = WW;
			LookupEntry3.WidthRequest = WW;
			SPanelFor_LookupEntry4.WidthRequest = WW;
			LookupEntry4.WidthRequest = WW;
			SPanelFor_LookupEntry5.WidthRequest = WW;
			LookupEntry5.WidthRequest = WW;
			SPanelFor_LookupEntry6.WidthRequest = WW;
			LookupEntry6.WidthRequest = WW;
			SPanelFor_LookupEntry7.WidthRequest = WW;
			LookupEntry7.WidthRequest = WW;
			SPanelFor_LookupEntry8.WidthRequest = WW;
			LookupEntry8.WidthRequest = WW;
			SPanelFor_LookupEntry9.WidthRequest = WW;
			LookupEntry9.WidthRequest = WW;
			SPanelFor_LookupEntry10.WidthRequest = WW;
			LookupEntry10.WidthRequest = WW;
			BtnFor_SelectedDate.WidthRequest = WW;
			SPanelFor_AnsweredDate.WidthRequest = WW;
			SPanelFor_TextTypeAnswer.WidthRequest = WW;
			BtnFor_TextType.WidthRequest = WW - 3;
			SPanelFor_NumericTypeAnswer.WidthRequest = WW;
			EntrFor_NumericType.WidthRequest = WW - 3;
			SPanelFor_AnsweredMultiSelectList.WidthRequest = WW;
			BtnFor_SelectedMultiSelectList.WidthRequest = WW;
			SPanelFor_AnsweredRiskMatrix.WidthRequest = WW;
			BtnFor_SelectedRiskMatrix.WidthRequest = WW;
		}
		#endregion

		#region DB-METHOD_ Sync SL1|SL2|SL3

		/// <summary>
		/// Saves the row as answered: Color001, note cleared, answer shown, note hidden and flags
		/// reset. The change is written to LocalDB and copied to every list item sharing the row's
		/// OriginNPK. The parent row's colour and completion are then recalculated and saved, and
		/// overall completion is checked.
		/// </summary>
		void QuickUpdateForSL2(SSurvey_LevelMerged Obj)
		{
			using (LocalDB _LocalDB = new LocalDB())
			{
				Obj.CColor = App.Color001;
				Obj.CNote ="";
				Obj.CAnsverShowHide = true;
				Obj.CNoteShowHide = false;
				Obj.FlagForBlack = false;
				Obj.FlagForRed = false;
				Obj.FlagFor_CChoosenColor = true;
				Obj.lOKOn = false;
				 
				_LocalDB.UpdateSurvey_Levels(Obj);    

				// Select is used here only for its side effects, and ToList is what runs them.
				// Without the ToList, no list item would be changed.
				PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Obj.OriginNPK).Select(p =>
				{
					p.CChoosenColor = Obj.CChoosenColor;
					p.FlagFor_CChoosenColor = true;
					p.CColor = App.Color001;
					p.CNote = "";
					p.CAnswer = Obj.CAnswer; 
					p.CAnsverShowHide = true;
					p.CNoteShowHide = false;
					p.FlagForBlack = false;
					p.FlagForRed = false;
					p.CPhotoShowHide = false;
					p.lOKOn = false;
					return p;
				}).ToList();                

				// Selection is cleared, and SelectedObj becomes null for the caller as well.
				listViewFor_Slevels.SelectedItem = null;
				SelectedObj = null;


				var index = PageVm.SurveyLevelsList.IndexOf(Obj);
				PageVm.SurveyLevelsList.Remove(Obj);    
				PageVm.SurveyLevelsList.Insert(index, Obj);

				// The parent is the list row whose OriginNPK equals this row's NLINK.
				var D = PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Obj.NLINK).Select(p => p).FirstOrDefault();

				// If any level-2 sibling under the same NLINK is still "White", the parent and all
				// rows sharing its OriginNPK get Color002. Otherwise they get Color001 and
				// IsCompleted. For example, three siblings with one still "White" keep the parent
				// at Color002.
				if (PageVm.SurveyLevelsList.Where(p => p.NLINK == Obj.NLINK && p.SurveyLevel == 2 && p.CColor == "White").Select(p => p).ToList().Count() > 0)
				{
					D.CColor = App.Color002;
					PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Obj.NLINK).Select(p => { p.CColor = App.Color002; return p; }).ToList();
				}
				else
				{
					D.CColor = App.Color001;
					D.IsCompleted = true;
					PageVm.SurveyLevelsList.Where(p => p.OriginNPK == Obj.NLINK).Select(p => { p.CColor = App.Color001; p.IsCompleted = true; return p; }).ToList();
				}
				_LocalDB.UpdateSurvey_Levels(D);
    
				CheckIfAllComplated();            
			}
		}

		/// <summary>
		/// Closes the dialog and saves the selected row as finished with Color001. Level-2 and
		/// level-3 rows use their own update method, and rows at other levels are not updated. The
		/// level comes from the dialog's binding context. The method then resets the dialog and
		/// scrolls back to the question.
		/// </summary>
		void NotApplicableChecker(SSurvey_LevelMerged _question)
		{
			NavParams.ChoosenAnswer = EntrFor_Answer.Text;
			baseViewModel.IsBusyFRL = false;
			listViewFor_Slevels.IsVisible = true;
			CustomDialog.IsVisible = false; 

			SelectedObj.FlagFor_CChoosenColor = true;
			switch ((CustomDialog.BindingContext as SSurvey_LevelMerged).SurveyLevel)
			{
				case 2:
					UpdateLSurvey_Level2(SelectedObj, App.Color001);
					SelectedObj = null;
					listViewFor_Slevels.SelectedItem = null;
					break;
				case 3:
					UpdateLSurvey_Level3(SelectedObj, App.Color001);
					SelectedObj = null;
					listViewFor_Slevels.SelectedItem = null;
					break;
			}

			CheckIfAllComplated();
			// LookupBackgroundColor_Default still reads the dialog's binding context, which only
			// had its visibility changed above.
			LookupBackgroundColor_Default();
			ImgFor_Back.IsVisible = true;
			BtnFor_CustomDialog_Abandon.IsVisible = false;

			BtnFor_CustomDialog_Save.IsVisible = false;
			// The scroll target comes from the _question parameter, because SelectedObj has been
			// set to null by this point.
			ScrollToNpk(_question.OriginNPK);

		}


		/// <summary>
		/// Convert.ToBoolean accepts "True" or "false" in any case, with surrounding spaces, and
		/// returns false for null. Any other text, such as "1" or "yes", throws, and the catch
		/// turns that into false.
		/// </summary>
		bool BParsed(string cpassed)
		{
			bool bParsed = false;
			try
			{
				bParsed = Convert.ToBoolean(cpassed);
			}
			catch
			{
				//do nothing
			}
			return bParsed;
		}
		#endregion
	}
}
#endregion
