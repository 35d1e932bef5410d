
/*
 * Defines two search modes, Instant and Delayed, as an enum.
 */
namespace OblaTo.Controls.Sub.Vendors
{
    public enum SearchMode
    {
        Instant,
        Delayed,
    }
}
