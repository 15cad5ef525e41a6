using System;
using System.Net;

namespace Telbeno.Zalsatia.Common
{
    /// <summary>
    /// The cookies of the signed-in user. The add-in reads them from the browser's store; here one
    /// container for the process stands for that store, and every service call uses it.
    /// </summary>
    public static class CookieHelper
    {
        private static readonly CookieContainer _cookies = new CookieContainer();

        public static CookieContainer Cookies
        {
            get { return _cookies; }
        }

        /// <summary>
        /// A container with the cookies that the store holds for the uri.
        /// </summary>
        public static CookieContainer GetUriCookieContainer(Uri uri)
        {
            CookieContainer container = new CookieContainer();
            container.Add(uri, _cookies.GetCookies(uri));
            return container;
        }

        /// <summary>
        /// Removes the cookies that have no expiry from the cookie domain.
        /// </summary>
        public static void ClearSessionCookies()
        {
            Uri domain = new Uri(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("CookieDomainUrl"));
            foreach (Cookie cookie in _cookies.GetCookies(domain))
            {
                if (cookie.Expires == DateTime.MinValue)
                {
                    cookie.Expired = true;
                }
            }
        }
    }
}
