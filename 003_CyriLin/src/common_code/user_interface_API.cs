/*
 * Turns UI values into 18-byte DB6 payloads and CR changes for the peripheral. Each payload has a
 * kind code in byte 0, then 16-bit or single-byte fields, with 16-bit values written low byte
 * first, and zeros filling the rest. It is then either written at once with
 * caracteristic_read_write.write_DB6 or handed to ui_BLE_queue.DB6_enqueue. The *_update methods
 * store the latest values in last_* fields and queue a send at most once per 70 ms window.
 * send_last_*_value writes the stored value directly, so a value skipped by the throttle can still
 * reach the device. Page, mode, address and command helpers only set CR fields through
 * ui_BLE_queue.
 */
using System;

using System.Text;

using System.Collections.Concurrent;

using Newtonsoft.Json;      //https://www.newtonsoft.com/json


using Xamarin.Essentials;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Extension;
using CyriLin.debug;
using CyriLin.my_code;

using CyriLin.BLE_device;

namespace CyriLin.common_code
{
    static class user_interface_API
    {
        /// <summary>
        /// Tag passed to my_debug for this class's messages.
        /// </summary>
        static my_debug.page_tag page_tag = my_debug.page_tag.BLE_API;

        /// <summary>
        /// Shared scratch payload: byte 0 is the kind code and bytes 1 to 17 hold the data. Every
        /// builder overwrites all 18 bytes, so no field leaks from the previous payload.
        /// DB6_enqueue copies the bytes into its own frame, so reusing this buffer afterwards
        /// leaves queued entries unchanged.
        /// </summary>
        static byte[] temp_DB6 = new byte[18];

        /// <summary>
        /// Indent level for the timestamped debug print in each *_update method.
        /// </summary>
        static int ident_level = 2;
        /// <summary>
        /// Latest values from each *_update call. They are stored even when the throttle skips the
        /// send, and send_last_*_value writes them out later.
        /// </summary>
        static CCT_data last_CCT = new CCT_data();
        static HSI_data last_HSI = new HSI_data();
        static RGBW_data last_RGBW = new RGBW_data();
        static preset_data last_preset = new preset_data();
        static effect_data last_effect = new effect_data();


        /****************************************************************************/

        static string msg_CCT_update = "<GATT_CCT_update>";
        /// <summary>
        /// Fixed log labels, printed only when global_data.dbg_GATT_data_update is set.
        /// </summary>
        static string msg_HSI_update = "<GATT_HSI_update>";
        static string msg_RGBW_update = "<GATT_RGBW_update>";


        /// <summary>
        /// Elapsed-millisecond stamp of the last queued send for each kind. Because they start at
        /// 0, the first update sends once timebase_ms has passed 70 ms.
        /// </summary>
        static long last_CCT_time;
        static long last_HSI_time;
        static long last_RGBW_time;


        public static void CCT_update(CCT_data data)
        {
            long now;

            // Logging happens on every call, including calls the throttle skips.
            if (global_data.dbg_GATT_data_update) 
            { 
                my_debug.debug_print_timestamp_tag_ident(true, msg_CCT_update, page_tag, ident_level);
            }

            // Stored before the throttle check, so the newest value survives a skipped send.
            last_CCT.luminosity = data.luminosity;
            last_CCT.colour_temp = data.colour_temp;
            last_CCT.green_mag_comp = data.green_mag_comp;
            last_CCT.strobe = data.strobe;

            now = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            // Example: with last_CCT_time at 1000, an update at 1050 is only 50 ms later and is
            // just stored. One at 1071 is 71 ms later, so it is queued and moves the stamp to
            // 1071.
            if (now - last_CCT_time > 70) 
            {
                last_CCT_time = now;
                CCT_data_send(data, false);
            }

        }


