/*
 * Drives an attendance terminal screen: a direction button opens a ten-second RFID read window,
 * and a card scanned in that window is posted as a transaction for the chosen direction. A failed
 * post is encoded and appended as one line to the LogPopper file. At start-up a background thread
 * uploads those logged lines one by one, then purges and rewrites the file, carrying over lines
 * logged during the upload. The page also fetches a monthly schedule in two clicks and opens a
 * configuration window behind a password check. Three System.Threading timers, created stopped,
 * run their callbacks off the UI thread, so every UI change goes through MainThread.
 */
using System;
using System.Collections.Concurrent;
using MauiTest;

namespace MauiTest;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// True between the first schedule click, which shows the pickers, and the second, which sends
    /// the request.
    /// </summary>
    private bool is_sch = false;

    /// <summary>
    /// One-shot ten-second read window armed by the direction buttons; timer_callback closes it.
    /// </summary>
    System.Threading.Timer timer;
    /// <summary>
    /// Fires every 300 ms while the prompt is shown, to blink it.
    /// </summary>
    System.Threading.Timer flashTimer;
    System.Threading.Timer okTimer; //top image
    /// <summary>
    /// The same instance is handed to config_window, so changes made there are seen here.
    /// </summary>
    hr_config config = new hr_config();


    /// <summary>
    /// Sent as an int with each transaction, so the enum values must match what the server expects.
    /// </summary>
    HRDirection current_direction = HRDirection.PRIJAVA_POSAO;

    public MainPage()
    {
        InitializeComponent();

        // Timeout.Infinite for both due time and period creates each timer stopped; the Change
        // calls elsewhere start them.
        timer = new System.Threading.Timer(timer_callback, null, Timeout.Infinite, Timeout.Infinite);
        flashTimer = new System.Threading.Timer(flash_callback, null, Timeout.Infinite, Timeout.Infinite);
        okTimer = new System.Threading.Timer(invoke_ok, null, Timeout.Infinite, Timeout.Infinite);

        if (config.get_password() == -1) //password is not set
        {
            config.set_password("administrator");
        }

        // check_records matches the thread's object-parameter start signature; Start passes null.
        // Because the method is async void, the thread ends at its first await and the rest runs
        // on a continuation.
        System.Threading.Thread records_thread = new System.Threading.Thread(check_records);

        records_thread.Start();
    }
    /// <summary>
    /// Callable from any thread; the progress is an integer percentage, scaled by 100.0 to the
    /// ProgressBar's 0 to 1 range.
    /// </summary>
    void invoke_set_progress_bar(bool visible, int progress) //0-100
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (visible)
            {
                lbStatus.Text = "uploading events...";
            }
            else lbStatus.Text = "";

            this.pgProgres.IsVisible = visible;
            this.pgProgres.Progress = progress / 100.0;
        });
    }

    async void check_records(object? obj)
    {
        string read_str = await LogPopper.ReadFile();

        // An empty log means nothing is pending, so the progress bar is never shown.
        if (read_str == "") return;

        invoke_set_progress_bar(true, 0);

        string res = "";

        // Trimming stops a trailing newline from producing an empty final record, e.g. "a\nb\n"
        // splits into just "a" and "b".
        read_str = read_str.TrimEnd('\n');

        http_client client = new http_client("administrator");

        string[] datas = read_str.Split('\n');

        records_result result = new records_result(datas.Length);

        int total_records = datas.Length;

        // Records are sent from the last line back to the first and stop at the first non-OK
        // reply. With remained starting at the line count, the unsent ones are then datas[0] to
        // datas[remained-1].
        for (int i = total_records - 1; i >= 0; i--)
        {
            res = client.PostRecords(config.get_url(), datas[i]);

            if (res == "OK")
            {
                result.remained--;

                // Multiplying before dividing keeps integer math usable: with 4 records and
                // remained at 2, progress is (4-2)*100/4 = 50.
                invoke_set_progress_bar(true, (total_records - result.remained) * 100 / total_records);
            }
            else
            {
                result.error = res;
                break;
            }
        }

        if (result.error != "")
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (result.remained != result.sent) //changed in log file!..
                {
                    // Records logged since the upload read the file follow the unsent ones.
                    string[] logged = (await LogPopper.ReadFile()).Split('\n', StringSplitOptions.RemoveEmptyEntries);

                    if (!LogPopper.PurgeFile())
                    {
                        await DisplayAlert("Fatal Error", "Could not purge file.", "OK");
                        return;
                    }

                    string str = "";

                    // Unsent lines are written back first, in their original order.
                    for (int i = 0; i < result.remained; i++)
                    {
                        str += datas[i] + "\n";
                    }

                    // Lines logged after the upload read the file sit past the original line
                    // count, so indexing starts at datas.Length.
                    for (int i = datas.Length; i < logged.Length; i++)
                    {
                        str += logged[i] + "\n";
                    }

                    await LogPopper.WriteFile(str);
                }

                await DisplayAlert("records sent", "Not all records were sent (" + result.remained + "remained).\n" + res, "OK");
            });
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("records sent", "All records sent (" + result.sent + ")", "OK");

                // Records logged since the upload read the file are written back after the purge.
                string[] logged = (await LogPopper.ReadFile()).Split('\n', StringSplitOptions.RemoveEmptyEntries);

                // Purging clears the lines just sent; only the lines appended during the upload
                // are written back.
                if (!LogPopper.PurgeFile())
                    await DisplayAlert("Fatal Error", "Could not purge file.", "OK");
                else
                    for (int i = datas.Length; i < logged.Length; i++)
                        await LogPopper.WriteFile(logged[i]);
            });
        }

        // Posted to the main thread like the alert lambdas above, so it may take effect before
        // their awaited file work is done.
        invoke_set_progress_bar(false, 0); //0%
    }

    /// <summary>
    /// Shows or spins the activity indicator during network calls; marshalled so it can be called
    /// from any thread.
    /// </summary>
    void invoke_vrtaljotka(bool visible)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.AInd.IsVisible = visible;
            AInd.IsRunning = visible;
        });
    }

    /// <summary>
    /// okTimer callback; stopping it here also covers the case where it was armed with a period.
    /// </summary>
    void invoke_ok(object? obj)
    {
        okTimer.Change(Timeout.Infinite, Timeout.Infinite);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.ok_image.IsVisible = false;
        });
    }



    async void btSchedule_Clicked(Object? sender, EventArgs e)
    {
        if (is_sch)
        {
            // Disabled until the finally block to stop a repeat click from sending a second
            // request.
            this.btSchedule.IsEnabled = false;
            this.btSchedule.Text = "Raspored";

            // Reset before the try, so any failure returns the button to the first step.
            is_sch = false;
            invoke_vrtaljotka(true);
            try
            {
                // Convert.ToInt32 gives 0 for a null string and throws on non-numeric text; the
                // catch below turns either failure into an alert.
                int year = Convert.ToInt32((string)this.year_picker.SelectedItem);
                // SelectedIndex is zero-based, so index 0 becomes month 1.
                int month = this.month_picker.SelectedIndex + 1;

                year_picker.IsVisible = false;
                month_picker.IsVisible = false;

                http_client client = new http_client("administrator");

                hr_schedule response_class = await client.RequestSchedule(config.get_url(), month, year, Convert.ToInt32(config.get_emp_id()));

                if (response_class != null)
                {
                    web_schedule ws = new web_schedule(year, month, response_class);

                    await Navigation.PushModalAsync(ws);
                }
                else await DisplayAlert("Error", "Could not get schedule", "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                invoke_vrtaljotka(false);
                this.btSchedule.IsEnabled = true;
            }
        }
        else
        {
            this.year_picker.IsVisible = true;
            this.year_picker.Focus();
            // Preselecting the first items gives the second click a value even if the user picks
            // nothing.
            this.year_picker.SelectedIndex = 0;

            this.month_picker.IsVisible = true;
            this.month_picker.SelectedIndex = 0;

            is_sch = true;

            this.btSchedule.Text = "Pošalji...";
        }
    }
    /// <summary>
    /// Ready shows the prompt and direction labels on white and starts the blink; not ready stops
    /// the blink first and makes both labels transparent.
    /// </summary>
    private void Show_ready_to_read(bool ready)
    {
        if (ready)
        {
            this.lbPrompt.BackgroundColor = Colors.White;
            this.lbPrompt.TextColor = Colors.Black;

            this.lbDirection.BackgroundColor = Colors.White;
            this.lbDirection.TextColor = Colors.Black;

            flashTimer.Change(300, 300);
        }
        else
        {
            flashTimer.Change(Timeout.Infinite, Timeout.Infinite);

            this.lbPrompt.BackgroundColor = Colors.Transparent;
            this.lbPrompt.TextColor = Colors.Transparent;

            this.lbDirection.BackgroundColor = Colors.Transparent;
            this.lbDirection.TextColor = Colors.Transparent;
        }
    }

    void flash_callback(object? obj)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // On the white background, switching the text between white and black makes the prompt
            // blink; lbDirection does not blink.
            if (lbPrompt.TextColor != Colors.White) lbPrompt.TextColor = Colors.White;
            else lbPrompt.TextColor = Colors.Black;
        });
    }
    /// <summary>
    /// End of the read window: hides the prompt and removes the RFID handler, so a later scan is
    /// ignored.
    /// </summary>
    void timer_callback(object? obj)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            timer.Change(Timeout.Infinite, Timeout.Infinite);

            Show_ready_to_read(false);

            rfid_getter.clear_on_rfid_receive();
        });
    }

    async void rfid_finally_read(byte[]? rfid, byte[]? snc_rfid)
    {
        if (rfid == null) return;

        invoke_vrtaljotka(true);
        this.btEntry.IsEnabled = false;
        this.btOdjava.IsEnabled = false;

        string result = "OK";

        // Reads only the first four bytes, in the platform's byte order; a shorter array throws.
        int int_id = BitConverter.ToInt32(rfid);

        Show_ready_to_read(false);

        // Removing the handler right away means one scan gives at most one transaction. The
        // ten-second timer keeps running and later repeats the hide and clear.
        rfid_getter.clear_on_rfid_receive();

        http_client client = new http_client("administrator");

        result = await client.PostTransaction(config.get_url(), config.get_device_id(), int_id, (int)current_direction);

        invoke_vrtaljotka(false);
        this.btEntry.IsEnabled = true;
        this.btOdjava.IsEnabled = true;

        if (result != "OK")
        {
            // The time is taken when the post fails, so the logged record keeps the moment of the
            // scan rather than the time of the later upload.
            int time_now = Encoder.TimeToInt(DateTime.Now);

            Encoder encoder = new Encoder("administrator");

            int offset_bits = 21;

            int_id = encoder.encode32(int_id , offset_bits, true);
            int int_dir = encoder.encode32((int)current_direction, offset_bits, true);

            long device_id = encoder.encode64(config.get_device_id(), offset_bits, true);
            int time_offset = encoder.encode_offset(offset_bits, true);

            string str = "transaction/record?ptid=" + device_id + "&rfid=" + int_id + "&dir=" + int_dir + "&dt=" + time_now + "&ofst=" + time_offset;

            // The line is left in the log for check_records to upload at the next start.
            await LogPopper.WriteFile(str);

            await DisplayAlert("Transaction", result, "OK");
        }
        else
        {
            this.ok_image.IsVisible = true;
            // One-shot: the OK image stays visible for one second, then invoke_ok hides it.
            okTimer.Change(1000, Timeout.Infinite);
        }
    }

    /// <summary>
    /// Each of the four direction buttons sets its direction, registers the read handler, shows the
    /// blinking prompt and restarts the ten-second window, even if a window is already open.
    /// </summary>
    void btPauza_Clicked(Object? sender, EventArgs e)
    {
        current_direction = HRDirection.PAUZA;
        lbDirection.Text = current_direction.ToString();

        rfid_getter.set_on_rfid_receive(rfid_finally_read);
        Show_ready_to_read(true);
        timer.Change(10 * 1000, Timeout.Infinite); //10 seconds
    }
    void btSluzbeni_Clicked(Object? sender, EventArgs e)
    {
        current_direction = HRDirection.SLUZBENI_IZLAZ;
        lbDirection.Text = current_direction.ToString();

        rfid_getter.set_on_rfid_receive(rfid_finally_read);
        Show_ready_to_read(true);
        timer.Change(10 * 1000, Timeout.Infinite); //10 seconds
    }
    void btEntry_Clicked(Object? sender, EventArgs e)
    {
        current_direction = HRDirection.PRIJAVA_POSAO;
        lbDirection.Text = current_direction.ToString();

        rfid_getter.set_on_rfid_receive(rfid_finally_read);
        Show_ready_to_read(true);
        timer.Change(10 * 1000, Timeout.Infinite); //10 seconds
    }
    void btOdjava_Clicked(Object? sender, EventArgs e)
    {
        current_direction = HRDirection.ODJAVA_POSAO;
        lbDirection.Text = current_direction.ToString();

        rfid_getter.set_on_rfid_receive(rfid_finally_read);
        Show_ready_to_read(true);
        timer.Change(10 * 1000, Timeout.Infinite); //10 seconds
    }

    void btExit_Clicked(Object? sender, EventArgs e)
    {
        // The null-conditional skips Quit when no application instance is set.
        MauiTest.App.Current?.Quit();
    }

    async void btConfig_Clicked(Object? sender, EventArgs e)
    {
        PasswordPopup ppop = new PasswordPopup();

        ppop.PasswordSubmitted += PasswordPopup_PasswordSubmitted;

        await Navigation.PushModalAsync(ppop);
    }

    /// <summary>
    /// The popup is closed first. A null or empty password just closes it; otherwise the entered
    /// password's hash is compared with the stored int.
    /// </summary>
    async void PasswordPopup_PasswordSubmitted(object? sender, string password)
    {
        await Navigation.PopModalAsync();

        if (!String.IsNullOrEmpty(password))
        {
            int compare_pass = config.get_password();
            int pass = HLP.GetDeterministicHashCode(password);

            if (compare_pass != pass)
            {
                await DisplayAlert("Greška!", "Data lozinka nije ona prava.", "Dalje");
            }
            else
            {
                config_window conf_window = new config_window(config);

                conf_window.ConfigExit += ConfigExit_ConfigExit;

                await Navigation.PushModalAsync(conf_window, true);
            }
        }
    }
    /// <summary>
    /// Closes the configuration window when it raises ConfigExit.
    /// </summary>
    async void ConfigExit_ConfigExit(object? sender, hr_ev_args args)
    {
        await Navigation.PopModalAsync(); //uff
    }
}
