/*
 * Handles the login reply by storing its SessionInfo in UniversalScript.sessionInfo. Outgoing
 * reports and SIM lists copy their session from there. The RandomString is only logged.
 */
using SimServerApp.Tools;
using System;
using System.Security.Cryptography;

namespace SimServerApp.Operations
{
    [System.Serializable]
    public class LoginResponse: GlobalNetWorkClass
    {
        public SessionInfo SessionInfo;
        public override void Execute()
        {
            Console.WriteLine("login id in success: " + SessionInfo.RandomString);
            UniversalScript.sessionInfo = SessionInfo;
            Console.WriteLine("login id in success");

        }

    }
}
