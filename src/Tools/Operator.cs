/*
 * Enumerates the mobile operators a SIM can belong to, four in all.
 */
using SimServerApp.Operations;

namespace SimServerApp.Tools
{
    
       
    public enum Operator
    {
        Djezzy,
        Ooredoo,
        Mobilis,
        Pix
    }

    
}
