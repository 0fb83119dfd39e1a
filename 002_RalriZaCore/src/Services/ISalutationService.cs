using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
namespace RalriZa.Core.Services
{
    /// <summary>
    /// Contract for salutation options, held in an ObservableCollection of strings that callers can
    /// replace.
    /// </summary>
    public interface ISalutationService
    {
        ObservableCollection<string> Salutations { get; set; }

        /// <summary>
        /// Returns a plain Task rather than the RestSharp response, unlike most other web calls, so
        /// results come only through the callbacks.
        /// </summary>
        Task GetSalutationsWithWebService(Action<ObservableCollection<string>> success, Action<string, string> failure, bool retried = false);

        Task GetSalutations(Action<string> failure);
    }
}
