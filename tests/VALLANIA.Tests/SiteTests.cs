/*
 * Runs end-to-end checks over HTTP and SignalR against the site that start.sh launches. One Site
 * fixture is shared by every test in SiteTests, and each test gets its own eight-character id, so
 * the user names and e-mails it signs up differ from those of the other tests. A test makes its
 * own cookie-keeping clients, signs users up, and logs in by posting the form to /User/MainPage.
 * It then judges where a request landed by fixed texts in the returned HTML or JSON.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

namespace VALLANIA.Tests;

// The built site, started by start.sh on a free loopback port, once for all the tests.
public sealed class Site : IDisposable
{
    public readonly string Url;
    private readonly Process process;

    public Site()
    {
        // Port 0 makes the OS pick a free loopback port, whose number is read. The listener is
        // then stopped at once so the site can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        listener.Stop();
        Url = "http://127.0.0.1:" + port;
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "start.sh"))) root = Path.GetDirectoryName(root)!;
        // start.sh receives the chosen port through the PORT environment variable.
        var start = new ProcessStartInfo("bash", Path.Combine(root, "start.sh")) { Environment = { ["PORT"] = port } };
        process = Process.Start(start)!;
        using var client = new HttpClient();
        // Polls every half second until the home page answers with a success status. Connection
        // failures are swallowed only for the first two minutes; after that the AggregateException
        // escapes and the fixture fails.
        for (var until = DateTime.Now.AddMinutes(2); ; Thread.Sleep(500))
        {
            try
            {
                if (client.GetAsync(Url).Result.IsSuccessStatusCode) return;
            }
            catch (AggregateException) when (DateTime.Now < until) { }
        }
    }

    /// <summary>
    /// Kill(true) ends the whole process tree, so whatever bash started stops too, not just bash.
    /// </summary>
    public void Dispose() => process.Kill(true);
}

public class SiteTests(Site site) : IClassFixture<Site>
{
    /// <summary>
    /// HomePage is text from the login page and MainPage is text from the page a logged-in user
    /// sees.
    /// </summary>
    private const string HomePage = "Forgot your password?", MainPage = "<h1>Friends</h1>";
    private readonly string id = Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Each client has its own cookie container, so it holds its own session and never shares a
    /// login with another client.
    /// </summary>
    private HttpClient Client() => new(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(site.Url) };

    /// <summary>
    /// Returns the body whatever the status, after any redirects HttpClient follows, so callers
    /// assert on the text of the final page.
    /// </summary>
    private static async Task<string> Post(HttpClient client, string path, string form)
    {
        var response = await client.PostAsync(path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded"));
        return await response.Content.ReadAsStringAsync();
    }

    private async Task<HttpClient> SignUp(string name)
    {
        var client = Client();
        Assert.Contains("account was made", await Post(client, "/User/Signup", $"FirstName=F&LastName=L&UserName={name}&EMail={name}@example.org&Password=pw"));
        return client;
    }

    /// <summary>
    /// A successful login answers with the main page, and a failed one with the login page.
    /// </summary>
    private static Task<string> LogIn(HttpClient client, string name, string password = "pw") =>
        Post(client, "/User/MainPage", $"UserName={name}&Password={password}");

    [Fact]
    public async Task SignUpMakesTheNameAndEmailTaken()
    {
        var client = Client();
        // CheckUserName answers "false" for a free name and "true" once it is taken; CheckEmail
        // works the same way for e-mails.
        Assert.Equal("false", await client.GetStringAsync("/User/CheckUserName?UName=s" + id));
        await SignUp("s" + id);
        Assert.Equal("true", await client.GetStringAsync("/User/CheckUserName?UName=s" + id));
        Assert.Equal("true", await client.GetStringAsync($"/User/CheckEmail?Email=s{id}@example.org"));
    }

    [Fact]
    public async Task SignUpWithAnEmptyFieldIsRefused()
    {
        var client = Client();
        Assert.Contains("This must be a First Name", await Post(client, "/User/Signup", $"FirstName=&LastName=L&UserName=e{id}&EMail=e{id}@example.org&Password=pw"));
        // The refused sign-up must not have stored the user name.
        Assert.Equal("false", await client.GetStringAsync("/User/CheckUserName?UName=e" + id));
    }

    [Fact]
    public async Task LogInOpensTheMainPageUntilLogOut()
    {
        var client = await SignUp("l" + id);
        Assert.Contains(HomePage, await LogIn(client, "l" + id, "wrong"));
        Assert.Contains(MainPage, await LogIn(client, "l" + id));
        // The session cookie from the login keeps the main page reachable by a plain GET until
        // Logout.
        Assert.Contains(MainPage, await client.GetStringAsync("/User/MainPage"));
        await client.GetStringAsync("/User/Logout");
        Assert.Contains(HomePage, await client.GetStringAsync("/User/MainPage"));
        // A fresh client with no cookies that doesn't follow redirects must get a redirect from
        // /User/Profile, not the page.
        var noRedirect = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        Assert.Equal(HttpStatusCode.Redirect, (await noRedirect.GetAsync(site.Url + "/User/Profile")).StatusCode);
    }

    [Fact]
    public async Task FoundUsersAreAddedAsFriendsOnce()
    {
        await SignUp("b" + id);
        var client = await SignUp("a" + id);
        await LogIn(client, "a" + id);
        // Searching by the shared id must find b but leave out the user who searches.
        string found = await client.GetStringAsync("/User/SearchFriends?uName=" + id);
        Assert.Contains($"\"UserName\":\"b{id}\"", found);
        Assert.DoesNotContain($"\"UserName\":\"a{id}\"", found);
        Assert.Equal("true", await client.GetStringAsync("/User/AddFriend?fName=b" + id));
        // A second AddFriend for the same name gives "false", and the main page then lists the
        // friend as (name).
        Assert.Equal("false", await client.GetStringAsync("/User/AddFriend?fName=b" + id));
        Assert.Contains($"(b{id})", await client.GetStringAsync("/User/MainPage"));
    }

    [Fact]
    public async Task ProfileShowsTheUserAndTheUploadedPicture()
    {
        var client = await SignUp("p" + id);
        await LogIn(client, "p" + id);
        Assert.Contains($"p{id}@example.org", await client.GetStringAsync("/User/Profile"));
        // Before any upload, both image URLs answer 404, and so does the by-name URL for a user
        // x+id that was never signed up.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/User/GetImage")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/User/GetFImage?uName=x" + id)).StatusCode);
        // Random bytes are posted as me.jpg in the form field picture. The checks compare bytes
        // only, so the content need not be a real image.
        byte[] picture = RandomNumberGenerator.GetBytes(5000);
        var upload = await client.PostAsync("/User/Upload", new MultipartFormDataContent { { new ByteArrayContent(picture), "picture", "me.jpg" } });
        Assert.Contains("/User/GetImage", await upload.Content.ReadAsStringAsync());
        // Both the own-picture URL and the by-name URL must return exactly the uploaded bytes.
        Assert.Equal(picture, await client.GetByteArrayAsync("/User/GetImage"));
        Assert.Equal(picture, await client.GetByteArrayAsync("/User/GetFImage?uName=p" + id));
    }

    [Fact]
    public async Task ChangedPasswordReplacesTheOldOne()
    {
        var client = await SignUp("c" + id);
        await LogIn(client, "c" + id);
        // A GET of ChangePassword must answer 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/User/ChangePassword")).StatusCode);
        // A wrong old password is refused even though the new password and its repeat match.
        Assert.Contains("is wrong", await Post(client, "/User/ChangePassword", "OldPassword=new&NewPassword=new&ReNewPassword=new"));
        Assert.Contains("was changed", await Post(client, "/User/ChangePassword", "OldPassword=pw&NewPassword=new&ReNewPassword=new"));
        // New clients carry no session, so these are real logins: the old password must fail and
        // the new one must succeed.
        Assert.Contains(HomePage, await LogIn(Client(), "c" + id));
        Assert.Contains(MainPage, await LogIn(Client(), "c" + id, "new"));
    }

    [Fact]
    public async Task PasswordIsResetByUserNameOrEmail()
    {
        var client = await SignUp("r" + id);
        // UNameEmail takes either the user name or the e-mail; an unknown one answers "no such
        // user".
        Assert.Contains("was reset", await Post(client, "/User/ResetPassword", $"UNameEmail=r{id}&Password=byname"));
        Assert.Contains(MainPage, await LogIn(Client(), "r" + id, "byname"));
        Assert.Contains("was reset", await Post(client, "/User/ResetPassword", $"UNameEmail=r{id}@example.org&Password=bymail"));
        Assert.Contains(MainPage, await LogIn(Client(), "r" + id, "bymail"));
        Assert.Contains("no such user", await Post(client, "/User/ResetPassword", $"UNameEmail=x{id}&Password=x"));
    }

    [Fact]
    public async Task ChatMessageReachesEveryClient()
    {
        var client = await SignUp("h" + id);
        await LogIn(client, "h" + id);
        // The chat page must reference the SignalR hub script.
        Assert.Contains("/signalr/hubs", await client.GetStringAsync("/User/ChatBox"));
        var received = new List<Task<string>>();
        IHubProxy hub = null!;
        // Two separate connections each wait for an addNewMessageToPage call. TrySetResult keeps
        // only the first message each one receives.
        for (int i = 0; i < 2; i++)
        {
            var connection = new HubConnection(site.Url);
            hub = connection.CreateHubProxy("chatHub");
            var message = new TaskCompletionSource<string>();
            hub.On<string, string>("addNewMessageToPage", (name, text) => message.TrySetResult(name + ": " + text));
            await connection.Start();
            received.Add(message.Task);
        }
        // Sending through the last connection's proxy must reach both connections, the sender
        // included, as "name: text"; each wait fails after 30 seconds.
        await hub.Invoke("Send", "h" + id, "hello");
        foreach (var message in received) Assert.Equal($"h{id}: hello", await message.WaitAsync(TimeSpan.FromSeconds(30)));
    }
}
