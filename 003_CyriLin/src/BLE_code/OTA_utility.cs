/*
 * Downloads an OTA firmware image over HTTP and checks it, then compares a node's radio firmware
 * version with the downloaded one. download_file_HTTPS first calls get_OTA_filename_old to fetch a
 * JSON list of file names and pick one by prefix. It then derives a version string from that name,
 * requests the file as JSON with a base64 payload and a SHA-256 checksum, and decodes and verifies
 * it. Progress and errors are reported through shared global_data fields, such as FTP_dwn_step,
 * OTA_FW_vers and exception_*, rather than only through return values. verifica_versione_FW reads
 * OTA_FW_vers, so it gives a meaningful answer only after a download has set that field.
 */
using System;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Net.Http;
using System.Linq;

using Xamarin.Forms;
using Talralor.BleLibrary.Extension;
using CyriLin.debug;
using CyriLin.BLE_code;
using CyriLin.my_code;
using CyriLin.common_code;
using Newtonsoft.Json;

namespace CyriLin.BLE_code
{
    public class OTA_utility
    {
        private HttpClient client = new HttpClient();

        private string msg_OTA_utility = "OTA_utility";

        /// <summary>
        /// Static, so every instance shares one args object; each constructor replaces it, and
        /// OTA_update_event overwrites its fields on every raise.
        /// </summary>
        private static OTA_upload_EventArgs evt_args;
        private static my_debug.page_tag loc_page_tag;
        private static bool server_HTTPS_mode;
        /// <summary>
        /// Payload handed to OTA_update subscribers: packet counters, a status and a delay value.
        /// </summary>
        public  class OTA_upload_EventArgs : EventArgs
        {
            public int total_packet;
            public int curr_packet;
            public OTA_upload_stat status;
            public int delay;
        }
        private static int OTA_curr_packet;
        private static ushort OTA_total_packet;
        private static bool OTA_back_task_running;
        private static bool OTA_back_task_end;
        private static bool OTA_link_error;

        private static int OTA_selection;
        private static int OTA_max_node;
        private static int OTA_multi_curr_perif;

        /// <summary>
        /// Upload status codes, numbered explicitly from 1, so none of them equals the default
        /// value 0.
        /// </summary>
        public enum OTA_upload_stat
        {
            START      = 1,
            IS_RUNNING = 2,
            COMPLETE   = 3,
            USER_STOP  = 4,
            REBOOT     = 5,
            VERIFY     = 6,
            OK         = 7,
            FAIL       = 8,
            ALREADY_UPD= 9,
        }

        /// <summary>
        /// Because the fields it sets are static, constructing any instance resets the page tag,
        /// the shared event args and the HTTPS flag for all instances.
        /// </summary>
        public OTA_utility()
        {
            loc_page_tag = my_debug.page_tag.OTA_UPLOAD;
            my_debug.constructors_tag_start(true, msg_OTA_utility, loc_page_tag);
            evt_args = new OTA_upload_EventArgs();
            server_HTTPS_mode = true;
            my_debug.constructors_tag_end(true, msg_OTA_utility, loc_page_tag);
        }

        public event EventHandler<OTA_upload_EventArgs> OTA_update;

        /// <summary>
        /// The event is raised only when at least one handler is attached; otherwise the call does
        /// nothing and evt_args is left unchanged.
        /// </summary>
        private void OTA_update_event(int curr_pkt, int tot_pkt, OTA_upload_stat stat, int delay)
        {
            if (OTA_update != null)
            {
                evt_args.curr_packet = curr_pkt;
                evt_args.total_packet = tot_pkt;
                evt_args.status = stat;
                evt_args.delay = delay;
                OTA_update(this, evt_args);
            }
        }

