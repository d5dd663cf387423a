// Stand-in for the game's server (not the real one): an HTTP server on localhost that answers the
// requests the game sends (login, the register page), from the accounts it keeps in its folder.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

/// <summary>
/// The server: one account a file (accounts/NICK holds the password and the token).
/// </summary>
public class GameServer
{
    private readonly HttpListener listener = new HttpListener();

    private readonly string accounts;

    public GameServer(int port, string dataFolder)
    {
        this.accounts = Path.Combine(dataFolder, "accounts");
        Directory.CreateDirectory(this.accounts);
        this.listener.Prefixes.Add("http://localhost:" + port + "/");
    }

    public void Start()
    {
        this.listener.Start();
        new Thread(this.Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        this.listener.Close();
    }

    private void Serve()
    {
        while (this.listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = this.listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            string reply;
            string type = "text/plain";
            NameValueCollection form = new NameValueCollection(context.Request.QueryString);
            if (context.Request.HttpMethod == "POST")
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    form.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
            switch (context.Request.Url.AbsolutePath)
            {
                case "/oc/login.php":
                    reply = this.Login(form["nick"], form["password"]);
                    break;
                case "/oc/register.php":
                    type = "text/html";
                    reply = context.Request.HttpMethod == "POST" ? this.Register(form["nick"], form["password"]) : RegisterPage("");
                    break;
                default:
                    context.Response.StatusCode = 404;
                    reply = "not found";
                    break;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// "OK=password=token" for a stored account with that password, else "ERROR=" and the reason.
    /// </summary>
    public string Login(string nick, string password)
    {
        string[] account = this.Account(nick);
        if (account == null)
        {
            return "ERROR=Unknown nickname";
        }
        if (account[0] != password)
        {
            return "ERROR=Wrong password";
        }
        return "OK=" + account[0] + "=" + account[1];
    }

    /// <summary>
    /// Creates the account with a new token; the page says what was done.
    /// </summary>
    public string Register(string nick, string password)
    {
        if (nick == null || !Regex.IsMatch(nick, "^[A-Za-z0-9_]{3,13}$"))
        {
            return RegisterPage("Nickname: 3 to 13 letters, digits or _.");
        }
        if (string.IsNullOrEmpty(password) || password.Contains("=") || password.Contains("\n"))
        {
            return RegisterPage("Password: not empty, no = sign.");
        }
        if (this.Account(nick) != null)
        {
            return RegisterPage("The nickname " + nick + " is taken.");
        }
        File.WriteAllText(Path.Combine(this.accounts, nick), password + "\n" + Guid.NewGuid().ToString("N"));
        return "<html><body><p>Account " + nick + " registered.</p></body></html>";
    }

    private string[] Account(string nick)
    {
        if (nick == null || !Regex.IsMatch(nick, "^[A-Za-z0-9_]{3,13}$") || !File.Exists(Path.Combine(this.accounts, nick)))
        {
            return null;
        }
        return File.ReadAllText(Path.Combine(this.accounts, nick)).Split('\n');
    }

    private static string RegisterPage(string message)
    {
        return "<html><body><p>" + HttpUtility.HtmlEncode(message) + "</p><form method=\"post\" action=\"/oc/register.php\">"
            + "Nickname <input name=\"nick\"/> Password <input type=\"password\" name=\"password\"/> <input type=\"submit\" value=\"Register\"/>"
            + "</form></body></html>";
    }

    /// <summary>
    /// dotnet run --project stubs/GameServer -- --port N --data DIR; runs until Ctrl+C or kill.
    /// </summary>
    public static int Main(string[] args)
    {
        int port = 8080;
        string data = "server-data";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port")
            {
                port = int.Parse(args[i + 1]);
            }
            else if (args[i] == "--data")
            {
                data = args[i + 1];
            }
        }
        GameServer server = new GameServer(port, data);
        server.Start();
        Console.WriteLine("GameServer on http://localhost:" + port + "/, data in " + Path.GetFullPath(data));
        ManualResetEvent stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
        stop.WaitOne();
        server.Stop();
        return 0;
    }
}
