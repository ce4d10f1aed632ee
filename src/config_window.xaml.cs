/*
 * Edits the settings held in an hr_config and runs four flows: saving the server URL, saving the
 * configuration password, registering or unregistering this device for an employee ID, and pairing
 * an RFID tag with an area ID or removing a tag on the server. Each flow swaps its main button
 * between opening an input field and submitting it, using a bool field to choose the branch and a
 * cancel handler to restore the collapsed layout. The RFID flows install a callback through
 * rfid_getter.set_on_rfid_receive, and their read and cancel handlers release it with
 * clear_on_rfid_receive. Area pairing is timed by a Timer that counts seconds_for_rfid_read down
 * on a worker thread and sends label updates to the main thread.
 */
using System;
using System.Net;
using System.Threading;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace MauiTest;

public partial class config_window : ContentPage
{
    /// <summary>
    /// Raised by the exit button with hr_ev_args("", false), so the subscriber decides how the page
    /// closes.
    /// </summary>
    public event EventHandler<hr_ev_args> ConfigExit;
    hr_config cfg;
    Random rand = new Random();
    private Timer timer;
    /// <summary>
    /// Countdown for the area tag read; timer_tick lowers it once per tick, and expiry and cancel
    /// both reset it to 10.
    /// </summary>
    private int seconds_for_rfid_read = 10;
    /// <summary>
    /// Each flag selects the submit branch of its button. urlSet turns true on any edit of the
    /// visible URL entry, but passSet only when the password is longer than six characters.
    /// </summary>
    bool urlSet,passSet;
    /// <summary>
    /// True once the visible employee ID entry has been edited, which makes the next click of
    /// btAssignDevice submit.
    /// </summary>
    bool assigningDevice;
    /// <summary>
    /// True once the visible area entry has been edited, which makes the next click start the tag
    /// read.
    /// </summary>
    bool assigningRfid;
    bool removingRFID;
    /// <summary>
    /// Set when a tag has been read. It sends the next click of btAssignAreaRFID to the submit
    /// branch and stops the timeout from cancelling the form.
    /// </summary>
    bool tranRFID;

    public config_window(hr_config config)
	{
		InitializeComponent();
        cfg = config;
        passEntry.IsPassword = true;
        g.SizeChanged += new EventHandler(g_SizeChanged);
        passEntry.TextChanged += new EventHandler<TextChangedEventArgs>(password_change_action_performed);
        btSetPassword.SizeChanged += new EventHandler(bt_set_size_change_action);
        urlEntry.TextChanged += new EventHandler<TextChangedEventArgs>(url_change_action_performed);
        btSetUrl.Clicked += new EventHandler(bt_set_uri_clicked);
        btSetPassword.Clicked += new EventHandler(bt_set_pass_clicked);
        btExit.Clicked += new EventHandler(bt_exit_clicked);
        btCancelSetPassword.Clicked += new EventHandler(btCancelSetPassword_clicked);
        btCancelSetUrl.Clicked += new EventHandler(btCancelSetUrl_clicked);
        btViewPass.Clicked += new EventHandler(bt_view_pass_clicked);
        urlEntry.Text = cfg.get_url();
        btAssignDevice.Clicked += new EventHandler(bt_assign_device_clicked);
        btCancelAssignDevice.Clicked += new EventHandler(bt_cancel_assign_device_click);
        empIDEntry.TextChanged += new EventHandler<TextChangedEventArgs>(empIDEntry_change_action);
        btUnassignDevice.Clicked += new EventHandler(bt_unassign_device_clicked);
        btAssignAreaRFID.Clicked += new EventHandler(bt_assign_rfid_clicked);
        btCancelAssingAreaRFID.Clicked += new EventHandler(bt_cancel_assign_rfid);
        btCancelRFID.Clicked += new EventHandler(bt_cancel_RFID);
        btEndCancelRFID.Clicked += new EventHandler(bt_end_cancel_rfid);
        areaEntry.TextChanged += new EventHandler<TextChangedEventArgs>(areaID_changed);
        // Created stopped (due time Infinite). bt_assign_rfid_clicked starts it with Change(0,
        // 1000), so the first tick runs at once and then once a second.
        timer = new Timer(timer_tick, null, Timeout.Infinite, 0);

    }

    /// <summary>
    /// Ends the removal wait without a read: the callback is released and the start button returns.
    /// </summary>
    private void bt_end_cancel_rfid(object sender, EventArgs e)
    {
        rfid_getter.clear_on_rfid_receive();
        btCancelRFID.IsVisible = true;
        lbrem_RFID.IsVisible = false;
        btEndCancelRFID.IsVisible = false;

    }

