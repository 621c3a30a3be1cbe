using System;
using System.Linq;
using Talralor.BleLibrary.Remote;

using CyriLin.my_code;
using CyriLin.debug;
using CyriLin.BLE_device;
using Talralor.BleLibrary;

namespace CyriLin.common_code
{
    /// <summary>
    /// Non-blocking state machines for reading the node table status and switching nodes to TX. The
    /// start method must run before the matching handler, because each handler dereferences a
    /// return object that only the start method creates.
    /// </summary>
    public static class node_utility
    {
        // act 12/6/2020: valori di ritorno per l'operazione di LETTURA TABELLA NODI.
        // questi valori in uscita possono/devono essere ritrasferiti nelle variabili gloabali
        //

        // act 6/6/2020: questo stato della macchina renderà disponibile il risultato per la UI.
        //
        private static nodetab_stat_ret retval_ndtab { get; set; }

        /// <summary>
        /// The members after START number upward from 1 in declaration order.
        /// </summary>
        private enum nodestat_st
        {
            START = 1,
            WAIT,
            READ_SR,
            FW_DEV_242,
            DONE,
            TIMEOUT
        }
        //
        private static switch_ret retval_swtx { get; set; }
        public enum switch_st
        {
            START = 1,  // idle
            READ_SR,    // avvio switch TX richiesta scrivendoil registro
            WAIT,
            SWITCH_DONE,
            END_WAIT,
            GET_STAT,
            GET_MAP,
            TIMEOUT
        }

        /// <summary>
        /// The two machines keep separate state, but they share local_page_tag and the millisecond
        /// timestamps held in static fields.
        /// </summary>
        private static nodestat_st st_nodetab{ get; set; }    // stato della macchina di stato per leggere tab. nodi
        private static switch_st st_switch { get; set; }      // stato della invio comando switch TX /RX

        private static long basetime_ms;    // tempo di base del display
        private static long start_ms;       // tempo di base dell'inizio byteram op.
        private static CyriLin.debug.my_debug.page_tag local_page_tag; // pag. di invocazione
        private static int nodetab_timeout;  // riporta il numero di timeout da aggiornare
        private static long switch_start_ms;// contiene il numero di ms per l'avvio dell'op. di SwitchTX
        private static long switch_end_ms;  // contiene il numero di ms per il termine dell'op. di SwitchTX

        /// <summary>
        /// Set by READ_SR in the switch machine, and WAIT measures its 200 ms pause from this
        /// value.
        /// </summary>
        private static long read_delay_ms;  // delay in ms tra richieste di stato di SR
        private static int max_read;        // ripetizioni della lettura di Sr

        private static string msg_get_node_status = "<get_nodetab_status>";
        /// <summary>
        /// Reset only selects START and clears FW_over_242. The other result fields keep their
        /// previous values until the next handler call overwrites them.
        /// </summary>
        public static void get_nodetab_status_start( CyriLin.debug.my_debug.page_tag page_tag)
        {
            local_page_tag = page_tag;
            // retvel from here !
            if (retval_ndtab == null)
                retval_ndtab = new nodetab_stat_ret();

            st_nodetab = nodestat_st.START; // start machina stati di lettura stato nodi

            //act 12/6/2022: reset variabile gloabale FW_1
            retval_ndtab.FW_over_242 = false;
            //end act  
        }

