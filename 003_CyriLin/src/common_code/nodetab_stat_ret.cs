namespace CyriLin.common_code
{
    /// <summary>
    /// Result of the node-table status machine.
    /// </summary>
    public class nodetab_stat_ret
    {
        public nodetab_stat_exc exit_code;
        public bool changed;
        public bool FW_over_242;
        public int count_down;
    }
}
