/*
 * Holds the 8-byte CR register that the app writes to the peripheral, plus a FIFO of 21-byte
 * outgoing frames. Setters change fields of CR and then send it in one of two ways. They either
 * write it at once through caracteristic_read_write.write_CR, or copy it into a new queued frame
 * that carries a type byte and a 16-bit sequence number. DB6 payloads and get-SR requests go into
 * the same queue. A consumer drains it with BLE_data_dequeue in insertion order. CR persists
 * between calls, so each send carries every field last set, not only the one just changed.
 */
using System;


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
    static class ui_BLE_queue
    {
        /// <summary>
        /// Live CR contents, addressed by idx_CR. Fields keep their values across sends until a
        /// setter overwrites them.
        /// </summary>
        static byte[] CR;
        static byte[] CR_queue;
        static byte[] DB6_queue;
        /// <summary>
        /// Shared by CR and DB6 frames, so their numbers interleave in one sequence. In the default
        /// unchecked context a UInt16 increment wraps from 65535 to 0.
        /// </summary>
        static UInt16 queue_seq_num;

        /// <summary>
        /// ConcurrentQueue allows Enqueue and TryDequeue from different threads. Each entry is its
        /// own 21-byte array.
        /// </summary>
        static ConcurrentQueue<byte[]> BLE_out_queue;


        static string data_prefix;
        static string data_suffix;


        static ui_BLE_queue()
        {
            data_prefix = "-> ";
            data_suffix = " ";

            CR = new byte[8];
            init_CR();

            CR_queue = new byte[21];
            DB6_queue = new byte[21];

            queue_seq_num = 0;

            BLE_out_queue = new ConcurrentQueue<byte[]>();
        }

        /// <summary>
        /// Only the static constructor calls this. app_feature is therefore read once, when the
        /// class is first used.
        /// </summary>
        static void init_CR()
        {
            CR[(int)idx_CR.page_sel] = 0;
            CR[(int)idx_CR.special_cmd] = 0;
            CR[(int)idx_CR.DB6_ID] = 0;
            CR[(int)idx_CR.spare_3] = 0;
            CR[(int)idx_CR.spare_4] = 0;
            // The byte is 1 only when the feature level is LEV3, and 0 for any other level.
            CR[(int)idx_CR.app_feature] = (byte)((global_data.app_feature == app_feat_lev.LEV3) ? 1 : 0);
            CR[(int)idx_CR.mode] = 0;
            CR[(int)idx_CR.address] = 0;
        }


        /// <summary>
        /// Queues a get-SR request. Only the type byte is set, so its sequence bytes stay 0 and no
        /// sequence number is used up.
        /// </summary>
        public static void get_SR_enqueue()
        {
            byte[] buff = new byte[21];

            buff[(int)idx_CR_queue.type] = (byte)transfer_type.BLE_get_SR;


            BLE_out_queue.Enqueue(buff);
        }

        public static void CR_enqueue()
        {
            // A new frame for each entry, so a queued CR keeps its own content and number.
            CR_queue = new byte[21];
            CR_queue[(int)idx_CR_queue.type] = (byte)transfer_type.BLE_CR_write;

            // Incremented before use, so the first queued frame carries 1.
            queue_seq_num++;
            // Split low byte first. For example, 300 gives seq_num_L = 0x2C and seq_num_H = 0x01.
            CR_queue[(int)idx_CR_queue.seq_num_L] = (byte)(queue_seq_num & 0xFF);
            CR_queue[(int)idx_CR_queue.seq_num_H] = (byte)(queue_seq_num >> 8);

            // Copies the live CR into the frame at the time of the call. Later changes to CR do
            // not alter this entry.
            CR_queue[(int)idx_CR_queue.page_sel] = CR[(int)idx_CR.page_sel];
            CR_queue[(int)idx_CR_queue.special_cmd] = CR[(int)idx_CR.special_cmd];
            CR_queue[(int)idx_CR_queue.DB6_ID] = CR[(int)idx_CR.DB6_ID];
            CR_queue[(int)idx_CR_queue.spare_3] = CR[(int)idx_CR.spare_3];
            CR_queue[(int)idx_CR_queue.spare_4] = CR[(int)idx_CR.spare_4];
            CR_queue[(int)idx_CR_queue.app_feature] = CR[(int)idx_CR.app_feature];
            CR_queue[(int)idx_CR_queue.mode] = CR[(int)idx_CR.mode];
            CR_queue[(int)idx_CR_queue.address] = CR[(int)idx_CR.address];

            // Logs the sequence number and the first 11 bytes of the frame being queued.
            string message = "<CR_enqueue>  " + string.Format("{0:D5} ", queue_seq_num);
            message += my_prints.HexBuffer(CR_queue, 11);
            my_debug.message_tag(true, message, my_debug.page_tag.UI_LOW_LEV);

            BLE_out_queue.Enqueue(CR_queue);
        }




        /// <summary>
        /// DB6 must hold at least 18 bytes. Bytes 0 to 17 are copied in order after the type and
        /// sequence fields, and any extra bytes are ignored.
        /// </summary>
        public static void DB6_enqueue(byte[] DB6)
        {
            DB6_queue = new byte[21];
            DB6_queue[(int)idx_DB6_queue.type] = (byte)transfer_type.BLE_DB6_write;

            queue_seq_num++;
            DB6_queue[(int)idx_DB6_queue.seq_num_L] = (byte)(queue_seq_num & 0xFF);
            DB6_queue[(int)idx_DB6_queue.seq_num_H] = (byte)(queue_seq_num >> 8);

            DB6_queue[(int)idx_DB6_queue.byte0] = DB6[0];
            DB6_queue[(int)idx_DB6_queue.byte1] = DB6[1];
            DB6_queue[(int)idx_DB6_queue.byte2] = DB6[2];
            DB6_queue[(int)idx_DB6_queue.byte3] = DB6[3];
            DB6_queue[(int)idx_DB6_queue.byte4] = DB6[4];

            DB6_queue[(int)idx_DB6_queue.byte5] = DB6[5];
            DB6_queue[(int)idx_DB6_queue.byte6] = DB6[6];
            DB6_queue[(int)idx_DB6_queue.byte7] = DB6[7];
            DB6_queue[(int)idx_DB6_queue.byte8] = DB6[8];
            DB6_queue[(int)idx_DB6_queue.byte9] = DB6[9];

            DB6_queue[(int)idx_DB6_queue.byte10] = DB6[10];
            DB6_queue[(int)idx_DB6_queue.byte11] = DB6[11];
            DB6_queue[(int)idx_DB6_queue.byte12] = DB6[12];
            DB6_queue[(int)idx_DB6_queue.byte13] = DB6[13];
            DB6_queue[(int)idx_DB6_queue.byte14] = DB6[14];

            DB6_queue[(int)idx_DB6_queue.byte15] = DB6[15];
            DB6_queue[(int)idx_DB6_queue.byte16] = DB6[16];
            DB6_queue[(int)idx_DB6_queue.byte17] = DB6[17];


            // Like CR_queue, a new array for each entry.
            BLE_out_queue.Enqueue(DB6_queue);
        }



        /// <summary>
        /// Returns false with a null buffer when the queue is empty. Frames come out in the order
        /// they were queued.
        /// </summary>
        public static bool BLE_data_dequeue(out byte[] buff_dequeue)
        {
            bool ret_bool;
            UInt16 seq_num;
            string message;

            ret_bool = BLE_out_queue.TryDequeue(out buff_dequeue);

            if (ret_bool)
            {
                // Rebuilt as H * 256 + L, the inverse of the enqueue split: 0x01 and 0x2C give
                // 300. The CR-frame indices are used for every frame type, but only CR frames are
                // logged.
                seq_num = (UInt16)(buff_dequeue[(int)idx_CR_queue.seq_num_H] * 256 + buff_dequeue[(int)idx_CR_queue.seq_num_L]);

                if (buff_dequeue[(int)idx_CR_queue.type] == (byte)transfer_type.BLE_CR_write)
                {
                    message = "<CR_dequeue> " + string.Format("{0:D5} ", seq_num);
                    message += my_prints.HexBuffer(buff_dequeue, 11);
                    my_debug.message_tag(true, message, my_debug.page_tag.UI_LOW_LEV);
                }
            }

            return ret_bool;

        }



        /// <summary>
        /// Clearing special_cmd stops a command set earlier from going out again with the page
        /// change. The page itself stays in CR for every later send.
        /// </summary>
        public static void set_peripheral_page(page_select page, bool send_direct)
        {
            my_debug.BLE_debug("set_page ->"+page.ToString() + ((send_direct) ? " (dir)" : " (que)"));
            CR[(int)idx_CR.page_sel] = (byte)page;
            CR[(int)idx_CR.special_cmd] = 0;
            CR_send(send_direct);
        }

        /// <summary>
        /// Page, cleared command and DB6 data ID all reach the peripheral in the same single CR
        /// write or queued frame.
        /// </summary>
        public static void set_peripheral_page_data_ID(page_select page, DB6_data_ID data_ID, bool send_direct)
        {
            my_debug.BLE_debug("set_page_ID -> "+page.ToString() + " ID:" + data_ID.ToString() + ((send_direct) ? " (dir)" : " (que)"));
            CR[(int)idx_CR.page_sel] = (byte)page;
            CR[(int)idx_CR.special_cmd] = 0;                 //reset APP command
            CR[(int)idx_CR.DB6_ID] = (byte)data_ID;
            CR_send(send_direct);
        }



        /// <summary>
        /// The command stays in CR until a page or address setter clears it to 0.
        /// </summary>
        public static void set_special_command(APP_SPEC_CMD cmd, bool send_direct)
        {
            CR[(int)idx_CR.special_cmd] = (byte)cmd;
            CR_send(send_direct);
        }


        /// <summary>
        /// Only updates CR. The ID reaches the peripheral with the next CR send.
        /// </summary>
        public static void set_DB6_data_ID(byte data_ID)
        {
            CR[(int)idx_CR.DB6_ID] = data_ID;
        }


        /// <summary>
        /// Also clears any pending special command.
        /// </summary>
        public static void set_address_mode(panel_address_mode mode, byte address_group, bool send_direct)
        {
            CR[(int)idx_CR.special_cmd] = 0;    //reset APP command

            CR[(int)idx_CR.mode] = (byte)mode;

            // The address is kept only for SINGOLO, GRUPPI and TUTTI. Any other mode stores
            // address 0.
            if (mode == panel_address_mode.SINGOLO || mode == panel_address_mode.GRUPPI || mode == panel_address_mode.TUTTI)
            {
                CR[(int)idx_CR.address] = address_group;
            }
            else
            {
                CR[(int)idx_CR.address] = 0;
            }

            // With send_direct false nothing is written or queued. The change then travels with
            // the next CR send, which set_identify relies on.
            if (send_direct)
            {
                CR_send(true);
            }
        }


        /// <summary>
        /// The direct path writes the live CR array without type or sequence bytes. The queued path
        /// copies CR into a new numbered frame.
        /// </summary>
        private static void CR_send(bool send_direct, bool ena_print = false)
        {
            if (send_direct)
            {
               caracteristic_read_write.write_CR(CR, ena_print);
            }
            else
            {
                CR_enqueue();
            }
        }


        public static void print_CR()
        {
            string message;

            // Prints the first 9 bytes of the most recently queued CR frame, not the live CR.
            // Before any CR_enqueue this is the zeroed array from the static constructor.
            message = data_prefix + my_prints.HexBuffer(CR_queue, 9) + data_suffix;
            my_debug.debug_print_timestamp(true, message, "[SET_CR  ] ");
        }

    }
}
