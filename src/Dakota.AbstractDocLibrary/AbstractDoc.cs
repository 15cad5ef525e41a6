using System.Runtime.Serialization;

namespace Dakota.AbstractDocLibrary
{
    /// <summary>
    /// A document of the add-in, as it is posted for its citations.
    /// </summary>
    [DataContract]
    public class AbstractDoc
    {
        [DataMember]
        public string Text { get; set; }
    }
}
