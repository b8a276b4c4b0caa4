/*
 * Checks that verses are posted to a Discord webhook only for the chosen categories, with markup
 * stripped and in the order they were written. A local HTTP listener acts as the webhook, and the
 * content field of each JSON post is read from it.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Chronicles.Tests;

public class DiscordTests : WorldTest
{
  [Fact]
  public void NewVersesOfTheChosenCategoriesArePostedInOrder()
  {
    // A listener on port 0 is given a free port by the system, and it is stopped at once so the
    // HttpListener can take that port.
    TcpListener free = new(IPAddress.Loopback, 0);
    free.Start();
    string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/hook/";
    free.Stop();
    using HttpListener hook = new();
    hook.Prefixes.Add(url);
    hook.Start();
    Set(Plugin.DiscordWebhook, url);
    Set(Plugin.DiscordCategories, "battles, skald");

    ChronicleApi.Write("battles", "First <b>blood</b>", "");
    ChronicleApi.Write("gods", "Not for the channel", "");
    Console.instance.TryRunCommand("saga add The mead ran dry");
    Frames();

    Assert.Equal("First blood", Next(hook));
    Assert.Equal("The skald Ragnar carves: The mead ran dry", Next(hook));
  }

  static string Next(HttpListener hook)
  {
    Task<HttpListenerContext> got = hook.GetContextAsync();
    Assert.True(got.Wait(5000), "no post arrived");
    HttpListenerContext c = got.Result;
    Assert.Equal("POST", c.Request.HttpMethod);
    string body = new StreamReader(c.Request.InputStream).ReadToEnd();
    c.Response.StatusCode = 204;
    c.Response.Close();
    return JsonDocument.Parse(body).RootElement.GetProperty("content").GetString();
  }
}
