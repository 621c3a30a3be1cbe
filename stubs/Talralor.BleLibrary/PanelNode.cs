// Stand-in for a CyriLin LED panel with its BLE radio (the device): one simulated node of a Central's
// world. Every characteristic reply is computed from the node state below: the status register, the
// DB8 descriptor (identity and firmware versions), and the DB10 blocks (device list records, connection
// map, debug queue) read one per request. What the app writes changes that state: CR commands (mesh
// switching, identify, Bluetooth/DMX mode, list requests), DB6 values (light output, name, device and
// DMX settings), and an OTA image, whose radio firmware takes effect when the link ends and the node
// reboots. While a node is connected it is the mesh coordinator and the other powered nodes of the
// world are its remote nodes, addresses 1..n.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Talralor.BleLibrary.Extension;

namespace Talralor.BleLibrary.Simulation
{
    /// <summary>One light value applied to a panel: DB6 type (1 CCT, 2 HSI, 3 RGBW, 5 preset, 6 effect)
    /// and its payload (DB6 bytes 1..n).</summary>
    public class OutputSample
    {
        internal OutputSample(long ms, byte type, byte[] data) { Ms = ms; Type = type; Data = data; }
        /// <summary>Milliseconds since the world was created.</summary>
        public long Ms { get; }
        public byte Type { get; }
        public byte[] Data { get; }
        /// <summary>16-bit field i of the payload (little-endian), e.g. 0 = luminosity.</summary>
        public ushort Field(int i) => (ushort)(Data[2 * i] | Data[2 * i + 1] << 8);
    }

    internal enum Chr { CR, SR, DB6, DB8, DB10, DB11, OtaControl, OtaData }

    public class PanelNode
    {
        internal const int ConnectStepMs = 120, TableMs = 1000, SwitchMs = 300, AckMs = 150, DataMs = 100, RebootMs = 4000;

        private readonly Central world;
        private readonly Queue<byte[]> debug = new Queue<byte[]>();
        private readonly List<byte> commands = new List<byte>();
        private readonly List<OutputSample> output = new List<OutputSample>();
        private ushort debugSeq;
        private bool powered = true;
        private long bootMs, rebootUntil;
        private Link link;
        private (byte Major, byte Minor, ushort Build)? pendingFw;
        private byte pendingHw;

        internal PanelNode(Central world, byte model, string name, uint serial, int rssi)
        {
            this.world = world;
            Model = model;
            Name = name;
            Rssi = rssi;
            RdmSerial = serial;
            Mac = new byte[] { 0xC0, 0x62, (byte)(serial >> 24), (byte)(serial >> 16), (byte)(serial >> 8), (byte)serial };
            Uuid = new Uuid("00000000-0000-0000-0000-" + string.Concat(Mac.Select(b => b.ToString("x2"))));
            Peripheral = new SimPeripheral(this);
            bootMs = world.Now;
        }

        internal SimPeripheral Peripheral { get; }
        public string Name { get; }
        public Uuid Uuid { get; }
        public byte[] Mac { get; }
        /// <summary>Advertised and link RSSI (dBm).</summary>
        public int Rssi { get; set; }
        /// <summary>False = unpowered or out of range: no adverts, no connection, not in the mesh.
        /// Setting it false drops a live link.</summary>
        public bool Powered
        {
            get => powered;
            set { powered = value; if (!value) DropLink(); }
        }

        // Panel and radio state (DB10 record, DB8 descriptor).
        public byte Model { get; set; }
        public string UserName { get; set; } = "";
        public ushort RdmCompany { get; set; } = 0x7FF0;
        public uint RdmSerial { get; set; }
        public (byte Major, byte Minor, ushort Build) RadioFw { get; set; } = (2, 5, 10);
        public (byte Major, byte Minor, ushort Build) PanelFw { get; set; } = (1, 0, 4);
        public byte RadioHw { get; set; } = 1;
        public byte PanelHw { get; set; } = 1;
        public byte BootCode { get; set; }
        /// <summary>SR[9] flags: 0x10 FW over 2.4.2 (CR writes enabled in the app), 0x20 debug queue.</summary>
        public byte SrFlags { get; set; } = 0x30;
        public byte LedMode { get; set; } = 1;
        /// <summary>1 MANUAL, 2 DMX, 3 BLE.</summary>
        public byte CmdMode { get; set; } = 1;
        // Last payloads applied, as the DB6 bytes 1..n of their type.
        public byte[] Cct { get; set; } = new byte[8];
        public byte[] Hsi { get; set; } = new byte[8];
        public byte[] Rgbw { get; set; } = new byte[16];
        public byte[] Preset { get; set; } = new byte[6];
        public byte[] Effect { get; set; } = new byte[8];
        public byte[] DevSett { get; set; } = new byte[6];
        public byte[] DmxSett { get; set; } = new byte[8];
        public bool Identify { get; set; }

