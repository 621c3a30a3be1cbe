/*
 * Scans for BLE advertisements for a fixed time, keeps the devices that pass a name and signal
 * filter, and then picks one to connect to. start clears the list, builds and subscribes the
 * advertisement callback and starts the scan. The callback adds each new device to the list under
 * a lock and queues a record of it. wait_hand, polled from the main loop, passes one queued record
 * per call to the caller until the timeout stops the scan. After DONE, select_device sorts the
 * list by RSSI and picks a device with a preferred name or the strongest one, and the index
 * accessors let a caller step through the list. Several fields are static, so a new instance
 * resets the queue and result shared with any earlier instance.
 */
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using CyriLin.debug;
using CyriLin.my_code;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;


namespace CyriLin.common_code
{
    /// <summary>
    /// Result of one wait_hand poll. The same static instance is returned on every call and its
    /// fields are overwritten.
    /// </summary>
    public class discovery_retval
    {
        /// <summary>
        /// Count of accepted devices when the reported device was added, not necessarily the
        /// current list size.
        /// </summary>
        public Int32 total_node_find;
        public String name;

        public disco_hand_exc exit_code;
        /// <summary>
        /// True only on the poll that dequeued a record; otherwise name and total_node_find keep
        /// their last values.
        /// </summary>
        public Boolean dev_added;

        public discovery_retval()
        {
            exit_code = disco_hand_exc.INIT;
        }


    }



    /// <summary>
    /// Record passed from the scan callback to wait_hand through the concurrent queue, so the
    /// callback never writes the result object.
    /// </summary>
    public class disco_event_data
    {
        public Int32 total_node_find;
        public String name;
    }


    public class node_discovery
    {
        /// <summary>
        /// Accepted devices, each with the RSSI of the advertisement that added it. Later
        /// advertisements from the same device are dropped, so the stored RSSI is never updated.
        /// </summary>
        private readonly List<Tuple<IPeripheral, int>> peripheralList = new List<Tuple<IPeripheral, int>>();


        public enum disco_st
        {
            INVALID = 0,
            RUN = 1,
            DONE,
            BLE_ERROR,
            BLE_OFF
        }

        my_debug.page_tag loc_page_tag;

        /// <summary>
        /// Mirror of the list size after the last addition, copied into each queued record.
        /// </summary>
        static int device_found;
        String msg_node_discovery = "node_discovery";


        /// <summary>
        /// Delegate built by discovery_event_setup. The same reference subscribes in start and
        /// unsubscribes in wait_hand, so it must not be rebuilt while a scan runs.
        /// </summary>
        EventHandler<PeripheralDiscoveredEventArgs> central_on_peripheral_discovered;

        // Queue di comunicazioni da callback a mainloop
        static ConcurrentQueue<disco_event_data> receive_beacon;



        static discovery_retval retval_disco;

        /// <summary>
        /// Scan start time; together with discovery_timeout (its length in ms) it drives the stop
        /// check in wait_hand.
        /// </summary>
        static Int64 discovery_timer;
        static Int64 discovery_timeout;


        static disco_st st_discovery;

        public node_discovery()
        {
            loc_page_tag = my_debug.page_tag.NODE_DISCO;
            my_debug.constructors_tag_start(true, msg_node_discovery, loc_page_tag);

            // Replacing the static queue and result drops any records left by an earlier instance.
            receive_beacon = new ConcurrentQueue<disco_event_data>();
            retval_disco = new discovery_retval();

            my_debug.constructors_tag_end(true, msg_node_discovery, loc_page_tag);
        }