        /// <summary>
        /// Kind code 1, with luminosity, colour_temp, green_mag_comp and strobe in bytes 1 to 8 and
        /// zeros after.
        /// </summary>
        public static void CCT_data_send(CCT_data data, bool send_direct)
        {
            UInt16 data16;

            temp_DB6[0] = 1;

            data16 = data.luminosity;
            // Little-endian split: luminosity 1000 (0x03E8) gives byte 1 = 0xE8 and byte 2 = 0x03.
            temp_DB6[1] = (byte)(data16 & 0xFF);
            temp_DB6[2] = (byte)(data16 >> 8);

            data16 = data.colour_temp;
            temp_DB6[3] = (byte)(data16 & 0xFF);
            temp_DB6[4] = (byte)(data16 >> 8);

            data16 = data.green_mag_comp;
            temp_DB6[5] = (byte)(data16 & 0xFF);
            temp_DB6[6] = (byte)(data16 >> 8);

            data16 = data.strobe;
            temp_DB6[7] = (byte)(data16 & 0xFF);
            temp_DB6[8] = (byte)(data16 >> 8);

            temp_DB6[9] = 0;
            temp_DB6[10] = 0;
            temp_DB6[11] = 0;
            temp_DB6[12] = 0;
            temp_DB6[13] = 0;
            temp_DB6[14] = 0;
            temp_DB6[15] = 0;
            temp_DB6[16] = 0;
            temp_DB6[17] = 0;

            // The direct path bypasses the queue, so it can reach the peripheral ahead of frames
            // still waiting there.
            if (send_direct)
            {
                caracteristic_read_write.write_DB6(temp_DB6, my_code.global_data.dbg_DB6_update);
            }
            else
            {
                ui_BLE_queue.DB6_enqueue(temp_DB6);
            }
        }


        /// <summary>
        /// Writes the stored CCT value at once, ignoring both the queue and the throttle.
        /// </summary>
        public static void send_last_CCT_value()
        {
            CCT_data_send(last_CCT, true);
        }

        /*********************************************************************************/
        public static void HSI_update(HSI_data data)
        {
            long now;

            if (global_data.dbg_GATT_data_update)
            {
                my_debug.debug_print_timestamp_tag_ident(true, msg_HSI_update, page_tag, ident_level);
            }

            last_HSI.luminosity = data.luminosity;
            last_HSI.HUE = data.HUE;
            last_HSI.saturation = data.saturation;
            last_HSI.strobe = data.strobe;

            now = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            // Same 70 ms throttle as CCT_update, but with its own stamp, so updates of other kinds
            // do not hold HSI back.
            if (now - last_HSI_time > 70)
            {
                last_HSI_time = now;
                HSI_data_send(data, false);
            }

        }


        /// <summary>
        /// Kind code 2, with luminosity, HUE, saturation and strobe in bytes 1 to 8 and zeros
        /// after.
        /// </summary>
        public static void HSI_data_send(HSI_data data, bool send_direct)
        {
            UInt16 data16;

            temp_DB6[0] = 2;

            data16 = data.luminosity;
            temp_DB6[1] = (byte)(data16 & 0xFF);
            temp_DB6[2] = (byte)(data16 >> 8);

            data16 = data.HUE;
            temp_DB6[3] = (byte)(data16 & 0xFF);
            temp_DB6[4] = (byte)(data16 >> 8);

            data16 = data.saturation;
            temp_DB6[5] = (byte)(data16 & 0xFF);
            temp_DB6[6] = (byte)(data16 >> 8);

            data16 = data.strobe;
            temp_DB6[7] = (byte)(data16 & 0xFF);
            temp_DB6[8] = (byte)(data16 >> 8);

            temp_DB6[9] = 0;
            temp_DB6[10] = 0;
            temp_DB6[11] = 0;
            temp_DB6[12] = 0;
            temp_DB6[13] = 0;
            temp_DB6[14] = 0;
            temp_DB6[15] = 0;
            temp_DB6[16] = 0;
            temp_DB6[17] = 0;

            if (send_direct)
            {
                caracteristic_read_write.write_DB6(temp_DB6, global_data.dbg_DB6_update);
            }
            else
            {
                ui_BLE_queue.DB6_enqueue(temp_DB6);
            }
        }

        /// <summary>
        /// Writes the stored HSI value at once, ignoring the queue and throttle.
        /// </summary>
        public static void send_last_HSI_value()
        {
            HSI_data_send(last_HSI, true);
        }

        /*********************************************************************************/
        public static void RBGW_update(RGBW_data data)
        {
            long now;

            if (global_data.dbg_GATT_data_update)
            {
                my_debug.debug_print_timestamp_tag_ident(true, msg_RGBW_update, page_tag, ident_level);
            }

            // Stores all eight fields before the throttle check, like the other *_update methods.
            last_RGBW.luminosity = data.luminosity;
            last_RGBW.R = data.R;
            last_RGBW.G = data.G;
            last_RGBW.B = data.B;
            last_RGBW.W = data.W;
            last_RGBW.colour_temp = data.colour_temp;
            last_RGBW.green_mag_comp = data.green_mag_comp;
            last_RGBW.strobe = data.strobe;

            now = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            // Independent 70 ms throttle with its own stamp.
            if (now - last_RGBW_time > 70)
            {
                last_RGBW_time = now;
                RGBW_data_send(data, false);
            }
        }




