namespace CyriLin.common_code
{
    /// <summary>
    /// Byte positions in a queued CR frame: type and sequence number, then the CR bytes in the
    /// order of idx_CR. The sequence bytes sit where idx_DB6_queue has them.
    /// </summary>
    public enum idx_CR_queue
    {
        type = 0,
        seq_num_L,
        seq_num_H,
        page_sel,
        special_cmd,
        DB6_ID,
        spare_3,
        spare_4,
        app_feature,
        mode,
        address,
    }
}
