using Talralor.BleLibrary.Remote;
using CyriLin.BLE_device;
using CyriLin.debug;
using System;
using System.Linq;

namespace CyriLin.common_code
{
    //8 act: 17/6/2020: tipi propri per la funzione di aggiornamento node via updater OTA - dev'essere
    // compatibilì con la macchina stati OTA - switch_OTA_update_disco() - in - global_data.- unica interfaccia usato
    // per la pagina mainPage !. 
    public class OTA_hand_ret
    {
        /// <summary>
        /// The caller polls this single mutable instance. The update flag is true only on the call
        /// that inserted a node.
        /// </summary>
        public OTA_hand_exc exit_code;      // indica lo stato d'uscita
        public int num_device;
        public int curr_device;             
        public bool update;
        public string name;

    }
    /// <summary>
    /// Scans every discovered peripheral one after another. It connects to each node that has newer
    /// firmware, reads DB8, disconnects, and stores a node_item for every peripheral.
    /// </summary>
    internal static class ota_node_utility
    {
        enum OTA_hand_st
        {
            INIT,
            START,
            SELECT_DEV,
            CONNECT,
            GET_INFO,
            UNCONNECT,
            INSERT_GO_TO_NEXT,
            DONE,
            ERROR,
            NO_DEVICE
        }
        static CyriLin.debug.my_debug.page_tag loc_page_tag;
        static OTA_hand_ret retval_OTA_hand;
        static int curr_device, num_device;
        static bool old_FW_version;
        static OTA_hand_st st_OTA_disco;
        static bool st_first;
        static IPeripheral curr_peripheral;
        /// <summary>
        /// This is a shared 64-byte buffer that GET_INFO overwrites for each device. It is only
        /// valid for the device currently being processed.
        /// </summary>
        static byte[] DB8 = new byte[8 * 8];
        //------
        // inizia la procedura OTA !
        public static void OTA_select_start(debug.my_debug.page_tag page_tag)
        {
            loc_page_tag = page_tag;

            // retvel from here !
            if (retval_OTA_hand == null)
                retval_OTA_hand = new OTA_hand_ret();

            // The handler dereferences retval_OTA_hand, so this method must be called first.
            st_OTA_disco = OTA_hand_st.START;
        }