        /// <summary>
        /// Kind code 3. Eight 16-bit fields fill bytes 1 to 16, leaving only byte 17 as padding, so
        /// this layout has no room for another 16-bit field.
        /// </summary>
        public static void RGBW_data_send(RGBW_data data, bool send_direct)
        {
            UInt16 data16;

            temp_DB6[0] = 3;

            data16 = data.luminosity;
            temp_DB6[1] = (byte)(data16 & 0xFF);
            temp_DB6[2] = (byte)(data16 >> 8);

            data16 = data.R;
            temp_DB6[3] = (byte)(data16 & 0xFF);
            temp_DB6[4] = (byte)(data16 >> 8);

            data16 = data.G;
            temp_DB6[5] = (byte)(data16 & 0xFF);
            temp_DB6[6] = (byte)(data16 >> 8);

            data16 = data.B;
            temp_DB6[7] = (byte)(data16 & 0xFF);
            temp_DB6[8] = (byte)(data16 >> 8);

            data16 = data.W;
            temp_DB6[9] = (byte)(data16 & 0xFF);
            temp_DB6[10] = (byte)(data16 >> 8);

            data16 = data.colour_temp;
            temp_DB6[11] = (byte)(data16 & 0xFF);
            temp_DB6[12] = (byte)(data16 >> 8);

            data16 = data.green_mag_comp;
            temp_DB6[13] = (byte)(data16 & 0xFF);
            temp_DB6[14] = (byte)(data16 >> 8);

            data16 = data.strobe;
            temp_DB6[15] = (byte)(data16 & 0xFF);
            temp_DB6[16] = (byte)(data16 >> 8);

            temp_DB6[17] = 0;

            if (send_direct)
            {
                caracteristic_read_write.write_DB6(temp_DB6, global_data.dbg_DB6_update);
            }
            else
            {
                ui_BLE_queue.DB6_enqueue(temp_DB6);
            }
        }


        /// <summary>
        /// Writes the stored RGBW value at once, ignoring the queue and throttle.
        /// </summary>
        public static void send_last_RGBW_value()
        {
            RGBW_data_send(last_RGBW, true);
        }

        /*********************************************************************************/

        static string msg_preset_update = "<GATT_preset_update>";

        static long last_preset_time;

        public static void page_preset_update(preset_data data)
        {
            long now;

            if (global_data.dbg_GATT_data_update)
            {
                my_debug.debug_print_timestamp_tag_ident(true, msg_preset_update, page_tag, ident_level);
            }

            last_preset.luminosity = data.luminosity;
            last_preset.colore = data.colore;
            last_preset.strobe = data.strobe;

            now = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            // Throttled like the other *_update methods, using last_preset_time.
            if (now - last_preset_time > 70)
            {
                last_preset_time = now;
                preset_data_send(data, false);
            }
        }


        /// <summary>
        /// Kind code 5, with luminosity, colore and strobe in bytes 1 to 6 and zeros from byte 7.
        /// </summary>
        public static void preset_data_send(preset_data data, bool send_direct)
        {
            UInt16 data16;

            temp_DB6[0] = 5;

            data16 = data.luminosity;
            temp_DB6[1] = (byte)(data16 & 0xFF);
            temp_DB6[2] = (byte)(data16 >> 8);

            data16 = data.colore;
            temp_DB6[3] = (byte)(data16 & 0xFF);
            temp_DB6[4] = (byte)(data16 >> 8);

            data16 = data.strobe;
            temp_DB6[5] = (byte)(data16 & 0xFF);
            temp_DB6[6] = (byte)(data16 >> 8);

            temp_DB6[7] = 0;
            temp_DB6[8] = 0;
            temp_DB6[9] = 0;
            temp_DB6[10] = 0;
            temp_DB6[11] = 0;
            temp_DB6[12] = 0;
            temp_DB6[13] = 0;
            temp_DB6[14] = 0;
            temp_DB6[15] = 0;
            temp_DB6[16] = 0;
            temp_DB6[17] = 0;

            if (send_direct)
            {
                caracteristic_read_write.write_DB6(temp_DB6, global_data.dbg_DB6_update);
            }
            else
            {
                ui_BLE_queue.DB6_enqueue(temp_DB6);
            }
        }



        /// <summary>
        /// Writes the stored preset value at once, ignoring the queue and throttle.
        /// </summary>
        public static void send_last_preset_value()
        {
            preset_data_send(last_preset, true);
        }

