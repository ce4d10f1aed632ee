/*
 * Drives the app through phone_session with no server behind it. It covers start-up, the timing of
 * the direction prompt, the password gate to configuration, saving a password, URL and area id,
 * leaving and closing the app, and two pages pushed directly. Each test opens a new session in a
 * fresh data folder and sends typed commands. It then checks the text the top page shows, the
 * alerts the phone prints, or values read back through a new hr_config.
 */
using Android.App;
using MauiTest;
using Xunit;

namespace tests;

/// <summary>
/// The jobs that need no server, each started from MainApplication and MainActivity on the phone.
/// </summary>
public class phone_tests
{
    [Fact]
    public void start_shows_the_main_page_sets_the_first_password_and_tells_of_missing_nfc()
    {
        // With nfc false the host reports no NFC reader, so start-up prints this dialog, and
        // expect waits for it.
        phone_session phone = new phone_session(nfc: false);
        phone.expect("DIALOG NFC Unavailable: NFC is not supported on this device.");
        Assert.Contains("button btEntry \"PRIJAVA_POSAO\"", phone.show());
        // A fresh hr_config holds -1 until something sets it, so this hash shows that the app's
        // start stored "administrator", the word open_config types to get in.
        Assert.Equal(HLP.GetDeterministicHashCode("administrator"), new hr_config().get_password());
    }

    [Fact]
    public async Task a_direction_waits_ten_seconds_for_a_tag_then_the_prompt_goes()
    {
        phone_session phone = new phone_session();
        phone.run("tap btEntry");
        Assert.Contains("label lbPrompt \"OČITAJ TAG\"", phone.show());
        Assert.Contains("label lbDirection \"PRIJAVA_POSAO\"", phone.show());
        // The scan arrives after the ten seconds have run out, so the prompt is gone and nothing
        // is written to the log.
        phone.run("wait 10.5", "scan 2A000000", "wait 0.5");
        Assert.DoesNotContain("lbPrompt", phone.show());
        Assert.Equal("", await LogPopper.ReadFile());
    }

    [Fact]
    public void configuration_opens_only_with_the_right_password()
    {
        phone_session phone = new phone_session();
        // A wrong password gives the alert. After OK, Odustani closes the prompt, and until polls
        // for the main page before open_config retries with the right password.
        phone.run("tap Konfiguracija", "type Enter your password! wrong", "tap Dalje");
        phone.expect("ALERT Greška!: Data lozinka nije ona prava. [Dalje]");
        phone.run("ok", "tap Konfiguracija", "tap Odustani");
        phone.until(() => phone.show().Contains("btEntry"));
        phone.open_config();
    }

    [Fact]
    public void config_saves_a_password_of_seven_characters()
    {
        phone_session phone = new phone_session();
        phone.open_config();
        // "secret" has six characters, so Sačuvaj stays disabled; "secret7" has seven and enables
        // it.
        phone.run("tap btSetPassword", "type passEntry secret");
        Assert.Contains("button btSetPassword \"Sačuvaj\" disabled", phone.show());
        phone.run("type passEntry secret7");
        // The entry masks the text with one star per character until btViewPass reveals it.
        Assert.Contains("entry passEntry () \"*******\"", phone.show());
        phone.run("tap btViewPass");
        Assert.Contains("entry passEntry () \"secret7\"", phone.show());
        phone.run("tap btSetPassword");
        phone.expect("Lozinka uspešno sačuvana");
        // The password is kept as its deterministic hash, not as text.
        Assert.Equal(HLP.GetDeterministicHashCode("secret7"), new hr_config().get_password());
        // Cancelling a second change with Odustani leaves the hash of "secret7" in place.
        phone.run("ok", "tap btSetPassword", "type passEntry another1", "tap Odustani");
        Assert.Equal(HLP.GetDeterministicHashCode("secret7"), new hr_config().get_password());
    }

    [Fact]
    public void config_saves_only_an_http_url()
    {
        phone_session phone = new phone_session();
        phone.open_config();
        phone.run("tap btSetUrl", "type urlEntry 127.0.0.1:5080", "tap btSetUrl");
        phone.expect("ALERT Url: Url nije mogla biti sacuvana [OK]");
        phone.run("ok", "tap btSetUrl", "type urlEntry http://127.0.0.1:5080/", "tap btSetUrl");
        phone.expect("ALERT Url: Url sacuvan [OK]");
        Assert.Equal("http://127.0.0.1:5080/", new hr_config().get_url());
    }

    [Fact]
    public void an_area_id_that_is_no_number_is_refused()
    {
        phone_session phone = new phone_session();
        phone.open_config();
        // A name instead of a number is refused before any scan starts, so no lbRFID label
        // appears.
        phone.run("tap btAssignAreaRFID", "type areaEntry sever", "tap btAssignAreaRFID");
        phone.expect("ALERT Greška unosa: Neispravno unet ID oblasti [OK]");
        Assert.DoesNotContain("lbRFID", phone.show());
    }

    [Fact]
    public void leaving_configuration_and_exiting_the_app()
    {
        phone_session phone = new phone_session();
        phone.open_config();
        // btExit goes back to the main page, and Izađi then closes the app, which sets
        // device.quit.
        phone.run("tap btExit");
        phone.until(() => phone.show().Contains("btEntry"));
        phone.run("tap Izađi");
        phone.expect("APP CLOSED");
        Assert.True(phone.device.quit);
    }

    [Fact]
    public void password_change_page_sets_a_valid_password_and_refuses_others()
    {
        phone_session phone = new phone_session();
        List<hr_ev_args> results = new List<hr_ev_args>();
        // The page is built and pushed on the app's main thread; results collects the args of each
        // PasswordChanged event in order.
        android_host.main.run(() =>
        {
            password_change page = new password_change(new hr_config());
            page.PasswordChanged += (sender, args) => results.Add(args);
            Microsoft.Maui.Controls.Application.Current!.Windows[0].Navigation.PushModalAsync(page);
        });
        phone.run("tap Dalje", "type Enter your password! short", "tap Dalje", "type Enter your password! longer1", "tap Dalje", "tap Odustani");
        // The four taps give, in order: an empty password, "short" at five characters, "longer1"
        // accepted, and Odustani reporting not ok with an empty message.
        Assert.Equal(new[] { ("Lozinkan nemere biti prazna.", false), ("Data lozinka je neispravna.", false), ("", true), ("", false) }, results.Select(r => (r.message, r.ok)));
        Assert.Equal(HLP.GetDeterministicHashCode("longer1"), new hr_config().get_password());
    }

    [Fact]
    public void wait_popup_shows_a_running_indicator()
    {
        phone_session phone = new phone_session();
        // The popup is pushed as a modal page, and "busy" in the printout means its indicator is
        // running.
        android_host.main.run(() => Microsoft.Maui.Controls.Application.Current!.Windows[0].Navigation.PushModalAsync(new wait_popup()));
        Assert.Contains("busy", phone.show());
    }
}
