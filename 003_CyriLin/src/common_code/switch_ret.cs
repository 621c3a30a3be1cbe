namespace CyriLin.common_code
{
    /// <summary>
    /// Result of the switch-TX machine: exit code, whether this call refreshed the counts, the
    /// remaining status reads and the remote nodes seen and switched.
    /// </summary>
    public class switch_ret
    {
        public switch_tx_exc exit_code;
        public bool update;
        public int count_down;
        public int nodi_totali;
        public int nodi_in_RX;
    }
}
