namespace CyriLin.common_code
{
    /// <summary>
    /// Byte positions in the 8-byte command record (CR) written to the node.
    /// </summary>
    public enum idx_CR
    {
        page_sel = 0,
        special_cmd,
        DB6_ID,
        spare_3,
        spare_4,
        app_feature,
        mode,
        address,
    }
}
