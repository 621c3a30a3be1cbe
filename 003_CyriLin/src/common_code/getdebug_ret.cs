namespace CyriLin.common_code
{
    /// <summary>
    /// Result of the debug-queue read.
    /// </summary>
    public class getdebug_ret
    {
        public get_debug_exc exit_code;
    }
}
