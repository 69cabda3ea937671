/*
 * Reads the app's build number through the platform implementation registered for the same
 * interface, and returns "0" if that call throws.
 */
using System;
using QuaveVan.Common;
using QuaveVan.Interfaces;
using Xamarin.Forms;

namespace QuaveVan.Common
{
    public class VersionTracker : IVersionTracker
    {
        /// <summary>
        /// Resolved when each tracker is created, using the single shared global instance of the
        /// service.
        /// </summary>
        private IVersionTracker VersionNumberTracker =
              DependencyService.Get<IVersionTracker>(DependencyFetchTarget.GlobalInstance);
        
        public string GetBuildNumber()
        {
            string _BuildNumber;

            try
            {
                _BuildNumber = VersionNumberTracker.GetBuildNumber();
            }
            catch (Exception ex)
            {
                return "0";
            }
            return _BuildNumber;
            
        }
    }
}
