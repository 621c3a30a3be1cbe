/*
 * Reads and writes the BLE node's data blocks through App.peripheral and keeps the last values in
 * static buffers: a 12-byte status register SR with a copy of its previous contents, and 128-byte
 * DB10 and DB11 buffers. read_status_register must run before the SR getters, which only decode
 * fixed bytes of the last read. Every DB, SR and command transfer first checks
 * node_connection.is_connected() and global_data.BLE_connection_lost. A failed check sets
 * BLE_connection_lost, and while that flag stays set these transfers are refused. The OTA calls
 * check only the connection and never touch the flag.
 */
using Talralor.BleLibrary.Extension;
using CyriLin.common_code;
using CyriLin.my_code;
using Xamarin.Forms;
using CyriLin.debug;

namespace CyriLin.BLE_device
{
    static class caracteristic_read_write
    {
        /// <summary>
        /// Set by read_status_register when a non-printing read finds a byte that differs from the
        /// previous read. It is reset to false at the start of every connected read, so it
        /// describes only the latest one.
        /// </summary>
        static bool SR_changed = false;




        //###############################################################
        // stampa status register corrente operazioni
        //###############################################################
        public static void print_SR()
        {
            // Prints SR as hex wrapped in data_prefix and data_suffix. Nothing is read here, so
            // the line shows whatever the last read_status_register stored.
            string msg;
            int save_level;

            // ========================================
            // azzera livello di indentazione 
            // per allineamento messaggi al minimo
            // ========================================
            save_level = my_debug.indent_get_level();
            my_debug.ident_set_level(0);


            msg = data_prefix + my_prints.HexBuffer(SR, SR.Length) + data_suffix;
            my_debug.debug_print_timestamp(true, msg,  "[READ_SR ] ");


            // ========================================
            // recupera valore precedente livello
            // ========================================
            my_debug.ident_set_level(save_level);

        }



        public static int get_connection_RSSI()
        {
            // The cast to BasicPeripheral throws InvalidCastException if App.peripheral is another
            // type. No connection check is made before reading the RSSI.
            return ((BasicPeripheral)App.peripheral).ConnectionRssi;
        }


        public static void print_DB10()
        {
            // Dumps DB10 as last filled by read_DB10; no read is made here.
            my_prints.HexDump(DB10, "", "", 16);
        }


        //###############################################################
        // scrittura data base DB6
        //###############################################################
        public static void write_DB6(byte[] DB6_data, bool ena_print)
        {
            // Both operands of & are evaluated, so is_connected() runs even when the lost flag is
            // already set. The data reaches update_DB6 only while connected and not marked lost.
            if (node_connection.is_connected() & (!global_data.BLE_connection_lost))
            {
                if(ena_print)
                {
                    my_debug.BLE_debug("DB6 -> " + my_prints.HexBuffer(DB6_data, DB6_data.Length));
                }
                App.peripheral.update_DB6(DB6_data);
            }
            else
            {
                my_debug.BLE_debug("write DB6 : connection lost ...");
                // Marks the link lost. Later DB, SR and command transfers in this class are then
                // refused while the flag stays set, even if is_connected() is true again.
                global_data.BLE_connection_lost = true;
            }
        }


        //###############################################################
        // scrittura comandi 
        //###############################################################
        public static void write_CR(byte[] CR_data, bool ena_print)
        {
            if (node_connection.is_connected() & !global_data.BLE_connection_lost)
            {
                // Unlike write_DB6, ena_print is passed down to update_Command and is not printed
                // here.
                App.peripheral.update_Command (CR_data, ena_print);
            }
            else
            {
                my_debug.BLE_debug("write CR : connection lost ...");
                global_data.BLE_connection_lost = true;
            }
        }


