/*
 * Receives an offer and passes it straight to OperationManager.AddOrder, after logging a fixed
 * line.
 */
using SimServerApp.Tools;
using System;
namespace SimServerApp.Operations

{
    [System.Serializable]
    public class FlexyToSimServer: GlobalNetWorkClass
    {
        public Offer offer;

        public override void Execute()
        {
            Console.WriteLine("OperationManager.AddOrder(offer);");
            OperationManager.AddOrder(offer);
        }
    }
}
