/*
 * Runs one paged read at a time as a state machine driven by polling: a start method records which
 * set to read and how to request it, and each later call of the matching handler advances at most
 * one step, reporting RUN until the read ends in DONE, BLE_ERROR or TIMEOUT. Device-list blocks go
 * into node_list, which is cleared when such a read starts; node-map and debug blocks only go to
 * the log.
 */
using System;
using System.Text;
using CyriLin.my_code;
using CyriLin.debug;
using CyriLin.BLE_device;

namespace CyriLin.common_code
{
    /// <summary>
    /// Non-blocking reads of the data sets that the connected node pages out through DB10: the
    /// device list, the node map and the debug queue. The start method selects the set; the
    /// handler, polled on every loop pass, writes the request command directly, polls the status
    /// register until SR[3] names the set and SR[7] is DONE (ERROR ends in BLE_ERROR), then reads
    /// the SR[4] blocks, one per pass. Only one read runs at a time, so the three share one machine.
    /// </summary>
    public static class node_read_data
    {
        /// <summary>
        /// START is 1, so the default 0 of st_read matches no state and a handler called before any
        /// start reports FATAL_ERR.
        /// </summary>
        private enum read_st
        {
            START = 1,
            WAIT,
            READ_SR,
            READ_BLOCK,
            DONE,
            BLE_ERROR,
            TIMEOUT
        }
        // uscita comune, convertita per nome nel codice d'uscita di ciascuna lettura
        private enum read_exc
        {
            /// <summary>
            /// These names must match members of get_list_exc, get_map_exc and get_debug_exc, since
            /// exit_as converts by name and Enum.Parse throws ArgumentException on a missing one.
            /// </summary>
            FATAL_ERR,
            RUN,
            DONE,
            BLE_ERROR,
            TIMEOUT
        }

        /// <summary>
        /// Shared by all three reads: a start replaces whatever read was running, without waiting
        /// for it to end.
        /// </summary>
        private static read_st st_read;
        private static DB10_data_ID read_id;
        private static Action read_request;
        private static bool ena_print;
        private static int curr_block;
        private static int max_block;
        private static long start_ms;       // invio della richiesta
        private static long basetime_ms;    // ultima lettura di SR
        private static my_debug.page_tag local_page_tag;

        /// <summary>
        /// Each handler returns the same object every time and overwrites it, so a caller that
        /// keeps the reference sees later results.
        /// </summary>
        private static getlist_ret retval_list = new getlist_ret();
        private static getmap_ret retval_map = new getmap_ret();
        private static getdebug_ret retval_debug = new getdebug_ret();

        /// <summary>
        /// A status read comes after more than 100 ms since the previous one; the 5000 ms timeout
        /// counts from the request, not from the last status read.
        /// </summary>
        private const int SR_poll_ms = 100;
        private const int SR_timeout_ms = 5000;

        public static void get_nodelist_start(my_debug.page_tag page_tag)
        {
            // The list request goes through ui_BLE_queue, while the map and debug requests call
            // user_interface_API; the list read never dumps registers.
            read_start(DB10_data_ID.BLEDEV_LIST, () => ui_BLE_queue.set_special_command(APP_SPEC_CMD.READ_LIST, true), page_tag, false);
        }
        public static getlist_ret get_nodelist_hand()
        {
            retval_list.exit_code = exit_as<get_list_exc>(read_hand());
            // curr_bloxk and max_block let the caller show progress, for example 2 of 5 blocks
            // read.
            retval_list.curr_bloxk = curr_block;
            retval_list.max_block = max_block;
            return retval_list;
        }

        public static void get_nodemap_start(my_debug.page_tag page_tag)
        {
            read_start(DB10_data_ID.NODE_MAP, user_interface_API.get_node_connection_map, page_tag, false);
        }
        public static getmap_ret get_nodemap_hand()
        {
            retval_map.exit_code = exit_as<get_map_exc>(read_hand());
            return retval_map;
        }

        /// <summary>
        /// print also dumps each status register and DB10 block read to the log.
        /// </summary>
        public static void get_debug_start(my_debug.page_tag page_tag, bool print)
        {
            read_start(DB10_data_ID.DEBUG_DATA, user_interface_API.get_debug_info, page_tag, print);
        }
        public static getdebug_ret get_debug_hand()
        {
            retval_debug.exit_code = exit_as<get_debug_exc>(read_hand());
            return retval_debug;
        }

        private static T exit_as<T>(read_exc exc)
        {
            return (T)Enum.Parse(typeof(T), exc.ToString());
        }

        private static void read_start(DB10_data_ID id, Action request, my_debug.page_tag page_tag, bool print)
        {
            local_page_tag = page_tag;
            read_id = id;
            read_request = request;
            ena_print = print;
            // Nothing is sent here; the request goes out on the next handler call, in START.
            st_read = read_st.START;
        }

