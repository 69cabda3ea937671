/*
 * Holds part of ActionPage: five lookup tables that pair image file names, tagged {-1-} to {-3-},
 * with a visibility flag, and a tile tap handler that opens the photo page modally. The handler
 * reads its four arguments from Nav at tap time, so the camera page gets whatever Nav holds at
 * that moment.
 */
using QuaveVan.Common;
using System;
using System.Collections.Generic;
using QuaveVan.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.DeviceInfo;

namespace QuaveVan.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActionPage : ContentPage
	{
		/// <summary>
		/// In each table exactly one of the three tagged keys maps to true; here it is {-2-}.
		/// </summary>
		Dictionary<string, bool> isLsurvey_2_visible_binding = new Dictionary<string, bool>()
		{
			{ "{-1-} AddCAR.png", false },
			{ "{-2-} AddCAR.png", true },
			{ "{-3-} AddCAR.png", false }

		};

		Dictionary<string, bool> isLsurvey_3_visible_binding = new Dictionary<string, bool>()
		{
			{ "{-1-} AddCARS_L3.png", false },
			{ "{-2-} AddCARS_L3.png", true },
			{ "{-3-} AddCARS_L3.png", false }

		};

		Dictionary<string, bool> ShowLSurvey2ActionPhoto_2_visible_binding = new Dictionary<string, bool>()
		{
			{ "{-1-} CAR_photo_not_saved.png", false },
			{ "{-2-} CAR_photo_not_saved.png", true },
			{ "{-3-} CAR_photo_not_saved.png", false }
			
		};
		/// <summary>
		/// Unlike the tables above, the {-1-} key is the true one here.
		/// </summary>
		Dictionary<string, bool> ShowLSurvey2ActionPhoto_1_visible_binding = new Dictionary<string, bool>()
		{
			{ "{-1-} CAR_photo_saved.png", true },
			{ "{-2-} CAR_photo_saved.png", false },
			{ "{-3-} CAR_photo_saved.png", false }

		};

		/// <summary>
		/// Only {-3-} maps to true in this table.
		/// </summary>
		Dictionary<string, bool> ShowLSurvey2ActionPhoto_3_visible_binding = new Dictionary<string, bool>()
		{
			{ "{-1-} AddCARS_L2.png", false },
			{ "{-2-} AddCARS_L2.png", false },
			{ "{-3-} AddCARS_L2.png", true }

		};


		async void PhotoTile_Tapped(object sender, EventArgs e)
		{
			// Wrapping Camera_Photo in a NavigationPage gives the modal its own navigation stack;
			// the await lasts only until the push completes.
			await Navigation.PushModalAsync(new NavigationPage( new Camera_Photo(Nav._SavedSurveyID, Nav._PhotoType, Nav._PhotoSpecialCodeMatrix, Nav.TierNpk

				
			)));
		}
	}

}
