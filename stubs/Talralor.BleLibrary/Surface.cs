// Stand-in for the Talralor BLE library: the public types the app compiles against (the peripheral
// chain is in Peripherals.cs, the simulated panels it talks to in Central.cs and PanelNode.cs).
using System;
using System.Threading;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary
{
    public enum BleResult { Success, Failure, Timeout, NotConnected, NotFound }

    public class BleException : Exception
    {
        public BleException(BleResult result, string message) : base(message) { Result = result; }
        public BleResult Result { get; }
    }

    public class NotSupportedException : Exception
    {
        public NotSupportedException(string message) : base(message) { }
    }

    public enum WriteType { WithResponse }

    public sealed class Uuid : IEquatable<Uuid>
    {
        private readonly Guid value;
        public Uuid(string text) { value = Guid.Parse(text); }
        public bool Equals(Uuid other) => other != null && other.value == value;
        public override bool Equals(object obj) => Equals(obj as Uuid);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }

    public interface ICharacteristic
    {
        byte[] ReadData(int timeout, CancellationToken cancellationToken);
        void WriteData(byte[] data, WriteType type, int timeout);
    }

    public interface IService
    {
        ICharacteristic GetCharacteristic(string uuid);
    }

    public class ParameterSet
    {
        public ParameterSet(int interval, int slaveLatency, int supervisionTimeout)
        {
            Interval = interval; SlaveLatency = slaveLatency; SupervisionTimeout = supervisionTimeout;
        }
        public int Interval { get; }
        public int SlaveLatency { get; }
        public int SupervisionTimeout { get; }
    }

    public class DataLengthSet
    {
        public DataLengthSet(int tx, int rx) { Tx = tx; Rx = rx; }
        public int Tx { get; }
        public int Rx { get; }
    }

    public class UpdateSetup { }
}

namespace Talralor.BleLibrary.Remote
{
    public interface IPeripheral
    {
        string Name { get; }
        Uuid Uuid { get; }
        int AttMtu { get; }
        int DataLength { get; }
        bool IsConnected { get; }
        ParameterSet Parameter { get; }
        ICharacteristic FindCharacteristic(Uuid uuid);
        IService FindService(string uuid);
    }
}

namespace Talralor.BleLibrary.Local
{
    public enum BluetoothState { Unknown, Off, On }

    public class BluetoothStateChangedEventArgs : EventArgs
    {
        public BluetoothStateChangedEventArgs(BluetoothState newStatus) { NewStatus = newStatus; }
        public BluetoothState NewStatus { get; }
    }

    public class PeripheralDiscoveredEventArgs : EventArgs
    {
        public PeripheralDiscoveredEventArgs(string name, int rssi, Uuid uuid) { Name = name; Rssi = rssi; Uuid = uuid; }
        public string Name { get; }
        public int Rssi { get; }
        public Uuid Uuid { get; }
    }

    public interface ICentral
    {
        BluetoothState BluetoothState { get; }
        event EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged;
        event EventHandler<PeripheralDiscoveredEventArgs> PeripheralDiscovered;
        void StartScan();
        void StopScan();
        IPeripheral CreatePeripheral(PeripheralDiscoveredEventArgs e);
    }
}

namespace Talralor.BleLibrary.Extension
{
    public enum PeripheralMode { Inactive, Central, Connected }

    public enum PeripheralState { Idle, Connecting, Establishing, Connected, Disconnecting }

    public class PeripheralStateChangedEventArgs : EventArgs
    {
        public PeripheralStateChangedEventArgs(PeripheralState previousState, PeripheralState newState)
        {
            PreviousState = previousState; NewState = newState;
        }
        public PeripheralState PreviousState { get; }
        public PeripheralState NewState { get; }
    }
}