        public void start(my_debug.page_tag page_Tag)
        {
            if (App.central.BluetoothState == BluetoothState.On)
            {
                // Each scan starts from an empty list, so devices from an earlier scan are lost.
                peripheralList.Clear();

                discovery_event_setup();

                discovery_timer = global_data.timebase_ms.ElapsedMilliseconds;

                // Example: in OTA mode the scan lasts 12000 ms, otherwise 5000 ms. A normal scan
                // started at 1000 ms stops on the first poll after 6000 ms.
                Int64 time = global_data.is_OTA_mode() ? 12000 : 5000;
                discovery_timeout = time;

                // Imposta flag globali
                global_data.prefered_device = false;
                global_data.fw_vers_2255_detect = false;


                App.central.PeripheralDiscovered += central_on_peripheral_discovered;
                App.central.StartScan();

                st_discovery = disco_st.RUN;
            }
            else
            {
                // With Bluetooth off no scan is started, and wait_hand reports BLE_OFF on every
                // call.
                global_data.BLE_interface_OFF = true;
                st_discovery = disco_st.BLE_OFF;
            }
        }
        //         discover_hand()
        //            manigment per la scoperta dei pannelli
        //input   : nessuno
        //output  : discover_retval => esito dikl 'handling'
        //effetti : sconosciuti
        public discovery_retval wait_hand()
        {
            switch (st_discovery)
            {
                case disco_st.RUN:
                    retval_disco.exit_code = disco_hand_exc.RUN;
                    retval_disco.dev_added = false;
                    // Once the timeout passes, the scan stops and records still in the queue are
                    // not reported, though their devices stay in the list.
                    if (global_data.timebase_ms.ElapsedMilliseconds - discovery_timer > discovery_timeout)
                    {

                        App.central.PeripheralDiscovered -= central_on_peripheral_discovered;

                        App.central.StopScan();
                        st_discovery = disco_st.DONE;

                    }
                    else
                    {
                        disco_event_data dataFromCallback;
                        // At most one record is reported per call, so a burst of devices takes as
                        // many polls to show.
                        if (receive_beacon.TryDequeue(out dataFromCallback))
                        {
                            retval_disco.name = dataFromCallback.name;
                            retval_disco.total_node_find = dataFromCallback.total_node_find;
                            retval_disco.dev_added = true;
                        }
                    }
                    break;


                case disco_st.DONE:
                    retval_disco.exit_code = disco_hand_exc.DONE;
                    break;

                case disco_st.BLE_ERROR:
                    retval_disco.exit_code = disco_hand_exc.BLE_ERROR;
                    break;

                case disco_st.BLE_OFF:
                    retval_disco.exit_code = disco_hand_exc.BLE_OFF;
                    break;

                default:
                    // Reached when start was never called, since the static state then holds
                    // INVALID.
                    retval_disco.exit_code = disco_hand_exc.INIT;
                    break;

            }
            return (retval_disco);
        }

        public IPeripheral select_device(my_debug.page_tag page_tag)
        {
            string debug_string;
            bool selection_mode;
            IPeripheral peripheral = null;


            debug_string = "device_found = " + this.peripheralList.Count.ToString();
            my_debug.message_tag(true, debug_string, page_tag);

            // Seleziona il periferico con la potenza del segnale più alta
            if (this.peripheralList.Count > 0)
            {
                // Sorted strongest first, so index 0 has the best signal. This order also changes
                // what the index accessors return afterwards.
                this.peripheralList.Sort(this.ComparePeripheralByRssi);

                // Preferred mode is requested whenever the first master name is set, and it is
                // kept only if one of the two master names is actually in the list.
                selection_mode = (global_data.BLE_master_uuid1 != "") ? true : false;
                //Controlliamo che sia stato configurato il nome del dispositivo con cui si vuole comunicare
                // se si, cerchiamo tra i disponibili questo nome
                if (selection_mode)
                {
                    my_debug.message_tag(true, "<selezione nodo con UUID preferenziale>", page_tag);
                    bool flag_trovato = false;
                    // This pass only checks for a match; the choice itself is made in the listing
                    // loop below.
                    for (int i = 0; i < this.peripheralList.Count; ++i)
                    {
                        IPeripheral perif = this.peripheralList.ElementAt(i).Item1;
                        if ((perif.Name == global_data.BLE_master_uuid1) || (perif.Name == global_data.BLE_master_uuid2))
                        {
                            flag_trovato = true;
                            break;
                        }
                    }//for(int i = 0; i < this.peripheralList.Count; ++i)
                    // Se non abbiamo trovato la periferica impostiamo la modalità di default
                    // usare il panello con RSSI più forte
                    if (flag_trovato == false)
                    {
                        my_debug.message_tag(true, "<nodi preferenziali non trovati>", page_tag);
                        selection_mode = false;
                    }
                }
                else
                {
                    my_debug.message_tag(true, "<selezione nodo per RSSI>", page_tag);
                }

                my_debug.message_tag(true, "<elenco pannelli GALMETRO>", page_tag);
                // list found device
                for (int i = 0; i < this.peripheralList.Count; ++i)
                {
                    IPeripheral perif = this.peripheralList.ElementAt(i).Item1;
                    Int32 rssi = this.peripheralList.ElementAt(i).Item2;
                    // In preferred mode every matching device is marked selected and the last one
                    // in RSSI order is returned; otherwise only index 0 is. Example: with A at -50
                    // and B at -70, and B a master name, B is returned although A is stronger.
                    bool selected = seleziona_nodo(selection_mode, perif.Name, i);
                    if(selected == true)
                    {
                        peripheral = perif;

                    }

                    visualizza_nome(perif.Name, rssi, selected);

                } 
                my_debug.message_tag(true, "</elenco pannelli GALMETRO>", page_tag);

            } //end if (this.peripheralList.Count > 0)

                // Null when no device was accepted during the scan.
                return peripheral;
        }






