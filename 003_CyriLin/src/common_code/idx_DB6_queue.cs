namespace CyriLin.common_code
{
    /// <summary>
    /// Byte positions in a queued DB6 frame: type and sequence number, then the 18 DB6 bytes.
    /// </summary>
    public enum idx_DB6_queue
    {
        type = 0,
        seq_num_L,
        seq_num_H,
        byte0,
        byte1,
        byte2,
        byte3,
        byte4,
        byte5,
        byte6,
        byte7,
        byte8,
        byte9,
        byte10,
        byte11,
        byte12,
        byte13,
        byte14,
        byte15,
        byte16,
        byte17,
    }
}