        // Fault switches.
        /// <summary>The node answers a connect with a refusal (Connecting -> Idle).</summary>
        public bool RefuseConnect { get; set; }
        /// <summary>Every OTA image is rejected at the end command; the version stays.</summary>
        public bool RejectOta { get; set; }

        public bool Connected { get { lock (world.Sync) return link != null; } }
        public bool Rebooting => world.Now < rebootUntil;
        public bool Advertising { get { lock (world.Sync) return Connectable && link == null; } }
        /// <summary>Special commands (CR byte 1) received while this node was the connected one.</summary>
        public byte[] ReceivedCommands { get { lock (world.Sync) return commands.ToArray(); } }
        /// <summary>Light values applied, oldest first.</summary>
        public OutputSample[] Output { get { lock (world.Sync) return output.ToArray(); } }
        public int DebugCount { get { lock (world.Sync) return debug.Count; } }

        public void AddDebug(byte code, string text)
        {
            lock (world.Sync)
            {
                var t = Encoding.ASCII.GetBytes(text);
                int len = Math.Min(255, t.Length);
                var b = new byte[4 + len];
                b[0] = (byte)debugSeq; b[1] = (byte)(debugSeq >> 8); b[2] = code; b[3] = (byte)len;
                Array.Copy(t, 0, b, 4, len);
                debugSeq++;
                debug.Enqueue(b);
            }
        }

        /// <summary>Link loss: the connected peripheral goes Connected -> Disconnecting -> Idle.</summary>
        public void DropLink()
        {
            ManagedPeripheral owner;
            lock (world.Sync)
            {
                if (link == null)
                    return;
                owner = link.Owner;
                EndLink();
            }
            owner.LinkLost();
        }

        // ---- link, used by the peripheral chain -------------------------------------------------

        private bool Connectable => world.BluetoothState == Local.BluetoothState.On && powered && !Rebooting;

        /// <summary>true = linked, false = refused, null = not there (yet): the caller retries until its timeout.</summary>
        internal bool? Attach(ManagedPeripheral owner)
        {
            lock (world.Sync)
            {
                if (world.BluetoothState != Local.BluetoothState.On || RefuseConnect)
                    return false;
                if (!Connectable || link != null)
                    return null;
                link = new Link(owner, world.Now);
                return true;
            }
        }

        internal void Detach(ManagedPeripheral owner)
        {
            lock (world.Sync)
                if (link != null && link.Owner == owner)
                    EndLink();
        }

        internal bool IsLinkOf(ManagedPeripheral owner) { lock (world.Sync) return link != null && link.Owner == owner; }

        internal void Negotiate(int attMtu, DataLengthSet dataLength, ParameterSet parameter)
        {
            lock (world.Sync)
            {
                if (link == null)
                    return;
                if (attMtu > 0)
                    link.AttMtu = Math.Max(23, Math.Min(attMtu, 247));
                if (dataLength != null)
                    link.DataLength = Math.Max(27, Math.Min(dataLength.Tx, 251));
                link.Parameter = parameter ?? link.Parameter;
            }
        }

        internal int AttMtu { get { lock (world.Sync) return link?.AttMtu ?? 23; } }
        internal int DataLength { get { lock (world.Sync) return Live().DataLength; } }
        internal ParameterSet Parameter { get { lock (world.Sync) return Live().Parameter; } }
        internal int ConnectionRssi { get { lock (world.Sync) return link != null ? Rssi : 0; } }

        private Link Live() => link ?? throw new BleException(BleResult.NotConnected, "not connected");