    /// <summary>
    /// Begins tag removal; the next read goes to rfid_read_remove, and the end button cancels the
    /// wait.
    /// </summary>
    private void bt_cancel_RFID(object sender, EventArgs e)
    {
        btCancelRFID.IsVisible = false;
        lbrem_RFID.IsVisible = true;
        btEndCancelRFID.IsVisible = true;
        rfid_getter.set_on_rfid_receive(new NFCDataReceived(rfid_read_remove));
    }

    /// <summary>
    /// Handles a read during removal. It unregisters itself before posting, so a second tag read
    /// during the request is not processed.
    /// </summary>
    private async void rfid_read_remove(byte[] rfid, byte[] s_rfid)
    {
        if (rfid == null)
        {
            //ipak nista nisi prihvatio
            return;
        }

        rfid_getter.clear_on_rfid_receive();

        // The first four bytes are read as an Int32 in machine byte order, so the array needs at
        // least four bytes; on a little-endian device the bytes 01 00 00 00 show as 1.
        lbrem_RFID.Text = BitConverter.ToInt32(rfid,0).ToString();
        aiVrtaljotka.IsRunning = true;
        http_client client = new http_client("administrator");
        try
        {
            int id = rand.Next(0, 31);
            // The number is parsed back from the label, so the value posted is exactly the one
            // shown.
            int rfid_n = Convert.ToInt32(lbrem_RFID.Text);
            string server_message = await client.PostRemoveRFID(cfg.get_url(), rfid_n);
            await DisplayAlert("Posting new RFIF Tag", server_message, "OK");
        }
        catch (Exception exc)
        {
            await DisplayAlert("Posting new RFIF Tag", exc.Message, "OK");
        }
        finally
        {
            // Runs whether the post or the alert throws, so the spinner always stops.
            aiVrtaljotka.IsRunning = false;
            lbrem_RFID.IsVisible = false;
            // The delete button was hidden while waiting; it shows again and the form is idle.
            btCancelRFID.IsVisible = true;
            btEndCancelRFID.IsVisible = false;
        }
    }

    /// <summary>
    /// Handles a read during area pairing.
    /// </summary>
    private void rfid_read(byte[] rfid, byte[] snc_rfid)
    {
        // A read without tag data is ignored, as the other handlers do, so the countdown goes on.
        if (rfid == null) return;
        // The countdown stops first, so no later tick can overwrite the tag number or cancel the
        // form.
        timer.Change(Timeout.Infinite, 0);
        //aktiviramo tranfer
        rfid_getter.clear_on_rfid_receive();
        // Same conversion as in rfid_read_remove: the first four bytes give the number that is
        // shown here and posted later.
        lbRFID.Text = BitConverter.ToInt32(rfid).ToString();
        btAssignAreaRFID.IsEnabled = true;
        btAssignAreaRFID.Text = "Pošalji...?";
        tranRFID = true;
    }

    private void timer_tick2(object state) 
    { 
    
    }

    /// <summary>
    /// Runs on a thread-pool thread. Starting from 10, the first ten ticks count down to 0 and show
    /// 9…0 seconds; the eleventh tick, about ten seconds after the start, stops the timer and
    /// cancels the form.
    /// </summary>
    private void timer_tick(Object state)
    {
        if (seconds_for_rfid_read <= 0)
        {
            // The counter is reset here because the next pairing restarts the same timer.
            timer.Change(Timeout.Infinite, 0);
            //nisi prihvatio rfid vreme isteklo
            seconds_for_rfid_read = 10;
            // Controls may only be changed on the main thread, and bt_cancel_assign_rfid changes
            // many, so the cancel is posted there.
            MainThread.BeginInvokeOnMainThread(new Action(delegate
            {
                //vreme isteklo
                if (!tranRFID) bt_cancel_assign_rfid(null, new EventArgs());
            }));
            return;
        }
        seconds_for_rfid_read--;

        MainThread.BeginInvokeOnMainThread(new Action(delegate
        {
            // A tick that was in flight when a tag was read leaves the tag number in the label.
            if (!tranRFID) lbRFID.Text = "Očitaj RFID...(" + seconds_for_rfid_read.ToString() + "sec)";
        }));
    }
    /// <summary>
    /// Only edits made while the entry is visible count. bt_cancel_assign_rfid hides the entry
    /// before clearing it, so the clear does not set assigningRfid again.
    /// </summary>
    private void areaID_changed(object  sender, EventArgs e)
    {
        if (areaEntry.IsVisible == true)
        {
            assigningRfid = true;
            btAssignAreaRFID.IsEnabled = true;
        }
        
    }
    /// <summary>
    /// Restores the collapsed area form and releases the tag callback. Also used after a submit and
    /// on timeout, so every pairing ends here.
    /// </summary>
    private void bt_cancel_assign_rfid(object sender, EventArgs e)
    {
        rfid_getter.clear_on_rfid_receive();
        timer.Change(Timeout.Infinite, 0);
        seconds_for_rfid_read = 10;
        areaEntry.IsVisible = false;
        lbRFID.IsVisible = false;
        btAssignAreaRFID.Text = "Dodaj RFID za oblast";
        btAssignAreaRFID.IsEnabled = true;
        g.SetColumnSpan(btAssignAreaRFID, 2);
        btCancelAssingAreaRFID.IsVisible = false;
        areaEntry.Text = "";
        lbRFID.Text = "";
        assigningRfid = false;
        tranRFID = false;
    }

