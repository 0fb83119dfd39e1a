namespace RalriZa.Core.Services
{
    /// <summary>
    /// Result of a service call, filled by its callbacks; a failure with no message fails quietly.
    /// </summary>
    public class ServiceResponse
    {
        public bool success { get; set; }

        public string errorMessage { get; set; }
    }
}
