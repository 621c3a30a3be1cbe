/*
 * Keeps one process-wide table of the panels known to the app and answers questions about them by
 * address. node_read_data fills it during a list read, calling list_init and then list_insert for
 * each record that get_list_record decodes; get_OTA_descriptor decodes an OTA descriptor into the
 * same item type. Pages read and update per-panel state through the get_ and set_ methods, which
 * go through node_at, so only entries marked used are visible to them. When one answer must cover
 * several panels, the lowest type and model in the list decide the feature map and LED mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using CyriLin.debug;

namespace CyriLin.common_code
{
    /// <summary>
    /// The node table, filled from the device-list records (DB10) after autoconnection or from the
    /// DB8 descriptors during the OTA scan. Position 0 holds the connected node (address 252) and
    /// position i the remote node of address i (1..200), as node_utility.index_to_node_address
    /// maps them; an item without an address (a DB8 item) goes after the last position. Address
    /// 255 means all nodes: setters write every node, getters have no single node to read. Pages
    /// get and set the light and setting data as copies, never the stored objects.
    /// </summary>
    public static class node_list
    {
        /// <summary>
        /// One panel as the table keeps it; list_insert stores the caller's own object, so changes
        /// made through a reference from get_nodedata_listpos or get_node_data_addr change the
        /// table.
        /// </summary>
        public class node_item
        {
            /// <summary>
            /// False hides the entry from every address lookup and from all-node operations, though
            /// it still holds its position and get_nodedata_listpos still returns it.
            /// </summary>
            public bool used;
            public string user_name = "";
            public string BLE_name = "";
            public panel_model model = panel_model.INVALID;
            public panel_type type = panel_type.INVALID;
            /// <summary>
            /// Decides the table position through addr_to_pos; the default 0 maps to no position,
            /// so such an item is appended.
            /// </summary>
            public byte address;
            public cmd_mode command_mode = cmd_mode.INVALID;
            /// <summary>
            /// Set from the radio firmware version by is_FW_24X whenever a record or descriptor is
            /// decoded.
            /// </summary>
            public bool FW_major_24X;
            public FW_version FW_radio = new FW_version();
            public FW_version FW_panel = new FW_version();
            public byte HW_radio;
            public byte HW_panel;

            // ultimo stato applicato al pannello (dal record o dalle pagine)
            internal LED_mode led_mode = LED_mode.INVALID;
            /// <summary>
            /// The set_ methods replace these objects with copies instead of changing them, and the
            /// getters hand out copies, so no page shares an instance with the table.
            /// </summary>
            internal CCT_data CCT = new CCT_data();
            internal HSI_data HSI = new HSI_data();
            internal RGBW_data RGBW = new RGBW_data();
            internal preset_data preset = new preset_data();
            internal effect_data effect = new effect_data();
            internal dev_sett_data dev_sett = new dev_sett_data();
            internal DMX_setup_data DMX = new DMX_setup_data();
        }

        /// <summary>
        /// One more than the highest remote address, so position i can equal address i while
        /// position 0 is left for the connected node.
        /// </summary>
        const int MAX_POS = 201;
        static node_item[] table = new node_item[MAX_POS];
        /// <summary>
        /// One past the highest filled position, not a count of items: inserting only address 5
        /// into an empty table makes it 6, with positions 0 to 4 empty.
        /// </summary>
        static int node_num = 0;
        static my_debug.page_tag page_tag = my_debug.page_tag.NODE_LIST;

        // ======================================================= tabella
        public static void list_init(my_debug.page_tag tag)
        {
            // Drops every reference, so items handed out earlier are no longer reachable through
            // the table.
            Array.Clear(table, 0, MAX_POS);
            node_num = 0;
            my_debug.message_tag(true, "<node_list init>", tag);
        }

        public static bool list_insert(ref node_item item, my_debug.page_tag tag, bool ena_print)
        {
            // Example: address 252 goes to position 0, address 17 to 17; address 0 or 255 has no
            // position and goes to node_num, the first position after the highest one filled. An
            // item already at the chosen position is replaced.
            int pos = addr_to_pos(item.address);
            if (pos < 0)
            {
                pos = node_num;
            }
            // Only an appended item can reach 201, once position 200 is already counted.
            if (pos >= MAX_POS)
            {
                my_debug.message_tag(true, "<node_list full> " + item.BLE_name, tag);
                return false;
            }
            table[pos] = item;
            // Max keeps node_num from shrinking when a lower address arrives after a higher one.
            node_num = Math.Max(node_num, pos + 1);
            my_debug.message_tag(ena_print, "insert pos:" + string.Format("{0:D3}", pos) + " " + item.BLE_name, tag);
            return true;
        }

        public static int get_node_num()
        {
            return node_num;
        }

        public static bool get_nodedata_listpos(int pos, ref node_item item)
        {
            // Looks up by position, not address, and does not check used, so it can return entries
            // that address lookups ignore.
            if (pos < 0 || pos >= node_num || table[pos] == null)
            {
                return false;
            }
            item = table[pos];
            return true;
        }

        /// <summary>
        /// Without a node at addr the item gets the default data and false is returned. For 255
        /// (all nodes) FW_major_24X is then true when every node of the list has it, so all nodes
        /// can be opened together only if each one could be opened alone.
        /// </summary>
        public static bool get_node_data_addr(int addr, ref node_item item)
        {
            // For 255 node_at always returns null, so the all-nodes case always takes the default
            // path below.
            node_item node = node_at(addr);
            if (node != null)
            {
                item = node;
                return true;
            }
            set_default_data(ref item);
            // Any is needed because All is true on an empty sequence; without it an empty list
            // would report FW_major_24X for all nodes.
            item.FW_major_24X = (addr == 255) && used_nodes().Any() && used_nodes().All(n => n.FW_major_24X);
            return false;
        }

        /// <summary>
        /// Data for a panel that is not in the list, or for all panels: nothing known but the
        /// command mode, BLE, since the app drives the panels over Bluetooth.
        /// </summary>
        public static void set_default_data(ref node_item item)
        {
            // Replaces the caller's reference with a new item and leaves the table alone; every
            // other field keeps its declared default, such as INVALID model and type.
            item = new node_item { command_mode = cmd_mode.BLE };
        }

        // ======================================================= decodifica
        /// <summary>
        /// Decodes one 166-byte device-list record (device_list_offset). The data areas hold the
        /// DB6 payload bytes as user_interface_API writes them, 16-bit fields little-endian.
        /// </summary>
        public static bool get_list_record(ref byte[] rec, ref node_item item)
        {
            // Only the length is checked; the contents, address included, are taken as they come.
            if (rec.Length < (int)device_list_offset.FILL)
            {
                my_debug.message_tag(true, "<record lista corto> size=" + string.Format("{0:D3}", rec.Length), page_tag);
                return false;
            }
            item.used = rec[(int)device_list_offset.USE_FLG] != 0;
            item.model = (panel_model)rec[(int)device_list_offset.MODEL];
            // The type follows from the model instead of being read from the record.
            item.type = panel_utility.get_panel_type(item.model);
            item.led_mode = (LED_mode)rec[(int)device_list_offset.LED_MODE];
            item.command_mode = (cmd_mode)rec[(int)device_list_offset.CMD_MODE];
            item.address = rec[(int)device_list_offset.NODE_NUM];
            item.user_name = get_string(rec, (int)device_list_offset.USER_NAME, 16);
            item.BLE_name = get_string(rec, (int)device_list_offset.BLE_NAME, 16);
            item.FW_radio = get_FW_version(rec, (int)device_list_offset.FW_RADIO);
            item.HW_radio = rec[(int)device_list_offset.HW_RADIO];
            item.FW_panel = get_FW_version(rec, (int)device_list_offset.FW_PANEL);
            item.HW_panel = rec[(int)device_list_offset.HW_PANEL];
            item.FW_major_24X = is_FW_24X(item.FW_radio);

            int p = (int)device_list_offset.CCT_DATA;
            // Each 16-bit field starts two bytes after the previous one; the data objects are new,
            // so a decoded item shares nothing with an earlier one.
            item.CCT = new CCT_data { luminosity = u16(rec, p), colour_temp = u16(rec, p + 2), green_mag_comp = u16(rec, p + 4), strobe = u16(rec, p + 6) };
            p = (int)device_list_offset.HSI_DATA;
            item.HSI = new HSI_data { luminosity = u16(rec, p), HUE = u16(rec, p + 2), saturation = u16(rec, p + 4), strobe = u16(rec, p + 6) };
            p = (int)device_list_offset.RGBW_DATA;
            item.RGBW = new RGBW_data
            {
                luminosity = u16(rec, p), R = u16(rec, p + 2), G = u16(rec, p + 4), B = u16(rec, p + 6),
                W = u16(rec, p + 8), colour_temp = u16(rec, p + 10), green_mag_comp = u16(rec, p + 12), strobe = u16(rec, p + 14)
            };
            p = (int)device_list_offset.PRESET_DATA;
            item.preset = new preset_data { luminosity = u16(rec, p), colore = u16(rec, p + 2), strobe = u16(rec, p + 4) };
            p = (int)device_list_offset.EFFECT_DATA;
            item.effect = new effect_data { luminosity = u16(rec, p), effect = (panel_effect)u16(rec, p + 2), par1 = u16(rec, p + 4), par2 = u16(rec, p + 6) };
            p = (int)device_list_offset.DEVSETT_DATA;
            // Device settings and DMX setup use one byte per field, unlike the 16-bit light data
            // above.
            item.dev_sett = new dev_sett_data
            {
                fan_power = (devset_fan)rec[p], display_opzion = (devset_display)rec[p + 1], menu_view = (devset_menu)rec[p + 2],
                filter = (devset_filter)rec[p + 3], linearization = (devset_linearization)rec[p + 4], cct_limit = (devset_cct_limit)rec[p + 5]
            };
            p = (int)device_list_offset.DMXSETT_DATA;
            item.DMX = new DMX_setup_data
            {
                mode = (LED_mode)rec[p], preset = (preset_color)rec[p + 1], effect = (panel_effect)rec[p + 2], bit_8_16 = rec[p + 3],
                signal_loss = rec[p + 4], ena_RDM = rec[p + 5] != 0, DMX_addr = rec[p + 6]
            };
            return true;
        }

        /// <summary>
        /// Decodes the 48-byte OTA descriptor (OTA_desc_offset) framed by 0x55 0xAA and 0xAA 0x55.
        /// </summary>
        public static bool get_OTA_descriptor(ref byte[] db8, ref node_item item)
        {
            // Markers are checked at both ends, bytes 0 and 1 and the two bytes at END_ID, and the
            // buffer must reach END_ID + 2.
            int end = (int)OTA_desc_offset.END_ID;
            if (db8.Length < end + 2 || db8[0] != 0x55 || db8[1] != 0xAA || db8[end] != 0xAA || db8[end + 1] != 0x55)
            {
                my_debug.message_tag(true, "<descrittore DB8 non valido> size=" + string.Format("{0:D3}", db8.Length), page_tag);
                return false;
            }
            // The address is not set here, so an item that starts at 0 keeps it and list_insert
            // appends it after the last filled position.
            item.used = true;
            item.model = (panel_model)db8[(int)OTA_desc_offset.MODEL];
            item.type = panel_utility.get_panel_type(item.model);
            item.FW_radio = get_FW_version(db8, (int)OTA_desc_offset.RAD_FW_VERS);
            item.HW_radio = db8[(int)OTA_desc_offset.RAD_HW_VERS];
            item.FW_panel = get_FW_version(db8, (int)OTA_desc_offset.PAN_FW_VERS);
            item.HW_panel = db8[(int)OTA_desc_offset.PAN_HW_VERS];
            // The name fills the space between NAME and the end marker and stops at its first NUL.
            item.user_name = get_string(db8, (int)OTA_desc_offset.NAME, end - (int)OTA_desc_offset.NAME);
            item.FW_major_24X = is_FW_24X(item.FW_radio);
            return true;
        }

        /// <summary>
        /// Major, minor and build as "002.005.00010", the form of the version in an OTA file name.
        /// </summary>
        public static string FW_vers_to_str(FW_version vers)
        {
            // D3 and D5 pad with zeros to fixed widths; a byte never exceeds three digits and a
            // 16-bit build never exceeds five, so the string is always 13 characters.
            return string.Format("{0:D3}.{1:D3}.{2:D5}", vers.maior, vers.minor, vers.build);
        }

        // versione radio 2.4.2 o successiva
        static bool is_FW_24X(FW_version v)
        {
            // Compared field by field: 2.4.1 gives false, while 2.4.2, 2.5.0 and 3.0.0 give true.
            return v.maior > 2 || (v.maior == 2 && (v.minor > 4 || (v.minor == 4 && v.build >= 2)));
        }

        // 4 byte: major, minor, build uint16 little-endian
        static FW_version get_FW_version(byte[] buf, int off)
        {
            // Example: bytes 2, 4, 0x0A, 0x00 give version 2.4.10.
            return new FW_version { maior = buf[off], minor = buf[off + 1], build = u16(buf, off + 2) };
        }

        static ushort u16(byte[] buf, int off)
        {
            // Low byte first: bytes 0x34, 0x12 give 0x1234.
            return (ushort)(buf[off] | (buf[off + 1] << 8));
        }

        // testo ASCII fino al primo NUL
        static string get_string(byte[] buf, int off, int len)
        {
            // Encoding.ASCII turns bytes above 0x7F into '?'; a buffer with no NUL keeps all len
            // characters.
            string s = Encoding.ASCII.GetString(buf, off, len);
            int end = s.IndexOf('\0');
            return (end < 0) ? s : s.Substring(0, end);
        }

        // ======================================================= dati per indirizzo
        static int addr_to_pos(int addr)
        {
            if (addr == 252)
                return 0;
            if (addr >= 1 && addr <= 200)
                return addr;
            // Address 0, 201 to 251, and 253 to 255 have no position; callers treat 255 as all
            // nodes.
            return -1;
        }

        static node_item node_at(int addr)
        {
            int pos = addr_to_pos(addr);
            // Positions past node_num and entries with used false count as absent, the same as an
            // empty slot.
            if (pos < 0 || pos >= node_num || table[pos] == null || !table[pos].used)
            {
                return null;
            }
            return table[pos];
        }

        static IEnumerable<node_item> used_nodes()
        {
            // Take limits the scan to the filled part of the table; empty and unused slots are
            // skipped.
            return table.Take(node_num).Where(n => n != null && n.used);
        }

        // nodi toccati da un set: quello dell'indirizzo, o tutti per 255
        static IEnumerable<node_item> nodes_at(int addr)
        {
            node_item node = node_at(addr);
            // A set for an address that is not in the list touches nothing and reports nothing.
            return (addr == 255) ? used_nodes() : ((node != null) ? new[] { node } : new node_item[0]);
        }

        static T copy<T>(T data)
        {
            // A deep copy made by a Json.NET round trip; only what Json.NET serializes by default,
            // public fields and properties, carries over.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(data));
        }

        static bool get_data<T>(int addr, ref T data, Func<node_item, T> field)
        {
            node_item node = node_at(addr);
            if (node == null)
            {
                // On failure data is left as the caller passed it.
                return false;
            }
            // field picks the member to read; the copy keeps page edits from reaching the table
            // until a set_ call stores them.
            data = copy(field(node));
            return true;
        }

        static void set_data(int addr, Action<node_item> set)
        {
            foreach (node_item node in nodes_at(addr))
            {
                set(node);
            }
        }

        public static bool get_node_model(int addr, ref panel_model model)
        {
            return get_data(addr, ref model, n => n.model);
        }

        /// <summary>
        /// The node's LED mode; for 255 that of the most limited panel in the list, as for its feature map.
        /// </summary>
        public static bool get_LED_mode(int addr, ref LED_mode mode)
        {
            // Mode is a plain value, so no copy is made; on failure it is left unchanged.
            node_item node = (addr == 255) ? min_node() : node_at(addr);
            if (node != null)
            {
                mode = node.led_mode;
            }
            return node != null;
        }

        public static bool get_CCT_data(int addr, ref CCT_data data) { return get_data(addr, ref data, n => n.CCT); }
        public static bool get_HSI_data(int addr, ref HSI_data data) { return get_data(addr, ref data, n => n.HSI); }
        public static bool get_RGBW_data(int addr, ref RGBW_data data) { return get_data(addr, ref data, n => n.RGBW); }
        public static bool get_preset_data(int addr, ref preset_data data) { return get_data(addr, ref data, n => n.preset); }
        public static bool get_effect_data(int addr, ref effect_data data) { return get_data(addr, ref data, n => n.effect); }
        public static bool get_DMX_data(int addr, ref DMX_setup_data data) { return get_data(addr, ref data, n => n.DMX); }

        public static bool get_device_setting_data(int addr, out dev_sett_data data)
        {
            // The out parameter must be assigned first, so a missing node yields a new
            // dev_sett_data with its defaults and false.
            data = new dev_sett_data();
            return get_data(addr, ref data, n => n.dev_sett);
        }

        /// <summary>
        /// LED mode, command mode and name are values or strings and are stored as given; the data
        /// objects in the lines between are copied on the way in.
        /// </summary>
        public static void set_LED_mode(int addr, LED_mode mode) { set_data(addr, n => n.led_mode = mode); }
        public static void set_CCT_data(int addr, CCT_data data) { set_data(addr, n => n.CCT = copy(data)); }
        public static void set_HSI_data(int addr, HSI_data data) { set_data(addr, n => n.HSI = copy(data)); }
        public static void set_RGBW_data(int addr, RGBW_data data) { set_data(addr, n => n.RGBW = copy(data)); }
        public static void set_preset_data(int addr, preset_data data) { set_data(addr, n => n.preset = copy(data)); }
        public static void set_effect_data(int addr, effect_data data) { set_data(addr, n => n.effect = copy(data)); }
        public static void set_DMX_setup(int addr, DMX_setup_data data) { set_data(addr, n => n.DMX = copy(data)); }
        public static void set_device_setting(int addr, dev_sett_data data) { set_data(addr, n => n.dev_sett = copy(data)); }
        public static void set_command_mode(int addr, cmd_mode mode) { set_data(addr, n => n.command_mode = mode); }
        public static void set_node_name(int addr, string name) { set_data(addr, n => n.user_name = name); }

        // ======================================================= modello e funzioni
        // il pannello più limitato: tipo più basso, poi modello più basso
        static node_item min_node()
        {
            // Lowest enum value of type, then of model; null when no used node exists, which the
            // two getters below turn into INVALID.
            return used_nodes().OrderBy(n => n.type).ThenBy(n => n.model).FirstOrDefault();
        }

        public static panel_model get_list_minimum_model()
        {
            return min_node()?.model ?? panel_model.INVALID;
        }

        public static panel_type get_list_minimum_type()
        {
            return min_node()?.type ?? panel_type.INVALID;
        }

        /// <summary>
        /// The feature map of the node's model; for 255 that of the most limited model in the list.
        /// </summary>
        public static bool get_node_func_enable_map(int addr, out func_enable_map map)
        {
            panel_model model = panel_model.INVALID;
            bool ok;
            // For 255, success means the list has at least one used node.
            if (addr == 255)
            {
                model = get_list_minimum_model();
                ok = model != panel_model.INVALID;
            }
            else
            {
                ok = get_node_model(addr, ref model);
            }
            // The map is looked up even on failure, then for the model left at INVALID.
            map = panel_utility.get_func_map(model);
            return ok;
        }

        /// <summary>
        /// Colour temperature range in kelvin: the model's range, or 3200-5600 where the model
        /// offers the CCT limit setting and the panel has it on.
        /// </summary>
        public static void get_CCT_limit(int addr, out int low, out int high)
        {
            // Both results are used even when the node is absent: the map of model INVALID and a
            // default dev_sett_data.
            get_node_func_enable_map(addr, out func_enable_map map);
            get_device_setting_data(addr, out dev_sett_data sett);
            low = 2800;
            high = 6500;
            // The limit setting wins over the model's range: with ena_menu_CCT_limit and LIMITED
            // the result is 3200-5600 whatever the range; otherwise K2800_K10000 gives 2800-10000
            // and any other range 2800-6500.
            if (map.ena_menu_CCT_limit && sett.cct_limit == devset_cct_limit.LIMITED)
            {
                low = 3200;
                high = 5600;
            }
            else if (map.CCT_limit == func_map_cct_limit.K2800_K10000)
            {
                high = 10000;
            }
        }

        public static bool is_command_DMX(cmd_mode mode)
        {
            // Only the low seven bits are compared, so a mode with bit 0x80 set and DMX in the
            // rest still counts as DMX.
            return ((ushort)mode & 0x7F) == (ushort)cmd_mode.DMX;
        }

        // ======================================================= stampe
        public static void node_print_item(node_item item, bool full_info, my_debug.page_tag tag)
        {
            string msg = "addr:" + string.Format("{0:D3}", item.address);
            msg += " used:" + (item.used ? "1" : "0");
            msg += " name:" + item.user_name + " BLE:" + item.BLE_name;
            msg += " model:" + panel_utility.get_model_name(item.model);
            // Same seven-bit mask as is_command_DMX, so the name shown ignores bit 0x80.
            msg += " cmd:" + panel_utility.get_cmd_name((cmd_mode)((ushort)item.command_mode & 0x7F));
            msg += " radio:" + FW_vers_to_str(item.FW_radio) + " panel:" + FW_vers_to_str(item.FW_panel);
            my_debug.message_tag(true, msg, tag);
            // The summary line uses the caller's tag, but print_data logs the detail lines under
            // NODE_LIST.
            if (full_info)
            {
                my_debug.message_tag(true, "LED mode:" + panel_utility.LED_mode_to_string(item.led_mode), tag);
                print_data("CCT", item.CCT);
                print_data("HSI", item.HSI);
                print_data("RGBW", item.RGBW);
                print_data("preset", item.preset);
                print_data("effect", item.effect);
                print_data("dev_sett", item.dev_sett);
                print_data("DMX", item.DMX);
            }
        }

        static void print_data(string name, object data)
        {
            // The data goes out as JSON, so each data type prints with its field names.
            my_debug.message_tag(true, name + " " + JsonConvert.SerializeObject(data), page_tag);
        }

        public static void print_CCT_data(CCT_data data) { print_data("CCT", data); }
        public static void print_HSI_data(HSI_data data) { print_data("HSI", data); }
        public static void print_RGBW_data(RGBW_data data) { print_data("RGBW", data); }
        public static void print_preset_data(preset_data data) { print_data("preset", data); }
        public static void print_effect_data(effect_data data) { print_data("effect", data); }
        public static void print_device_setting_data(dev_sett_data data) { print_data("dev_sett", data); }
    }
}
