/*
 * Platform hook for dialing a number; it returns a bool the caller can check.
 */
namespace RalriZa.Core.Services
{
    public interface IDialer
    {
        bool Dial(string number);
    }
}
