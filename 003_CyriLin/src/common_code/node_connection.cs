/*
 * Drives the connection and disconnection of the single peripheral kept in App.peripheral as two
 * polled state machines. A start method prepares that peripheral, subscribes
 * nodeconn_state_changed to its StateChanged event, records a start time and launches the
 * asynchronous link operation. The caller must then poll connect_hand or unconnect_wait until the
 * exit code leaves RUN. The event handler only records the newest states and raises a flag, and
 * the polling methods consume that flag. All shared data lives in static fields, and both machines
 * return the same result object.
 */
using Talralor.BleLibrary.Extension;
using Talralor.BleLibrary.Remote;
using CyriLin.debug;
using CyriLin.my_code;
using CyriLin.peripheral;
using Xamarin.Forms;
using System;


namespace CyriLin.common_code
{
    static class node_connection
    {
        /// <summary>
        /// Internal states of both machines. RUN starts at 1, so a field still holding 0 matches no
        /// case, and the polling methods report INVALID.
        /// </summary>
        public enum connect_st
        {
            RUN = 1,
            DONE,
            BLE_ERROR,
            INVAL_PER,
            TIMEOUT
        };


        /// <summary>
        /// Debug tag of the page that made the last start call; both machines log with it.
        /// </summary>
        static my_debug.page_tag loc_pagetag;
        static PeripheralState perif_curr_st;
        static PeripheralState perif_prev_st;
        /// <summary>
        /// Timer reading taken at the last start call; the connect and disconnect timeouts are both
        /// measured from it.
        /// </summary>
        static Int64 connec_start_ms;
        /// <summary>
        /// One result object shared by both machines and returned by reference, so a caller that
        /// keeps it sees its fields overwritten on the next poll.
        /// </summary>
        static connect_ret conn_retval = new connect_ret();
        /// <summary>
        /// Set by the event handler and cleared by the polling method that reads it. If several
        /// events arrive between polls, only the last pair of states survives.
        /// </summary>
        static Boolean ll_state_changed;
        static Boolean connection_failure; // se true significa che la connessione al link layer un crash

        /// <summary>
        /// Passed to the library as the connect or disconnect timeout. The polling methods give up
        /// 100 ms after it, so with 10000 ms a TIMEOUT is reported once more than 10100 ms have
        /// passed.
        /// </summary>
        static int connection_timeout; // timeout connessione in millisec
        static connect_st st_connect;
        static connect_st st_unconnect;


        public static bool is_connected ()
        {
            bool ritorno = false;

            // A null peripheral counts as not connected instead of throwing.
            if(((App.peripheral != null) && (App.peripheral.State == PeripheralState.Connected)))
            {
                ritorno = true;
            }

            return ritorno;
        }

        public static bool is_idle ()
        {
            bool ritorno = false;

            // Reads the same shared peripheral; with none created, both this and is_connected
            // return false.
            if ((App.peripheral != null) && (App.peripheral.State == PeripheralState.Idle))
            {
                ritorno = true;
            }

            return ritorno;
        }




        // ########## MANNAGEMENT  CONNSESSIONE PERIFERICO ##########

        //bool connect_start(IPeripheral perif)
        //         => prepara connessione a periferico remoto
        //input   :
        //          IPeripheral perif : periferico a cui collegarsi
        //output  : true      => successo
        //          false     => fallimento
        //effetti collaterali : virtuale
        public static bool connect_start(IPeripheral perif, my_debug.page_tag page_tag)
        {
            // Stored first so that the polling messages go to the caller's page.
            loc_pagetag = page_tag;

            // Crea la struttura di ritorno se non ancora presente
            if (conn_retval == null)
            {
                conn_retval = new connect_ret();
            }

            // crea oggetto in memoria peripheral e prepara connessione
            App.peripheral = new Galmetro_Peripheral(perif);
            if (App.peripheral != null)
            {
                // The start time is taken before the connection is launched, so the timeout in
                // connect_hand covers the whole attempt.
                connec_start_ms = global_data.timebase_ms.ElapsedMilliseconds;

                // The handler is attached before EstablishAsync so that no state change of this
                // attempt is missed.
                App.peripheral.StateChanged += nodeconn_state_changed;
                connection_timeout = 10000;
                App.peripheral.ConnectTimeout = connection_timeout;
                // Not awaited: progress is seen only through StateChanged and repeated
                // connect_hand calls.
                App.peripheral.EstablishAsync();

                st_connect = connect_st.RUN;
                return (true);
            }
            else
            {
                st_connect = connect_st.INVAL_PER;
                return (false);
            }



        }




