/*
 * Numbers the steps of a download sequence in their implicit order: INIT is 0, and DONE_OK (13)
 * and DONE_ERR (14) close it.
 */
namespace CyriLin.BLE_code {

    public static class OTA_define
    {
        public enum dwn_file_step
        {
            INIT = 0,
            GET_FILE_NAME,
            HTTP_CLIENT,
            GET_LIST,
            JSON,
            FILE_PRINT,
            GET_FILENAME_OK,
            GET_FILENAME_ERR,
            FTP_PATH,
            GET_FW_VERS,
            WEB_CLIENT,
            CREDENTIAL,
            DOWNLOAD,
            DONE_OK,
            DONE_ERR,
        }
    }
}
