/*
 * Carries an error description together with the app name, web service, version and device details
 * it occurred under.
 */
using System;

namespace QuaveVan.Model
{
    public class ErrorStruct
    {
        public string ErrorDesc { get; set; }

        public string AppName { get; set; }

        public string WebServ { get; set; }

        public string Version { get; set; }

        public string DeviceInfo { get; set; }
    }
}
