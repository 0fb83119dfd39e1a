namespace RalriZa.Core.Helpers
{
    /// <summary>
    /// An alert found while a page loads, shown once the page has loaded.
    /// </summary>
    public class PendingAlert
    {
        public bool Pending { get; set; }

        public string Message { get; set; }
    }
}
