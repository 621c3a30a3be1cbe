/*
 * Declares the app-wide codes: the types of queued BLE commands, addressing modes, app modes, the
 * result states of the discovery, connect, list, map, debug and OTA operations, and page
 * identifiers.
 */
namespace CyriLin.common_code {

    internal enum BLE_queue_command_type {
        SET_CR = 1,
        SET_DB6,
        GET_SR
    }

    public enum panel_address_mode : ushort
    {
        NONE = 0,
        SINGOLO,
        GRUPPI,
        TUTTI,
    }

    public enum global_app_mode
    {
        INIT,           // modo di default all'avvio
        NORMAL_OPERATION,
        OTA_OPERATION,
        TEST_PANEL,
    }

    /// <summary>
    /// RUN to TIMEOUT match nodetab_stat_exc one for one (1 to 5), so a cast between the two keeps
    /// the meaning, and 0 exists only in nodetab_stat_exc.
    /// </summary>
    public enum OTA_hand_exc
    {
        RUN = 1,
        FW_PREV_242,
        DONE,
        BLE_ERROR,
        TIMEOUT,
    }

    public enum nodetab_stat_exc
    {
        INVALID = 0,
        RUN,
        FW_PREV_242,
        DONE,
        BLE_ERROR,
        TIMEOUT,
    }

    public enum command_status
    {
        INVALID = 0,    // 0 default
        EXEC ,      // 1 exec command
        DONE ,         // 2 ACK OK
        ERROR ,        //  ACK error
    }

    /// <summary>
    /// FATAL_ERR is 0 here and in get_map_exc. In get_list_exc it is 5, so the same name has
    /// different values across these enums.
    /// </summary>
    public enum get_debug_exc
    {
        FATAL_ERR = 0,
        RUN ,
        DONE ,
        BLE_ERROR,
        TIMEOUT,
    }

    public enum get_map_exc
    {
        FATAL_ERR = 0,
        RUN ,
        DONE ,
        BLE_ERROR,
        TIMEOUT,
    }

    public enum get_list_exc
    {
        RUN = 1,
        DONE,
        BLE_ERROR,
        TIMEOUT,
        FATAL_ERR,
    }

    public enum disco_hand_exc
    {
        INIT = 0,
        RUN,
        DONE,
        BLE_ERROR,
        BLE_OFF,     // Bluetooth spento

    }

    public enum connect_exc
    {
        INVALID = 0,
        RUN,
        DONE,
        BLE_ERROR,
        INVAL_PER,
        TIMEOUT,
    }
    /// <summary>
    /// The page values are grouped in blocks of 16. The pickers are 16 to 24 (CCT is 17, PANEL_NAME
    /// is 24), the test pages are 32 and 33, and GROUP is 48. The plain pages before them take 0 to
    /// 11.
    /// </summary>
    public enum page_select : ushort
    {
        NONE = 0,
        AUTO_CONNECTION,
        DEVICE_SELECTION,
        TOPMENU,
        SELECT_GROUP,
        OTA_SELECTION,
        OTA_UPLOAD,
        PANEL_MATCH,
        NO_DEVICE,
        MISCELL,
        LOG_SETUP,
        LOG_UPLOAD,
        PICKERS = 16,
        CCT,
        HSI,
        RGBW,
        PRESET,
        EFFECT,
        DEVICE_SET,
        DMX_SET,
        PANEL_NAME,
        TEST_MAIN = 32,
        TEST_EXEC,
        GROUP = 48,
    }
}
