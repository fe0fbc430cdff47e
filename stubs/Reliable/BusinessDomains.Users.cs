// Stand-in for the maker's Reliable.BusinessDomains.Users library: the user information factory's interface.

namespace Reliable.BusinessDomains.Users
{
    public interface IUserInfoFactory
    {
    }
}
