/*
 * Wraps one connected BLE peripheral and exposes its custom characteristics as blocking reads and
 * writes that return bool. The constructor sets the connection parameters. Initialize looks up the
 * eight custom characteristics by UUID and, when global_data.get_standard_caract is set, reads the
 * standard Generic Access and Device Information values into properties. The read and write
 * methods catch BleException and other exceptions, log them and report failure without rethrowing.
 * read_status_reg derives FW_over_242 from the status bytes, and update_Command writes only when
 * App.peripheral reports that flag, so a status read must come first for commands to reach the
 * device.
 */
using System;
using System.Threading;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Extension;
using Talralor.BleLibrary.Remote;
using CyriLin.debug;
using CyriLin.my_code;
using Xamarin.Forms;

namespace CyriLin.peripheral
{
    /// <summary>
    /// The base EnhancedPeripheral supplies the wrapped Peripheral and the Mode, Establish* and
    /// ConnectionRssiInterval settings that the constructor fills in.
    /// </summary>
    public class Galmetro_Peripheral : EnhancedPeripheral
    {
        // ---------------------------------------------------------------------
        private const string Command_CharacteristicUuid = "36a586ac-3004-44a5-9522-e53a15ab45b6";
        private const string Status_CharacteristicUuid = "a47cb527-8df4-4715-be0d-fe1e2f0133cc";
        private const string Exg_DB6_CharacteristicUuid = "3282cb65-37a3-41fb-a8d0-bee34abcbd2d";
        private const string Exg_DB8_CharacteristicUuid = "d4aa42e8-9f17-4af8-bf41-fe34fd94c37c";
        private const string Exg_DB10_CharacteristicUuid = "416229fb-bddd-4cc7-9006-0a14784d3ddc";
        private const string Exg_DB11_CharacteristicUuid = "5af7069e-a047-451a-9f4e-86149ce0e279";
        /// <summary>
        /// The two OTA UUIDs are uppercase here, but find_GALMETRO_caracteristic lowercases every
        /// constant before building the Uuid, so all eight are looked up in the same form.
        /// </summary>
        private const string OTA_control_CharacteristicUuid = "F7BF3564-FB6D-4E53-88A4-5E37E0326063";
        private const string OTA_data_CharacteristicUuid = "984227F3-34FC-4045-A5D0-2C581F81A153";
        
        // ---------------------------------------------------------------------
        private ICharacteristic Command_Characteristic;
        /// <summary>
        /// These stay null until Initialize runs find_GALMETRO_caracteristic. Each read or write
        /// method uses exactly one of them inside its try block.
        /// </summary>
        private ICharacteristic Status_Characteristic;
        private ICharacteristic Exg_DB6_Characteristic;
        private ICharacteristic Exg_DB8_Characteristic;
        private ICharacteristic Exg_DB10_Characteristic;
        private ICharacteristic Exg_DB11_Characteristic;
        private ICharacteristic OTA_control_Characteristic;
        private ICharacteristic OTA_data_Characteristic;

        // ---------------------------------------------------------------------
        public bool GenericAccessServiceAvailable { get; private set; } = false;
        public string DeviceName { get; private set; }
        public string Appearance { get; private set; }

        // ---------------------------------------------------------------------
        public bool DeviceInformationServiceAvailable { get; private set; } = false;
        public string ModelNumber { get; private set; }
        public string FirmwareRevision { get; private set; }
        public string SoftwareRevision { get; private set; }
        public string HardwareRevision { get; private set; }
        public string SerialNumber { get; private set; }
        public string ManufacturerName { get; private set; }
        
        // ---------------------------------------------------------------------
        // my property
        private bool ena_exec_time_print = false;
        private DateTime start;
        private DateTime end;

