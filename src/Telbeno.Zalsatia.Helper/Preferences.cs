using System.IO;
using LN.LMO.Shared.Contracts.Data;
using Telbeno.Zalsatia.Common;

namespace Telbeno.Zalsatia.Helper
{
    /// <summary>
    /// The current user's preferences and session details, kept for the add-in's lifetime.
    /// </summary>
    public class Preferences
    {
        private static readonly Preferences _current = new Preferences();

        public static Preferences Current
        {
            get { return _current; }
        }

        public bool IsCcfShepSignal { get; set; }
        public bool LsaORfilterEnabled { get; set; }
        public string LsaFappUrl { get; set; }
        public string LNSessionId { get; set; }
        public UserEntitlement TelbenoUserEntitlement { get; set; }

        /// <summary>
        /// Keeps the entitlement XML beside tokens.xml.
        /// </summary>
        public void SaveEntitlementXml(string entitlementXml)
        {
            Directory.CreateDirectory(CommonFunctions.DataFolder);
            File.WriteAllText(Path.Combine(CommonFunctions.DataFolder, "entitlement.xml"), entitlementXml);
        }
    }
}
