using System;
using System.IO;
using System.Net;
using System.Resources;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Telbeno.Zalsatia.Common
{
    /// <summary>
    /// Serialization, saved tokens, request headers, settings and strings shared by the clients.
    /// </summary>
    public static class CommonFunctions
    {
        private const string RememberMeCookieName = "RememberMe";

        private static readonly ResourceManager _resources =
            new ResourceManager("Telbeno.Zalsatia.Common.Resources", typeof(CommonFunctions).Assembly);

        /// <summary>
        /// The add-in's folder in the user's application data: tokens.xml and the entitlement.
        /// </summary>
        internal static readonly string DataFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telbeno.Zalsatia");

        private static readonly string TokensFile = Path.Combine(DataFolder, "tokens.xml");

        /// <summary>
        /// The version of this library, sent to the services as the LMO version.
        /// </summary>
        public static string GetLmoVersion
        {
            get { return typeof(CommonFunctions).Assembly.GetName().Version.ToString(); }
        }

        #region Serialization

        // Services write no XML declaration, and the clients cut "<string ...>" replies at the
        // first '>', so none is written here either.
        private static XmlWriter CreateWriter(StringWriter writer)
        {
            return XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true });
        }

        public static string XmlSerialize(Type type, object value)
        {
            using (StringWriter writer = new StringWriter())
            {
                using (XmlWriter xmlWriter = CreateWriter(writer))
                {
                    new XmlSerializer(type).Serialize(xmlWriter, value);
                }
                return writer.ToString();
            }
        }

        public static object DeserializeObject(string xml, Type type)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        public static string DataContractSerialize(Type type, object value)
        {
            using (StringWriter writer = new StringWriter())
            {
                using (XmlWriter xmlWriter = CreateWriter(writer))
                {
                    new DataContractSerializer(type).WriteObject(xmlWriter, value);
                }
                return writer.ToString();
            }
        }

        public static object DataContractDeserializeObject(string xml, Type type)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                return new DataContractSerializer(type).ReadObject(reader);
            }
        }

        #endregion

        #region Tokens and headers

        /// <summary>
        /// Keeps the tokens in tokens.xml. A null value leaves the saved one as it is.
        /// </summary>
        public static void SaveTokens(string applicationToken, string sessionToken, string rememberMe, string lmoVersion)
        {
            XElement tokens = LoadTokens();
            SetToken(tokens, "ApplicationToken", applicationToken);
            SetToken(tokens, "SessionToken", sessionToken);
            SetToken(tokens, "RememberMe", rememberMe);
            SetToken(tokens, "LmoVersion", lmoVersion);
            Directory.CreateDirectory(DataFolder);
            tokens.Save(TokensFile);
        }

        /// <summary>
        /// Clears the saved tokens, and the saved remember-me value unless it is kept.
        /// </summary>
        public static void RemoveTokensFromTokensXml(bool keepRememberMe)
        {
            if (!File.Exists(TokensFile))
            {
                return;
            }
            XElement tokens = LoadTokens();
            tokens.SetElementValue("ApplicationToken", null);
            tokens.SetElementValue("SessionToken", null);
            if (!keepRememberMe)
            {
                tokens.SetElementValue("RememberMe", null);
            }
            tokens.Save(TokensFile);
        }

        /// <summary>
        /// The request headers' values: request id, application token, session token,
        /// remember-me and LMO version.
        /// </summary>
        public static string[] GetTokens(string rememberMe)
        {
            XElement tokens = LoadTokens();
            return new[]
            {
                Guid.NewGuid().ToString(),
                (string)tokens.Element("ApplicationToken") ?? string.Empty,
                (string)tokens.Element("SessionToken") ?? string.Empty,
                rememberMe ?? (string)tokens.Element("RememberMe") ?? string.Empty,
                (string)tokens.Element("LmoVersion") ?? GetLmoVersion
            };
        }

        private static XElement LoadTokens()
        {
            return File.Exists(TokensFile) ? XElement.Load(TokensFile) : new XElement("Tokens");
        }

        private static void SetToken(XElement tokens, string name, string value)
        {
            if (value != null)
            {
                tokens.SetElementValue(name, value);
            }
        }

        /// <summary>
        /// The remember-me cookie's value for the cookie domain, or null where there is none.
        /// </summary>
        public static string GetRememberCookie(CookieContainer cookieContainer)
        {
            Cookie cookie = cookieContainer.GetCookies(new Uri(GetConfigValue("CookieDomainUrl")))[RememberMeCookieName];
            return cookie == null ? null : cookie.Value;
        }

        /// <summary>
        /// A header in the "name:value" form of WebHeaderCollection.Add.
        /// </summary>
        public static string RequestHeader(string name, string value)
        {
            return name + ":" + value;
        }

        #endregion

        public static string GetConfigValue(string key)
        {
            return TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue(key);
        }

        public static string GetFromResource(string key)
        {
            return _resources.GetString(key);
        }

        /// <summary>
        /// Waits for the task while pumping window messages, so that work the task sends to this
        /// thread still runs.
        /// </summary>
        public static void WaitWithPumping(Task task)
        {
            while (!((IAsyncResult)task).AsyncWaitHandle.WaitOne(20))
            {
                Application.DoEvents();
            }
        }
    }
}