        /// <summary>
        /// Backing field set by read_status_reg from bit 0x10 of status byte 9. It is cleared when
        /// the status read does not return exactly 12 bytes.
        /// </summary>
        private bool FW_over_242 = false;        
        public bool FW_vers_over_242 {
            get {
                return FW_over_242;
            }
            set {
                FW_over_242 = value;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance. Each constructor call assigns it again, and
        /// every log call in this class tags its output with it.
        /// </summary>
        private static debug.my_debug.page_tag loc_page_tag;
        private static string msg_galmetro_peripheral = "Galmetro_Peripheral";
        private static string msg_initialize = "Galmetro_peripheral initialize";
        private static string msg_find_galmetro_caracteristic = "find_GALMETRO_caracteristic";
        private static string msg_find_standard_caracteristic = "find_standard_caracteristic";

        private string msg_write_CR = "write CR";
        private string msg_write_DB6 = "write DB6";
        private string msg_read_SR = "read SR";
        private string msg_OTA_control = "OTA_control";
        private string msg_OTA_send = "OTA_send";
        private string msg_read_DB8 = "read_DB8";
        private string msg_read_DB10 = "read_DB10";
        private string msg_read_DB11 = "read_DB11";

        // ---------------------------------------------------------------------
        public Galmetro_Peripheral(IPeripheral peripheral)
            : base(peripheral)
            {
            bool dbg = false;
            Galmetro_Peripheral.loc_page_tag = my_debug.page_tag.API_TALRALOR;
            my_debug.constructors_tag_start(dbg, msg_galmetro_peripheral, loc_page_tag);
            
            
            // to connect
            Mode = PeripheralMode.Central;
            EstablishParameter = new ParameterSet(12, 0, 100);            
            // The data length and the ATT MTU are requested only on Android, both taken from
            // global_data. Other platforms keep the defaults of the base class.
            if (Device.RuntimePlatform == Device.Android) {                
                EstablishDataLength = new DataLengthSet(global_data.BLE_data_length_set,
                                                    global_data.BLE_data_length_set);
                EstablishAttMtu = global_data.BLE_Att_MTU;                                                                
            }
            // non interessa troppo aggiorno ogni 1000 msec                                                                                            
            ConnectionRssiInterval = 1000;  
            my_debug.constructors_tag_end(dbg, msg_galmetro_peripheral, loc_page_tag);
            }

        /// <summary>
        /// Logs the ATT MTU and then the data length. The data length is read only while the
        /// peripheral is connected, and a BleException from reading it is logged and swallowed, so
        /// this logging cannot throw to the caller.
        /// </summary>
        private void print_connection_parameter(ref IPeripheral peripheral)
        {
            // D3 pads the number to three digits, e.g. an MTU of 23 prints as "023" and 247 prints
            // as "247".
            string msg = "Att_MTU : " + string.Format("{0:D3}", peripheral.AttMtu);
            my_debug.message_tag(true, msg, loc_page_tag);
            // see link https://forum.xamarin.com/discussion/145221/policies-confirm-handle-calls-using-callbacks-into-user-code-with-an-active-monitor
            try {
                msg = "DataLenght : ";
                if (peripheral.IsConnected) {
                    msg = msg + string.Format("{0:D3}", peripheral.DataLength);
                } else {
                    msg = msg + " dato non disponibile periferico non connesso ";   // presenta Data lenght =-1 anche quando e* OK
                }
                my_debug.message_tag(true, msg, loc_page_tag);
            }
            catch(BleException ex)
            {
                msg = "<event> DataLenght exeption : " + ex.Message;
                my_debug.message_tag(true, msg, loc_page_tag);
            }
        }

        // ---------------------------------------------------------------------
        protected override UpdateSetup Initialize(CancellationToken cancellationToken = default(CancellationToken))
        {
            my_debug.metod_tag_start(false, msg_initialize, loc_page_tag);
            bool dbg = false;
            // serve per init le caracteristiche
            find_GALMETRO_caracteristic();

            // cerca i parametri degli standard service
            if (global_data.get_standard_caract) {
                find_full_caracteristic();
            }            
            
            my_debug.metod_tag_end(dbg, msg_initialize, loc_page_tag);
            return null;
        }

        /// <summary>
        /// Each of the eight UUID constants is lowercased, wrapped in a Uuid and passed to
        /// Peripheral.FindCharacteristic. Each result overwrites its field, so calling this again
        /// re-resolves all eight.
        /// </summary>
        private void find_GALMETRO_caracteristic()
        {
            my_debug.metod_tag_start(false, msg_find_galmetro_caracteristic, loc_page_tag);
            bool dbg = false;
            // Status -------------------------------------------------------------
            Uuid Status_characteristicUuid = new Uuid(Status_CharacteristicUuid.ToLower()); 
            Status_Characteristic = Peripheral.FindCharacteristic(Status_characteristicUuid);            
        
            // command ---------------------------------------------------------
            Uuid Command_characteristicUuid = new Uuid(Command_CharacteristicUuid.ToLower()); 
            Command_Characteristic = Peripheral.FindCharacteristic(Command_characteristicUuid);

            // DB6 ---------------------------------------
            Uuid Exg_DB6_characteristicUuid = new Uuid(Exg_DB6_CharacteristicUuid.ToLower());
            Exg_DB6_Characteristic = Peripheral.FindCharacteristic(Exg_DB6_characteristicUuid);

            // DB8 -------------------------------------
            Uuid Exg_DB8_characteristicUuid = new Uuid(Exg_DB8_CharacteristicUuid.ToLower());
            Exg_DB8_Characteristic = Peripheral.FindCharacteristic(Exg_DB8_characteristicUuid);

            // DB10 ---------------------------------------
            Uuid Exg_DB10_characteristicUuid = new Uuid(Exg_DB10_CharacteristicUuid.ToLower());
            Exg_DB10_Characteristic = Peripheral.FindCharacteristic(Exg_DB10_characteristicUuid);

            // DB 11 ---------------------------------------
            Uuid Exg_DB11_characteristicUuid = new Uuid(Exg_DB11_CharacteristicUuid.ToLower());
            Exg_DB11_Characteristic = Peripheral.FindCharacteristic(Exg_DB11_characteristicUuid);

            // OTA control -------------------------------------------------------------
            Uuid OTA_control_characteristicUuid = new Uuid(OTA_control_CharacteristicUuid.ToLower()); 
            OTA_control_Characteristic = Peripheral.FindCharacteristic(OTA_control_characteristicUuid);

            // OTA data -------------------------------------------------------------
            Uuid OTA_data_characteristicUuid = new Uuid(OTA_data_CharacteristicUuid.ToLower()); 
            OTA_data_Characteristic = Peripheral.FindCharacteristic(OTA_data_characteristicUuid);

            my_debug.metod_tag_end(dbg, msg_find_galmetro_caracteristic, loc_page_tag);
        }

        // ---------------------------------------------------------------------
        private void find_full_caracteristic()
        {
            my_debug.metod_tag_start(true, msg_find_standard_caracteristic, loc_page_tag);
            // Generic Access service
            ICharacteristic dummy_characteristic;
            IService genericAccessService = Peripheral.FindService("1800".ToLower());
            GenericAccessServiceAvailable = genericAccessService != null;
            if (genericAccessService != null)
            {
                // 0x2A00 is the standard Device Name characteristic.
                dummy_characteristic = genericAccessService.GetCharacteristic("2A00");
                DeviceName = ReadDataUtf8(dummy_characteristic, "Device name       ");
            }
            else
            {
                my_debug.message_tag(true, "Generic access service not found", loc_page_tag);
            }

            // Device information service 
            IService devInfoService = Peripheral.FindService("180A".ToLower());
            DeviceInformationServiceAvailable = devInfoService != null;
            if (devInfoService != null)
            {
                // The standard characteristics are 0x2A29 manufacturer name, 0x2A24 model number,
                // 0x2A25 serial number, 0x2A27 hardware revision and 0x2A26 firmware revision. One
                // variable is reused for each lookup.
                dummy_characteristic = devInfoService.GetCharacteristic("2A29");
                ManufacturerName = ReadDataUtf8(dummy_characteristic, "Manufacturer name ");

                dummy_characteristic = devInfoService.GetCharacteristic("2A24");
                ModelNumber = ReadDataUtf8(dummy_characteristic, "Model number      ");

                dummy_characteristic = devInfoService.GetCharacteristic("2A25");
                SerialNumber = ReadDataUtf8(dummy_characteristic, "Serial number     ");

                dummy_characteristic = devInfoService.GetCharacteristic("2A27");
                HardwareRevision = ReadDataUtf8(dummy_characteristic, "Hardware revision ");

                dummy_characteristic = devInfoService.GetCharacteristic("2A26");
                FirmwareRevision = ReadDataUtf8(dummy_characteristic, "Firmware revision ");
            }
            else
            {
                my_debug.message_tag(true, "DeviceInformation service not found", loc_page_tag);
            }

            my_debug.metod_tag_end(true, msg_find_standard_caracteristic, loc_page_tag);
        }

        // ---------------------------------------------------------------------
        // scrive sulla caratteristica precedentemente trovata
        public void update_Command(byte[] wr_data, bool ena_print)
        {
            try {
                if(ena_print) {                    
                    print_CR(wr_data);
                }

                // ------------------------------------------------------------ 
                // non posso scrivere quando fw <= 2.4.2
                if(App.peripheral.FW_vers_over_242) {
                    Command_Characteristic.WriteData(wr_data, WriteType.WithResponse, 4000);
                } else {
                    my_debug.message_tag(true, "<write CR non enabled>", loc_page_tag);
                }
            }
            catch (BleException ex) {
                hand_BLE_exception(ex, msg_write_CR);
            } catch (Exception ex) {
                hand_exception(ex, msg_write_CR);
            }
        }
        
        // SCOPO stampa su file il dati della caratteristica da scrivere
        private static void print_CR(byte[] CR)
        {
            int level = my_debug.indent_get_level();
            my_debug.ident_set_level(0);

            string msg;
            // metto tra parentesi il dato per chiaezza !!
            msg = "["+my_prints.HexBuffer(CR, CR.Length)+"]";
            my_debug.debug_print_timestamp(true, msg, "[SET_CR  ] ");

            my_debug.ident_set_level(level);
        }
        
        // ---------------------------------------------------------------------
        public bool update_DB6(byte[] wr_data)
        {
            try {                
                // sovrascrive data 
                Exg_DB6_Characteristic.WriteData(wr_data, WriteType.WithResponse, 4000);                
                return true;
            } catch (BleException ex) {                
                hand_BLE_exception(ex, msg_write_DB6);
                return false;
            } catch (Exception ex) {
                hand_exception(ex, msg_write_DB6);
                return false;
            }
        }
        
        // ---------------------------------------------------------------------
        public bool read_status_reg(ref byte[] read_data)
        {
            bool ret;
            byte[] read_byte = new byte[12];
            
            try {                    
                // leggi il dato  
                read_byte = Status_Characteristic.ReadData(4000, CancellationToken.None);
                read_data = read_byte;
                
                // Only a reply of exactly 12 bytes can set the flag. For example, byte 9 = 0x13
                // gives 0x13 & 0x10 = 0x10, so the flag is true, while 0x0F gives 0, so it is
                // false. A reply of 11 or 13 bytes always clears it.
                if(read_byte.Length == 12) {
                    // controlla se fw > 2.4.2 (parte per il nodo pannello)
                    FW_over_242 = (read_byte[9] & 0x10) == 0x10;
                } else {
                    // flag disabilitato                
                    FW_over_242 = false;
                } 

                ret = true;   
            } catch (BleException ex) {
                hand_BLE_exception(ex, msg_read_SR);
                ret = false;
            } catch (Exception ex) {
                hand_exception(ex, msg_read_SR);
                ret = false;
            }

            return ret;
        }
        
        // ---------------------------------------------------------------------        
        public bool OTA_control_send(byte[] command)
        {
            try {
                OTA_control_Characteristic.WriteData(command, WriteType.WithResponse, 10000);
                return true;
            } catch (BleException ex) {
                hand_BLE_exception(ex, msg_OTA_control);
                return false;
            } catch (Exception ex) {
                hand_exception(ex, msg_OTA_control);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as OTA_control_send, but on the data characteristic: WithResponse, 10000
        /// ms, and false on any exception.
        /// </summary>
        public bool OTA_data_send(byte[] data)
        {
            try {
                OTA_data_Characteristic.WriteData(data, WriteType.WithResponse, 10000);
                return true;
            } catch (BleException ex) {
                hand_BLE_exception(ex, msg_OTA_send);
                return false;
            } catch (Exception ex) {
                hand_exception(ex, msg_OTA_send);
                return false;
            }
        }

        /// <summary>
        /// The 256-byte buffer is replaced by the array that ReadData returns, so read_block gets
        /// the length actually received. Unlike DB10 and DB11, the size is always logged, e.g. a
        /// 20-byte reply logs "size=020".
        /// </summary>
        public bool read_DB8(ref byte[] read_block)
        {
            bool ret;
            byte[] read_byte = new byte[256];

            try {
                read_byte = Exg_DB8_Characteristic.ReadData(4000, CancellationToken.None);
                my_debug.BLE_debug("<function read_DB8()> size=" + string.Format("{0:D3}", read_byte.Length));
                read_block = read_byte;
                ret = true;
            } catch (BleException ex) {
                hand_BLE_exception(ex, msg_read_DB8);
                ret = false;
            } catch (Exception ex) {
                hand_exception(ex, msg_read_DB8);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Same flow as read_DB8. The size line is logged only when global_data.dbg_GATT_DB is set,
        /// and read_block is left untouched on failure.
        /// </summary>
        public bool read_DB10(ref byte[] read_block)
        {
            bool ret;
            byte[] read_byte= new byte[128];

            try {                    
                // leggi il dato  
                read_byte = Exg_DB10_Characteristic.ReadData(4000, CancellationToken.None);
                if (global_data.dbg_GATT_DB) {
                    my_debug.BLE_debug("<function read_DB10()> size=" + string.Format("{0:D3}", read_byte.Length));
                } 
                read_block = read_byte;
                ret = true;   
            } catch (BleException ex) {
                hand_BLE_exception(ex, msg_read_DB10);
                ret = false;
            } catch (Exception ex) {
                hand_exception(ex, msg_read_DB10);
                ret = false;
            }

            return ret;
        }
        
        // ---------------------------------------------------------------------
        public bool read_DB11(ref byte[] read_block)
        {
            bool ret;
            byte[] read_byte= new byte[128];

            try {                    
                // leggi il dato  
                read_byte = Exg_DB11_Characteristic.ReadData(4000, CancellationToken.None);
                if (global_data.dbg_GATT_DB) {
                    my_debug.BLE_debug("<function read_DB11()> size=" + string.Format("{0:D3}", read_byte.Length));
                }
                read_block = read_byte;  
                ret = true;   
            } catch (BleException ex) {
                hand_BLE_exception(ex, msg_read_DB11);
                ret = false;
            } catch (Exception ex) {
                hand_exception(ex, msg_read_DB11);
                ret = false;
            }

            return ret;
        }

        // ---------------------------------------------------------------------
        public void exec_time_print_enable() {
            ena_exec_time_print = true;
        }


        // ---------------------------------------------------------------------
        private void hand_BLE_exception(BleException ex, string title)
        {
            my_debug.BLE_debug("<BLE_exception>");
            my_debug.BLE_debug("  GATT_action : " + title );
            my_debug.BLE_debug("  exc_code : " + string.Format("{0:D3}", (int)ex.Result));
            my_debug.BLE_debug("  exc_msg  : " + ex.Message);
            my_debug.BLE_debug("</BLE_exception>");
        }

        private void hand_exception(Exception ex, string title)
        {
            my_debug.BLE_debug(title + " Exception su -> " + ex.Message);
        }

        /// <summary>
        /// Returns the decoded UTF-8 text, or "-" when the characteristic is null or the read
        /// throws, and always logs one line. For example, a failed read with the label "Model
        /// number      " logs "read Model number      failed". The padded label supplies the
        /// spacing before "failed".
        /// </summary>
        private string ReadDataUtf8(ICharacteristic characteristic, string logValueName)
        {
            string s = "-";
            string ret;
            if (characteristic != null)
            {
                try
                {
                    var bytArray = characteristic.ReadData(4000, CancellationToken.None);
                    s = System.Text.Encoding.UTF8.GetString(bytArray, 0, bytArray.Length);
                    ret = string.Format("{0}: {1}", logValueName, s);
                }
                catch (Exception)
                {
                    ret = string.Format("{0}", "read " + logValueName + "failed");
                }
            }
            else
            {
                ret = string.Format("{0}: (null)", logValueName);
            }

            my_debug.message_tag(true, ret, loc_page_tag);
            return s;
        }

        // ---------------------------------------------------------------------
    }
}
