// Stand-in for the Talralor BLE library's central (ICentral) and the remote peripheral / characteristic
// objects, over a simulated world: the Bluetooth switch and the panel nodes (PanelNode.cs) that it scans
// and connects to. Tests and the head build the world with AddNode and inspect the nodes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Simulation
{
    public class Central : ICentral
    {
        internal readonly object Sync = new object();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly List<PanelNode> nodes = new List<PanelNode>();
        private Timer scan;

        public BluetoothState BluetoothState { get; private set; } = BluetoothState.On;
        public event EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged;
        public event EventHandler<PeripheralDiscoveredEventArgs> PeripheralDiscovered;

        internal long Now => clock.ElapsedMilliseconds;
        internal List<PanelNode> NodeList => nodes;
        public PanelNode[] Nodes { get { lock (Sync) return nodes.ToArray(); } }

        /// <summary>
        /// Adds a powered node (radio FW 2.5.10, SR flags 0x30, one debug entry). model is the app's
        /// panel_model value; a null name gives "LU" + 2 hex + "0622" + 8 hex, the form the app accepts.
        /// </summary>
        public PanelNode AddNode(byte model, string name = null, int rssi = -55)
        {
            PanelNode node;
            lock (Sync)
            {
                uint serial = 0x000A1B2Cu + (uint)nodes.Count;
                node = new PanelNode(this, model, name ?? $"LU{0x1A + nodes.Count:X2}0622{serial:X8}", serial, rssi);
                node.UserName = "PANEL " + (nodes.Count + 1);
                nodes.Add(node);
            }
            node.AddDebug(1, "boot ok");
            return node;
        }

        /// <summary>Switching Bluetooth off drops every link and stops the adverts.</summary>
        public void SetBluetoothState(BluetoothState state)
        {
            lock (Sync)
                BluetoothState = state;
            if (state != BluetoothState.On)
                foreach (var n in Nodes)
                    n.DropLink();
            BluetoothStateChanged?.Invoke(this, new BluetoothStateChangedEventArgs(state));
        }

        /// <summary>Reports every advertising node shortly after the start, then every 500 ms until StopScan.</summary>
        public void StartScan()
        {
            lock (Sync)
            {
                scan?.Dispose();
                scan = new Timer(_ => Advertise(), null, 100, 500);
            }
        }

        public void StopScan()
        {
            lock (Sync)
            {
                scan?.Dispose();
                scan = null;
            }
        }

        private void Advertise()
        {
            PanelNode[] seen;
            lock (Sync)
            {
                if (scan == null)
                    return;
                seen = nodes.Where(n => n.Advertising).ToArray();
            }
            foreach (var n in seen)
                PeripheralDiscovered?.Invoke(this, new PeripheralDiscoveredEventArgs(n.Name, n.Rssi, n.Uuid));
        }

        /// <summary>The same node always gives the same IPeripheral.</summary>
        public IPeripheral CreatePeripheral(PeripheralDiscoveredEventArgs e)
        {
            lock (Sync)
                return nodes.FirstOrDefault(n => n.Uuid.Equals(e.Uuid))?.Peripheral;
        }
    }

    internal sealed class SimPeripheral : IPeripheral
    {
        private static readonly Dictionary<Chr, string> Ids = new Dictionary<Chr, string>
        {
            [Chr.CR] = "36a586ac-3004-44a5-9522-e53a15ab45b6",
            [Chr.SR] = "a47cb527-8df4-4715-be0d-fe1e2f0133cc",
            [Chr.DB6] = "3282cb65-37a3-41fb-a8d0-bee34abcbd2d",
            [Chr.DB8] = "d4aa42e8-9f17-4af8-bf41-fe34fd94c37c",
            [Chr.DB10] = "416229fb-bddd-4cc7-9006-0a14784d3ddc",
            [Chr.DB11] = "5af7069e-a047-451a-9f4e-86149ce0e279",
            [Chr.OtaControl] = "f7bf3564-fb6d-4e53-88a4-5e37e0326063",
            [Chr.OtaData] = "984227f3-34fc-4045-a5d0-2c581f81a153",
        };
        private readonly Dictionary<Uuid, ICharacteristic> characteristics;

        internal SimPeripheral(PanelNode node)
        {
            Node = node;
            characteristics = Ids.ToDictionary(kv => new Uuid(kv.Value), kv => (ICharacteristic)new SimCharacteristic(node, kv.Key));
        }

        internal PanelNode Node { get; }
        public string Name => Node.Name;
        public Uuid Uuid => Node.Uuid;
        public int AttMtu => Node.AttMtu;
        public int DataLength => Node.DataLength;
        public bool IsConnected => Node.Connected;
        public ParameterSet Parameter => Node.Parameter;

        public ICharacteristic FindCharacteristic(Uuid uuid) =>
            uuid != null && characteristics.TryGetValue(uuid, out var c) ? c : null;

        /// <summary>Only the panel's custom characteristics are simulated: no standard services.</summary>
        public IService FindService(string uuid) => null;
    }

    internal sealed class SimCharacteristic : ICharacteristic
    {
        private readonly PanelNode node;
        private readonly Chr kind;

        internal SimCharacteristic(PanelNode node, Chr kind) { this.node = node; this.kind = kind; }

        public byte[] ReadData(int timeout, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return node.Read(kind);
        }

        public void WriteData(byte[] data, WriteType type, int timeout) => node.Write(kind, data ?? new byte[0]);
    }
}
