/*
 * Builds raw device-list records and an OTA descriptor byte by byte at the offsets of
 * device_list_offset and OTA_desc_offset, parses them with node_list, and checks the fields and
 * version strings the pages read. list_init is called before the two records are inserted into the
 * static table, and lookups then go by list position or by node address.
 */
using System.Text;
using CyriLin.common_code;
using Xunit;

namespace CyriLin.Tests
{
    public class NodeListTests
    {
        /// <summary>
        /// Copies the bytes into buf starting at off; buf must be long enough to hold them.
        /// </summary>
        static void put(byte[] buf, int off, params byte[] bytes) => bytes.CopyTo(buf, off);

        static byte[] record(byte addr, panel_model model, byte cmd, string name, byte[] fw_radio)
        {
            // A zeroed 166-byte record; any field not set here stays zero.
            var rec = new byte[166];
            put(rec, (int)device_list_offset.USE_FLG, 1);
            put(rec, (int)device_list_offset.MODEL, (byte)model);
            put(rec, (int)device_list_offset.CMD_MODE, cmd);
            put(rec, (int)device_list_offset.NODE_NUM, addr);
            put(rec, (int)device_list_offset.USER_NAME, Encoding.ASCII.GetBytes(name));
            put(rec, (int)device_list_offset.BLE_NAME, Encoding.ASCII.GetBytes("LU1A0622000A1B2C"));
            put(rec, (int)device_list_offset.FW_RADIO, fw_radio);
            // The last two version bytes are a low-first 16-bit build: 0x2C, 0x01 gives 0x012C =
            // 300, so this prints as 001.002.00300.
            put(rec, (int)device_list_offset.FW_PANEL, 1, 2, 0x2C, 0x01);
            // Two low-first 16-bit values: 0x34, 0x12 gives luminosity 0x1234, and 0xFF, 0x00
            // gives colour temperature 0xFF.
            put(rec, (int)device_list_offset.CCT_DATA, 0x34, 0x12, 0xFF, 0x00);
            return rec;
        }

        [Fact]
        public void Device_list_records_fill_the_table_by_address_as_the_pages_read_it()
        {
            node_list.list_init(debug.my_debug.page_tag.NONE);
            foreach (var rec in new[] {
                record(252, panel_model.SUPERPANEL_30_FULLCOLOR_SOFT, 3, "Key light", new byte[] { 2, 4, 2, 0 }),
                record(1, panel_model.DAYLED_650_MONOCOLOR, 0x82, "Fill", new byte[] { 2, 4, 1, 0 }) })
            {
                var raw = rec;
                var item = new node_list.node_item();
                // get_list_record fills item from the raw record and must return true for both
                // records.
                Assert.True(node_list.get_list_record(ref raw, ref item));
                node_list.list_insert(ref item, debug.my_debug.page_tag.NONE, false);
            }

            var node = new node_list.node_item();
            Assert.True(node_list.get_nodedata_listpos(1, ref node));
            Assert.Equal(("Fill", "LU1A0622000A1B2C", panel_model.DAYLED_650_MONOCOLOR, (byte)1), (node.user_name, node.BLE_name, node.model, node.address));
            // Command mode 0x82 must count as DMX; mode 3 on the other record must not.
            Assert.True(node_list.is_command_DMX(node.command_mode));
            Assert.False(node.FW_major_24X);                                   // radio 2.4.1
            // Radio bytes 2, 4, 1, 0 print as major, minor, then the low-first build:
            // 002.004.00001.
            Assert.Equal("002.004.00001", node_list.FW_vers_to_str(node.FW_radio));
            Assert.Equal("001.002.00300", node_list.FW_vers_to_str(node.FW_panel));

            Assert.True(node_list.get_node_data_addr(252, ref node));
            Assert.True(node.FW_major_24X);                                    // radio 2.4.2
            Assert.False(node_list.is_command_DMX(node.command_mode));
            var cct = new CCT_data();
            Assert.True(node_list.get_CCT_data(252, ref cct));
            Assert.Equal((0x1234, 0xFF), (cct.luminosity, cct.colour_temp));

            // All mode: no single node, and the panels can be opened together only if each can.
            Assert.False(node_list.get_node_data_addr(255, ref node));
            // The failed lookup still overwrites node: the flag set by the address 252 lookup is
            // cleared.
            Assert.False(node.FW_major_24X);
            // Of the mono and full colour models inserted, the mono one must be the minimum.
            Assert.Equal(panel_model.DAYLED_650_MONOCOLOR, node_list.get_list_minimum_model());
        }

        [Fact]
        public void OTA_descriptor_gives_model_name_and_versions_and_a_wrong_magic_is_rejected()
        {
            var db8 = new byte[64];
            put(db8, (int)OTA_desc_offset.START_ID, 0x55, 0xAA);
            put(db8, (int)OTA_desc_offset.MODEL, (byte)panel_model.DAYLED_650_DUALCOLOR);
            put(db8, (int)OTA_desc_offset.RAD_FW_VERS, 2, 5, 10, 0);
            put(db8, (int)OTA_desc_offset.PAN_FW_VERS, 3, 0, 0x39, 0x30);
            put(db8, (int)OTA_desc_offset.NAME, Encoding.ASCII.GetBytes("Back light"));
            put(db8, (int)OTA_desc_offset.END_ID, 0xAA, 0x55);

            var item = new node_list.node_item();
            Assert.True(node_list.get_OTA_descriptor(ref db8, ref item));
            Assert.Equal(("Back light", panel_model.DAYLED_650_DUALCOLOR, panel_type.DUALCOLOR), (item.user_name, item.model, item.type));
            Assert.Equal("002.005.00010", node_list.FW_vers_to_str(item.FW_radio));
            // 0x39, 0x30 read low byte first is 0x3039 = 12345.
            Assert.Equal("003.000.12345", node_list.FW_vers_to_str(item.FW_panel));
            Assert.True(item.FW_major_24X);

            // Clearing only the second end-marker byte is enough to make the descriptor rejected.
            db8[(int)OTA_desc_offset.END_ID + 1] = 0;
            Assert.False(node_list.get_OTA_descriptor(ref db8, ref item));
        }
    }
}