        // 29/09/2020 verifica radio visibili
        public static nodetab_stat_ret get_nodetab_status_hand()
        {
            byte nsr;
            byte nrv;

            long milli_counter;
            // A single timestamp is taken per call, so every comparison in this pass uses the same
            // instant.
            milli_counter = global_data.timebase_ms.ElapsedMilliseconds;

            // act 12/6/2020: start a false, dev'essere settato a true dove necessario
            // questo è per esempio usato per reinizializzare il display lette, se la tabella dei nodi cambia.
            //
            retval_ndtab.changed = false;
            // end act 
            
            switch(st_nodetab)
            {
                // _start_
                case nodestat_st.START :

                    // This case runs once per start. It logs, takes one status snapshot, and picks
                    // the next state immediately without waiting.
                    retval_ndtab.exit_code = nodetab_stat_exc.RUN;

                    start_ms = milli_counter;
                    basetime_ms = milli_counter;
                    caracteristic_read_write.read_status_register(true);

                    debug.my_debug.message_tag(true, msg_get_node_status + "start", local_page_tag);

                    // Only firmware at 2.4.2 or later exposes the table status. Older nodes go to
                    // FW_DEV_242 and never reach WAIT or TIMEOUT.
                    if (App.peripheral.FW_vers_over_242)
                        {
                        // nei dev del progetto CYRILIN i FW 2.4.2  prevedono la tab. nodi in byte_ram.

                        debug.my_debug.message_tag(true, "<nodi con FW (2.4.2) o superiore>", local_page_tag);

                        //act 12/6/2022: true  se FW del nodo >= 2.4.2;
                        retval_ndtab.FW_over_242 = true;
                        //end act

                        // check tabella !
                        nsr = caracteristic_read_write.get_node_tab_status();
                        nrv = caracteristic_read_write.get_totale_nodi();

                        String msg_out = "nodi_visibili = ";
                        msg_out += string.Format("{0:D3}  ", nrv);
                        msg_out += "status = ";
                        msg_out += string.Format("{0:X2}", nsr);

                        debug.my_debug.message_tag(true, msg_out, local_page_tag);

                        // With one or zero visible nodes there is nothing to wait for, so the
                        // machine ends DONE and count_down keeps whatever value it had from
                        // earlier.
                        if (nrv > 1)
                        {
                            // This allows 100 extra polls spaced by more than 250 ms each, which
                            // is roughly 25 s before TIMEOUT.
                            nodetab_timeout = 100;  //  go to next state
                            //act 12/6/2020: 
                            retval_ndtab.changed = true;
                            //end act
                            st_nodetab = nodestat_st.WAIT;
                        }
                        else
                            st_nodetab = nodestat_st.DONE;

                    }
                    else
                    {
                        // vecch dev senza tabella nel registro SR viene cmq ritornato ok!
                        // il controllo sulla verifica tabella e validità collegamenti viene
                        // gestito e forzato nella UI con failure se la tab nodi non è valida.
                        //
                        debug.my_debug.message_tag(true, "<nodi con FW precedenti a (2.4.2)>", local_page_tag);
                        st_nodetab = nodestat_st.FW_DEV_242 ;
                    }
                    
                    break;

                // wait n msec
                //
                case nodestat_st.WAIT :

                    retval_ndtab.exit_code = nodetab_stat_exc.RUN;

                    // The strict greater-than means at least 251 ms must pass. The throttle
                    // depends on how often the handler is polled.
                    if ( (milli_counter - basetime_ms) > 250)
                    {
                        // fisica la lettura di stato.
                        basetime_ms = milli_counter; 
                        st_nodetab = nodestat_st.READ_SR;
                    }
                    break;

                // read status del registro 
                case nodestat_st.READ_SR:

                    retval_ndtab.exit_code = nodetab_stat_exc.RUN;

                    caracteristic_read_write.read_status_register(false);
                    nsr = caracteristic_read_write.get_node_tab_status();


                    // Bit 0 of the table status byte ends the wait. The other bits are ignored
                    // here.
                    if ((nsr & 0x01) == 0x01)
                        st_nodetab = nodestat_st.DONE;
                    else
                    {
                        // check timeout 
                        if (nodetab_timeout > 0)
                        {
                            // The countdown is only decremented while it is above 0. The poll made
                            // when it reaches 0 gives TIMEOUT, so there are 101 reads in all.
                            nodetab_timeout--;
                            //act 12/6/2020:
                            retval_ndtab.changed = true;
                            // end act
                            st_nodetab = nodestat_st.WAIT;
                        }
                        else
                            st_nodetab = nodestat_st.TIMEOUT;
                    }

                    break;

                // vecchi node FW a 2.4.0 o comunque non compatibile
                // non va in timeout per compatibilità su test.
                case nodestat_st.FW_DEV_242 :
                    // This is terminal and repeats on every call, so the caller must treat
                    // FW_PREV_242 as an end state.
                    retval_ndtab.exit_code = nodetab_stat_exc.FW_PREV_242;
                    break;
                
                case nodestat_st.DONE:

                    retval_ndtab.exit_code = nodetab_stat_exc.DONE;

                    break;

                case nodestat_st.TIMEOUT:
                    retval_ndtab.exit_code = nodetab_stat_exc.TIMEOUT;
                    break;

                // This is reached only if st_nodetab was never set, which leaves it at the enum
                // default 0.
                default:
                    retval_ndtab.exit_code = nodetab_stat_exc.INVALID;
                    break;
            }

            // valore di timer per info aggiornamento UI.
            // per UI !
            retval_ndtab.count_down = nodetab_timeout;
            return retval_ndtab;
        }

        private static string msg_BLE_node_setup= "BLE_node_setup";
        public static void node_setup(CyriLin.debug.my_debug.page_tag page_tag)
        {
            // impostazioni comuni a tutte le operazioni di configurazione nodi
            //

            debug.my_debug.metod_tag_start (true, msg_BLE_node_setup, page_tag);

            // selezione modalità operativa e tipo RX normale - comune x tutte le op. di cfg
            user_interface_API.select_normal_operation();
            // connessione
            user_interface_API.on_page_connection_entry();  // added 04/10/2020
            // ---

            debug.my_debug.metod_tag_end(true, msg_BLE_node_setup, page_tag);
        }

