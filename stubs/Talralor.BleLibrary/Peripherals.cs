// Stand-in for the Talralor BLE library: the peripheral chain BasicPeripheral <- ManagedPeripheral <-
// EnhancedPeripheral. It connects to and tears down the link of a simulated panel node and raises
// StateChanged for every transition: Idle -> Connecting -> Establishing -> Connected on success,
// Connecting|Establishing -> Idle on failure, Connected -> Disconnecting -> Idle on teardown or link loss.
using System;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Simulation;

namespace Talralor.BleLibrary.Extension
{
    public class BasicPeripheral
    {
        public BasicPeripheral(IPeripheral peripheral) { Peripheral = peripheral; }
        public IPeripheral Peripheral { get; }
        public string Name => Peripheral.Name;
        /// <summary>RSSI of the link, 0 while not connected.</summary>
        public int ConnectionRssi => (Peripheral as SimPeripheral)?.Node.ConnectionRssi ?? 0;
        public int ConnectionRssiInterval { get; set; }
    }

    public class ManagedPeripheral : BasicPeripheral
    {
        private readonly object gate = new object();

        public ManagedPeripheral(IPeripheral peripheral) : base(peripheral) { }
        public PeripheralMode Mode { get; set; }
        public PeripheralState State { get; private set; }
        public event EventHandler<PeripheralStateChangedEventArgs> StateChanged;
        public int ConnectTimeout { get; set; } = 10000;
        public int DisconnectTimeout { get; set; } = 10000;

        /// <summary>Runs while Establishing, once the node's services are known.</summary>
        protected virtual void OnEstablishing(CancellationToken cancellationToken) { }

        /// <summary>
        /// Waits (up to ConnectTimeout) for the node to be connectable; a refused link or the timeout
        /// ends in Idle and a faulted task. Never throws synchronously.
        /// </summary>
        public Task EstablishAsync()
        {
            var node = (Peripheral as SimPeripheral)?.Node;
            if (node == null)
                return Task.FromException(new NotSupportedException("not a simulated peripheral"));
            if (!Move(PeripheralState.Idle, PeripheralState.Connecting))
                return Task.FromException(new BleException(BleResult.Failure, "link not idle: " + State));
            return Task.Run(async () =>
            {
                var deadline = DateTime.UtcNow.AddMilliseconds(ConnectTimeout);
                await Task.Delay(PanelNode.ConnectStepMs);
                bool? attached;
                while ((attached = node.Attach(this)) == null && DateTime.UtcNow < deadline && State == PeripheralState.Connecting)
                    await Task.Delay(50);
                if (attached != true)
                {
                    Move(PeripheralState.Connecting, PeripheralState.Idle);
                    throw new BleException(attached == false ? BleResult.Failure : BleResult.Timeout, "connection failed");
                }
                if (!Move(PeripheralState.Connecting, PeripheralState.Establishing))
                {
                    node.Detach(this);
                    throw new BleException(BleResult.Failure, "connection cancelled");
                }
                try
                {
                    OnEstablishing(CancellationToken.None);
                }
                catch
                {
                    node.Detach(this);
                    Move(PeripheralState.Establishing, PeripheralState.Idle);
                    throw;
                }
                await Task.Delay(PanelNode.ConnectStepMs);
                if (!node.IsLinkOf(this) || !Move(PeripheralState.Establishing, PeripheralState.Connected))
                {
                    node.Detach(this);
                    Move(PeripheralState.Establishing, PeripheralState.Idle);
                    throw new BleException(BleResult.Failure, "link lost while establishing");
                }
            });
        }

        /// <summary>Always ends with a StateChanged to Idle, even when the link is already down.</summary>
        public Task TeardownAsync()
        {
            var node = (Peripheral as SimPeripheral)?.Node;
            return Task.Run(async () =>
            {
                if (Move(PeripheralState.Connected, PeripheralState.Disconnecting))
                    await Task.Delay(Math.Min(PanelNode.ConnectStepMs, DisconnectTimeout));
                node?.Detach(this);
                lock (gate)
                    Move(State, PeripheralState.Idle);
            });
        }

        /// <summary>Called by the node when its link drops (node powered off, Bluetooth off, DropLink).</summary>
        internal void LinkLost()
        {
            lock (gate)
            {
                Move(PeripheralState.Connected, PeripheralState.Disconnecting);
                if (State != PeripheralState.Idle)
                    Move(State, PeripheralState.Idle);
            }
        }

        private bool Move(PeripheralState from, PeripheralState to)
        {
            lock (gate)
            {
                if (State != from)
                    return false;
                State = to;
                StateChanged?.Invoke(this, new PeripheralStateChangedEventArgs(from, to));
                return true;
            }
        }
    }

    public class EnhancedPeripheral : ManagedPeripheral
    {
        public EnhancedPeripheral(IPeripheral peripheral) : base(peripheral) { }
        public ParameterSet EstablishParameter { get; set; }
        public DataLengthSet EstablishDataLength { get; set; }
        public int EstablishAttMtu { get; set; }

        protected virtual UpdateSetup Initialize(CancellationToken cancellationToken = default(CancellationToken)) => null;

        protected override void OnEstablishing(CancellationToken cancellationToken)
        {
            ((SimPeripheral)Peripheral).Node.Negotiate(EstablishAttMtu, EstablishDataLength, EstablishParameter);
            Initialize(cancellationToken);
        }
    }
}
