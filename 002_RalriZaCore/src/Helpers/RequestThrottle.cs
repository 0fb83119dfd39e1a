using System.Threading;
using RestSharp;
using Xamarin.Forms;

namespace RalriZa.Core.Helpers
{
    /// <summary>
    /// Limits the requests in flight: every Create must be matched by one Complete.
    /// </summary>
    public class RequestThrottle
    {
        public static RequestThrottle Instance { get; } = new RequestThrottle();

        readonly object _lock = new object();
        int _pending;

        public int MaxPendingRequests { get; set; } = 5;

        /// <summary>
        /// Holds the caller until a request completes when too many are in flight. The UI thread
        /// is never held, since the callbacks that complete requests may need it.
        /// </summary>
        public RestRequest Create(Method method)
        {
            lock (_lock)
            {
                while (_pending >= MaxPendingRequests && Device.IsInvokeRequired)
                {
                    Monitor.Wait(_lock);
                }
                _pending++;
            }
            return new RestRequest(method);
        }

        public void Complete()
        {
            lock (_lock)
            {
                if (_pending > 0)
                {
                    _pending--;
                }
                Monitor.Pulse(_lock);
            }
        }
    }
}