    /// <summary>
    /// Three-step flow. Example: the first click opens the area entry; typing 5 sets assigningRfid;
    /// the second click checks 5 and starts the ten-second read; a tag read sets tranRFID; the
    /// third click posts area 5 with that tag.
    /// </summary>
    private async void bt_assign_rfid_clicked(object sender, EventArgs e)
    {
        if (tranRFID == true)
        {
            //saljemo
            aiVrtaljotka.IsRunning = true;
            http_client client = new http_client("administrator");
            try
            {
                int id = rand.Next(0, 31);
                // A non-numeric or too large area throws here and is shown in the alert, and the
                // post is skipped.
                int area_n = Convert.ToInt32(areaEntry.Text);
                int rfid = Convert.ToInt32(lbRFID.Text);
                string server_message = await client.PostAreaRFID(cfg.get_url(), area_n, rfid);
                await DisplayAlert("Posting new RFIF Tag", server_message, "OK");
            }
            catch (Exception exc)
            {
                await DisplayAlert("Posting new RFIF Tag", exc.Message, "OK");
            }
            finally
            {
                aiVrtaljotka.IsRunning = false;
                // The form is reset whatever the post returned.
                bt_cancel_assign_rfid(null, new EventArgs());
            }
            
            
        }
        else if (assigningRfid == false)
        {
            areaEntry.IsVisible = true;
            areaEntry.Text = "";
            btAssignAreaRFID.Text = "Dalje";
            // Stays disabled until areaID_changed sees an edit.
            btAssignAreaRFID.IsEnabled = false;
            g.SetColumnSpan(btAssignAreaRFID, 1);
            btCancelAssingAreaRFID.IsVisible = true;
            
            areaEntry.Focus();
        }
        else
        {
            //prihvatio je area id, sada prihvata rfid
            btAssignAreaRFID.IsEnabled = false;
            // With an empty area the button stays disabled, and nothing starts until the entry is
            // edited again.
            if (!String.IsNullOrEmpty(areaEntry.Text))
            {
                
                try
                {
                    // Parsed only to check the value; the submit branch parses it again.
                    Convert.ToInt32(areaEntry.Text);
                    //inicijalizacija upisa rfid tag-a
                    lbRFID.IsVisible = true;
                    timer.Change(0, 1000);
                    rfid_getter.set_on_rfid_receive(new NFCDataReceived(rfid_read));
                }
                catch (Exception exc)
                {
                    // No timer or callback has started, and the button stays disabled until the
                    // area is edited.
                    await DisplayAlert("Greška unosa", "Neispravno unet ID oblasti", "OK");
                    
                }
            }
            
        }
    }

    /// <summary>
    /// Unregisters the stored device ID after the user confirms; any failure is shown in an alert.
    /// </summary>
    private async void bt_unassign_device_clicked(object sender, EventArgs e)
    {
        if (await DisplayAlert("Potvrdi", "Da li ste sigurni da želite da odjavite ovaj uređaj?", "OK", "Odustani"))
        { 
            aiVrtaljotka.IsRunning = true;
            try
            {
                http_client client = new http_client("administrator");
                string server_message = await client.UnPostPhone(cfg.get_url(), cfg.get_device_id());
                await DisplayAlert("Unassigning device", server_message, "OK");
            }
            catch (Exception exc)
            {
                await DisplayAlert("Greška unosa", exc.Message, "OK");
                
            }
            finally 
            { 
                aiVrtaljotka.IsRunning = false;
            }
        }
    }