        private static string msg_BLE_switch_tx = "BLE_switch_tx";
        /// <summary>
        /// Resetting only the state means the returned object keeps its last counts until READ_SR
        /// updates them.
        /// </summary>
        public static void switch_tx_start(CyriLin.debug.my_debug.page_tag page_tag)
        {
            local_page_tag = page_tag;

            if (retval_swtx == null)
                retval_swtx = new switch_ret();

            st_switch = switch_st.START; // start machina stati switch
        }
        public static switch_ret switch_tx_hand()
        {
            long milli_counter;
            milli_counter = global_data.timebase_ms.ElapsedMilliseconds;

            retval_swtx.update = false;

            switch (st_switch)
            {
                // _start_
                case switch_st.START :

                    retval_swtx.exit_code = switch_tx_exc.RUN;

                    switch_start_ms = milli_counter;

                    debug.my_debug.message_tag(true, msg_BLE_switch_tx, local_page_tag);

                    // The TX command is sent once, and the later states only poll the status
                    // register for the result.
                    user_interface_API.set_BLEnode_TX();

                    // tempo max attesa in relazione al numero di nodi totæli,
                    int nt;
                    // One is subtracted from the node total so that one entry is left out of the
                    // count. If the total is 0 this gives -1, which falls into the 100-read tier.
                    nt = caracteristic_read_write.get_totale_nodi() - 1;  // 29/09/2020 - elimino cord

                    // The number of retries grows with node count. For example, 15 nodes gives 150
                    // retries at more than 200 ms each, which is at least 30 s.
                    if ( nt <= 10)
                        max_read = 100;
                    else if (nt > 10 && nt <= 20)
                        max_read = 150;
                    else
                        max_read = 200;


                    st_switch = switch_st.READ_SR;

                    break;



                // read status del registro 
                case switch_st.READ_SR :

                    retval_swtx.exit_code = switch_tx_exc.RUN;
                    // This is reported before the decrement, so the UI lags one poll behind the
                    // real remaining count.
                    retval_swtx.count_down = max_read;

                    read_delay_ms = milli_counter;

                    caracteristic_read_write.read_status_register(false);

                    // debug : vedo se cambio
                    if (caracteristic_read_write.is_SR_changed())
                        caracteristic_read_write.print_SR();


                    node_func_mode x;
                    x = caracteristic_read_write.get_func_mode();

                    // aggiornamento info per UI - ultima richiesta e -> break
                    retval_swtx.nodi_totali = caracteristic_read_write.get_totale_nodi() - 1;  // 29/09/2020 elimino cord
                    retval_swtx.nodi_in_RX = caracteristic_read_write.get_node_ready();
                    retval_swtx.update = true;

                    // act 01/06/2020: controllo se il nsr=node status register ok
                    if (x == node_func_mode.NODE_ST_TX)
                    {
                        st_switch = switch_st.SWITCH_DONE;
                        switch_end_ms = milli_counter;
                    }
                    else
                    {
                        // check timeout 
                        if (max_read > 0)
                        {
                            max_read--;
                            st_switch = switch_st.WAIT;
                        }
                        else
                            st_switch = switch_st.TIMEOUT;
                    }

                    break;

                // wait n msec
                //
                case switch_st.WAIT:

                    retval_swtx.exit_code = switch_tx_exc.RUN;

                    // The delay is measured from the start of the previous read, not from when
                    // WAIT was entered.
                    if ((milli_counter - read_delay_ms) > 200 )
                    {
                        // fisica la lettura di stato.
                        st_switch = switch_st.READ_SR;
                    }
                    break;

                    // lo switch avviene quando SR viene letto
                    // per utimo
                case switch_st.SWITCH_DONE:
                    retval_swtx.exit_code = switch_tx_exc.DONE;
                    break;

                case switch_st.TIMEOUT:
                    retval_swtx.exit_code = switch_tx_exc.TIMEOUT;
                    break;

                default:
                    retval_swtx.exit_code = switch_tx_exc.INVALID;
                    break;
            }

            return retval_swtx;
        }

        // label per BLE_nam_cfg.cs
        public static bool old_firmware_version(string name)
        {
            // Any name with this prefix counts as old firmware, and the match is case-sensitive. A
            // null name throws.
            if (name.StartsWith("GALMETRO"))
                return true;
            else
                return false;
        }


        // indirizzo di base del nodo in mesh dall'index dell'array node_item
        // > 200 logic address -  == 255   
        public static Int32 index_to_node_address(Int32 index)
        {
            // Indexes from 201 to 254, negative indexes and anything above 255 map to 0. Index 0
            // maps to 252.
            Int32 laddr = 0;
            if (index == 0)
            {
                laddr = 252;
            }
            else if (index >= 1 && index <= 200)
            {
                laddr = index;
            }
            else if (index == 255)
            {
                laddr = index;
            }
            return laddr;
        }
    }
}
