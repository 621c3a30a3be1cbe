namespace CyriLin.common_code
{
    /// <summary>
    /// Type byte of a queued frame, as bg_loop_BLE_dequeue reads it: 1 CR write, 2 DB6 write,
    /// 3 status read.
    /// </summary>
    public enum transfer_type : byte
    {
        BLE_CR_write = 1,
        BLE_DB6_write,
        BLE_get_SR,
    }
}
