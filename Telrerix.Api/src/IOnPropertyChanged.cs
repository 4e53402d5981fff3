/*
 * Declares one method that implementers run with an IUser argument.
 */
namespace Telrerix.Api
{
    public interface IOnPropertyChanged
    {
        void OnPropertyChanged(IUser user);
    }
}
