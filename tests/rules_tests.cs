/*
 * Tests hr_config, LogPopper and Encoder directly, without starting the app. The checks cover the
 * password length and URL scheme rules, saving to disk, appending to the log and purging it, and
 * encoding that a second call reverses.
 */
using MauiTest;
using Xunit;

namespace tests;

public class rules_tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets an empty temp folder for its
    /// config and log.
    /// </summary>
    public rules_tests() => phone_session.use_folder(Directory.CreateTempSubdirectory().FullName);

    [Fact]
    public void config_keeps_a_password_of_seven_characters_and_an_http_url_for_a_new_instance()
    {
        hr_config config = new hr_config();
        Assert.Equal(-1, config.get_password());
        // Six characters are refused and seven accepted.
        Assert.False(config.set_password("abc123"));
        Assert.True(config.set_password("abc1234"));
        // Only a URL with an http or https scheme is kept.
        Assert.False(config.set_url("ftp://127.0.0.1/"));
        Assert.False(config.set_url("127.0.0.1:5080"));
        Assert.True(config.set_url("https://127.0.0.1:5080/"));
        config.set_empID(12);

        // A second instance reads the same folder, so it proves the values were written out; the
        // employee id set as 12 comes back as the string "12".
        hr_config again = new hr_config();
        Assert.Equal(HLP.GetDeterministicHashCode("abc1234"), again.get_password());
        Assert.Equal("https://127.0.0.1:5080/", again.get_url());
        Assert.Equal("12", again.get_emp_id());
    }

    [Fact]
    public async Task log_appends_whole_lines_and_purge_empties_it()
    {
        Assert.Equal("", await LogPopper.ReadFile());
        await LogPopper.WriteFile("a=1");
        // WriteFile ends a line that has no newline, so "a=1" followed by "b=2\nc=3\n" reads back
        // as three lines.
        await LogPopper.WriteFile("b=2\nc=3\n");
        Assert.Equal("a=1\nb=2\nc=3\n", await LogPopper.ReadFile());
        Assert.True(LogPopper.PurgeFile());
        Assert.Equal("", await LogPopper.ReadFile());
    }

    [Fact]
    public void encoder_gives_each_value_back_and_depends_on_the_secret()
    {
        Encoder encoder = new Encoder("administrator");
        foreach (int value in new[] { -1, 0, 2, 123456789, int.MinValue })
        {
            // Encoding with true and then with false gives every sample back, including -1 and
            // int.MinValue; another secret gives a different code.
            Assert.Equal(value, encoder.encode32(encoder.encode32(value, 21, true), 21, false));
            Assert.NotEqual(encoder.encode32(value, 21, true), new Encoder("other").encode32(value, 21, true));
        }
        foreach (long value in new[] { -1L, 7291387587794843960L, long.MaxValue })
            Assert.Equal(value, encoder.encode64(encoder.encode64(value, 21, true), 21, false));
        int offset = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
        // encode_offset with false returns the local UTC offset in minutes as it is; with true it
        // returns a code that encode32 decodes to that offset.
        Assert.Equal(offset, encoder.encode_offset(21, false));
        Assert.Equal(offset, encoder.encode32(encoder.encode_offset(21, true), 21, false));
        // One day, one minute and one second after midnight of 1 January 2000 gives 86400 + 60 + 1
        // = 86461.
        Assert.Equal(86400 + 61, Encoder.TimeToInt(new DateTime(2000, 1, 2, 0, 1, 1)));
    }
}
