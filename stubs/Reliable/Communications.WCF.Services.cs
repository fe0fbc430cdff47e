// Stand-in for the maker's WCF host of this service: a plain host that opens and closes and serves nothing.
namespace Reliable.Communications.WCF.Services
{
    public class NavigationGroupsLiveDataServiceHost
    {
        public void Open()
        {
        }

        public void Close()
        {
        }
    }
}
