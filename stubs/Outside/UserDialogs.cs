// Stand-in for Acr.UserDialogs: alerts, a confirm and the loading indicator, handed to the screen hooks
// (by default: written to the console; confirm answers false).
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);

        Task AlertAsync(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(string message, string title = null);

        void ShowLoading(string title = null);

        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImplementation();

        /// <summary>Shows an alert (message, title); the task completes when the user dismisses it.</summary>
        public static Func<string, string, Task> OnAlert { get; set; } = DefaultAlert;

        /// <summary>Asks a yes/no question (message, title); the task gives the answer.</summary>
        public static Func<string, string, Task<bool>> OnConfirm { get; set; } = DefaultConfirm;

        /// <summary>Shows the loading indicator with a title.</summary>
        public static Action<string> OnShowLoading { get; set; } = title => Console.WriteLine($"[loading] {title}");

        /// <summary>Hides the loading indicator.</summary>
        public static Action OnHideLoading { get; set; } = () => Console.WriteLine("[loading done]");

        private static Task DefaultAlert(string message, string title)
        {
            Console.WriteLine($"[alert] {title}{(string.IsNullOrEmpty(title) ? "" : ": ")}{message}");
            return Task.CompletedTask;
        }

        private static Task<bool> DefaultConfirm(string message, string title)
        {
            Console.WriteLine($"[confirm] {title}{(string.IsNullOrEmpty(title) ? "" : ": ")}{message} -> no");
            return Task.FromResult(false);
        }
    }

    public class UserDialogsImplementation : IUserDialogs
    {
        private sealed class Dismissal : IDisposable
        {
            public void Dispose()
            {
            }
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            // Like the real dialog, this does not wait for the user.
            UserDialogs.OnAlert?.Invoke(message, title);
            return new Dismissal();
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return UserDialogs.OnAlert?.Invoke(message, title) ?? Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string message, string title = null)
        {
            return UserDialogs.OnConfirm?.Invoke(message, title) ?? Task.FromResult(false);
        }

        public void ShowLoading(string title = null)
        {
            UserDialogs.OnShowLoading?.Invoke(title);
        }

        public void HideLoading()
        {
            UserDialogs.OnHideLoading?.Invoke();
        }
    }
}
