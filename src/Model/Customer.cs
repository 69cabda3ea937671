/*
 * Resolves an app name to a hard-coded customer configuration holding titles, dev and live web API
 * URLs, SecureD codes, colours and the current build number. GetCustomer first stores the build
 * number in a private field and then searches a list newly built by CustomerList, whose entries
 * copy that field into Version, so those two steps must stay in that order. An unknown name falls
 * back to a generic customer built from the name itself, and any exception yields an empty
 * Customer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaveVan.Common;

namespace QuaveVan.Model
{
    public class Customer
    {
        public int Id { get; set; }
        public string AppTitle { get; set; }
        public string WebApiUrlFor_Dev { get; set; }
        public string WebApiUrlFor_Live { get; set; }
        public int SecureDFor_Dev { get; set; }
        public int SecureDFor_Live { get; set; }

        public string Version { get; set; }
        public string Name { get; set; }
        public bool Status { get; set; }

        public string ChromeColor { get; set; }
        public string AppBarBackground { get; set; }

        public string Logo { get; set; }

        /// <summary>
        /// Matching is exact and case-sensitive on Name, and FirstOrDefault would take the first of
        /// any duplicates. A null _appName throws on Contains and ends in the catch.
        /// </summary>
        public Customer GetCustomer(string _appName)
        {
            try
            {
                // Must run before any CustomerList call so that each list entry's Version carries
                // the build number instead of the empty default.
                CurentBuildNumber = new VersionTracker().GetBuildNumber();

                // Any name containing 3579 as a substring, such as "app3579", maps to the entry
                // with Id 2 before the exact lookup runs.
                if (_appName.Contains("3579"))
                    return CustomerList().Where(p => p.Name == "ant2016ws").FirstOrDefault();

                var _customer = CustomerList().Where(p => p.Name == _appName).FirstOrDefault();

                if (_customer != null)
                    return _customer;

                // Fallback for an unmatched name: the name itself becomes both the dev and live
                // API URL, and Id 1 repeats the Id of the first list entry.
                return new Customer()
                {
                    Id = 1,
                    Name = "customer",
                    AppTitle = "customer",
                    WebApiUrlFor_Dev = _appName,
                    WebApiUrlFor_Live = _appName,
                    Version = this.CurentBuildNumber,
                    SecureDFor_Dev = 0,
                    SecureDFor_Live = 1111,
                    Status = true,
                    ChromeColor = "#1D2024",
                    AppBarBackground = "#3C3F42"
                };
            }
            catch (Exception)
            {
                // Returned on any exception; its strings are null, its numbers zero and Status
                // false.
                return new Customer();
            }
        }

        /// <summary>
        /// Empty until GetCustomer runs, so calling CustomerList first gives entries with an empty
        /// Version.
        /// </summary>
        string CurentBuildNumber = "";

        /// <summary>
        /// Builds a new list of seven entries on each call, so changes made to a returned entry are
        /// not kept between calls.
        /// </summary>
        public List<Customer> CustomerList()
        {
            return new List<Customer>
            {
                new Customer(){Id = 1,Name = "sarmsdevws",AppTitle = "iDynamic Recording",WebApiUrlFor_Dev = "http://203.0.113.10/SarmsDevWs/Api/",WebApiUrlFor_Live = $"http://203.0.113.10/SarmsDevWs/Api/",Version = this.CurentBuildNumber,SecureDFor_Dev = 1045,SecureDFor_Live = 1046,Status = true,ChromeColor= "#1D2024",AppBarBackground= "#3C3F42" },
                new Customer(){Id = 2,Name = "ant2016ws", AppTitle = "iDynamic Recording",  WebApiUrlFor_Dev = "http://203.0.113.10/ant2016Ws/Api/", WebApiUrlFor_Live = $"http://203.0.113.10/ant2016Ws/Api/",Version = this.CurentBuildNumber,SecureDFor_Dev = 3579, SecureDFor_Live = 3579 ,Status = true,ChromeColor= "#1D2024",AppBarBackground= "#3C3F42" },
                new Customer(){Id = 3,Name = "isafetyws",AppTitle = "iDynamic Recording",WebApiUrlFor_Dev = "http://audit-dev.example/api/",WebApiUrlFor_Live = "http://audit.example/api/",Version = this.CurentBuildNumber,SecureDFor_Dev = 1530,SecureDFor_Live = 1453,Status = true,ChromeColor= "#1D2024",AppBarBackground= "#3C3F42" },
                
                new Customer(){Id = 4,Name = "arrivaws", AppTitle = "iDynamic Recording",WebApiUrlFor_Dev = "http://transfer-service.example/api/",WebApiUrlFor_Live = "http://transfer-service.example/api/",Version = this.CurentBuildNumber,SecureDFor_Dev = 1930,SecureDFor_Live = 1931,Status = true,ChromeColor= "#1D2024",AppBarBackground= "#3C3F42" },

                new Customer(){Id = 5,Name = "jalviroenterprise_devws",AppTitle = "jalviroenterprise_devws",WebApiUrlFor_Dev = "http://203.0.113.10/JalviroEnterprise_devWs/api/",WebApiUrlFor_Live= "http://203.0.113.10/JalviroEnterprise_devWs/api/",Version = this.CurentBuildNumber,SecureDFor_Dev = 1649,SecureDFor_Live = 1649,Status = true,ChromeColor= "#1D2024",AppBarBackground= "#3C3F42" },
              
                new Customer(){Id = 6,Name = "jalviroenterprisews",AppTitle = "jalviroenterprisews",WebApiUrlFor_Dev = "http://203.0.113.10/JalviroEnterprise_devWs/api/",WebApiUrlFor_Live = "http://203.0.113.10/JalviroEnterpriseWs/api/",Version = this.CurentBuildNumber,SecureDFor_Dev = 1639,SecureDFor_Live = 1639,Status = true,ChromeColor= "#1D2024",AppBarBackground= "#3C3F42" },

                new Customer(){Id = 7,Name = "alvifen_devws",AppTitle = "alvifen_devws",WebApiUrlFor_Dev = "http://203.0.113.10/Alvifen_devWs/Api/",WebApiUrlFor_Live = "http://203.0.113.10/Alvifen_devWs/Api/",Version = this.CurentBuildNumber,SecureDFor_Dev = 1679,SecureDFor_Live = 1679,Status = true,ChromeColor= "#1D2024",AppBarBackground= "#3C3F42" }
            };
        }
    }
}