        /// <summary>
        /// Returns the chosen file name, or "" when no name matches or any step throws.
        /// FTP_dwn_step is set before each stage so that the catch block can report which stage
        /// failed. The response status code is not checked, so an error body usually fails in
        /// deserialization and ends in the catch block.
        /// </summary>
        public async Task<string> get_OTA_filename_old(string prefix)
        {
            my_debug.metod_tag_start(true, msg_get_OTA_filename, loc_page_tag);
            string OTA_filename = "";

            try
            {
                global_data.FTP_dwn_step = OTA_define.dwn_file_step.HTTP_CLIENT;
                my_debug.message_tag(true, "create HTTP client", loc_page_tag);
                using HttpClient tmp_client = new HttpClient();

                global_data.FTP_dwn_step = OTA_define.dwn_file_step.GET_LIST;
                using HttpResponseMessage response = await tmp_client.GetAsync(global_data.OTA_list_url);

                global_data.FTP_dwn_step = OTA_define.dwn_file_step.JSON;
                string readJson = await response.Content.ReadAsStringAsync();
                // If the body deserializes to null or has no firmware array, reading
                // firmware.Length throws, and the failure is recorded with step JSON.
                FwHttp fwJson = JsonConvert.DeserializeObject<FwHttp>(readJson);
                string info = "totale_file : " + String.Format("{0:D2}", fwJson.firmware.Length);
                my_debug.message_tag(true, info, loc_page_tag);
                // Every entry is scanned and a later match overwrites an earlier one, so the last
                // match wins: with prefix "radio" and the list ["radio_a", "radbv_b", "radio_c"],
                // the result is "radio_c".
                for (int i = 0; i < fwJson.firmware.Length; i++)
                {
                    string filename = fwJson.firmware[i];
                    info = "file_OTA -> " + filename;
                    my_debug.message_tag(true, info, loc_page_tag);
                    if (filename.StartsWith(prefix))
                    {
                        OTA_filename = filename;
                    }
                }
            }
            catch (Exception exc)
            {
                // Builds a multi-line report: a header, then the two-digit step number with its
                // label, then the exception text flattened to one line. The report is stored in
                // global_data with exception_event set and the method name, for the caller to
                // show.
                string exceptionMessage = "<execption> ";
                my_debug.message_tag(true, exceptionMessage, loc_page_tag);
                exceptionMessage += System.Environment.NewLine;
                string info = "step " + String.Format(":{0:D2} -> ", (int)global_data.FTP_dwn_step);
                info += download_state_to_string();
                my_debug.message_tag(true, "  " + info, loc_page_tag);
                exceptionMessage += "    " + info;

                exceptionMessage += System.Environment.NewLine;
                info = "message  -> " + elimina_CR_LF(exc.Message);
                my_debug.message_tag(true, "  " + info, loc_page_tag);
                exceptionMessage += "    " + info;
                global_data.exception_event = true;
                global_data.exception_message = exceptionMessage;
                global_data.exception_metod = msg_get_OTA_filename;
            }
            my_debug.metod_tag_end(true, msg_get_OTA_filename, loc_page_tag);
            return OTA_filename;
        }