        //###############################################################
        // status register
        //###############################################################
        public static bool read_status_register(bool ena_print)
        {
            bool ret;
            
            if (node_connection.is_connected() &
                (!global_data.BLE_connection_lost))
            {
                // Cleared before the read. A read with printing on skips the comparison below, so
                // it always leaves SR_changed false.
                SR_changed = false;
                // SR is passed by ref. Everything below uses whatever array SR refers to after the
                // call.
                App.peripheral.read_status_reg(ref SR);
                if (ena_print)
                {
                    print_SR();
                }
                else
                {
                    // verifica cambiamento status register per aggiornamento display
                    if( (SR_old[0] != SR[0]) || (SR_old[1] != SR[1]) || (SR_old[2] != SR[2]) || (SR_old[3] != SR[3])
                     || (SR_old[4] != SR[4]) || (SR_old[5] != SR[5]) || (SR_old[6] != SR[6]) || (SR_old[7] != SR[7])
                      )
                    {
                        SR_changed = true;
                    }
                    else if(SR.Length == 12)
                    {
                        // Bytes 8 to 11 are compared only when SR holds 12 bytes and the first
                        // eight all matched. For example, if only SR[9] went from 0 to 1, this
                        // branch sets SR_changed.
                        if ((SR_old[8] != SR[8]) || (SR_old[9] != SR[9]) || (SR_old[10] != SR[10]) || (SR_old[11] != SR[11]))
                        {
                            SR_changed = true;
                        }
                    }
                }

                // SR_old is updated on every connected read, printing or not, so the next
                // comparison is made against this read. Bytes 8 to 11 are copied only for a
                // 12-byte SR.
                SR_old[0] = SR[0];
                SR_old[1] = SR[1];
                SR_old[2] = SR[2];
                SR_old[3] = SR[3];
                SR_old[4] = SR[4];
                SR_old[5] = SR[5];
                SR_old[6] = SR[6];
                SR_old[7] = SR[7];
                if (SR.Length == 12)
                {
                    SR_old[8] = SR[8];
                    SR_old[9] = SR[9];
                    SR_old[10] = SR[10];
                    SR_old[11] = SR[11];
                }
                ret = true;
            }
            else
            {
                // On failure the line is logged at indent 0 together with the lost flag's value.
                // Then the flag is set and false is returned, and SR keeps its previous contents.
                string msgLine;
                int save_indent;

                save_indent = my_debug.indent_get_level();
                my_debug.ident_set_level(0);

                msgLine = "  device non connected  ";
                msgLine += "conn_lost:" + global_data.BLE_connection_lost.ToString();
                my_debug.debug_print_timestamp(true, msgLine, "[READ_SR ] ");


                my_debug.ident_set_level(save_indent);

                global_data.BLE_connection_lost = true;
                ret = false;
            }

            return (ret);
        }



        /// <summary>
        /// Returns the SR array itself, not a copy, holding the values of the last read.
        /// </summary>
        public static byte[] get_SR()
        {
            return (SR);
        }
        public static bool is_SR_changed()
        {
            return SR_changed;
        }

        public static bool get_status_register(ref byte[] read_buff)
        {
            bool ret;

            // Reads with printing on, so SR_changed ends false. read_buff is given SR even when
            // the read fails, and then holds the previous values.
            ret = read_status_register(true);
            read_buff = SR;


            return (ret);
        }


        /// <summary>
        /// Each getter from here decodes one fixed byte of the last read SR: byte 0 here, then
        /// bytes 3 to 10. None of them reads from the device.
        /// </summary>
        public static node_func_mode get_func_mode()
        {
            return (node_func_mode)SR[0];
        }


        public static DB10_data_ID get_DB10_data_ID()
        {
            return (DB10_data_ID)SR[3];
        }


        public static byte get_DB10_num_block()
        {
            return SR[4];
        }


        public static byte get_totale_nodi()
        {
            return SR[5];
        }


        public static byte get_node_ready()
        {
            return SR[6];
        }

        public static command_status get_command_status()
        {
            return (command_status) SR[7];
        }

        /// <summary>
        /// This is the same byte 8 that print_node_tab_status decodes bit by bit.
        /// </summary>
        public static byte get_node_tab_status()
        {
            return (byte)SR[8];
        }

        public static byte get_SR_data_version()
        {
            return SR[9];
        }

        public static byte get_debug_queue_size()
        {
            return SR[10];
        }


        //###############################################################
        // DB 10
        //###############################################################
        public static bool read_DB10(ref byte[] read_buff)
        {
            bool ret;

            if (node_connection.is_connected() & !global_data.BLE_connection_lost)
            {
                // DB10 is passed by ref, and read_buff then refers to that same array rather than
                // a copy.
                App.peripheral.read_DB10(ref DB10);
                read_buff = DB10;
                ret = true;
			}
			else
			{
                my_debug.BLE_debug("read DB10 : connection lost ...");
                global_data.BLE_connection_lost = true;
                ret = false;
			}

            return (ret);
		}


