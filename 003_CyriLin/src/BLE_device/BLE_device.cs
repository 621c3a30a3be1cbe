/*
 * Declares the protocol codes for the panels: the data-block IDs for DB6 and DB10, the acknowledge
 * states and the application command codes. Each enum has a fixed byte or ushort base type, which
 * sets the range its codes can take.
 */
namespace CyriLin.BLE_device {

    public enum DB6_data_ID : byte
    {
        DB6_ID_NONE = 0,
        DB6_ID_CCT,
        DB6_ID_HSI,
        DB6_ID_RGBW,
        DB6_ID_FRBGW,
        DB6_ID_PRESET,
        DB6_ID_EFFECT,
        
        /// <summary>
        /// The settings IDs restart at 0x10. The colour-mode IDs therefore take 1 to 6 and the
        /// settings IDs take 16 to 18, and new colour modes can be added below 0x10 without
        /// clashing.
        /// </summary>
        DB6_ID_DEV_SETT = 0x10,
        DB6_ID_DMX_SETT,
        DB6_ID_PANEL_NAME,
    }
 
    public enum panel_ACK_code : ushort
    {
        NONE = 0,
        IN_PROGRESS = 1,
        DONE = 2 ,
        ERROR = 3,

    }

    public enum DB10_data_ID : ushort
    {
        BLEDEV_LIST = 1,
        NODE_MAP = 2,
        DEBUG_DATA = 3,

    }

    /// <summary>
    /// The numbering is implicit. NO_CMD is 0 and GET_INFO_LINK ends at 16, so inserting a member
    /// anywhere shifts every later command code.
    /// </summary>
    public enum APP_SPEC_CMD : ushort
    {
        NO_CMD = 0,
        END_CMD,
        NORMAL_OPERATION,
        OTA_OPERATION,
        SWITCH_TX,
        SWITCH_NCONF,
        READ_LIST,
        APP_SLEEP,
        APP_RESUME,
        IDENTIFY_START,
        IDENTIFY_END,
        SET_NAME,
        SET_BLE,
        SET_DMX,
        GET_CONN_MAP,
        GET_DEBUG,
        GET_INFO_LINK
    }
}
