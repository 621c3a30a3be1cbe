/*
 * Calls the app's link code directly rather than through its pages: a simulated central is put
 * into App.central, then discovery, connection and command sending are started, and each state
 * machine is polled until its exit code leaves RUN. Connect needs the peripheral that Discover
 * returns, so Discover always comes first. Each case runs in its own process, so the static App
 * fields and node_connection state from one case do not reach another.
 */
using System;
using System.Diagnostics;
using System.Threading;
using CyriLin.BLE_device;
using CyriLin.common_code;
using CyriLin.debug;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Simulation;
using Xunit;

namespace CyriLin.Tests
{
    /// <summary>
    /// The app's own link classes (discovery, connection, characteristic access, node table, device
    /// list) on simulated panels, as the background loop calls them; each case in a process of its own.
    /// </summary>
    public class LinkTests
    {
        /// <summary>
        /// One page tag passed to every start call in these cases.
        /// </summary>
        private const my_debug.page_tag Tag = my_debug.page_tag.AUTOCONNECT;

        /// <summary>Polls a state machine of the app, as the background loop does, until it leaves RUN.</summary>
        private static T Poll<T>(Func<T> hand, Func<T, bool> running)
        {
            // The 30 s limit keeps a stuck machine from hanging the case; the last result is then
            // still RUN, and the caller's assert on the exit code fails.
            var clock = Stopwatch.StartNew();
            T result;
            while (running(result = hand()) && clock.Elapsed < TimeSpan.FromSeconds(30))
                Thread.Sleep(5);
            return result;
        }

        private static IPeripheral Discover(Central central, string name)
        {
            // Phone.Init runs before the app's statics are set, on every discovery.
            PhoneStandIn.Phone.Init();
            App.central = central;
            App.discovery = new node_discovery();
            App.discovery.start(Tag);
            Poll(App.discovery.wait_hand, r => r.exit_code == disco_hand_exc.RUN);
            // Walks the found devices by index and returns the first whose name matches, or null
            // when none does.
            int count = App.discovery.get_device_count();
            for (int i = 0; i < count; i++)
            {
                IPeripheral peripheral = App.discovery.node_discovery_select_curr_perif(i, false);
                if (peripheral.Name == name)
                    return peripheral;
            }
            return null;
        }

        private static connect_exc Connect(IPeripheral peripheral)
        {
            Assert.True(node_connection.connect_start(peripheral, Tag));
            // Returns the exit code the machine ended on: DONE, an error, or RUN after the 30 s
            // limit.
            return Poll(node_connection.connect_hand, r => r.exit_code == connect_exc.RUN).exit_code;
        }

        [Fact]
        public void Discovery_keeps_only_named_panels_above_the_rssi_level() => AppProcess.Run(DiscoveryFilter);

        private static void DiscoveryFilter()
        {
            var central = new Central();
            var good = central.AddNode((byte)panel_model.DAYLED_650_MONOCOLOR);
            // Of the four nodes only the first must pass discovery; one has an RSSI 5 below
            // global_data.rssi_level, and two are given explicit names.
            central.AddNode((byte)panel_model.DAYLED_650_MONOCOLOR, rssi: my_code.global_data.rssi_level - 5);
            central.AddNode((byte)panel_model.DAYLED_650_MONOCOLOR, "LU1A0722000A1B2C");
            central.AddNode((byte)panel_model.DAYLED_650_MONOCOLOR, "LU1A0622000A1B2");

            Assert.NotNull(Discover(central, good.Name));
            Assert.Equal(1, App.discovery.get_device_count());
        }

        [Fact]
        public void Connect_and_teardown_end_done_and_a_refused_link_is_an_error() => AppProcess.Run(ConnectTeardown);

        private static void ConnectTeardown()
        {
            var central = new Central();
            var panel = central.AddNode((byte)panel_model.DAYLED_650_MONOCOLOR);
            var refusing = central.AddNode((byte)panel_model.DAYLED_650_MONOCOLOR);
            refusing.RefuseConnect = true;

            Assert.Equal(connect_exc.DONE, Connect(Discover(central, panel.Name)));
            Assert.True(panel.Connected);
            // Teardown is a start call with its own wait machine, polled the same way as connect.
            Assert.True(node_connection.unconnect_start(Tag));
            Assert.Equal(connect_exc.DONE, Poll(node_connection.unconnect_wait, r => r.exit_code == connect_exc.RUN).exit_code);
            Assert.False(panel.Connected);

            // A fresh discovery comes before this connect; the node with RefuseConnect must end in
            // BLE_ERROR, not RUN.
            Assert.Equal(connect_exc.BLE_ERROR, Connect(Discover(central, refusing.Name)));
        }

        [Fact]
        public void Commands_go_out_only_after_the_status_register_shows_new_firmware() => AppProcess.Run(CommandGate);

        private static void CommandGate()
        {
            var central = new Central();
            var panel = central.AddNode((byte)panel_model.DAYLED_650_MONOCOLOR);
            Assert.Equal(connect_exc.DONE, Connect(Discover(central, panel.Name)));

            // Before the status register is read, the command is held back and the panel receives
            // nothing.
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.APP_SLEEP, true);
            Assert.Empty(panel.ReceivedCommands);

            Assert.True(caracteristic_read_write.read_status_register(false));
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.APP_SLEEP, true);
            Assert.Equal(new[] { (byte)APP_SPEC_CMD.APP_SLEEP }, panel.ReceivedCommands);

            // After SrFlags is set to 0x20 and the register is read again, RESUME is held back, so
            // the panel still has only the SLEEP command.
            panel.SrFlags = 0x20;
            caracteristic_read_write.read_status_register(false);
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.APP_RESUME, true);
            Assert.Single(panel.ReceivedCommands);
        }
    }
}
