namespace Dakota.Common
{
    /// <summary>
    /// One quotation found in a document.
    /// </summary>
    public class Quotation
    {
        public string Text { get; set; }
    }
}
