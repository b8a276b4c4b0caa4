using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Chronicles;

/// <summary>Posts each new verse of the chosen categories to the server's Discord webhook.</summary>
internal static class Discord
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };
    /// <summary>Each post waits for the one before, so they arrive in the order written.</summary>
    private static Task _last = Task.CompletedTask;

    public static void Post(Entry e)
    {
        string url = Plugin.DiscordWebhook.Value.Trim();
        if (url.Length == 0 || !SagaServer.List(Plugin.DiscordCategories.Value).Contains(e.Category.ToString(), StringComparer.OrdinalIgnoreCase)) return;
        // Auto means English here: the channel has no game language.
        string verse = SagaServer.Strip(SagaText.Verse(e, Plugin.DiscordLanguage.Value == SagaLanguage.Polish));
        string json = JsonSerializer.Serialize(new { content = verse });
        _last = _last.ContinueWith(_ => Send(url, json)).Unwrap();
    }

    private static async Task Send(string url, string json)
    {
        try
        {
            using HttpResponseMessage r = await Http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
            r.EnsureSuccessStatusCode();
        }
        catch (Exception ex) { Plugin.Log.LogWarning("Discord post dropped: " + ex.Message); }
    }
}
