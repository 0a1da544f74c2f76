/*
 * Runs the Python modem stub as one child process per test SIM. Each process gets its own serial
 * port name from a static counter, and its network, IMEI and number on the command line. Load
 * clears OperationManager's static SIM lists and then loads these modems through the program's own
 * path: the active-SIMs file, LoadSimsToLocal and Displaysim. Sim then finds the loaded BasedSim
 * by number.
 */
using SimServerApp.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SimServerApp.Tests
{
    /// <summary>
    /// A stand-in modem (stubs/modem/modem.py) on a /dev/ttyUSB link of its own.
    /// </summary>
    sealed class Modem : IDisposable
    {
        /// <summary>
        /// Shared by all modems in the test run, so the first gets /dev/ttyUSB40 and the next
        /// /dev/ttyUSB41. Port names are never reused, even after Stop.
        /// </summary>
        static int nextPort = 40;
        static readonly string Script = FindScript();
        public readonly Operator SimOperator;
        public readonly string Number;
        public readonly string Port = "/dev/ttyUSB" + nextPort++;
        readonly string arguments;
        Process process;

        public Modem(Operator simOperator, string network, string number, string options = "")
        {
            SimOperator = simOperator;
            Number = number;
            // The options are appended as given, and an empty one leaves only a trailing space.
            arguments = string.Format("{0} --port {1} --operator {2} --imei {3} --number {4} {5}", Script, Port, network, Imei, number, options);
            Start();
        }

        /// <summary>
        /// For number 0550000009 the IMEI is 350550000009.
        /// </summary>
        public string Imei { get { return "35" + Number; } }

        public void Start()
        {
            // Start blocks until the script prints its first line. It can be called again after
            // Stop, with the same arguments and port.
            process = Process.Start(new ProcessStartInfo("python3", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
            // Removes the port path once the process has exited.
            File.Delete(Port);
        }

        public void Dispose()
        {
            // Skips Stop when the process has already exited, for example after a test called Stop
            // itself.
            if (!process.HasExited)
            {
                Stop();
            }
        }

        /// <summary>
        /// Sets the SIMs up the way the program does: the Activesims file that Submit writes, then
        /// LoadSimsToLocal and Displaysim, as Start does.
        /// </summary>
        public static void Load(params Modem[] modems)
        {
            // Every list is static and would still hold SIMs from earlier tests.
            OperationManager.AllSimsReference.Clear();
            OperationManager.BusySims.Clear();
            OperationManager.Djezzys.Clear();
            OperationManager.Mobiliss.Clear();
            OperationManager.Ooredoos.Clear();
            OperationManager.Pixs.Clear();
            OperationManager.DjezzyCartes.Clear();
            OperationManager.DjezzyCartesList.Clear();
            OperationManager.sms = new List<SimForServer>();
            if (UniversalScript.dashBoard == null)
            {
                UniversalScript.dashBoard = new DashBoard();
                // Its handle makes the SIM threads post their updates, as on the shown form.
                IntPtr handle = UniversalScript.dashBoard.Handle;
            }
            // Every SIM gets PIN 0000. Load with no modems writes an empty list, which leaves the
            // program with no SIMs.
            var sims = modems.Select(m => new SIMNotReady(m.SimOperator, m.Port, m.Imei, m.Number) { Pin = "0000" }).ToList();
            Serializer.SerialiseToFile(sims, AtCommand.pathForActiveSims);
            OperationManager.LoadSimsToLocal();
            OperationManager.Displaysim();
        }

        public static BasedSim Sim(Modem modem)
        {
            // Single throws when no loaded SIM, or more than one, has this number.
            return OperationManager.AllSimsReference.Single(s => s.PhoneNumber == modem.Number);
        }

        static string FindScript()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "stubs/modem/modem.py")))
            {
                // TrimEnd makes GetDirectoryName drop the last folder rather than just a trailing
                // slash, so the search climbs one level per pass.
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return Path.Combine(folder, "stubs/modem/modem.py");
        }
    }
}
