using System;
using System.Diagnostics;

// classi per la gestione dello storage
using System.IO;

using System.Threading;
using System.Threading.Tasks;


using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;



namespace CyriLin.ui
{
	/// <summary>
	/// Pagina di upload dei file di log 
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class log_upload_page : ContentPage
	{
		bool esito;
		debug.my_debug.page_tag loc_page_tag;
		/// <summary>
		/// Static, so these counters are shared by every instance of the page and keep their last
		/// values between visits.
		/// </summary>
		static int log_to_send;
		static int send_count = 0;

		private string msg_log_upload_page = "log_upload_page";
		private static string msg_log_upload_start = "log_upload_start";
		private static string msg_log_upload_loop = "log_upload_loop";
		private static string msg_upload_singe_file = "upload_single_file";




		/// <summary>
		/// Costruttore pagina di upload dei file di log
		/// </summary>
		public log_upload_page()
		{
			loc_page_tag = debug.my_debug.page_tag.LOG_UPLOAD;
			debug.my_debug.constructors_tag_start(true, msg_log_upload_page, loc_page_tag);

			// mandatory
			InitializeComponent();

			var safeInsets = On<iOS>().SafeAreaInsets();
			// Pushes the header below the iOS notch or status bar; 12 adds extra space on top of
			// the safe-area top inset.
			header.Margin = new Thickness(0, safeInsets.Top + 12, 0, 0);


			debug.my_debug.constructors_tag_end(true, msg_log_upload_page, loc_page_tag);

		} //  end   costructor


		protected override void OnAppearing()
        {
			my_code.global_data.update_page(common_code.page_select.LOG_UPLOAD);

			debug.my_debug.debug_CRLF();
			debug.my_debug.ident_set_level(1);
			debug.my_debug.message_tag(true, "*------------------------------*", loc_page_tag);
			debug.my_debug.message_tag(true, "* Entrato in \"log upload page\" *", loc_page_tag);
			debug.my_debug.message_tag(true, "*------------------------------*", loc_page_tag);

			debug.my_debug.event_tag_start(true, debug.my_debug.msg_OnAppearing, loc_page_tag);
			base.OnAppearing();
			log_upload_start();
			debug.my_debug.event_tag_end(true, debug.my_debug.msg_OnAppearing, loc_page_tag);
		}   // end OnAppearing


		protected override void OnDisappearing()
        {
			debug.my_debug.event_tag_start(true, debug.my_debug.msg_OnDisappearing, loc_page_tag);
			base.OnDisappearing();
			debug.my_debug.event_tag_end(true, debug.my_debug.msg_OnDisappearing, loc_page_tag);
		}       // end OnDisappearing


		// -------------------------------------------------------
		// evento sul tasto back fisico o virtuale 
		// -------------------------------------------------------
		protected override bool OnBackButtonPressed()
        {
			debug.my_debug.event_tag_start(true, debug.my_debug.msg_OnBackButtonPressed, loc_page_tag);

			base.OnBackButtonPressed();
			debug.my_debug.event_tag_end(true, debug.my_debug.msg_OnBackButtonPressed, loc_page_tag);
			// Returning true consumes the back key, so this page cannot be left with it while
			// uploads run.
			return true;
        }
		// end on backButton

		private void log_upload_start()
		{
			my_code.global_data.prev_page = my_code.global_data.curr_page;
			my_code.global_data.curr_page = common_code.page_select.LOG_UPLOAD;
			debug.my_debug.metod_tag_start(true, msg_log_upload_start, loc_page_tag);


			// Runs the upload on a worker thread so the waits and spins below never block the UI;
			// every label change therefore goes through Device.BeginInvokeOnMainThread.
			Task.Run(() =>
			{

				debug.my_debug.message_tag(true, "<avvio uload file log>", loc_page_tag);

				// Waits for the uploads, so the listing below does not reset the file cursor that
				// the loop is walking.
				log_upload_loop().Wait();
				debug.my_debug.message_tag(true, "<upload file log completato>", loc_page_tag);


				int num_file_log_in_dir;
				int num_file_to_send;

				debug.my_debug.get_log_in_folder(out num_file_log_in_dir, out num_file_to_send, loc_page_tag);
				string mess = "totale_file_log : " + String.Format("{0:D3}  ", num_file_log_in_dir);
				mess += "da inviare : " + String.Format("{0:D3}", num_file_to_send);

			});

			debug.my_debug.metod_tag_end(true, msg_log_upload_start, loc_page_tag);

		}    // end log_upload_start




		/// <summary>
		/// Invia al server i file di log presenti e passa alla pagina successiva
		/// </summary>
		async private Task log_upload_loop()
		{

			debug.my_debug.message_tag_start(true, msg_log_upload_loop, loc_page_tag);
			string path_name = "";

			int total_log_file;
			// Also sets the static log_to_send, which upload_single_file uses as the total in its
			// "Send n of m" text.
			debug.my_debug.get_log_in_folder(out total_log_file, out log_to_send, loc_page_tag);
			string message = "totale_file_log : " + String.Format("{0:D3}  ", total_log_file);
			message += "da inviare : " + String.Format("{0:D3}", log_to_send);
			debug.my_debug.message_tag(true, message, loc_page_tag);

			Thread.Sleep(50);

			string file_name;
			string send_result;

			// verifica accesso alla rete 
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				// inizializza contatori
				send_count = 0;
				// Runs total_log_file times, one get_next_file call each; once the log files are
				// all returned, the remaining iterations get none.
				for (int i = 0; i < total_log_file; i++)
				{
					// legge nome di un file
					if (true == debug.my_debug.get_next_file(ref path_name))
					{
						file_name = Path.GetFileName(path_name);
						
						// evita di inviare gli eventuali file lasciati nella directory
						if ((file_name.StartsWith("log_")) && (file_name != my_code.global_data.log_file_name))
						    {
							  // opzionale
							  Stopwatch local_sw = new Stopwatch();
							  local_sw.Start();

							  // chiama upload file
							  send_result = await upload_single_file(path_name, file_name);


							  local_sw.Stop();
							  debug.my_debug.message_tag(true, send_result, loc_page_tag);
							  message = "tempo upload " + String.Format("{0:D6}", local_sw.ElapsedMilliseconds);
							  debug.my_debug.message_tag(true, message, loc_page_tag);
							  

							  // scrive sulla pagina l'evento
							  Device.BeginInvokeOnMainThread(() =>
								  {
									  lbl_send_result.Text = send_result;
								  }
							  );

							  // cancella file
							  // Only a sent file is deleted, so a file whose upload failed is
							  // kept for the next start; a failed delete is only logged and the
							  // loop goes on.
							  if (my_code.debug_upl_HTTPS.get_upload_status() == my_code.debug_upl_HTTPS.UPLOAD_RESULT.send_ok)
							  {
								  try
								  {
									  message = "cancello il file : " + file_name;
									  debug.my_debug.message_tag(true, message, loc_page_tag);
									  File.Delete(path_name);
								  }
								  catch (Exception ex)
								  {
									  string msg = "<event> delete exception -> " + ex.Message;
									  debug.my_debug.message_tag(true, msg, loc_page_tag);

								  }
							  }
						}         // for file_name

					}    // if get_next_file
				}    // for num_file_log

			   // in risposta all'assenza di file postati mostra il messaggio
				if (send_count == 0 )
					{
						debug.my_debug.message_tag(true, "No file uploaded ...", loc_page_tag);
						Device.BeginInvokeOnMainThread(() =>
						{
							lbl_file_count.Text = "No file uploaded ...";
						}
						);						
					}
					
			}    // if NetworkAccess.Internett
			else
			{
				// This is reached from the worker thread started by log_upload_start, so the UI
				// element is changed on the main thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					frm_panel_name.IsVisible = false;
				});
				debug.my_debug.message_tag(true, "Internet not available", loc_page_tag);
				// Blocks this thread until the user presses OK, so navigation waits for the alert
				// to be dismissed.
				display_alert_on_main_tread("WARNING : Internet not available", "Verify connection");
			}


			// passa comunque alla pagina successiva
			Device.BeginInvokeOnMainThread(() =>
				{
					// Reached in every case, with or without network or uploaded files, so the
					// page always moves on to the device connection page.
					Navigation.PushAsync(new BLE_device.autoconnection_page());
				}
			);


			debug.my_debug.message_tag_end(true, msg_log_upload_loop, loc_page_tag);
		}     // end log_upload_loop




		private void display_alert_on_main_tread(string title, string message)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				debug.my_debug.message_tag(true, "<display_alert> prima", loc_page_tag);
				// The alert is done whichever button the user presses, OK or the blank one.
				await DisplayAlert(title, message, "OK", " ");
				esito = true;
				debug.my_debug.message_tag(true, "<display_alert> dopo", loc_page_tag);
			}
			);


			// Spins until the alert's callback sets esito; a caller on the main thread would block
			// the very callback it waits for, so this must only run from a worker thread.
			do
			{
			} while (!esito);

		}    // end display_alert_on_main_tread



		/// <summary>
		/// Carica un file log sul server web per debug
		/// </summary>
		/// <param name="path_name">Percorso completo del file da caricare</param>
		/// <param name="file_name">Nome del file da caricare</param>
		/// <returns>Il messaggio con l'esito del caricamento.</returns>
		async private Task<string> upload_single_file(string path_name, string file_name)
		{
			debug.my_debug.metod_tag_start(true, msg_upload_singe_file, loc_page_tag);

			// Incremented before the upload, so the count shows attempts, failed ones included;
			// log_upload_loop reads it afterwards to decide whether anything was sent.
			send_count++;

			// prepara i messaggi da mostrare a video
			string message_count = "Send ";
			// With D2 formatting the third of twelve files shows as "Send 03 of 12"; counts above
			// 99 simply print more digits.
			message_count += String.Format("{0:D2}", send_count);
			message_count += " of ";
			message_count += String.Format("{0:D2}", log_to_send);

			string message_name = "File_name : ";

			message_name += my_code.debug_upl_HTTPS.get_server_path();
			message_name += "\\";
			message_name += my_code.global_data.customer_name;
			message_name += "\\";
			message_name += file_name;


			// visualizza i dati di upload a video
			Device.BeginInvokeOnMainThread(() =>
			{
				lbl_file_count.Text = message_count;
				lbl_file_name.Text = message_name;
			}
			);



			string cust_name = my_code.global_data.customer_name;

			string message_result = "Result : ";



			//------------------------
			await my_code.debug_upl_HTTPS.upload_file_HTTPS(cust_name, file_name, loc_page_tag);
			//------------------------


			// attende la conclusione del task di upload
			bool attendi_completamento = true;

			// attesa di conclusione upload
			int num_attese = 0;
			// Polls the upload status reported by debug_upl_HTTPS every millisecond; only send_ok
			// or send_err end the loop, so any status left at init_wait or any other value keeps
			// this thread spinning.
			while (attendi_completamento)
			{
				Thread.Sleep(1);
				num_attese++;

				switch (my_code.debug_upl_HTTPS.get_upload_status())
				{
					// completato e poi spedito
					case my_code.debug_upl_HTTPS.UPLOAD_RESULT.send_ok:
						message_result += "OK";
						attendi_completamento = false;
						break;

					// completato ma errore spedizione
					case my_code.debug_upl_HTTPS.UPLOAD_RESULT.send_err:
						message_result += "failure";
						attendi_completamento = false;
						break;

					// attività ancora in corso
					case my_code.debug_upl_HTTPS.UPLOAD_RESULT.init_wait:
						break;
				}    // end switch
			}      // end while attendi_completamento

			// log per debug
			string msg;
			msg = "wait_loop_count : " + num_attese.ToString();
			debug.my_debug.message_tag(true, msg, loc_page_tag);
			debug.my_debug.metod_tag_end(true, msg_upload_singe_file, loc_page_tag);

			return message_result;
		} // end upload_single_file

	} // end class log_upload_page
} //  end namespace
