/*
 * Gives the fields virtual partners can be sorted by, and the sort direction.
 */
namespace Sydenor.UI.Dashboard.VirtualPartners
{
    public enum VirtualPartnerOrderType
    {
        Name,
        Time
    }
    
    public enum VirtualPartnerOrder
    {
        Ascending,
        Descending
    }
}
