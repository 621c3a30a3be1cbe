using System;
using System.IO;
using CyriLin.common_code;
using CyriLin.my_code;
using PhoneStandIn;
using Servers;
using Talralor.BleLibrary.Simulation;

namespace CyriLin.Droid
{
    /// <summary>
    /// Starts the app on this machine: three simulated panels in range, the firmware and log
    /// servers on 127.0.0.1, then the app, whose pages and alerts are printed as they show. Runs
    /// until stopped (Ctrl+C).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using var servers = StartServers(Path.Combine(Path.GetTempPath(), "cyrilin-uploads"));
            Console.WriteLine($"[servers] {servers.BaseUrl} (uploads in {servers.UploadFolder})");
            MainActivity.Start(ThreePanels());
            while (true)
                Phone.RunUntil(() => false, TimeSpan.FromHours(1));
        }

        /// <summary>A full-colour, a dual-colour and a mono-colour panel, in range.</summary>
        public static Central ThreePanels()
        {
            var central = new Central();
            central.AddNode((byte)panel_model.SUPERPANEL_30_FULLCOLOR_SOFT).UserName = "Full colour";
            central.AddNode((byte)panel_model.DAYLED_650_DUALCOLOR).UserName = "Dual colour";
            central.AddNode((byte)panel_model.DAYLED_650_MONOCOLOR).UserName = "Mono colour";
            return central;
        }

        /// <summary>Starts the servers and points the app's server settings at them.</summary>
        public static FirmwareAndLogServer StartServers(string uploadFolder)
        {
            var servers = new FirmwareAndLogServer(FirmwareAndLogServer.DefaultFirmwareFolder, uploadFolder);
            global_data.OTA_list_url = servers.BaseUrl + "firmware-list";
            global_data.OTA_file_url = servers.BaseUrl + "fwlt/";
            global_data.log_upload_url = servers.BaseUrl + "log";
            return servers;
        }
    }
}
