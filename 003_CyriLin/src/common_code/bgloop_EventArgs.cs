/*
 * Event data holding four public flags: BLE connection lost, slave device changed, device list
 * updated and test data updated.
 */
using System;
using CyriLin.common_code;
using Talralor.BleLibrary;

namespace CyriLin.common_code
{
    /// <summary>
    /// default class for Event arguments.
    /// </summary>
    public class bgloop_EventArgs : EventArgs
    {
        public bool BLE_connection_lost;
        public bool slave_device_changed;
        public bool device_list_updated;
        public bool test_data_update;
    }


}
