using System;
using System.IO;
using CyriLin.Droid;
using Servers;
using Talralor.BleLibrary.Simulation;

namespace CyriLin.Tests
{
    /// <summary>The start of a job: panels in range, the servers up, then the app as the head starts it.</summary>
    public static class Panels
    {
        public static FirmwareAndLogServer Servers { get; private set; }

        /// <summary>Starts the app on the given panels (the head's three by default), with the servers on this machine.</summary>
        public static Central Start(Central central = null)
        {
            central = central ?? Program.ThreePanels();
            Servers = Program.StartServers(Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "uploads"));
            MainActivity.Start(central);
            return central;
        }
    }
}