    /// <summary>
    /// Closes the employee ID form without posting and releases assigningDevice.
    /// </summary>
    private void bt_cancel_assign_device_click(object sender, EventArgs e)
    {
        assigningDevice = false;
        empIDEntry.IsVisible = false;
        btAssignDevice.Text = "Prijavi ovaj uređaj na sistem";
        btAssignDevice.IsEnabled = true;
        g.SetColumnSpan(btAssignDevice, 2);
        btCancelAssignDevice.IsVisible = false;
        empIDEntry.Text = "";
    }

    /// <summary>
    /// Same rule as areaID_changed: the field is hidden before it is cleared, so the clear is
    /// ignored.
    /// </summary>
    private void empIDEntry_change_action(object sender, EventArgs e)
    {
        if (empIDEntry.IsVisible == true)
        {
            assigningDevice = true;

            btAssignDevice.IsEnabled = true;
        }
    }

    /// <summary>
    /// First click opens the employee ID entry; a click after an edit saves and posts the ID, then
    /// closes the form.
    /// </summary>
    public async void bt_assign_device_clicked(object sender, EventArgs e)
    {
        if (assigningDevice == false)
        {
            empIDEntry.IsVisible = empIDEntry.IsEnabled = true;
            btAssignDevice.IsEnabled = false;
            // Prefilled with the stored employee ID; the submit button is enabled only by
            // empIDEntry_change_action.
            empIDEntry.Text = cfg.get_emp_id();
            btAssignDevice.Text = "Pošalji";
            g.SetColumnSpan(btAssignDevice,1);
            btCancelAssignDevice.IsVisible = btCancelAssignDevice.IsEnabled = true;
            empIDEntry.Focus();
        }
        else 
        {
            // The controls are locked so no second submit or cancel can start while the post runs.
            empIDEntry.IsEnabled = false;
            btAssignDevice.IsEnabled = false;
            btCancelAssignDevice.IsEnabled =false;
            if (!String.IsNullOrEmpty(empIDEntry.Text))
            {
                try
                {
                    aiVrtaljotka.IsRunning = true;
                    int id = Convert.ToInt32(empIDEntry.Text);
                    // The ID is stored before the post, so it is kept even if the post fails; any
                    // exception in this block shows the same input alert.
                    cfg.set_empID(id);
                    http_client client = new http_client("administrator");
                    string server_message = await client.PostPhone(cfg.get_url(),id,cfg.get_device_id());
                    await DisplayAlert("Posting phone", server_message, "OK");
                }
                catch (Exception exc)
                {
                    await DisplayAlert("Greška unosa", "Neispravno unet ID zaposlenog", "OK");
                        
                }
                finally
                {
                    aiVrtaljotka.IsRunning = false;
                }
                    
            }
            // Runs after any outcome, including an empty entry, which skips the post.
            assigningDevice = false;
            empIDEntry.IsVisible = false;
            btAssignDevice.Text = "Prijavi ovaj uređaj na sistem";
            btAssignDevice.IsEnabled = true;
            g.SetColumnSpan(btAssignDevice, 2);
            btCancelAssignDevice.IsVisible = false;
            empIDEntry.Text = "";
        }
    }

    private void http_client_onHttpEvent(string message, HttpStatusCode code)
    {
        DisplayAlert(code.ToString(), message, "OK");
    }

    /// <summary>
    /// The entry is hidden before the stored URL is written back, so url_change_action_performed
    /// does not set urlSet again.
    /// </summary>
    private void btCancelSetUrl_clicked(object? sender, EventArgs e)
    {
        urlSet = false;
        urlEntry.IsVisible = false;
        btSetUrl.Text = "Podesi url";
        g.SetColumnSpan(btSetUrl, 2);
        btSetUrl.IsEnabled = true;
        btCancelSetUrl.IsVisible = false;
        urlEntry.Text = cfg.get_url();
    }

    /// <summary>
    /// Switches masking only while the password entry is shown.
    /// </summary>
    private void bt_view_pass_clicked(object sender, EventArgs e)
    {
        if (passEntry.IsVisible == true)
        {
            passEntry.IsPassword = !passEntry.IsPassword;
        }
    }

    private void bt_exit_clicked(object sender, EventArgs e)
    {
        ConfigExit?.Invoke(this, new hr_ev_args("", false));
    }

    private void g_SizeChanged(object sender, EventArgs e)
    {
    }

