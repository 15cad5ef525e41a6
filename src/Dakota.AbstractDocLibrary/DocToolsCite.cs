namespace Dakota.AbstractDocLibrary
{
    /// <summary>
    /// One citation found in a document, with its Shepard's signal where it was asked for.
    /// </summary>
    public class DocToolsCite
    {
        public string Cite { get; set; }
        public string Signal { get; set; }
    }
}
