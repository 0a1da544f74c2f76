/*
 * Order kinds. Pix only logs Order0, dispatches Order1 and Order2, throws on Order3 and ignores
 * Order4 and Order5.
 */
namespace SimServerApp.Tools
{
    public enum OrderType
    {
        Order0,
        Order1,
        Order2,
        Order3,
        Order4,
        Order5
    }
}