    private void bt_set_size_change_action(object sender, EventArgs e)
    {
        // Keeps the first grid row as tall as btSetPassword whenever the button's size changes.
        g.RowDefinitions[0] = new RowDefinition(btSetPassword.Height);
    }

    /// <summary>
    /// The entry is hidden before it is cleared, so the clear does not set passSet again.
    /// </summary>
    private void btCancelSetPassword_clicked(object sender, EventArgs e)
    {
        passSet = false;
        passEntry.IsVisible = false;
        btViewPass.IsVisible = false;
        lbpassword.IsVisible = false;
        g.SetColumnSpan(btSetPassword, 2);
        btSetPassword.IsEnabled = true;
        btCancelSetPassword.IsVisible = false;
        btSetPassword.Text = "Podesi lozinku za pristup konfiguraciji";
        passEntry.Text = "";
    }
    /// <summary>
    /// First click shows the password editor; the save button is enabled by
    /// password_change_action_performed only after a long enough password.
    /// </summary>
    private async void bt_set_pass_clicked(object sender, EventArgs e)
    {
        if (passSet == false)
        {
            lbpassword.IsVisible = true;
            passEntry.IsVisible = passEntry.IsEnabled = true;
            btSetPassword.IsEnabled = true;
            btSetPassword.Text = "Sačuvaj";
            g.SetColumnSpan(btSetPassword, 1);
            btSetPassword.IsEnabled = false;
            btCancelSetPassword.IsVisible = btCancelSetPassword.IsEnabled = true;
            btViewPass.IsVisible = true;
            passEntry.Focus();
        }
        else
        {
            btCancelSetPassword.IsEnabled= false;
            btSetPassword.IsEnabled = false;
            passEntry.IsEnabled = false;
            if (!String.IsNullOrEmpty(passEntry.Text))
            {
                // set_password reports success as a bool, and each result gets its own alert.
                if (!cfg.set_password(passEntry.Text))
                {
                    await DisplayAlert("Lozinka", "Lozinka nije mogla biti sacuvana", "Dalje");
                }
                else
                {
                    await DisplayAlert("Pristup konfiguraciji", "Lozinka uspešno sačuvana", "OK");
                }
            }
            passSet = false;
            passEntry.IsVisible = false;
            lbpassword.IsVisible = false;
            btViewPass.IsVisible = false;
            g.SetColumnSpan(btSetPassword, 2);
            btCancelSetPassword.IsVisible = false;
            btSetPassword.Text = "Podesi lozinku za pristup konfiguraciji";
            btSetPassword.IsEnabled = true;
            passEntry.Text = "";
        }
    }

    /// <summary>
    /// First click opens the URL editor with the save button disabled until the text changes.
    /// </summary>
    private async void bt_set_uri_clicked(object? sender, EventArgs e)
    {

        if (urlSet == false)
        {
            urlEntry.IsVisible = true;
            btSetUrl.Text = "Sačuvaj";
            g.SetColumnSpan(btSetUrl, 1);
            btSetUrl.IsEnabled = false;
            btCancelSetUrl.IsVisible = btCancelSetUrl.IsEnabled = true;
            urlEntry.Focus();
        }
        else
        {
            btCancelSetUrl.IsEnabled = false;
            if (!String.IsNullOrEmpty(urlEntry.Text))
            {
                if(!cfg.set_url(urlEntry.Text))
                {
                    await DisplayAlert("Url", "Url nije mogla biti sacuvana", "OK");
                }
                else
                {
                    await DisplayAlert("Url", "Url sacuvan", "OK");
                }
            }
            urlSet = false;
            urlEntry.IsVisible = false;
            btSetUrl.Text = "Podesi url";
            btSetUrl.IsEnabled = true;
            g.SetColumnSpan(btSetUrl, 2);
            btCancelSetUrl.IsVisible = false;
            // Reloads the stored value, so after a failed save the entry shows the URL that is
            // still in use.
            urlEntry.Text = cfg.get_url();
        }
    }

    private void url_change_action_performed(object sender, EventArgs e)
    {
        if (urlEntry.IsVisible == true)
        {
            urlSet = true;
            btSetUrl.IsEnabled = true;
        }
    }


    /// <summary>
    /// Needs at least seven characters: "abcdefg" enables the save button, "abcdef" disables it
    /// again.
    /// </summary>
    private void password_change_action_performed(object sender, EventArgs args)
    {
        if (passEntry.IsVisible == true)
        {
            passSet = passEntry.Text.Length > 6;
            btSetPassword.IsEnabled = passSet;
        }
    }
}
