using System.Net;
using System.Text.Json;

namespace MauiTest;

/// <summary>
/// Talks to the HR server: each path is appended to the url after one '/', and every request
/// carries the key in X-HR-Key. A call returns the server's answer, or why it could not be had.
/// </summary>
public class http_client
{
    readonly HttpClient client = new HttpClient();

    public http_client(string key)
    {
        client.DefaultRequestHeaders.Add("X-HR-Key", key);
    }

    static string address(string url, string path) => url.TrimEnd('/') + "/" + path;

    async Task<string> post(string url, string path)
    {
        try
        {
            HttpResponseMessage response = await client.PostAsync(address(url, path), null);
            return await response.Content.ReadAsStringAsync();
        }
        catch (Exception exc)
        {
            return exc.Message;
        }
    }

    public Task<string> PostTransaction(string url, long ptid, int rfid, int dir) => post(url, $"transaction?ptid={ptid}&rfid={rfid}&dir={dir}");

    /// <summary>
    /// Sends one line of the offline log; synchronous, as the upload thread waits for each answer.
    /// </summary>
    public string PostRecords(string url, string line)
    {
        try
        {
            HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Post, address(url, line)));
            return new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
        }
        catch (Exception exc)
        {
            return exc.Message;
        }
    }

    /// <summary>
    /// Null for anything but a 200 with a schedule.
    /// </summary>
    public async Task<hr_schedule?> RequestSchedule(string url, int month, int year, int emp)
    {
        try
        {
            HttpResponseMessage response = await client.GetAsync(address(url, $"schedule?emp={emp}&month={month}&year={year}"));
            if (response.StatusCode != HttpStatusCode.OK) return null;
            return JsonSerializer.Deserialize<hr_schedule>(await response.Content.ReadAsStringAsync());
        }
        catch (Exception)
        {
            return null;
        }
    }

    public Task<string> PostPhone(string url, int emp, long ptid) => post(url, $"phone?emp={emp}&ptid={ptid}");

    public Task<string> UnPostPhone(string url, long ptid) => post(url, $"phone/remove?ptid={ptid}");

    public Task<string> PostAreaRFID(string url, int area, int rfid) => post(url, $"rfid?area={area}&rfid={rfid}");

    public Task<string> PostRemoveRFID(string url, int rfid) => post(url, $"rfid/remove?rfid={rfid}");
}
