/*
 * Fetches a user's location record by email and password from the database helper. Any exception
 * is logged, and an empty user is returned instead of throwing.
 */
using QuaveVan.Common.Models;
using QuaveVan.Helpers;
using QuaveVan.Logging;
using QuaveVan.Services;
using System;
using System.Threading.Tasks;

namespace QuaveVan.Common
{
    public partial class ServicesManager
    {
        public async Task<LUser> GetUserLocationAsync(string FullEmail, string Password)
        {
            LUser User = new LUser();
            try
            {
                User = await IxveNiaDBHelper.GetUserLocationAsync(FullEmail, Password);
            }
            catch (Exception Ex)
            {
                // If the lookup threw, User is still the empty instance, so that is what gets
                // logged and returned.
                LogHelper.InsertAsync(Ex, User);
            }

            return User;
        }
    }
}
