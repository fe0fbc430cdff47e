

namespace Reliable.BusinessDomains.Users
{
    public interface IUserInfoFactory
    {
    }
}
