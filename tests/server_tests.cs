/*
 * Runs hr_server in-process on a loopback port, backed by a JSON data file in the test's folder,
 * and drives the phone against it. serve seeds or reuses that file, applies a change, restarts the
 * server and saves its address in hr_config. The data property re-reads the file to show what the
 * server stored. The tests cover clock events online and through the offline log, the upload of
 * that log at start, the schedule, registering the phone and tagging areas. DisposeAsync stops
 * whichever server is still running.
 */
extern alias server;
using System.Text.Json;
using MauiTest;
using Microsoft.AspNetCore.Builder;
using Xunit;
using hr_data = server::hr_server.hr_data;

namespace tests;

/// <summary>
/// The jobs that talk to the HR server, run from the phone against the server on a loopback port.
/// </summary>
public class server_tests : IAsyncLifetime
{
    /// <summary>
    /// The initializer runs once per test instance, so each test gets its own folder; the phone
    /// sessions, hr_config and the data file all use it.
    /// </summary>
    readonly string folder = phone_session.use_folder(Directory.CreateTempSubdirectory().FullName);
    string data_path => Path.Combine(folder, "hr_data.json");
    WebApplication? app;

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        if (app != null) await app.DisposeAsync();
    }

    /// <summary>
    /// Deserializes the file on every read, so each assertion sees the server's latest write.
    /// </summary>
    hr_data data => JsonSerializer.Deserialize<hr_data>(File.ReadAllText(data_path))!;

    /// <summary>
    /// Starts the server on the data file, changed first as given, and points the app at it; an
    /// offline record waits for hold.
    /// </summary>
    async Task serve(Action<hr_data>? change = null, Task? hold = null)
    {
        // Stopping the previous server first lets one test serve several times with changed data
        // on the same file.
        if (app != null) await app.DisposeAsync();
        // The first call seeds from sample_data.json beside the test binaries; later calls keep
        // what the previous server wrote.
        hr_data start = File.Exists(data_path) ? data : JsonSerializer.Deserialize<hr_data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample_data.json")))!;
        change?.Invoke(start);
        File.WriteAllText(data_path, JsonSerializer.Serialize(start));
        // Port 0 lets the OS choose a free port; app.Urls gives the real address only after
        // StartAsync.
        app = server::hr_server.hr_service.build(new[] { "--urls", "http://127.0.0.1:0", "--data", data_path });
        // This middleware delays only /transaction/record requests until hold completes, so the
        // test can act while an upload is in flight.
        if (hold != null) app.Use(async (context, next) => { if (context.Request.Path == "/transaction/record") await hold; await next(); });
        await app.StartAsync();
        new hr_config().set_url(app.Urls.First() + "/");
    }

    /// <summary>
    /// The phone's id from config is the key the server uses in its phones map.
    /// </summary>
    static long device => new hr_config().get_device_id();

    /// <summary>
    /// An NFC intent that carries no tag reaches the activity.
    /// </summary>
    static void scan_no_tag() => Android.App.android_host.main.run(() => ((MainActivity)Microsoft.Maui.Controls.Application.Current!.Windows[0].Handler!.PlatformView!).tools.OnNewIntent(new Android.Content.Intent(Android.Nfc.NfcAdapter.ActionTagDiscovered)));

    [Fact]
    public async Task a_clock_event_lands_at_the_server_and_a_refused_one_goes_to_the_log()
    {
        // Maps this phone to employee 1 and tag 42 to area 7, so the scan of 2A000000 is stored as
        // one online event in area 7.
        await serve(d => { d.phones[device] = 1; d.tags[42] = 7; });
        phone_session phone = new phone_session(folder);
        phone.run("tap btEntry", "scan 2A000000");
        phone.until(() => phone.show().Contains("image ok_image.png"));
        Assert.Equal((1, 7, (int)HRDirection.PRIJAVA_POSAO, false), data.events.Select(e => (e.employee, e.area, e.dir, e.offline)).Single());
        // 2B000000 is read as RFID 43, which has no area; the server refuses it and the request is
        // written to the log.
        phone.run("tap btPauza", "scan 2B000000");
        phone.expect("ALERT Transaction: RFID 43 nije tag oblasti [OK]");
        Assert.StartsWith("transaction/record?ptid=", await LogPopper.ReadFile());
    }

    [Fact]
    public async Task the_log_is_uploaded_at_start_and_a_refused_record_stays()
    {
        // Nothing listens on port 1, so both scans fail to connect and both records are kept in
        // the log.
        new hr_config().set_url("http://127.0.0.1:1/");
        phone_session phone = new phone_session(folder);
        phone.run("tap btOdjava", "scan 2B000000");
        phone.expect("ALERT Transaction: Connection refused");
        phone.run("ok", "tap btSluzbeniPut", "scan 2A000000");
        phone.expect("ALERT Transaction: Connection refused");
        string[] records = (await LogPopper.ReadFile()).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(2, records.Length);

        // The upload the app starts on launch stays blocked at the server until held is set.
        TaskCompletionSource held = new TaskCompletionSource();
        await serve(d => { d.phones[device] = 2; d.tags[42] = 7; }, held.Task);
        phone = new phone_session(folder);
        phone.until(() => phone.show().Contains("uploading events..."));
        // During the held upload, a scan of RFID 44 is refused and appended to the log.
        phone.run("tap btPauza", "scan 2C000000");
        phone.expect("ALERT Transaction: RFID 44 nije tag oblasti");
        held.SetResult();
        // Once released, the RFID 43 record is still refused and stays first in the log, next to
        // the RFID 44 record. The RFID 42 record is stored offline for employee 2, with a time
        // within a minute of now.
        phone.expect("ALERT records sent: Not all records were sent (1remained).\nRFID 43 nije tag oblasti");
        string[] kept = (await LogPopper.ReadFile()).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(records[0], kept[0]);
        Assert.Equal(2, kept.Length);
        server::hr_server.hr_event sent = data.events.Single();
        Assert.Equal((2, 7, (int)HRDirection.SLUZBENI_IZLAZ, true), (sent.employee, sent.area, sent.dir, sent.offline));
        Assert.InRange(DateTimeOffset.Now - sent.time, TimeSpan.Zero, TimeSpan.FromMinutes(1));

        // With areas now given to tags 43 and 44, the next start uploads both remaining records
        // and the log file is deleted.
        await serve(d => { d.tags[43] = 8; d.tags[44] = 9; });
        phone = new phone_session(folder);
        phone.expect("ALERT records sent: All records sent (2)");
        phone.run("ok");
        phone.until(() => !File.Exists(Path.Combine(folder, "hr_log.txt")));
        // The last stored event is the ODJAVA_POSAO record for RFID 43, in area 8.
        Assert.Equal((8, (int)HRDirection.ODJAVA_POSAO), data.events.Select(e => (e.area, e.dir)).Last());
    }

    [Fact]
    public async Task the_schedule_shows_the_month_and_a_tapped_shift_its_times()
    {
        await serve();
        // The schedule is requested for employee 1, read from the sample data.
        new hr_config().set_empID(1);
        phone_session phone = new phone_session(folder);
        phone.run("tap Vidi raspored", "pick year_picker 2025", "pick month_picker Januar", "tap btSchedule");
        phone.until(() => phone.show().Contains("label lbYear \"Raspored za Januar, 2025\""));
        Assert.Contains("button 3 \"Treća\"", phone.show());
        // Tapping a day shows that shift's name and hours in lbDesc and changes the colour of the
        // tapped day's border.
        phone.run("tap 2");
        Assert.Contains("label lbDesc \"Druga 15:00 - 23:00\"", phone.show());
        Assert.Contains("border #FFEA9A3F\nbutton 2 \"Druga\"", phone.show());
        phone.run("tap 3");
        Assert.Contains("border #FF95E465\nbutton 3 \"Treća\"", phone.show());
        Assert.Contains("label \"9\"\nbutton 2 \"Druga\"", phone.show());
        phone.run("tap IZAĐI");
        phone.until(() => phone.show().Contains("btEntry"));
    }

    [Fact]
    public async Task the_phone_is_registered_to_an_employee_and_unregistered()
    {
        await serve();
        phone_session phone = new phone_session(folder);
        phone.open_config();
        // Letters are refused before anything is posted; the digit 3 registers the phone for
        // employee 3 on the server and in config.
        phone.run("tap btAssignDevice", "type empIDEntry dva", "tap btAssignDevice");
        phone.expect("ALERT Greška unosa: Neispravno unet ID zaposlenog [OK]");
        phone.run("ok", "tap btAssignDevice", "type empIDEntry 3", "tap btAssignDevice");
        phone.expect("ALERT Posting phone: Uređaj prijavljen za zaposlenog 3");
        Assert.Equal(3, data.phones[device]);
        Assert.Equal("3", new hr_config().get_emp_id());
        // Tapping twice without typing posts employee 3 again.
        phone.run("ok", "tap btAssignDevice", "tap btAssignDevice");
        phone.expect("ALERT Posting phone: Uređaj prijavljen za zaposlenog 3");
        // Unassigning asks for confirmation, and after OK the server's phones map is empty.
        phone.run("ok", "tap btUnassignDevice");
        phone.expect("ALERT Potvrdi: Da li ste sigurni da želite da odjavite ovaj uređaj? [OK/Odustani]");
        phone.run("ok");
        phone.expect("ALERT Unassigning device: Uređaj odjavljen [OK]");
        Assert.Empty(data.phones);
    }

    [Fact]
    public async Task an_area_tag_is_added_and_a_tag_is_deleted()
    {
        await serve();
        phone_session phone = new phone_session(folder);
        phone.open_config();
        // Area 5 starts a scan window that counts down on the button.
        phone.run("tap btAssignAreaRFID", "type areaEntry 5", "tap btAssignAreaRFID");
        phone.until(() => phone.show().Contains("Očitaj RFID...(9sec)"));
        // An NFC intent without a tag is passed over, and the next real scan is still taken.
        scan_no_tag();
        phone.run("scan 2A000000");
        phone.until(() => phone.show().Contains("button btAssignAreaRFID \"Pošalji...?\""));
        phone.run("tap btAssignAreaRFID");
        phone.expect("ALERT Posting new RFIF Tag: RFID 42 dodat oblasti 5 [OK]");
        Assert.Equal(5, data.tags[42]);

        // After btCancelRFID, scanning tag 42 removes it from the server's tags, and the cancel
        // button is still shown afterwards.
        phone.run("ok", "tap btCancelRFID");
        scan_no_tag();
        phone.run("scan 2A000000");
        phone.expect("ALERT Posting new RFIF Tag: RFID 42 izbrisan iz sistema [OK]");
        Assert.Empty(data.tags);
        phone.run("ok");
        Assert.Contains("button btCancelRFID", phone.show());
    }
}