        //         connect ret connect_hand()
        //           => wait connessione - macchina a stati
        //input   : nessuno
        //output  : esito connessione
        //effetti collaterali : sconosciuti
        public static connect_ret connect_hand()
        {
            // The reported state is the last one seen by the event handler, even when no new event
            // arrived.
            conn_retval.ll_state = perif_curr_st;
            Int64 curr_time = global_data.timebase_ms.ElapsedMilliseconds;
            conn_retval.change = false;

            switch (st_connect)
            {

                case connect_st.RUN:
                    conn_retval.exit_code = connect_exc.RUN;
                    // A call that consumes a state change only reports it. The connected and
                    // timeout checks run on the following call, so at least one extra poll is
                    // needed after the link comes up.
                    if (ll_state_changed == true)
                    {
                        ll_state_changed = false;
                        conn_retval.change = true;
                        conn_retval.ll_state = perif_curr_st;
                        if (perif_curr_st == PeripheralState.Idle)
                        {
                            // A fall back to Idle from a state ordered between Idle and Connected
                            // in the PeripheralState enum means the attempt failed midway. A drop
                            // to Idle from any other state leaves the machine in RUN.
                            if ((perif_prev_st > PeripheralState.Idle) && (perif_prev_st < PeripheralState.Connected))
                            {
                                st_connect = connect_st.BLE_ERROR;
                                my_debug.message_tag(true, "connessione fallita", loc_pagetag);
                            }
                        }
                    }
                    else
                    {
                        if (perif_curr_st == PeripheralState.Connected)
                        {
                            my_debug.message_tag(true, "connessione completata", loc_pagetag);
                            st_connect = connect_st.DONE;
                        }
                        else if (curr_time - connec_start_ms > (connection_timeout + 100))
                        {
                            my_debug.message_tag(true, "timeout connessione", loc_pagetag);
                            st_connect = connect_st.TIMEOUT;
                        }
                    }
                    break;

                // Final states are sticky: every later call returns the same exit code until a new
                // start call.
                case connect_st.DONE:
                    conn_retval.exit_code = connect_exc.DONE;
                    break;

                case connect_st.BLE_ERROR:
                    conn_retval.exit_code = connect_exc.BLE_ERROR;
                    break;

                case connect_st.TIMEOUT:
                    conn_retval.exit_code = connect_exc.TIMEOUT;
                    break;

                case connect_st.INVAL_PER:
                    conn_retval.exit_code = connect_exc.INVAL_PER;
                    break;

                default:
                    conn_retval.exit_code = connect_exc.INVALID;
                    break;
            } //end switch st_connect


            return (conn_retval);
        }


        // bool unconnect_start ()
        //   => prepara disconnessione a periferico remoto correntemente in uso
        //input   : my_debug.page_tag page_tag => tag per i messaggi di debug
        //output  : true      => successo
        //          false     => fallimento
        //effetti collaterali : virtuale
        public static bool unconnect_start(my_debug.page_tag page_tag)
        {
            loc_pagetag = page_tag;

            // Crea la struttura di ritorno se non ancora presente
            if (conn_retval == null)
            {
                conn_retval = new connect_ret();
            }

            if (App.peripheral != null)
            {
                // Disconnection reuses the start time, timeout value, flag and event handler of
                // connection, so the two machines must not run at the same time.
                connec_start_ms = global_data.timebase_ms.ElapsedMilliseconds;

                App.peripheral.StateChanged += nodeconn_state_changed;
                connection_timeout = 10000;
                App.peripheral.DisconnectTimeout = connection_timeout;
                App.peripheral.TeardownAsync();

                st_unconnect = connect_st.RUN;
                return (true);
            }
            else
            {
                // With no peripheral, disconnection reports BLE_ERROR rather than INVAL_PER, and
                // unconnect_wait has no INVAL_PER case.
                st_unconnect = connect_st.BLE_ERROR;
                return (false);
            }



        }


        //         connect ret unconnect_wait()
        //           => wait disconnessione - macchina a stati
        //input   : nessuno
        //output  : esito disconnessione
        //effetti collaterali : sconosciuti
        public static connect_ret unconnect_wait()
        {
            conn_retval.ll_state = perif_curr_st;
            Int64 curr_time = global_data.timebase_ms.ElapsedMilliseconds;
            conn_retval.change = false;

            switch (st_unconnect)
            {

                case connect_st.RUN:
                    conn_retval.exit_code = connect_exc.RUN;
                    // A consumed event is only flagged here. The Idle check runs on the next call,
                    // and reaching Idle by any path counts as success.
                    if (ll_state_changed == true)
                    {
                        ll_state_changed = false;
                        conn_retval.change = true;
                    }
                    else
                    {
                        if (perif_curr_st == PeripheralState.Idle)
                        {
                            my_debug.message_tag(true, "sconnessione completata", loc_pagetag);
                            st_unconnect = connect_st.DONE;
                        }
                        else if (curr_time - connec_start_ms > (connection_timeout + 100))
                        {
                            my_debug.message_tag(true, "timeout sconnessione", loc_pagetag);
                            st_unconnect = connect_st.TIMEOUT;
                        }
                    }
                    break;

                case connect_st.DONE:
                    conn_retval.exit_code = connect_exc.DONE;
                    break;

                case connect_st.BLE_ERROR:
                    conn_retval.exit_code = connect_exc.BLE_ERROR;
                    break;

                case connect_st.TIMEOUT:
                    conn_retval.exit_code = connect_exc.TIMEOUT;
                    break;

                // Also reached before the first unconnect_start call, since the state field then
                // holds 0.
                default:
                    conn_retval.exit_code = connect_exc.INVALID;
                    break;
            } //end switch st_unconnect


            return (conn_retval);
        }


        /// <summary>
        /// Runs when the peripheral raises StateChanged and only stores values; all decisions are
        /// made by the polling methods.
        /// </summary>
        static void nodeconn_state_changed(object s, PeripheralStateChangedEventArgs e)
        {
            perif_curr_st = e.NewState;
            perif_prev_st = e.PreviousState;
            ll_state_changed = true;
        }



    }
}