        //###############################################################
        // DB 11
        //###############################################################
        public static bool read_DB11(ref byte[] read_buff)
        {
            bool ret;

            if (node_connection.is_connected() & !global_data.BLE_connection_lost)
            {
                // Follows the same pattern as read_DB10, using the DB11 buffer.
                App.peripheral.read_DB11(ref DB11);
                read_buff = DB11;
                ret = true;
            }
            else
            {
                my_debug.BLE_debug("read DB11 : connection lost ...");
                global_data.BLE_connection_lost = true;
                ret = false;
            }

            return (ret);
        }


        //###############################################################
        // lettura stato del database-nodi 
        //###############################################################
        public static void print_node_tab_status(my_debug.page_tag page_tag, bool full_info = false)
        {

            byte t_reg;
            string msg;


            // Uses SR[8] from the last status read; nothing is read here.
            t_reg = SR[8];

            msg = "nodetab_st : " + string.Format("{0:X2}", t_reg);
            my_debug.message_tag(true, msg, page_tag);

            if(full_info)
            {
                // Bits 0 to 5 each print as 1 or 0. For example, a register of 0x05 first prints
                // "05", then tafi:1 tafu:0 adfa:1 noad:0 nore:0 adre:0. Bits 6 and 7 are not
                // shown.
                msg = "tafi:" + (((t_reg & 0x01) != 0) ? "1" : "0");
                msg += " ";
                msg += "tafu:" + (((t_reg & 0x02) != 0) ? "1" : "0");
                msg += " ";
                msg += "adfa:" + (((t_reg & 0x04) != 0) ? "1" : "0");
                msg += " ";
                msg += "noad:" + (((t_reg & 0x08) != 0) ? "1" : "0");
                msg += " ";
                msg += "nore:" + (((t_reg & 0x10) != 0) ? "1" : "0");
                msg += " ";
                msg += "adre:" + (((t_reg & 0x20) != 0) ? "1" : "0");
                msg += " ";

                my_debug.message_tag(true, msg, page_tag);
            }
        }



        //###############################################################
        // CR_OTA_START
        //###############################################################
        public static bool OTA_start(byte OTA_mode, my_debug.page_tag page_tag)
        {
            bool ret;


            byte[] OTA_send_buff = new byte[1];


            string msg;


            // Checks only is_connected(), not BLE_connection_lost, and sets no flag when the check
            // fails.
            if (CyriLin.common_code.node_connection.is_connected())
            {
                msg = ("invio comando ota_start modo : ");
                // Any OTA_mode other than 0 is reported as new. The byte itself is sent unchanged
                // as a one-byte control message.
                msg += (((OTA_mode == 0) ? "old" : "new"));
                my_debug.message_tag(true, msg, page_tag);

                // ota_mode : 0 iap_old
				OTA_send_buff[0] = OTA_mode;


                // Returns the result that OTA_control_send reports.
                ret = App.peripheral.OTA_control_send(OTA_send_buff);
            }
            else
            {
                ret = false;
            }

            return (ret);

		}
		public static bool OTA_send(byte[] write_buff)
		{
            bool ret;

			if (CyriLin.common_code.node_connection.is_connected())
			{

                // Sends the buffer unchanged as OTA data. The result is false only when
                // disconnected; otherwise it is the peripheral's result.
                ret = App.peripheral.OTA_data_send(write_buff);
			}
			else
			{
                ret = false;
			}

            return (ret);

		}


        public static void OTA_end()
		{

            byte[] OTA_send_buff = new byte[1];

            if (CyriLin.common_code.node_connection.is_connected())
            {
                // Ends the transfer with the one-byte control value 3, on the same control path as
                // OTA_start. The result of the send is discarded, and nothing is sent when
                // disconnected.
                OTA_send_buff[0] = 3;
                App.peripheral.OTA_control_send(OTA_send_buff);
            }
		}




        /// <summary>
        /// These wrap the hex text printed by print_SR.
        /// </summary>
        static string data_prefix = "[";
        static string data_suffix = "]";


        //###############################################################
        // DATA BASE EXCHANGE
        //###############################################################
        static byte[] SR = new byte[12];
        /// <summary>
        /// Holds the previous SR values for change detection. It stays 12 bytes long whatever
        /// length SR takes.
        /// </summary>
        static byte[] SR_old = new byte[12];
        /// <summary>
        /// Receive buffers for read_DB10 and read_DB11, sized at 128 bytes before the first read.
        /// </summary>
        static byte[] DB10 = new byte[128];
        static byte[] DB11 = new byte[128];
	}
}