        private void discovery_event_setup()
        {
            // Runs for each advertisement the central delivers while scanning, so the list is
            // locked and results go out through the queue.
            this.central_on_peripheral_discovered = (object sender, PeripheralDiscoveredEventArgs e) =>
                {
                    string dbg_msg;
                    int temp_indent = my_debug.indent_get_level();
                    // The caller's indent level is saved here and restored on every exit path,
                    // including both early returns.
                    my_debug.ident_set_level(3);

                    dbg_msg = "<adv_recv> ";
                    dbg_msg += " name=" + e.Name;
                    if (e.Name == "")
                    {
                        dbg_msg += "\"\"";
                    }
                    dbg_msg += " rssi=" + e.Rssi.ToString();

                    my_debug.message_tag(true, dbg_msg, loc_page_tag);

                    // Dicard connections whose name or, above all, whose UUID have already been detected
                    if (get_valid_peripheral(e.Name, e.Rssi))
                    {
                            lock (this.peripheralList)
                        {
                            // Duplicates are rejected by name first and then by UUID, so the first
                            // advertisement seen for a device fixes its stored RSSI.
                            if (this.peripheralList.Any(p => p.Item1.Name.Equals(e.Name)))
                            {
                                my_debug.ident_set_level(temp_indent);
                                return;
                            }


                            if (this.peripheralList.Any(p => p.Item1.Uuid.Equals(e.Uuid)))
                            {
                                my_debug.ident_set_level(temp_indent);
                                return;
                            }

                            dbg_msg = "<add peripheral>";
                            dbg_msg += " name=" + e.Name;
                            dbg_msg += " rssi=" + e.Rssi.ToString();
                            my_debug.message_tag(true, dbg_msg, loc_page_tag);

                            // The peripheral object is created only for a newly accepted device,
                            // after both duplicate checks.
                            IPeripheral periph = App.central.CreatePeripheral(e);
                                this.peripheralList.Add(new Tuple<IPeripheral, int>(periph, e.Rssi));

                                device_found = this.peripheralList.Count;

                                // add device to queue for send to shell
                                disco_event_data dataFromCallback = new disco_event_data();
                                dataFromCallback.name = e.Name;
                                dataFromCallback.total_node_find = device_found;
                                // Enqueued inside the lock, so queued counts rise in the same
                                // order as devices are added.
                                receive_beacon.Enqueue(dataFromCallback);



                                // Marks that a preferred device appeared during this scan;
                                // select_device repeats the name check itself.
                                if ((e.Name == global_data.BLE_master_uuid1) || (e.Name == global_data.BLE_master_uuid2))
                                {
                                    global_data.prefered_device = true;
                                }

                            }
                        }
                    my_debug.ident_set_level(temp_indent);
		};
        }



        /// <summary>
        /// Returns false with a count of 0 on an empty list, telling the caller there is nothing to
        /// step through.
        /// </summary>
        public bool node_discovery_get_list_init(out int num_peripheral)
        {
            num_peripheral = peripheralList.Count;
            if(peripheralList.Count > 0)
            {
                return (true);
            }else
            {
                return (false);
            }
        }

        public void print_curr_perif(int curr_perif, my_debug.page_tag page_tag)
        {
            string dbg_string;

            // The index is shown 1-based with two digits, e.g. index 0 of 3 prints device 01 di
            // 03. The name is added only when the index is in range.
            dbg_string = "device " + String.Format("{0:D2}", (curr_perif + 1));
            dbg_string += " di " + String.Format("{0:D2}", peripheralList.Count);

            if(curr_perif < peripheralList.Count)
            {
                dbg_string += "  Name : " + peripheralList.ElementAt(curr_perif).Item1.Name;

            }
            my_debug.message_tag(true, dbg_string, page_tag);
        }


        // node_discovery_select_curr_perif ()
        //   descrizione : seleziona il periferico corrente e ne restituisce il puntatore
        //parametri IN    : indice del periferico selezionato
        //parametri OUT   : IPeripheral => se ok altrimenti null
        //side effecs     : nessuno
        public IPeripheral node_discovery_select_curr_perif(int curr_perif, Boolean ena_debug)
        {
            IPeripheral selectedPeripheral = null;
       
            // Returns null when Bluetooth is off or the index is past the end of the list.
            if (App.central.BluetoothState == BluetoothState.On)
            {
                if (curr_perif < peripheralList.Count)
                {
                    selectedPeripheral = peripheralList.ElementAt(curr_perif).Item1;


                    if (ena_debug == true)
                    {
                        string dbg_msg;
                        dbg_msg = "periferico ";
                        dbg_msg += String.Format("{0:D3}", (curr_perif + 1));
                        dbg_msg += " di ";
                        dbg_msg += String.Format("{0:D3}  ", peripheralList.Count);
                        dbg_msg += "Name:" + selectedPeripheral.Name;
                        // The debug indent is set to 2 and left there after the message.
                        my_debug.ident_set_level(2);
                        my_debug.message_tag(true, dbg_msg, loc_page_tag);
                    }
                }
            }
            else
            {
                my_debug.message_tag(true, "Bluetooth non attivo ...", loc_page_tag);
            }
            return (selectedPeripheral);
        }