        /*********************************************************************************/

        static string msg_effect_update = "<GATT_effect_update>";

        static long last_effect_time;

        public static void effect_update(effect_data data)
        {
            long now;

            if (global_data.dbg_GATT_data_update)
            {
                my_debug.debug_print_timestamp_tag_ident(true, msg_effect_update, page_tag, ident_level);
            }

            last_effect.luminosity = data.luminosity;
            last_effect.effect = data.effect;
            last_effect.par1 = data.par1;
            last_effect.par2 = data.par2;

            now = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            // Throttled like the other *_update methods, using last_effect_time.
            if (now - last_effect_time > 70)
            {
                last_effect_time = now;
                effect_data_send(data, false);
            }

        }


        /// <summary>
        /// Kind code 6, with luminosity, effect, par1 and par2 in bytes 1 to 8 and zeros after.
        /// </summary>
        public static void effect_data_send(effect_data data, bool send_direct)
        {
            UInt16 data16;

            temp_DB6[0] = 6;

            data16 = data.luminosity;
            temp_DB6[1] = (byte)(data16 & 0xFF);
            temp_DB6[2] = (byte)(data16 >> 8);

            // effect is cast to UInt16 so it is split into two bytes like the other fields.
            data16 = (UInt16)data.effect;
            temp_DB6[3] = (byte)(data16 & 0xFF);
            temp_DB6[4] = (byte)(data16 >> 8);

            data16 = data.par1;
            temp_DB6[5] = (byte)(data16 & 0xFF);
            temp_DB6[6] = (byte)(data16 >> 8);

            data16 = data.par2;
            temp_DB6[7] = (byte)(data16 & 0xFF);
            temp_DB6[8] = (byte)(data16 >> 8);

            temp_DB6[9] = 0;
            temp_DB6[10] = 0;
            temp_DB6[11] = 0;
            temp_DB6[12] = 0;
            temp_DB6[13] = 0;
            temp_DB6[14] = 0;
            temp_DB6[15] = 0;
            temp_DB6[16] = 0;
            temp_DB6[17] = 0;

            if (send_direct)
            {
                caracteristic_read_write.write_DB6(temp_DB6, global_data.dbg_DB6_update);
            }
            else
            {
                ui_BLE_queue.DB6_enqueue(temp_DB6);
            }
        }



        /// <summary>
        /// Writes the stored effect value at once, ignoring the queue and throttle.
        /// </summary>
        public static void send_last_effect_value()
        {
            effect_data_send(last_effect, true);
        }

        /*********************************************************************************/

        static string msg_DMX_setting_update = "<GATT_DMX_setting_update>";

        /// <summary>
        /// Not throttled, and always queued. Kind code 17, with single-byte fields in bytes 1 to 7
        /// and zeros after.
        /// </summary>
        public static void DMX_setting_update(DMX_setup_data data)
        {

            my_debug.message_tag(global_data.dbg_GATT_data_update, msg_DMX_setting_update, page_tag);

            temp_DB6[0] = 17;

            // mode, preset and effect are cast to one byte each.
            temp_DB6[1] = (byte)data.mode;
            temp_DB6[2] = (byte)data.preset;
            temp_DB6[3] = (byte)data.effect;

            temp_DB6[4] = data.bit_8_16;
            temp_DB6[5] = data.signal_loss;

            // ena_RDM goes out as 0x01 or 0x00.
            if (data.ena_RDM)
            {
                temp_DB6[6] = 0x01;
            }
            else
            {
                temp_DB6[6] = 0x00;
            }

            // DMX_addr takes a single byte of the payload.
            temp_DB6[7] = data.DMX_addr;

            temp_DB6[8] = 0;
            temp_DB6[9] = 0;
            temp_DB6[10] = 0;
            temp_DB6[11] = 0;
            temp_DB6[12] = 0;
            temp_DB6[13] = 0;
            temp_DB6[14] = 0;
            temp_DB6[15] = 0;
            temp_DB6[16] = 0;
            temp_DB6[17] = 0;

            ui_BLE_queue.DB6_enqueue(temp_DB6);

        }

        /*********************************************************************************/

        static string msg_device_setting_update = "<GATT_device_setting_update>";

