// Stand-in for the maker's WCF host of this service: a plain host that opens and closes and serves nothing.
namespace Reliable.Communications.WCF.NavigationTrees.TreeBuildingService
{
    public class TreeBuildingServiceHost
    {
        public void Open()
        {
        }

        public void Close()
        {
        }
    }
}
