namespace LN.LMO.Shared.Contracts.Data
{
    /// <summary>
    /// Which client made a request.
    /// </summary>
    public class InstrumentationData
    {
        public string ClientUsed { get; set; }
    }

    /// <summary>
    /// Exchanges the sign-in cookies for tokens.
    /// </summary>
    public class TokenRequest
    {
        public string RMToken { get; set; }
        public string Lna2Token { get; set; }
        public string LmoVersion { get; set; }
        public string ClientUsed { get; set; }
    }

    public class TokenResponseData
    {
        public string AppToken { get; set; }
        public string SessionToken { get; set; }
        public string UserId { get; set; }
    }

    /// <summary>
    /// The entitlement reply. A new one already holds a UserEntitlement to copy into.
    /// </summary>
    public class WamResponseData
    {
        public WamResponseData()
        {
            UserEntitlement = new UserEntitlement();
        }

        public UserEntitlement UserEntitlement { get; set; }
        public string Entitlement { get; set; }
        public string EntitlementValue { get; set; }
        public bool ClientValidationFlag { get; set; }
        public string CustomerId { get; set; }
    }

    public class UserEntitlement
    {
        public string Entitlement { get; set; }
        public string EntitlementValue { get; set; }
        public bool ClientValidationFlag { get; set; }
        public string CustomerId { get; set; }
    }

    public class ClientIdRequest
    {
        public string ClientId { get; set; }
        public string ClientUsed { get; set; }
    }

    public class ClientIdResponse
    {
        public string ClientId { get; set; }
        public bool IsValid { get; set; }
    }

    public class WamClientResponse
    {
        public string ClientId { get; set; }
    }

    public class UserPreferenceData
    {
        public string UserPreferenceXml { get; set; }
        public string ClientUsed { get; set; }
    }

    public class UserPreferenceDataRequest
    {
        public string CustomerID { get; set; }
        public string ClientUsed { get; set; }
    }

    /// <summary>
    /// The saved preference XML, and the client version that last saved it.
    /// </summary>
    public class UserPreferenceDataResponse
    {
        public string UserPreferenceXml { get; set; }
        public string Version { get; set; }
    }
}