        // A valid OTA image takes effect here: the node reboots with the new radio firmware.
        private void EndLink()
        {
            link = null;
            if (pendingFw == null)
                return;
            var v = RadioFw = pendingFw.Value;
            RadioHw = pendingHw;
            pendingFw = null;
            bool over242 = v.Major > 2 || v.Major == 2 && (v.Minor > 4 || v.Minor == 4 && v.Build >= 2);
            SrFlags = (byte)(over242 ? SrFlags | 0x10 : SrFlags & ~0x10);
            Identify = false;
            rebootUntil = bootMs = world.Now + RebootMs;
        }

        // ---- characteristics ---------------------------------------------------------------------

        internal byte[] Read(Chr c)
        {
            lock (world.Sync)
            {
                var l = Check();
                switch (c)
                {
                    case Chr.SR: return StatusRegister(l);
                    case Chr.DB8: return Descriptor();
                    case Chr.DB10: return NextBlock(l);
                    case Chr.DB11: return new byte[0];
                    default: throw new BleException(BleResult.Failure, c + " is not readable");
                }
            }
        }

        internal void Write(Chr c, byte[] d)
        {
            lock (world.Sync)
            {
                var l = Check();
                switch (c)
                {
                    case Chr.CR: Command(l, Part(d, 0, 8)); break;
                    case Chr.DB6: Apply(l, Part(d, 0, 18)); break;
                    case Chr.OtaControl: OtaControl(l, d); break;
                    case Chr.OtaData: OtaData(l, d); break;
                    default: throw new BleException(BleResult.Failure, c + " is not writable");
                }
            }
        }

        private Link Check()
        {
            var l = Live();
            if (l.Pending != null && world.Now >= l.PendingAt)
                Settle(l);
            return l;
        }

        private static void Settle(Link l)
        {
            var a = l.Pending;
            l.Pending = null;
            a();
        }

        // Remote nodes reachable over the mesh; address = index + 1.
        private List<PanelNode> Remotes() => world.NodeList.Where(n => n != this && n.powered && !n.Rebooting).ToList();

        // Nodes addressed by the latched CR address: 252 this node, 1..n a remote node, 255 all.
        private List<PanelNode> Targets(Link l)
        {
            var remotes = Remotes();
            byte a = l.Cr[7];
            if (a == 255)
                return remotes.Prepend(this).ToList();
            if (a == 252)
                return new List<PanelNode> { this };
            return a >= 1 && a <= remotes.Count ? new List<PanelNode> { remotes[a - 1] } : new List<PanelNode>();
        }

        private int Switched(Link l, int remotes) =>
            l.SwitchStart < 0 ? 0 : (int)Math.Min(remotes, (world.Now - l.SwitchStart) / SwitchMs);

        private byte[] StatusRegister(Link l)
        {
            int n = Remotes().Count;
            bool table = n == 0 || world.Now - l.Start >= TableMs;
            return new byte[] { l.FuncMode, l.Cr[0], l.LastCmd, l.DataId, (byte)l.Blocks.Count, (byte)(1 + n),
                (byte)Switched(l, n), l.Status, (byte)(table ? 1 : 0), (byte)(0x01 | SrFlags), (byte)Math.Min(255, debug.Count), 0 };
        }

        // CR: bytes 0, 2, 5, 6, 7 are latched; a non-zero byte 1 is one command. SR[7] = 1 inside the
        // write, then 2 (or 3) once the command has run over the mesh.
        private void Command(Link l, byte[] cr)
        {
            l.Cr = cr;
            byte cmd = cr[1];
            if (cmd == 0)
                return;
            if (l.Pending != null)
                Settle(l);
            commands.Add(cmd);
            l.LastCmd = cmd;
            l.Status = 1;
            byte result = 2;
            int delay = AckMs;
            Action then = null;
            switch (cmd)
            {
                case 2:     // NORMAL_OPERATION
                    l.FuncMode = 2;
                    l.SwitchStart = -1;
                    break;
                case 4:     // SWITCH_TX: RX while the remote nodes switch one by one, then TX
                    l.FuncMode = 4;
                    l.SwitchStart = world.Now;
                    delay = SwitchMs * Math.Max(1, Remotes().Count);
                    then = () => l.FuncMode = 3;
                    break;
                case 9: case 10: case 12: case 13:  // IDENTIFY_START/END, SET_BLE/SET_DMX
                    var targets = Targets(l);
                    foreach (var n in targets)
                        if (cmd <= 10)
                            n.Identify = cmd == 9;
                        else
                            n.CmdMode = (byte)(cmd == 12 ? 3 : 2);
                    if (targets.Count == 0)
                        result = 3;
                    break;
                case 6: case 14: case 15:           // READ_LIST, GET_CONN_MAP, GET_DEBUG
                    byte id = (byte)(cmd == 6 ? 1 : cmd == 14 ? 2 : 3);
                    delay = DataMs;
                    then = () => { l.DataId = id; l.Blocks = Blocks(l, id); l.Cursor = 0; };
                    break;
            }
            l.PendingAt = world.Now + delay;
            l.Pending = () => { then?.Invoke(); l.Status = result; };
        }