        /// <summary>
        /// Always queued and not throttled. Kind code 16, with six one-byte settings in bytes 1 to
        /// 6 and zeros after.
        /// </summary>
        public static void device_setting_update(dev_sett_data data)
        {

            my_debug.message_tag(global_data.dbg_GATT_data_update, msg_device_setting_update, page_tag);

            temp_DB6[0] = 16;

            temp_DB6[1] = (byte)data.fan_power;
            temp_DB6[2] = (byte)data.display_opzion;
            temp_DB6[3] = (byte)data.menu_view;
            temp_DB6[4] = (byte)data.filter;

            temp_DB6[5] = (byte)data.linearization;
            temp_DB6[6] = (byte)data.cct_limit;

            temp_DB6[7] = 0;
            temp_DB6[8] = 0;
            temp_DB6[9] = 0;
            temp_DB6[10] = 0;
            temp_DB6[11] = 0;
            temp_DB6[12] = 0;
            temp_DB6[13] = 0;
            temp_DB6[14] = 0;
            temp_DB6[15] = 0;
            temp_DB6[16] = 0;
            temp_DB6[17] = 0;

            ui_BLE_queue.DB6_enqueue(temp_DB6);

        }


        /*********************************************************************************/

        public static void set_device_name(string name)
        {

            // The SET_NAME command is queued before the name payload. The queue is FIFO, so the
            // consumer takes the command first.
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.SET_NAME, false);

            temp_DB6[0] = 18;

            byte[] name_buff;
            // Encoding.ASCII replaces each non-ASCII character with '?', and a null name throws
            // here.
            name_buff = Encoding.ASCII.GetBytes(name);

            
            temp_DB6[1] = 0;
            temp_DB6[2] = 0;
            temp_DB6[3] = 0;
            temp_DB6[4] = 0;
            temp_DB6[5] = 0;
            temp_DB6[6] = 0;
            temp_DB6[7] = 0;
            temp_DB6[8] = 0;
            temp_DB6[9] = 0;
            temp_DB6[10] = 0;
            temp_DB6[11] = 0;
            temp_DB6[12] = 0;
            temp_DB6[13] = 0;
            temp_DB6[14] = 0;
            temp_DB6[15] = 0;
            temp_DB6[16] = 0;
            temp_DB6[17] = 0;

            // Copies at most 17 bytes, into indices 1 to 17. "Lamp" fills bytes 1 to 4 and leaves
            // 5 to 17 zero, while a 20-character name is cut to its first 17.
            for (int i = 0; i < temp_DB6.Length - 1; i++)
            {
                if (i < name_buff.Length)
                {
                    temp_DB6[i+1] = name_buff[i];
                }
            }

            ui_BLE_queue.DB6_enqueue(temp_DB6);
        }


        /// <summary>
        /// Maps ingresso linearly from [inizio, fine] onto [0, 65535], clamping below and above.
        /// Example: inizio 0, fine 100 and ingresso 50 give 50 * 65535 / 100 = 32767, truncated by
        /// integer division.
        /// </summary>
        public static int scala_valore_65K(int ingresso, int inizio, int fine)
        {
            if (ingresso < inizio)
            {
                return 0;
            }

            if (ingresso > fine)
            {
                return 65535;
            }

            // Requires fine > inizio. The product stays within int only while ingresso - inizio is
            // at most 32768.
            return ((ingresso - inizio) * 65535 / (fine - inizio));
        }