        // node_discovery_get_curr_perif()
        //   descrizione : ritorna il periferico corrente
        //parametri IN    : indice del periferico selezionato
        //parametri OUT   : IPeripheral => se ok altrimenti null
        //side effecs     : nessuno
        public Boolean node_discovery_get_curr_perif(int curr_item, out IPeripheral curr_perif)
        {
            Boolean retval;

            // Unlike node_discovery_select_curr_perif, this accessor does not check the Bluetooth
            // state.
            if (curr_item < peripheralList.Count)
            {
                curr_perif = peripheralList.ElementAt(curr_item).Item1;
                retval = true;
            }
            else
            {
                curr_perif = null;
                retval = false;
            }

            return (retval);
        }




        #region funzioni di servizio
        // Ritorna true se il nodo selezioanto è stato trovato
        // false se non è stato trovato o se non vanno messi in priorità alcuni nodi e quindi
        // verrà selezioato il primo disponibile
        private Boolean seleziona_nodo (Boolean selection_mode, String nome, int index)
        {
            Boolean selezionato = false;
            if (selection_mode == true)
            {
                // In preferred mode the index is ignored and either master name counts as a match.
                if ((nome == global_data.BLE_master_uuid1) || (nome == global_data.BLE_master_uuid2))
                {
                    selezionato = true;

                }
            }
            else
            {
                // Otherwise only the first entry is chosen, which after the sort in select_device
                // is the strongest.
                if (index == 0)
                {
                    selezionato = true;
                }
            }
            return (selezionato);
        }



        private void visualizza_nome(string nome, int rssi, Boolean selez)
        {
            string dbg_string;

            dbg_string = "  name = " + nome;
            dbg_string += " rssi = " + rssi.ToString();
            if (selez == true)
            {
                dbg_string += " -> selezionato";
            }
            my_debug.message_tag(true, dbg_string, loc_page_tag);
        }

        /// <summary>
        /// Check whether likely to be a ble node
        /// </summary>
        /// <param name="peripheral_name"></param>
        /// <returns>true si tratta di un nodo periferico</returns>
        private Boolean get_valid_peripheral(string peripheral_name, Int32 rssi)
        {
            Boolean esito = false;
            // A name must be exactly 16 characters, which also keeps the Substring calls below in
            // range. The RSSI must be strictly above the configured threshold.
            if (peripheral_name.Length == 16 &&
                rssi > global_data.rssi_level)
            {
                // The tag joins characters 0-1 and 4-7 and skips characters 2-3. For example, a
                // name starting LUxx0622 gives LU0622, whatever the two skipped characters are.
                string tag = peripheral_name.Substring(0, 2) + peripheral_name.Substring(4, 4);

                if (tag == "LU0622" || peripheral_name.StartsWith("GALMETRO"))
                {
                    // In caso sia una periferica GALMETRO con FW non aggiornato
                    if (peripheral_name.StartsWith("GALMETRO"))
                    {
                        global_data.fw_vers_2255_detect = true;
                    }
                        esito = true;
                }
            }
            return esito;
        }

        /// <summary>
        /// Compares the peripheral by rssi.
        /// </summary>
        /// <returns>Negative if x has the stronger signal, positive if y has it, 0 if equal.</returns>
        /// <param name="x">The first peripheral with its rssi.</param>
        /// <param name="y">The second peripheral with its rssi.</param>
        private Int32 ComparePeripheralByRssi(Tuple<IPeripheral, int> x, Tuple<IPeripheral, int> y)
        {
            // Higher RSSI sorts first: -40 against -60 returns -1. List.Sort is not stable, so
            // entries with equal RSSI may end up in any order.
            if (x.Item2 > y.Item2)
            {
                return -1;
            }
            else if (x.Item2 < y.Item2)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        #endregion

        // Ritorna il numero di dispositivi trovati durante la fase di discovery
        public Int32 get_device_count()
        {
            // Reads the list directly, so it is 0 after start clears the list and until the
            // callback adds a device.
            return peripheralList.Count;
        }
    }
}
