// Stand-in for the maker's LANNOLOR.DHIfl library: its one use here is a dummy field in LicenseWrapperSimple.
namespace LANNOLOR.DHIfl
{
    public class LANNOLORImportBase
    {
    }
}
