// Stand-in for Plugin.Share: sharing text hands it to the device's share hook (by default: the console).
using System;
using System.Threading.Tasks;

namespace Plugin.Share.Abstractions
{
    public interface IShare
    {
        Task Share(string text, string title = null);
    }
}

namespace Plugin.Share
{
    using Plugin.Share.Abstractions;

    public static class CrossShare
    {
        public static IShare Current { get; set; } = new ShareImplementation();

        /// <summary>The device's share sheet (text, title).</summary>
        public static Func<string, string, Task> OnShare { get; set; } = (text, title) =>
        {
            Console.WriteLine($"[share] {title}{(string.IsNullOrEmpty(title) ? "" : ": ")}{text}");
            return Task.CompletedTask;
        };
    }

    public class ShareImplementation : IShare
    {
        public Task Share(string text, string title = null)
        {
            return CrossShare.OnShare?.Invoke(text, title) ?? Task.CompletedTask;
        }
    }
}