        /// <summary>
        /// Resets the shared version and exception fields, then fetches and verifies the firmware.
        /// A non-null result does not by itself mean the checksum matched: FTP_dwn_step ends as
        /// DONE_OK only when it did. On failure the step is left at the last stage reached, such as
        /// DONE_ERR, GET_FW_VERS or JSON.
        /// </summary>
        public async Task<byte[]> download_file_HTTPS()
        {
            byte[] dati_file_OTA = null;
            my_debug.metod_tag_start(true, msg_download_file_HTTPS, loc_page_tag);
            global_data.OTA_FW_vers = "";
            global_data.FTP_dwn_step = OTA_define.dwn_file_step.INIT;
            global_data.exception_event = false;
            global_data.exception_message = "";
            global_data.exception_metod = "";

            try
            {
                // Beta mode selects a different file name prefix, so beta and release images are
                // told apart only by the start of their names.
                string prefix = global_data.beta_version_mode ? "radbv" : "radio";

                string info = "prefix : " + prefix;
                my_debug.message_tag(true, info, loc_page_tag);
                global_data.FTP_dwn_step = OTA_define.dwn_file_step.GET_FILE_NAME;
                string OTA_file_name = await get_OTA_filename_old(prefix);
                info = "selected file -> " + OTA_file_name;
                my_debug.message_tag(true, info, loc_page_tag);

                // DONE_ERR is the default outcome; the lookup's own steps are overwritten here,
                // and only a matching checksum later sets DONE_OK.
                global_data.FTP_dwn_step = OTA_define.dwn_file_step.DONE_ERR;

                if (OTA_file_name != "")
                {

                    global_data.FTP_dwn_step = OTA_define.dwn_file_step.GET_FW_VERS;
                    if (OTA_file_name.Contains(prefix))
                    {
                        // Reads three fixed-width fields after the first underscore, each
                        // separated by one character. For example, "radio_001_002_00003.bin" has
                        // '_' at 5, and taking 3 chars from 6, 3 from 10 and 5 from 14 gives
                        // "001.002.00003". A name that is too short throws
                        // ArgumentOutOfRangeException, which the catch block handles.
                        int startIndexV = OTA_file_name.IndexOf("_");
                        if (startIndexV > 0)
                        {
                            startIndexV++;
                            global_data.OTA_FW_vers = OTA_file_name.Substring(startIndexV, 3);
                            global_data.OTA_FW_vers += ".";
                            startIndexV += 4;
                            global_data.OTA_FW_vers += OTA_file_name.Substring(startIndexV, 3);
                            global_data.OTA_FW_vers += ".";
                            startIndexV += 4;
                            global_data.OTA_FW_vers += OTA_file_name.Substring(startIndexV, 5);
                        }
                    }

                    info = "OTA_fw_vers   -> " + global_data.OTA_FW_vers;
                    my_debug.message_tag(true, info, loc_page_tag);
                    my_debug.debug_CRLF();

                    my_debug.message_tag(true, "## download file OTA over HTTPS ##", loc_page_tag);

                    using HttpClient tmp_client = new HttpClient();
                    // The timer covers the GET and the deserialization; the logged JSON time is
                    // the difference between the two readings.
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    // Plain string concatenation: the file name is appended as-is to OTA_file_url.
                    // A result that is not a valid absolute URI throws UriFormatException, which
                    // is caught.
                    Uri target = new Uri(global_data.OTA_file_url + OTA_file_name);
                    using HttpResponseMessage response = await tmp_client.GetAsync(target);
                    long client_get_time = sw.ElapsedMilliseconds;

                    if (response.IsSuccessStatusCode)
                    {
                        global_data.FTP_dwn_step = OTA_define.dwn_file_step.JSON;
                        string readJson = await response.Content.ReadAsStringAsync();

                        FirmwareResponse fwResponse = JsonConvert.DeserializeObject<FirmwareResponse>(readJson);
                        long json_conv_time = sw.ElapsedMilliseconds;
                        info = "totale_file     : " + String.Format("{0:D2}", fwResponse.firmware.Length);
                        my_debug.message_tag(true, info, loc_page_tag);

                        info = "client_get time : " + String.Format("{0:D5} ms", client_get_time);
                        my_debug.message_tag(true, info, loc_page_tag);

                        info = "json_conv time  : " + String.Format("{0:D5} ms", (json_conv_time - client_get_time));
                        my_debug.message_tag(true, info, loc_page_tag);

                        // The reply is accepted only when it holds exactly one entry whose name
                        // equals the requested file; otherwise no data is returned and the step
                        // stays JSON.
                        if (fwResponse.firmware.Length == 1)
                        {
                            string filename = fwResponse.firmware[0].nome;
                            if (filename == OTA_file_name)
                            {
                                info = "file_name       : " + filename;
                                my_debug.message_tag(true, info, loc_page_tag);

                                // Malformed base64 throws FormatException and is reported with
                                // step JSON; after a successful decode the bytes are returned even
                                // if the checksum comparison below fails.
                                dati_file_OTA = Convert.FromBase64String(fwResponse.firmware[0].base64data);
                                info = "file_size       : " + String.Format("{0:D6}", dati_file_OTA.Length);
                                my_debug.message_tag(true, info, loc_page_tag);

                                if (dati_file_OTA != null)
                                {
                                    // The comparison is exact and case-sensitive: the base64 text
                                    // of the SHA-256 digest must equal the checksum string from
                                    // the server character for character.
                                    if (ComputeHash(dati_file_OTA) == fwResponse.firmware[0].checksum)
                                        global_data.FTP_dwn_step = OTA_define.dwn_file_step.DONE_OK;
                                }
                            }
                        }
                    }
                }
                info = "Download result : ";
                info += global_data.FTP_dwn_step == OTA_define.dwn_file_step.DONE_OK ? "OK" : "failed";
                info += " ...";
                my_debug.message_tag(true, info, loc_page_tag);
                my_debug.debug_CRLF();
            }
            catch (Exception exc)
            {
                // Same report format as in get_OTA_filename_old. An exception from the lookup
                // never reaches here, because that method catches its own exceptions and returns
                // "", which skips the download.
                string exceptionMessage = "<execption> ";
                my_debug.message_tag(true, exceptionMessage, loc_page_tag);
                exceptionMessage += System.Environment.NewLine;
                string info = "step " + String.Format(":{0:D2} -> ", (int)global_data.FTP_dwn_step);
                info += download_state_to_string();
                my_debug.message_tag(true, "  " + info, loc_page_tag);
                exceptionMessage += "    " + info;

                exceptionMessage += System.Environment.NewLine;
                info = "message  -> " + elimina_CR_LF(exc.Message);
                my_debug.message_tag(true, "  " + info, loc_page_tag);
                exceptionMessage += "    " + info;
                global_data.exception_event = true;
                global_data.exception_message = exceptionMessage;
                global_data.exception_metod = msg_download_file_HTTPS;
            }
            my_debug.metod_tag_end(true, msg_download_file_HTTPS, loc_page_tag);
            return dati_file_OTA;
        }

