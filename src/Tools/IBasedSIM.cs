/*
 * Contract for a SIM: a balance query plus an order dispatcher with three numbered handlers.
 */
namespace SimServerApp.Tools
{
    public interface IBasedSIM
    {
        Balance ReturnBalance();
        void Orderhandler(Offer offer);
        void Orderhandler1(Offer offer);
        void Orderhandler2(Offer offer);
        void Orderhandler3(Offer offer);

    }
}