        // chiamato in loop finchè non torna DONE o ERROR
        public static OTA_hand_ret OTA_select_hand()
        {
            OTA_hand_st st_new;
            retval_OTA_hand.update = false;
            switch (st_OTA_disco)
            {
                // _start_
                case OTA_hand_st.START:

                    retval_OTA_hand.exit_code = OTA_hand_exc.RUN;

                    // effettuo la discovery per avere tutti i dispositivi:
                    if (App.discovery.node_discovery_get_list_init
                        (out num_device) == true)
                    {
                        // ok comunicazione alla UI il num. di periferiche
                        string msg1 = "individuati numero : " + string.Format("{0:D2}", num_device) + " periferici";
                        debug.my_debug.message_tag(true, msg1, loc_page_tag);

                        // comunica al chiamante il num device utile per le
                        // iterazioni successive.
                        retval_OTA_hand.num_device = num_device;

                        // cvari di stato
                        node_list.list_init(loc_page_tag);
                        curr_device = 0;
                        st_new = OTA_hand_st.SELECT_DEV;
                    }
                    else
                    {
                        // no device: the OTA list is left empty
                        node_list.list_init(loc_page_tag);
                        st_new = OTA_hand_st.NO_DEVICE;
                    }

                    st_OTA_disco = st_new;
                    break;

                // seleziono il device
                case OTA_hand_st.SELECT_DEV:

                    retval_OTA_hand.exit_code = OTA_hand_exc.RUN;

                    my_debug.debug_CRLF(); // act
                    // Failing to select any one device stops the whole scan with ERROR, and
                    // devices already inserted stay in the list.
                    curr_peripheral = App.discovery.node_discovery_select_curr_perif(curr_device, false);
                    if (curr_peripheral != null)
                    {
                        // comunica alla UI il nome del periferico !
                        App.discovery.print_curr_perif(curr_device, loc_page_tag);

                        // verifica se la versione del FW è vecchia, no read DB8
                        if (ota_node_utility.old_firmware_version(curr_peripheral.Name))
                        {
                            debug.my_debug.message_tag(true, "<vecchia versione FW> dati versione non dispononibili", loc_page_tag);
                            old_FW_version = true;
                            st_new = OTA_hand_st.INSERT_GO_TO_NEXT;
                        }
                        else
                        {
                            old_FW_version = false;
                            // st_first makes the following CONNECT poll start the connection, and
                            // later polls then only check its progress.
                            st_first = true;
                            st_new = OTA_hand_st.CONNECT;
                        }
                    }
                    else
                        st_new = OTA_hand_st.ERROR;

                    st_OTA_disco = st_new;
                    break;

                // connessione al periferico corrente
                case OTA_hand_st.CONNECT:

                    retval_OTA_hand.exit_code = OTA_hand_exc.RUN;

                    if (st_first == true)
                    {
                        st_first = false;
                        if (node_connection.connect_start(curr_peripheral, loc_page_tag) == true)
                        {
                            debug.my_debug.message_tag(true, "avvio_connessione_nodo", loc_page_tag);
                        }
                        else
                        {
                            debug.my_debug.message_tag(true, "errore_avvio_connessione", loc_page_tag);
                            st_OTA_disco = OTA_hand_st.ERROR;
                        }
                    }
                    else
                    {
                        // DONE moves on to GET_INFO; BLE_ERROR, INVAL_PER and TIMEOUT end the
                        // scan, as a failed disconnect does.
                        switch (node_connection.connect_hand().exit_code)
                        {
                            case connect_exc.RUN:
                                break;
                            case connect_exc.BLE_ERROR:
                                st_OTA_disco = OTA_hand_st.ERROR;
                                break;
                            case connect_exc.INVAL_PER:
                                st_OTA_disco = OTA_hand_st.ERROR;
                                break;
                            case connect_exc.TIMEOUT:
                                st_OTA_disco = OTA_hand_st.ERROR;
                                break;
                            case connect_exc.DONE:
                                st_OTA_disco = OTA_hand_st.GET_INFO;
                                break;
                        }
                    }
                    break;

                case OTA_hand_st.GET_INFO:
                    retval_OTA_hand.exit_code = OTA_hand_exc.RUN;

                    // oss. qui non gestisco TIMEOUT SE il nodo non risponde
                    App.peripheral.read_DB8(ref DB8);
                    // vado a disconnettere il corrente 
                    st_first = true;
                    st_OTA_disco = OTA_hand_st.UNCONNECT;
                    break;

                case OTA_hand_st.UNCONNECT:

                    retval_OTA_hand.exit_code = OTA_hand_exc.RUN;

                    if (st_first == true)
                    {
                        st_first = false;
                        if (node_connection.unconnect_start(loc_page_tag) == true)
                        {
                            debug.my_debug.message_tag(true, "<avvio_sconnessione_nodo>", loc_page_tag);
                        }
                        else
                        {
                            debug.my_debug.message_tag(true, "<errore_avvio_sconnessione>", loc_page_tag);
                            st_OTA_disco = OTA_hand_st.ERROR;
                        }
                    }
                    else
                    {
                        // Unlike CONNECT, a disconnect error or timeout here ends the scan.
                        switch (node_connection.unconnect_wait().exit_code)
                        {
                            case connect_exc.RUN:
                                break;
                            case connect_exc.DONE:
                                st_OTA_disco = OTA_hand_st.INSERT_GO_TO_NEXT;
                                break;
                            case connect_exc.BLE_ERROR:
                            case connect_exc.TIMEOUT:
                                st_OTA_disco = OTA_hand_st.ERROR;
                                break;
                        }
                    }

                    break;

                case OTA_hand_st.INSERT_GO_TO_NEXT:
                    retval_OTA_hand.exit_code = OTA_hand_exc.RUN;
                    retval_OTA_hand.update = true;

                    node_list.node_item curr_item;
                    curr_item = new node_list.node_item();
                    if (old_FW_version == true)
                    {
                        // non ci sono dati DB8: quindi inserisco lname solo
                        // tutto il resto a default
                        ota_node_utility.get_OTA_old_version_info(curr_peripheral.Name, ref curr_item);
                    }
                    else
                    {
                        // The item is decoded from the DB8 buffer of the current device. The BLE
                        // name is set afterwards so that it overrides whatever the descriptor
                        // held.
                        node_list.get_OTA_descriptor(ref DB8, ref curr_item);
                        curr_item.BLE_name = curr_peripheral.Name;
                    }

                    // print - debug
                    node_list.node_print_item(curr_item, false, loc_page_tag);

                    // inserisco in tab nodi il processato
                    node_list.list_insert(ref curr_item, loc_page_tag, true);


                    // itera prossimo device o exit
                    if (curr_device < (num_device - 1))
                    {
                        curr_device++;
                        st_new = OTA_hand_st.SELECT_DEV;
                    }
                    else
                    {
                        st_new = OTA_hand_st.DONE;
                    }

                    // pe TRACE numero device processati-
                    retval_OTA_hand.curr_device = curr_device + 1;
                    retval_OTA_hand.name = curr_item.BLE_name;
                    //---

                    st_OTA_disco = st_new;
                    break;


                case OTA_hand_st.DONE:
                    retval_OTA_hand.exit_code = OTA_hand_exc.DONE;
                    break;

                case OTA_hand_st.ERROR:
                    retval_OTA_hand.exit_code = OTA_hand_exc.BLE_ERROR;
                    break;

                // A scan that found no device is done, with an empty list.
                case OTA_hand_st.NO_DEVICE:
                    retval_OTA_hand.exit_code = OTA_hand_exc.DONE;
                    break;
            }

            // INIT has no case, so the exit code keeps its previous value.
            return retval_OTA_hand;
        }

        // sempre la stessa
        public static bool old_firmware_version(string name)
        {
            if (name.StartsWith("GALMETRO"))
                return true;
        else
            return false;
        }

        // ----
        // insert fittizio di un device precedente
        // ....
        private static void get_OTA_old_version_info(string name, ref node_list.node_item curr_item)
        {
            FW_version FW_ver;
            FW_ver = new FW_version();

            curr_item.used = true;    // indica il p item in uso o no
            curr_item.user_name = name;  // nome utente x gestore
            curr_item.BLE_name = name;    // nome BLE
            // no device info in the old dev
            curr_item.model = panel_model.INVALID;
            // no version info in the old dev
            curr_item.FW_radio = FW_ver;
            curr_item.HW_radio = 0;
            curr_item.FW_panel = FW_ver;
            curr_item.HW_panel = 0;
        }

        //----
    }
}