        /// <summary>
        /// JSON shape of the file list: an object with a "firmware" array of file name strings,
        /// mapped by Newtonsoft to the public field.
        /// </summary>
        public class FwHttp
        {
            public string[] firmware;
        }

        /// <summary>
        /// One downloaded image: its file name, its content as base64 text, and the base64 SHA-256
        /// digest of the decoded bytes.
        /// </summary>
        public class Firmware
        {
            public string nome;
            public string base64data;
            public string checksum;
        }

        public class FirmwareResponse
        {
            public Firmware[] firmware;
        }

        /// <summary>
        /// Hashes the whole array; the 32-byte digest becomes a 44-character base64 string, the
        /// form expected in Firmware.checksum.
        /// </summary>
        private string ComputeHash(byte[] input)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                return Convert.ToBase64String(sha256Hash.ComputeHash(input));
            }
        }

        /// <summary>
        /// Method names used both as debug start/end tags and as the value stored in
        /// global_data.exception_metod.
        /// </summary>
        private static string msg_get_OTA_filename = "get_OTA_filename";
        private static string msg_download_file_HTTPS = "download_file_HTTPS";

        /// <summary>
        /// Replaces each CR and each LF with a space one for one, so the length is unchanged:
        /// "a\r\nb" becomes "a  b". This keeps a multi-line exception message on a single log line.
        /// </summary>
        private string elimina_CR_LF(string input)
        {
            char[] tmp = input.ToCharArray();
            int i;
            for (i=0; i<tmp.Length; i++)
            {
                if ((tmp[i] == '\n') || (tmp[i] == '\r'))
                {
                    tmp[i] = ' ';
                }
            }
            string output = new string (tmp);
            return output;
        }

        /// <summary>
        /// Maps the current FTP_dwn_step to a short label for logs. Steps not listed here, such as
        /// DONE_ERR, come out as dashes.
        /// </summary>
        public string download_state_to_string()
        {
            string esito;

            switch (global_data.FTP_dwn_step)
            {
                case OTA_define.dwn_file_step.INIT:
                    esito = "init";
                    break;
                case OTA_define.dwn_file_step.GET_FILE_NAME:
                    esito = "get_file_name";
                    break;
                case OTA_define.dwn_file_step.HTTP_CLIENT:
                    esito = "make_http_client";
                    break;
                case OTA_define.dwn_file_step.GET_LIST:
                    esito = "get_file_list";
                    break;
                case OTA_define.dwn_file_step.JSON:
                    esito = "json deserilizing";
                    break;
                case OTA_define.dwn_file_step.FILE_PRINT:
                    esito = "file_list_print";
                    break;
                case OTA_define.dwn_file_step.FTP_PATH:
                    esito = "make_ftp_path";
                    break;
                case OTA_define.dwn_file_step.GET_FW_VERS:
                    esito = "get_fw_version";
                    break;
                case OTA_define.dwn_file_step.WEB_CLIENT:
                    esito = "make_web_client";
                    break;
                case OTA_define.dwn_file_step.CREDENTIAL:
                    esito = "set_credential";
                    break;
                case OTA_define.dwn_file_step.DOWNLOAD:
                    esito = "file_download";
                    break;
                case OTA_define.dwn_file_step.DONE_OK:
                    esito = "done";
                    break;
                default:
                    esito = "--------";
                    break;
            }
            return esito;
        }

        /// <summary>
        /// Returns true only when the node's radio firmware, formatted by FW_vers_to_str, equals
        /// OTA_FW_vers as an exact string. It returns false when the list lookup fails or the node
        /// is null. The answer is meaningful only after download_file_HTTPS has filled OTA_FW_vers,
        /// because that method clears it at the start.
        /// </summary>
        public bool verifica_versione_FW(int curr_item)
        {
            FW_version loc_version = new FW_version();
            string panel_FW;
            string server_FW;
            string info;

            // Passed by ref, so the lookup may replace this instance, possibly with null; that is
            // why null is checked separately from the return value.
            node_list.node_item node_data = new node_list.node_item();

            info = "<FW_verify> ";
            if (!node_list.get_nodedata_listpos(curr_item, ref node_data))
            {
                info += "get_node_data_error";
                my_debug.message_tag(true, info, loc_page_tag);
                return false;
            }
            if (node_data == null)
            {
                info += "device null";
                my_debug.message_tag(true, info, loc_page_tag);
                return false;
            }
           
            panel_FW = node_list.FW_vers_to_str(node_data.FW_radio);
            server_FW = global_data.OTA_FW_vers;

            info += "panel:" + panel_FW;
            info += "  server:" + server_FW;
            my_debug.message_tag(true, info, loc_page_tag);

            if (panel_FW == server_FW)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Loads the node at list position selection into the caller's node_data and returns true
        /// only if the lookup succeeded and the node is not null. The logging goes through my_debug
        /// with ena_print as its first argument and runs whatever the result, so the return value
        /// is the only reliable signal.
        /// </summary>
        public bool get_panel_data(int selection, ref node_list.node_item node_data, bool ena_print, my_debug.page_tag page_tag)
        {
            string message;
            bool retval = false;
            if (node_list.get_nodedata_listpos(selection, ref node_data))
            {
                if (node_data != null)
                {
                    retval = true;
                    message = "selection  : " + String.Format("{0:D2}", selection);
                    my_debug.message_tag(ena_print, message, page_tag);
                    message = "user_name  : " + node_data.user_name;
                    my_debug.message_tag(ena_print, message, page_tag);
                    message = "BLE_name   : " + node_data.BLE_name;
                    my_debug.message_tag(ena_print, message, page_tag);
                    message = "FW_version : " + node_list.FW_vers_to_str(node_data.FW_radio);
                    my_debug.message_tag(ena_print, message, page_tag);
                }
                else
                {
                    my_debug.message_tag(ena_print, "null data", page_tag);
                }
            }
            else
            {
                my_debug.message_tag(ena_print, "invalid index", page_tag);
            }
            return retval;
        }

    }
}
