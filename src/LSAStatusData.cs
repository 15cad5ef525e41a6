namespace Telbeno.Zalsatia.ClientProxy
{
    /// <summary>
    /// Shape of the local search app's JSON status reply. Member names match the JSON keys.
    /// </summary>
    public class LSAStatusData
    {
        public LSAStatusProps props { get; set; }
    }

    public class LSAStatusProps
    {
        public bool enabled { get; set; }
        public LSASearchEngine searchEngine { get; set; }
    }

    public class LSASearchEngine
    {
        public string status { get; set; }
        public LSASearchEngineOptions options { get; set; }
    }

    public class LSASearchEngineOptions
    {
        public bool OR_FILTERS { get; set; }
    }

    /// <summary>
    /// The states of the local search app, as GetLocalLsaState reports them.
    /// </summary>
    public enum LSAState
    {
        Ready,
        Disabled,
        Idle
    }
}