        private List<byte[]> Blocks(Link l, byte id)
        {
            var remotes = Remotes();
            if (id == 1)
            {
                int sw = Switched(l, remotes.Count);
                return remotes.Select((n, i) => Record(n, (byte)(i + 1), (byte)(i < sw ? 4 : 2)))
                    .Prepend(Record(this, 252, l.FuncMode)).ToList();
            }
            if (id == 2)
                return remotes.Count == 0 ? new List<byte[]>()
                    : new List<byte[]> { remotes.SelectMany((n, i) => new byte[] { (byte)(i + 1), 252, (byte)n.Rssi, 1 }).ToArray() };
            return debug.ToList();
        }

        // Each DB10 read returns the block at the cursor and advances it; a debug block leaves the queue.
        private byte[] NextBlock(Link l)
        {
            if (l.Cursor >= l.Blocks.Count)
                return new byte[0];
            if (l.DataId == 3 && debug.Count > 0)
                debug.Dequeue();
            return l.Blocks[l.Cursor++];
        }

        private byte[] Record(PanelNode n, byte address, byte state)
        {
            var r = new byte[166];
            r[0] = 1; r[1] = 1;
            Array.Copy(n.Mac, 0, r, 2, 6);
            r[8] = state; r[9] = n.Model; r[10] = n.LedMode; r[11] = n.CmdMode; r[13] = n.BootCode;
            r[18] = r[19] = (byte)n.Rssi;
            r[20] = address;
            BitConverter.GetBytes((uint)Math.Max(0, (world.Now - n.bootMs) / 1000)).CopyTo(r, 21);
            Put(r, 29, Encoding.ASCII.GetBytes(n.UserName), 16);
            Put(r, 45, Encoding.ASCII.GetBytes(n.Name), 16);
            n.Identity(r, 61, 67, 72);
            Put(r, 77, n.Cct, 8); Put(r, 85, n.Hsi, 8); Put(r, 93, n.Rgbw, 16); Put(r, 109, n.Preset, 6);
            Put(r, 115, n.Effect, 8); Put(r, 123, n.DevSett, 6); Put(r, 129, n.DmxSett, 8);
            r[164] = 1; r[165] = 1;
            return r;
        }

        private byte[] Descriptor()
        {
            var d = new byte[48];
            d[0] = 0x55; d[1] = 0xAA; d[2] = Model;
            Identity(d, 8, 3, 14);
            Put(d, 19, Encoding.ASCII.GetBytes(UserName), 27);
            d[46] = 0xAA; d[47] = 0x55;
            return d;
        }

        // RDM UID (company u16 LE, serial u32 LE), radio and panel firmware each followed by its HW byte.
        private void Identity(byte[] d, int rdm, int radio, int panel)
        {
            BitConverter.GetBytes(RdmCompany).CopyTo(d, rdm);
            BitConverter.GetBytes(RdmSerial).CopyTo(d, rdm + 2);
            Version(d, radio, RadioFw); d[radio + 4] = RadioHw;
            Version(d, panel, PanelFw); d[panel + 4] = PanelHw;
        }

        private static void Version(byte[] d, int at, (byte Major, byte Minor, ushort Build) v)
        {
            d[at] = v.Major; d[at + 1] = v.Minor; d[at + 2] = (byte)v.Build; d[at + 3] = (byte)(v.Build >> 8);
        }

