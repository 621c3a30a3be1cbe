/*
 * Loads and saves four global_data settings as an indented JSON file, config.json in the app's
 * config folder. Creating a my_filesystem reads the file once into global_data, and config_save
 * writes the current global_data values back, so a change persists only after config_save is
 * called. Read and write failures are only logged, and the values already in global_data stay as
 * they are.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using CyriLin.debug;

namespace CyriLin.my_code
{
    /// <summary>
    /// Keeps the app settings (debug_ena_count, customer_name, log_seq_num, log_curr_day) in a
    /// small JSON file of the app's data folder. Creating the instance loads them into global_data.
    /// </summary>
    public class my_filesystem
    {
        /// <summary>
        /// Shape of the JSON file. The field names are the JSON keys, so renaming one makes older
        /// files load that setting as 0.
        /// </summary>
        class config_data
        {
            public int debug_ena_count;
            public string customer_name;
            public int log_seq_num;
            public int log_curr_day;
        }

        /// <summary>
        /// Set when the class is first used. make_folder creates the config folder at that point,
        /// so a later save writes into an existing directory.
        /// </summary>
        static string config_path = Path.Combine(global_data.make_folder("config"), "config.json");
        static my_debug.page_tag page_tag = my_debug.page_tag.FILESYS;

        public my_filesystem()
        {
            if (!File.Exists(config_path))
            {
                my_debug.message_tag(true, "<config assente> uso valori di default", page_tag);
                return;
            }
            try
            {
                config_data cfg = JsonConvert.DeserializeObject<config_data>(File.ReadAllText(config_path));
                global_data.debug_ena_count = cfg.debug_ena_count;
                // A missing or null customer_name keeps the current name, while the int settings
                // have no such guard and become 0 when absent.
                global_data.customer_name = cfg.customer_name ?? global_data.customer_name;
                global_data.log_seq_num = cfg.log_seq_num;
                global_data.log_curr_day = cfg.log_curr_day;
            }
            catch (Exception ex)
            {
                my_debug.message_tag(true, "<config non leggibile> " + ex.Message, page_tag);
            }
        }

        public static void config_save()
        {
            config_data cfg = new config_data
            {
                debug_ena_count = global_data.debug_ena_count,
                customer_name = global_data.customer_name,
                log_seq_num = global_data.log_seq_num,
                log_curr_day = global_data.log_curr_day,
            };
            try
            {
                File.WriteAllText(config_path, JsonConvert.SerializeObject(cfg, Formatting.Indented));
            }
            catch (Exception ex)
            {
                my_debug.message_tag(true, "<config non salvata> " + ex.Message, page_tag);
            }
        }

        public static void config_print()
        {
            // D2 pads to at least two digits, so 5 prints as 05 and 123 prints in full.
            string msg = "debug_ena_count:" + string.Format("{0:D2}", global_data.debug_ena_count);
            msg += " customer_name:" + global_data.customer_name;
            msg += " log_seq_num:" + string.Format("{0:D2}", global_data.log_seq_num);
            msg += " log_curr_day:" + string.Format("{0:D2}", global_data.log_curr_day);
            my_debug.message_tag(true, msg, page_tag);
        }

        public static void print_info()
        {
            my_debug.message_tag(true, "config file : " + config_path, page_tag);
            my_debug.message_tag(true, "log folder  : " + global_data.debug_folder_path, page_tag);
            config_print();
        }
    }
}
