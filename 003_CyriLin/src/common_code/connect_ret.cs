/*
 * Groups a connection result: exit code, PeripheralState and change flag.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.Extension;

namespace CyriLin.common_code
{
    public class connect_ret
    {
        public connect_exc exit_code;
        public PeripheralState ll_state;
        public bool change;
    }

}