        // DB6 acts by its type byte on the addressed node(s).
        private void Apply(Link l, byte[] d)
        {
            byte type = d[0];
            int len = type switch { 1 => 8, 2 => 8, 3 => 16, 5 => 6, 6 => 8, 16 => 6, 17 => 8, 18 => 17, _ => 0 };
            if (len == 0)
                return;
            var data = Part(d, 1, len);
            if (type == 17)
                data[7] = 0;
            foreach (var n in Targets(l))
            {
                switch (type)
                {
                    case 1: n.Cct = data; break;
                    case 2: n.Hsi = data; break;
                    case 3: n.Rgbw = data; break;
                    case 5: n.Preset = data; break;
                    case 6: n.Effect = data; break;
                    case 16: n.DevSett = data; break;
                    case 17: n.DmxSett = data; break;
                    case 18: n.UserName = Encoding.ASCII.GetString(data).Split('\0')[0]; break;
                }
                if (type <= 6)
                {
                    n.LedMode = type;
                    n.output.Add(new OutputSample(world.Now, type, data));
                }
            }
        }

        // OTA control: [0x04] (or legacy [0x00]) arms, [0x03] ends and validates the image.
        private void OtaControl(Link l, byte[] d)
        {
            byte c = d.Length > 0 ? d[0] : (byte)0xFF;
            if (c == 0x04 || c == 0x00)
            {
                l.Ota = new Ota();
                return;
            }
            if (c != 0x03)
                throw new BleException(BleResult.Failure, "unknown OTA control " + c);
            var o = l.Ota;
            l.Ota = null;
            if (o == null || o.Count < 0 || o.Received != o.Count || o.Count != (o.Size + o.Pkt - 1) / o.Pkt
                || o.Size < 11 || o.Image.Length < o.Size || RejectOta)
                return;
            var img = o.Image.GetBuffer();
            if (Encoding.ASCII.GetString(img, 0, 6) != "CYRIFW")
                return;
            pendingFw = (img[6], img[7], (ushort)(img[8] | img[9] << 8));
            pendingHw = img[10];
        }

        // OTA data: the 10-byte descriptor 55|pkt|count u16 BE|size u32 BE|00|AA, then count packets of pkt bytes.
        private void OtaData(Link l, byte[] d)
        {
            var o = l.Ota ?? throw new BleException(BleResult.Failure, "OTA not armed");
            if (o.Count < 0)
            {
                if (d.Length != 10 || d[0] != 0x55 || d[9] != 0xAA || d[1] == 0)
                    throw new BleException(BleResult.Failure, "bad OTA descriptor");
                o.Pkt = d[1];
                o.Count = d[2] << 8 | d[3];
                o.Size = d[4] << 24 | d[5] << 16 | d[6] << 8 | d[7];
                return;
            }
            if (d.Length != o.Pkt || o.Received >= o.Count)
                throw new BleException(BleResult.Failure, "unexpected OTA packet");
            o.Image.Write(d, 0, d.Length);
            o.Received++;
        }

        private static byte[] Part(byte[] d, int at, int len)
        {
            var r = new byte[len];
            if (d != null && d.Length > at)
                Array.Copy(d, at, r, 0, Math.Min(len, d.Length - at));
            return r;
        }

        private static void Put(byte[] d, int at, byte[] src, int len) => Array.Copy(src, 0, d, at, Math.Min(len, src.Length));

        private class Link
        {
            public Link(ManagedPeripheral owner, long start) { Owner = owner; Start = start; }
            public readonly ManagedPeripheral Owner;
            public readonly long Start;
            public int AttMtu = 23, DataLength = 27;
            public ParameterSet Parameter = new ParameterSet(24, 0, 400);
            public byte[] Cr = new byte[8];
            public byte LastCmd, FuncMode = 1, Status, DataId;
            public long SwitchStart = -1;
            public List<byte[]> Blocks = new List<byte[]>();
            public int Cursor;
            public Action Pending;
            public long PendingAt;
            public Ota Ota;
        }

        private class Ota
        {
            public int Pkt, Count = -1, Size, Received;
            public readonly MemoryStream Image = new MemoryStream();
        }
    }
}
