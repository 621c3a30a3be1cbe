namespace CyriLin.common_code
{
    /// <summary>
    /// Result of the node-map read.
    /// </summary>
    public class getmap_ret
    {
        public get_map_exc exit_code;
    }
}
