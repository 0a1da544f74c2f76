/*
 * Each test links the program to a FakeServer, sends a message or waits for one, and checks the
 * message the program sends back or the static state in UniversalScript and NetWorkScript. State
 * that Connect reads, such as sessionInfo, is set before the FakeServer is built, because Connect
 * sends ReconnectFromSIMServer only when sessionInfo is set at link time. Static state carries
 * over from one test to the next, and the tests run one at a time.
 */
using SimServerApp.Operations;
using SimServerApp.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Xunit;

namespace SimServerApp.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void LinkSendsTheCredentialsAndANullPasswordSendsNothing()
        {
            using (var server = new FakeServer())
            {
                // Next returns the first LinkSimServer, so the checks for 42 fail if this
                // null-password call sent one.
                UniversalScript.LinkThisSimServer(7, null, "ignored");
                UniversalScript.LinkThisSimServer(42, "secret", "main");
                var link = server.Next<LinkSimServer>();
                Assert.Equal(42, link.WholesalerID);
                Assert.Equal("secret", link.Password);
                Assert.Equal("main", link.SereverMame);
            }
        }

        [Fact]
        public void LoginResponseIsSavedAndReadBack()
        {
            using (var server = new FakeServer())
            {
                server.Send(new LoginResponse { SessionInfo = new SessionInfo { Id = 5, RandomString = "login-abc" } });
                // Execute runs on a thread of its own, so the test waits instead of asserting at
                // once.
                FakeServer.Eventually(() => UniversalScript.sessionInfo?.RandomString == "login-abc");
                // Reading the file proves the session was saved at pathLoginData and not only kept
                // in memory.
                var saved = (SessionInfo)Serializer.DeSerialiseFromfile(typeof(SessionInfo), UniversalScript.pathLoginData);
                Assert.Equal(5, saved.Id);
                Assert.Equal("login-abc", saved.RandomString);
                // Cleared so that later FakeServer links do not begin with a
                // ReconnectFromSIMServer.
                UniversalScript.sessionInfo = null;
                Assert.Null(UniversalScript.sessionInfo);
            }
        }

        [Fact]
        public void ReconnectSendsTheSessionAndConnectedResponseBringsTheSimList()
        {
            UniversalScript.pathLoginData = System.IO.Path.GetTempFileName();
            UniversalScript.sessionInfo = new SessionInfo { Id = 9, RandomString = "again" };
            OperationManager.sms = new List<SimForServer> { new SimForServer { PhoneNumber = "0550000009", balance = 120 } };
            using (var server = new FakeServer())
            {
                // Connect sends this as soon as it links, because sessionInfo was set above.
                Assert.Equal("again", server.Next<ReconnectFromSIMServer>().sessionInfo.RandomString);
                server.Send(new ConnectedResponse());
                // Expects the program to answer ConnectedResponse with OperationManager.sms,
                // tagged with the current session.
                var list = server.Next<SendListOfAllsimsToServer>();
                Assert.Equal("again", list.SessionInfo.RandomString);
                Assert.Equal("0550000009", Assert.Single(list.sms).PhoneNumber);
                Assert.Equal(120, list.sms[0].balance);
            }
        }

        [Fact]
        public void PongMovesTheLastContactAndADroppedLinkEndsReceiving()
        {
            using (var server = new FakeServer())
            {
                // After MinValue, any recent time proves the pong moved LastConnectedTime.
                NetWorkScript.LastConnectedTime = DateTime.MinValue;
                server.Send(new PongToClient());
                FakeServer.Eventually(() => NetWorkScript.LastConnectedTime > DateTime.Now.AddMinutes(-1));
                // Closing the server side makes ReceiveData's read fail, so its thread must end.
                server.Client.Close();
                Assert.True(server.Receiver.Join(10000));
            }
        }

        [Fact]
        public void KeepAliveClosesALinkSilentForOver30Seconds()
        {
            using (var server = new FakeServer())
            {
                // One minute is over the 30 s limit, and KeepAlive fires every 10 s, so the link
                // should close within one tick. The 15 s join leaves room for that.
                NetWorkScript.LastConnectedTime = DateTime.Now.AddMinutes(-1);
                Assert.True(server.Receiver.Join(15000));
            }
        }

        [Fact]
        public void LogOutResponseShowsTheLinkForm()
        {
            // The new form's constructor creates its handle on this thread. LogOutResponse's Show
            // is posted here, and the DoEvents call in the wait runs it.
            UniversalScript.LinkForm = new LinkForm();
            using (var server = new FakeServer())
            {
                server.Send(new LogOutResponse());
                FakeServer.Eventually(() => { Application.DoEvents(); return UniversalScript.LinkForm.Visible; });
            }
            UniversalScript.LinkForm.Dispose();
        }

        [Fact]
        public void AnOrderWithNoSimOfItsOperatorIsReportedNo()
        {
            // Load with no modems leaves no SIM of any operator.
            Modem.Load();
            using (var server = new FakeServer())
            {
                var offer = new Offer { opt = Operator.Pix, orderType = OrderType.Order2, targetNumber = "0660000001", ID = 31 };
                server.Send(new FlexyToSimServer { offer = offer });
                var report = server.Next<SendReportToServer>();
                Assert.Equal(31, report.offer.ID);
                Assert.Equal(ReportStatusTool.No, report.offer.offerStatus);
            }
        }

        [Fact]
        public void SerializerRefusesATypeOutsideItsAllowList()
        {
            // Hashtable is written without trouble, but ByteArrayToObject is expected to refuse it
            // on reading.
            byte[] bytes = Serializer.ObjectToByteArray(new Hashtable());
            Assert.Throws<SerializationException>(() => Serializer.ByteArrayToObject(bytes));
        }
    }
}