        /// <summary>
        /// This helper and the following ones down to select_OTA_operation write CR with the
        /// command at once.
        /// </summary>
        public static void get_debug_info()
        {
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.GET_DEBUG, true);
        }

        public static void get_link_info()
        {
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.GET_INFO_LINK, true);
        }

        public static void get_node_connection_map()
        {
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.GET_CONN_MAP, true);
        }

        public static void set_BLEnode_TX()
        {
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.SWITCH_TX, true);
        }


        public static void select_normal_operation()
        {
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.NORMAL_OPERATION, true);
        }

        public static void select_OTA_operation()
        {
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.OTA_OPERATION, true);
        }


        public static void select_mode_manual()
        {
        }


        public static void select_mode_DMX()
        {
            // The DMX and Bluetooth mode selectors queue the command instead, so it goes out after
            // frames already waiting.
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.SET_DMX, false);
        }


        public static void select_mode_Bluetooth()
        {
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.SET_BLE, false);
        }


        public static void send_smartphone_UUID(byte[] smart_uuid)
        {
        }


        public static void send_panel_UUID(byte[] panel_uuid)
        {
        }



        /// <summary>
        /// With the default direct_mode false, the address is only stored in CR and travels with
        /// the next CR send.
        /// </summary>
        public static void select_singolo(byte address, bool direct_mode = false)
        {
            ui_BLE_queue.set_address_mode(panel_address_mode.SINGOLO, address, direct_mode);
        }


        public static void select_gruppi(byte group, bool direct_mode = false)
        {
            ui_BLE_queue.set_address_mode(panel_address_mode.GRUPPI, group, direct_mode);
        }


        public static void select_tutti(bool direct_mode = false)
        {
            // TUTTI always passes 0xFF as the address.
            ui_BLE_queue.set_address_mode(panel_address_mode.TUTTI, 0xFF, direct_mode);
        }


        public static void on_page_connection_entry()
        {
            // The connection and device-selection page changes are written directly. The other
            // page entries below are queued, except topmenu, where the caller chooses.
            ui_BLE_queue.set_peripheral_page(page_select.AUTO_CONNECTION, true);
        }



        public static void on_page_topmenu_entry(bool direct_mode)
        {
            ui_BLE_queue.set_peripheral_page(page_select.TOPMENU, direct_mode);
        }


        public static void on_page_devicesel_entry()
        {
            ui_BLE_queue.set_peripheral_page(page_select.DEVICE_SELECTION, true);
        }

        public static void on_page_OTAsel_entry()
        {
            ui_BLE_queue.set_peripheral_page(page_select.OTA_SELECTION, false);
        }

        public static void on_page_groupsel_entry()
        {

            ui_BLE_queue.set_peripheral_page(page_select.SELECT_GROUP, false);
        }


        public static void on_page_maintest_entry()
        {
            ui_BLE_queue.set_peripheral_page(page_select.TEST_MAIN, false);
        }

        public static void on_page_exectest_entry()
        {
            ui_BLE_queue.set_peripheral_page(page_select.TEST_EXEC, false);
        }


        static string msg_on_page_panelname_entry = "on_page_panelname_entry";
        public static void on_page_panelname_entry(bool ena_dbg)
        {
            // ena_dbg only switches the start and end debug tags.
            my_debug.metod_tag_start(ena_dbg, msg_on_page_panelname_entry, page_tag);
            // Page and DB6 data ID go out together in one queued CR frame.
            ui_BLE_queue.set_peripheral_page_data_ID(page_select.PANEL_NAME, DB6_data_ID.DB6_ID_PANEL_NAME, false);
            my_debug.metod_tag_end(ena_dbg, msg_on_page_panelname_entry, page_tag);
        }


        static string msg_on_page_device_setting_entry = "on_page_device_setting_entry";
        public static void on_page_device_setting_entry(bool ena_dbg)
        {
            my_debug.metod_tag_start(ena_dbg, msg_on_page_device_setting_entry, page_tag);
            ui_BLE_queue.set_peripheral_page_data_ID(page_select.DEVICE_SET, DB6_data_ID.DB6_ID_DEV_SETT, false);
            my_debug.metod_tag_end(ena_dbg, msg_on_page_device_setting_entry, page_tag);
        }


        static string msg_on_page_DMX_setting_entry = "on_page_DMX_setting_entry";
        public static void on_page_DMX_setting_entry(bool ena_dbg)
        {
            my_debug.metod_tag_start(ena_dbg, msg_on_page_DMX_setting_entry, page_tag);
            ui_BLE_queue.set_peripheral_page_data_ID(page_select.DMX_SET, DB6_data_ID.DB6_ID_DMX_SETT, false);
            my_debug.metod_tag_end(ena_dbg, msg_on_page_DMX_setting_entry, page_tag);
        }


        static string msg_on_page_exit = "on_page_exit";
        public static void on_page_exit()
        {
            // Page NONE is queued, and the debug tags here are always on.
            my_debug.metod_tag_start(true, msg_on_page_exit, page_tag);
            ui_BLE_queue.set_peripheral_page(page_select.NONE, false);
            my_debug.metod_tag_end(true, msg_on_page_exit, page_tag);
        }


        public static void set_identify(bool on_off, byte address)
        {
            // With send_direct false this only stores the address in CR. The set_special_command
            // call that follows then queues one frame carrying both the address and the IDENTIFY
            // command.
            ui_BLE_queue.set_address_mode(panel_address_mode.SINGOLO, address, false);              // select address

            if (on_off)
            {
                ui_BLE_queue.set_special_command(APP_SPEC_CMD.IDENTIFY_START, false);               // ready to send identify on
            }
            else
            {
                ui_BLE_queue.set_special_command(APP_SPEC_CMD.IDENTIFY_END, false);                 // ready to send identify off
            }

        }
    }
}