        private static read_exc read_hand()
        {
            long milli_counter = global_data.timebase_ms.ElapsedMilliseconds;

            switch (st_read)
            {
                case read_st.START:
                    start_ms = milli_counter;
                    basetime_ms = milli_counter;
                    curr_block = 0;
                    max_block = 0;
                    my_debug.message_tag(true, "<read DB10 " + read_id.ToString() + "> start", local_page_tag);
                    if (read_id == DB10_data_ID.BLEDEV_LIST)
                    {
                        // Only the list read clears node_list, so entries from an earlier list
                        // read do not mix with the new ones.
                        node_list.list_init(local_page_tag);
                    }
                    // After sending, the state becomes WAIT, so the first handler call always
                    // returns RUN.
                    read_request();
                    st_read = read_st.WAIT;
                    break;

                case read_st.WAIT:
                    // Strictly greater, so at least 101 ms pass between the request, or the last
                    // status read, and the next status read.
                    if ((milli_counter - basetime_ms) > SR_poll_ms)
                    {
                        basetime_ms = milli_counter;
                        st_read = read_st.READ_SR;
                    }
                    break;

                case read_st.READ_SR:
                    // The error checks come first: a failed register read or an ERROR status ends
                    // the read even if the register already names the set.
                    if (caracteristic_read_write.read_status_register(ena_print) == false
                        || caracteristic_read_write.get_command_status() == command_status.ERROR)
                    {
                        st_read = read_st.BLE_ERROR;
                    }
                    else if (caracteristic_read_write.get_DB10_data_ID() == read_id
                        && caracteristic_read_write.get_command_status() == command_status.DONE)
                    {
                        max_block = caracteristic_read_write.get_DB10_num_block();
                        my_debug.message_tag(true, "blocchi : " + string.Format("{0:D3}", max_block), local_page_tag);
                        // A set with zero blocks ends at once with DONE; otherwise reading starts
                        // at block 0.
                        st_read = (max_block > 0) ? read_st.READ_BLOCK : read_st.DONE;
                    }
                    else if ((milli_counter - start_ms) > SR_timeout_ms)
                    {
                        st_read = read_st.TIMEOUT;
                    }
                    else
                    {
                        st_read = read_st.WAIT;
                    }
                    break;

                case read_st.READ_BLOCK:
                    byte[] block = new byte[0];
                    // One block per call; a failed read, an empty block or a block that read_block
                    // rejects ends everything in BLE_ERROR. With 3 blocks, three calls raise
                    // curr_block to 1, 2 and 3, and the third sets DONE.
                    if (caracteristic_read_write.read_DB10(ref block) && block.Length > 0 && read_block(block))
                    {
                        if (ena_print)
                        {
                            caracteristic_read_write.print_DB10();
                        }
                        curr_block++;
                        if (curr_block >= max_block)
                        {
                            st_read = read_st.DONE;
                        }
                    }
                    else
                    {
                        my_debug.message_tag(true, "<blocco DB10 non valido> " + string.Format("{0:D3}", curr_block), local_page_tag);
                        st_read = read_st.BLE_ERROR;
                    }
                    break;
            }

            // The first switch never leaves DONE, BLE_ERROR or TIMEOUT, so every later call
            // returns the same exit until a new start.
            switch (st_read)
            {
                case read_st.DONE:
                    return read_exc.DONE;
                case read_st.BLE_ERROR:
                    return read_exc.BLE_ERROR;
                case read_st.TIMEOUT:
                    return read_exc.TIMEOUT;
                case read_st.START:
                case read_st.WAIT:
                case read_st.READ_SR:
                case read_st.READ_BLOCK:
                    return read_exc.RUN;
                // mai avviata
                default:
                    return read_exc.FATAL_ERR;
            }
        }

        /// <summary>
        /// List: one device record, inserted in node_list. Map: [addr, parent, rssi, hops] per
        /// remote node. Debug: [seq u16 LE, code, len, ASCII text], written to the log.
        /// </summary>
        private static bool read_block(byte[] block)
        {
            switch (read_id)
            {
                case DB10_data_ID.BLEDEV_LIST:
                    node_list.node_item item = new node_list.node_item();
                    // A short record fails the block and with it the whole read.
                    if (node_list.get_list_record(ref block, ref item) == false)
                    {
                        return false;
                    }
                    node_list.node_print_item(item, false, local_page_tag);
                    // A full table also fails the read.
                    return node_list.list_insert(ref item, local_page_tag, true);

                case DB10_data_ID.NODE_MAP:
                    // Groups of four are printed while a whole group remains: a 10-byte block
                    // prints two nodes, and the two extra bytes make it return false.
                    for (int i = 0; i + 3 < block.Length; i += 4)
                    {
                        string msg = "nodo:" + string.Format("{0:D3}", block[i]);
                        msg += " padre:" + string.Format("{0:D3}", block[i + 1]);
                        // The RSSI byte is read as signed: 0xC8 prints as -56.
                        msg += " rssi:" + ((sbyte)block[i + 2]).ToString();
                        msg += " salti:" + block[i + 3].ToString();
                        my_debug.message_tag(true, msg, local_page_tag);
                    }
                    return (block.Length % 4) == 0;

                case DB10_data_ID.DEBUG_DATA:
                    // Byte 3 holds the text length and the block must hold all of it: with length
                    // 10 it needs at least 14 bytes; extra bytes are ignored.
                    if (block.Length < 4 || block.Length < 4 + block[3])
                    {
                        return false;
                    }
                    // The sequence number is little-endian: bytes 0x10, 0x27 give 10000.
                    string text = "debug seq:" + string.Format("{0:D5}", block[0] | (block[1] << 8));
                    text += " code:" + string.Format("{0:X2} ", block[2]);
                    text += Encoding.ASCII.GetString(block, 4, block[3]);
                    my_debug.message_tag(true, text, local_page_tag);
                    return true;
            }
            // Any other set id has no decoder, so its block fails the read.
            return false;
        }
    }
}
