namespace CyriLin.common_code
{
    /// <summary>
    /// Result of the device-list read: exit code, blocks read so far and blocks announced.
    /// </summary>
    public class getlist_ret
    {
        public get_list_exc exit_code;
        public int curr_bloxk;
        public int max_block;
    }
}
