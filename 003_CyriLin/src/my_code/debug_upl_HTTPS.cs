/*
 * Uploads a local debug log file to a server as a JSON HTTP POST and reports the outcome through a
 * status field that callers poll. upload_file_HTTPS reads the file from the debug folder and packs
 * its name, a dated per-customer folder name and its Base64 content into upload_data. It posts
 * that, maps the reply to an up_file_step, and finally turns the step into an UPLOAD_RESULT.
 * upload_make_folder writes a one-line test file, starts that upload without awaiting it, spins on
 * get_upload_status until the result leaves init_wait, then deletes the file. Both methods clear
 * and then set the shared exception fields in global_data, and the upload also records its step
 * and local path there.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

using CyriLin.debug;

//
// gestione upload_http_post dei dati di debag
//
namespace CyriLin.my_code
{
    public static class debug_upl_HTTPS
    {
        //==========================================
        // variabili locali
        //==========================================
        private static string server_path = "/home/galmetro/debug/";


        //==========================================
        // definizioni
        //==========================================
        //-------- messaggi per trace
        private static string msg_upload_make_folder = "upload_make_folder";
        /// <summary>
        /// Method names written to the trace and to global_data.exception_metod when an exception
        /// is caught.
        /// </summary>
        private static string msg_upload_file_HTTPS = "upload_file_HTTPS";



        //===============================
        // get_server_path
        //===============================
        public static string get_server_path()
        {
            return server_path;
        }


        //===============================
        // upload_make_folder
        //===============================
        public static bool upload_make_folder(string customer_name, my_debug.page_tag page_tag)
        {
            // azzero errori
            global_data.exception_event = false;
            global_data.exception_message = "";
            global_data.exception_metod = "";

            // struttura di ritorno
            bool upload_ok_result = false;

            // preparo un file per eseguire la upload verso il server
            string trace_line, log_file_name, local_path;
            bool wait_result = true;
            // Counts polling iterations; each one sleeps at least 1 ms, so the count traced after
            // the loop gives a rough idea of how long the upload took.
            int wait_loop = 0;

            try
            {
                // Creo il file di debag nel apposita cartella
                log_file_name = my_debug.make_log_file_name();
                local_path = Path.Combine(global_data.debug_folder_path, log_file_name);
                // The file is written under the same name and folder that upload_file_HTTPS
                // rebuilds from debug_folder_path, so the two paths must stay in step.
                StreamWriter debug_writer = new StreamWriter(local_path);

                // scrivo la riga di test
                debug_writer.WriteLine("# make folder test #");

                // chiudo il file
                debug_writer.Flush();
                debug_writer.Close();

                // trasferisco il file sul server
                upload_file_HTTPS(customer_name, log_file_name, page_tag);

                string result_line = "esito make_folder : ";
                // The upload runs unawaited and sets upload_result to init_wait before its first
                // await, so this loop sees either the pending state or the final send_ok or
                // send_err. The loop has no timeout and exits only on one of those two values.
                while (wait_result)
                {
                    System.Threading.Thread.Sleep(1);
                    wait_loop++;
                    switch (get_upload_status())
                    {
                        case UPLOAD_RESULT.init_wait:
                            break;
                        case UPLOAD_RESULT.send_ok:
                            result_line += "OK";
                            wait_result = false;
                            upload_ok_result = true;
                            break;
                        case UPLOAD_RESULT.send_err:
                            result_line += "failure";
                            wait_result = false;
                            break;
                    }
                }
                // debag di verifica
                trace_line = "wait_loop_count : " + wait_loop.ToString();
                my_debug.message_tag(true, trace_line, page_tag);

                // cancello il file locale
                File.Delete(local_path);


            }
            catch (Exception ex)
            {
                // Reached if creating, writing, uploading or deleting throws; the local test file
                // is then left in place and false is returned with the exception fields set.
                trace_line = "exception -> ";
                trace_line += ex.Message;
                trace_line += Environment.NewLine;
                // propago errore
                global_data.exception_event = true;
                global_data.exception_message = trace_line;
                global_data.exception_metod = msg_upload_make_folder;
                upload_ok_result = false;
            }

            return upload_ok_result;
        }


        //==================================================
        // upload verso il server del file di debag
        //==================================================
        private static UPLOAD_RESULT upload_result;
        /// <summary>
        /// Returns the last value written by upload_file_HTTPS; before any upload the static field
        /// holds 0, which is init_wait.
        /// </summary>
        public static UPLOAD_RESULT get_upload_status()
        {
            return (upload_result);
        }

        // step del upload
        public enum up_file_step : int
        {
            /// <summary>
            /// The numeric value of each step is printed in the exception trace, so reordering
            /// these members changes the codes seen in the logs.
            /// </summary>
            INIT = 0,
            READ_FILE,
            CONVERT_64,
            HTTPS_POST,
            DONE,
            ERROR
        };

        // risultato dell'upload
        public enum UPLOAD_RESULT : int
        {
            /// <summary>
            /// init_wait means the upload is still running; send_ok and send_err are written once,
            /// at the end of upload_file_HTTPS.
            /// </summary>
            init_wait = 0,
            send_ok,
            send_err
        };

        //-------- upload_file_HTTPS
        public static async Task upload_file_HTTPS(string customer_name, string log_file_name, my_debug.page_tag page_tag)
        {
            // trace metod
            my_debug.metod_tag_start(true, msg_upload_file_HTTPS, page_tag);

            // definisco step
            global_data.FTP_upl_step = up_file_step.INIT;

            // azzero errori
            global_data.exception_event = false;
            // Clears the same shared error fields that upload_make_folder cleared, so any error
            // left by an earlier call is lost once a new upload starts.
            global_data.exception_message = "";
            global_data.exception_metod = "";

            // inizializzo variabili
            global_data.FTP_local_path = "";
            global_data.FTP_server_path = "";

            // messaggio di debag
            string trace_line;

            try
            {
                // definisco il risultato della upload : inizializzazione
                upload_result = UPLOAD_RESULT.init_wait;

                // preparo il giusto trace
                trace_line = "log_name        : " + log_file_name;
                my_debug.message_tag(true, trace_line, page_tag);

                // preparo il path locale
                string local_path = Path.Combine(global_data.debug_folder_path, log_file_name);
                // salvo per debag
                global_data.FTP_local_path = local_path;

                // test se il file esiste
                FileInfo test_file = new FileInfo(local_path);
                // preparo el trace
                trace_line = "log_file_size   : " + string.Format("{0:D6}", test_file.Length);
                // FileInfo.Length throws if the file is missing while the step is still INIT,
                // which the catch reports as ":00 -> init". Otherwise the size is zero-padded, so
                // 1234 bytes prints as "001234".
                my_debug.message_tag(true, trace_line, page_tag);

                // trasferimento : step read local file
                global_data.FTP_upl_step = up_file_step.READ_FILE;
                byte[] content_file = System.IO.File.ReadAllBytes(local_path);

                // trasferimento : step convert base64 json
                global_data.FTP_upl_step = up_file_step.CONVERT_64;
                var todas = new upload_data();
                todas.name = log_file_name;
                todas.folder = make_server_folder_name(customer_name);
                // Base64 turns every 3 bytes into 4 characters, so a 300-byte log becomes a
                // 400-character string inside the JSON body.
                todas.base64 = System.Convert.ToBase64String(content_file);
                // Newtonsoft uses the property names as JSON keys, giving a body with the keys
                // name, folder and base64.
                var stringpayload = JsonConvert.SerializeObject(todas);
                var c = new StringContent(stringpayload, Encoding.UTF8, "application/json");


                // trasferimento : HTTPS POST
                global_data.FTP_upl_step = up_file_step.HTTPS_POST;
                using HttpClient httpClient = new HttpClient
                {
                    DefaultRequestHeaders =
                    {
                        Authorization = new AuthenticationHeaderValue("Bearer", "YOUR_API_TOKEN")
                    }
                };

                // The whole file goes in one request body to global_data.log_upload_url.
                using var response = await httpClient.PostAsync(global_data.log_upload_url, c);
                upload_resp resp = new upload_resp();
                // Only an HTTP 200 body is parsed. Any other code becomes a local reply with
                // status "500" and the code's name as error, for example "NotFound", so both paths
                // reach the same checks below.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    resp = JsonConvert.DeserializeObject<upload_resp>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    resp.status = "500";
                    resp.error = response.StatusCode.ToString();
                }

                // analizzo la risposta del server
                trace_line = "client_responce : ";
                // status is compared as text. A "200" alone is not success; the message must also
                // match the expected string exactly, case included.
                if (resp.status == "200")
                {
                    trace_line += resp.status;
                    trace_line += "  ";
                    trace_line += resp.message;
                    if (resp.message == "File salvato con successo")
                    {
                        global_data.FTP_upl_step = up_file_step.DONE;
                    }
                    else
                    {
                        global_data.FTP_upl_step = up_file_step.ERROR;
                    }
                }
                else if (resp.status == "500")
                {
                    trace_line += resp.status;
                    trace_line += "  ";
                    trace_line += resp.error;
                    global_data.FTP_upl_step = up_file_step.ERROR;
                }
                else if (resp.status == null)
                {
                    trace_line += "  (null)";
                    global_data.FTP_upl_step = up_file_step.ERROR;
                }
                // A status other than "200", "500" or null leaves the step at HTTPS_POST and the
                // trace holds only its prefix; the final switch then reports send_err.
                my_debug.message_tag(true, trace_line, page_tag);
            }
            catch (Exception ex)
            {
                // A failure inside ReadAllBytes, for example, produces "UHTTPS_step :01 ->
                // read_file", followed by the exception message on the next line.
                trace_line = "UHTTPS_step " + string.Format(":{0:D2}", (int)global_data.FTP_upl_step) + " -> ";

                switch (global_data.FTP_upl_step)
                {
                    case up_file_step.INIT:
                        trace_line += "init";
                        break;
                    case up_file_step.READ_FILE:
                        trace_line += "read_file";
                        break;
                    case up_file_step.CONVERT_64:
                        trace_line += "convert base64";
                        break;
                    case up_file_step.HTTPS_POST:
                        trace_line += "https_post";
                        break;
                    case up_file_step.DONE:
                        trace_line += "done";
                        break;
                    case up_file_step.ERROR:
                        trace_line += "error";
                        break;
                    default:
                        trace_line += "----------";
                        break;
                }
                trace_line += Environment.NewLine;
                trace_line += "message -> " + ex.Message;
                // propago errore
                global_data.exception_event = true;
                global_data.exception_message = trace_line;
                global_data.exception_metod = msg_upload_file_HTTPS;
            }

            // debug : fine
            my_debug.metod_tag_end(true, msg_upload_file_HTTPS, page_tag);

            // comunico fine trasferimento
            switch (global_data.FTP_upl_step)
            {
                // Only DONE yields send_ok. This switch runs after both the normal path and the
                // catch, so the polling loop in upload_make_folder always gets a final value.
                case up_file_step.DONE:
                    upload_result = UPLOAD_RESULT.send_ok;
                    break;
                case up_file_step.ERROR:
                    upload_result = UPLOAD_RESULT.send_err;
                    break;
                // Reached when an exception or an unrecognised reply status leaves the step
                // anywhere from INIT to HTTPS_POST.
                default:
                    upload_result = UPLOAD_RESULT.send_err;
                    break;
            }
        }

        //------- make_server_folder_name
        // compongo la cartella di sul server partendo dal identificativo e add data odierna
        private static string make_server_folder_name(string customer_name)
        {
            string server_folder_name = customer_name;
            // customer_name must be non-null and non-empty, since Substring(-1) throws on an empty
            // string. A name already ending in "_" gets no second underscore.
            if (customer_name.Substring(customer_name.Length -1) != "_")
            {
                 server_folder_name += "_";
            }
            // accodo la data corrente
            DateTime now = DateTime.Now;
            // Day and month are two digits and the year is four digits, all in local time. A
            // customer "shop" on day 5 of month 3 gives "shop_0503" followed by the year.
            server_folder_name += string.Format("{0:D2}", now.Day);
            server_folder_name += string.Format("{0:D2}", now.Month);
            server_folder_name += string.Format("{0:D4}", now.Year);

            return (server_folder_name);
        }


        //----------
        // per upload file HTTP POST
        public class upload_data
        {
            /// <summary>
            /// These property names become the JSON keys the server reads, so renaming them changes
            /// the request.
            /// </summary>
            public string name { get; set; }
            public string folder { get; set; }
            public string base64 { get; set; }
        }

        /// <summary>
        /// Filled either from the server's JSON body or locally when the HTTP code is not 200.
        /// Fields missing from the body stay null, which the null-status branch relies on.
        /// </summary>
        public class upload_resp
        {
            public string status { get; set; }
            public string error { get; set; }
            public string message { get; set; }

        }


    }
}
