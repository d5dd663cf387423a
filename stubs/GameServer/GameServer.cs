// Stand-in for the game's server (not the real one): an HTTP server on localhost that answers the
// requests the game sends (login, the register page, result upload, ranking, auto-ghost, the sponsored
// start's credit), from the accounts, runs and credits it keeps in its folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

/// <summary>
/// The server: one account a file (accounts/NICK holds the password and the token); each player's
/// best run a file per ranking (runs/MODE_TRACK_WEATHER_TYPE/NICK: time and location, then the
/// ghost); the sponsored starts a file per player (credits/NICK: "amount tries", written by whoever
/// runs the server).
/// </summary>
public class GameServer
{
    private readonly HttpListener listener = new HttpListener();

    private readonly string accounts;

    private readonly string runs;

    private readonly string credits;

    public GameServer(int port, string dataFolder)
    {
        this.accounts = Path.Combine(dataFolder, "accounts");
        this.runs = Path.Combine(dataFolder, "runs");
        this.credits = Path.Combine(dataFolder, "credits");
        Directory.CreateDirectory(this.accounts);
        Directory.CreateDirectory(this.runs);
        Directory.CreateDirectory(this.credits);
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
            string body = string.Empty;
            if (context.Request.HttpMethod == "POST")
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                    form.Add(HttpUtility.ParseQueryString(body));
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
                case "/oc/upload.php":
                    reply = this.Upload(form["raceData"], form["ghostData"]);
                    break;
                case "/oc/ranking.php":
                    if (context.Request.HttpMethod == "POST")
                    {
                        reply = this.Ranking(body);
                    }
                    else
                    {
                        type = "text/html";
                        reply = this.RankingPage(form["data"] ?? string.Empty);
                    }
                    break;
                case "/oc/autoghost.php":
                    reply = this.AutoGhost(body);
                    break;
                case "/oc21m/get3TC.php":
                    reply = this.Credit(form["nick"], form["token"]);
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

    /// <summary>
    /// Stores the run of the record "password|19|nick|RACEKEY|YYMMDD|timestamp|cp0|..|cp5|credit" (cp5 the
    /// total; RACEKEY begins "mode,track,weather") when it is the player's best in its ranking, a
    /// sponsored run (credit above 0) in ranking 2 and using one of the player's tries; replies the
    /// ranking's type, or "ERROR=" and the reason.
    /// </summary>
    public string Upload(string raceData, string ghostData)
    {
        string[] fields = (raceData ?? string.Empty).Split('|');
        int n = fields.Length;
        int time, credit;
        if (n < 13 || !int.TryParse(fields[n - 2], out time) || !int.TryParse(fields[n - 1], out credit))
        {
            return "ERROR=Broken record";
        }
        string nick = fields[2];
        if (!this.Login(nick, fields[0]).StartsWith("OK="))
        {
            return "ERROR=Not logged in";
        }
        if (fields[n - 8] == "8" || string.IsNullOrEmpty(ghostData))
        {
            return "ERROR=Rewound run";
        }
        string rankingType = credit > 0 ? "2" : "1";
        if (credit > 0)
        {
            int[] left = this.Credits(nick);
            if (left != null)
            {
                File.WriteAllText(Path.Combine(this.credits, nick), left[0] + " " + Math.Max(left[1] - 1, 0));
            }
        }
        string folder = this.RankingFolder(string.Join(",", fields.Skip(3).Take(n - 12)), rankingType);
        string[] best = folder == null ? null : this.Runs(folder).FirstOrDefault(run => run[1] == nick);
        if (folder != null && (best == null || IsBetter(folder, time, int.Parse(best[0]))))
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, nick), time + "|" + GhostLocation(ghostData) + "\n" + ghostData);
        }
        return rankingType;
    }

    /// <summary>
    /// The ranking of "RACEKEY:nick:type" as "user=top=type": user "time|nick|location|rank" (empty
    /// without a run), top the first ten as "time|nick|location" triples; a player outside the top ten
    /// has the tenth triple replaced by the game.
    /// </summary>
    public string Ranking(string data)
    {
        string[] parts = data.Split(':');
        if (parts.Length != 3)
        {
            return "ERROR=Broken request";
        }
        List<string[]> list = this.Runs(this.RankingFolder(parts[0], parts[2]));
        int rank = list.FindIndex(run => run[1] == parts[1]);
        string user = rank < 0 ? string.Empty : string.Join("|", list[rank][0], parts[1], list[rank][2], rank + 1);
        return user + "=" + string.Join("|", list.Take(10).Select(run => string.Join("|", run[0], run[1], run[2]))) + "=" + parts[2];
    }

    private string RankingPage(string data)
    {
        string[] parts = data.Split(':');
        StringBuilder page = new StringBuilder("<html><body><table>");
        if (parts.Length == 3)
        {
            List<string[]> list = this.Runs(this.RankingFolder(parts[0], parts[2]));
            for (int i = 0; i < list.Count; i++)
            {
                page.Append("<tr" + (list[i][1] == parts[1] ? " class=\"me\"" : "") + "><td>" + (i + 1) + "</td><td>"
                    + HttpUtility.HtmlEncode(list[i][1]) + "</td><td>" + list[i][0] + "</td></tr>");
            }
        }
        return page.Append("</table></body></html>").ToString();
    }

    /// <summary>
    /// A ghost of ranking 1 for "MODE:RACEKEY:nick:ghostTime:autoNick:autoTime" as "OK|time|ghost": FIRST
    /// the leader, NEXT the run just ahead of ghostTime (the last one without it), OWN the player's,
    /// NICK autoNick's, TIME the run nearest autoTime; "NONE" when there is no such run.
    /// </summary>
    public string AutoGhost(string data)
    {
        string[] parts = data.Split(':');
        int ghostTime, autoTime;
        if (parts.Length != 6 || !int.TryParse(parts[3], out ghostTime) || !int.TryParse(parts[5], out autoTime))
        {
            return "NONE";
        }
        string folder = this.RankingFolder(parts[1], "1");
        List<string[]> list = this.Runs(folder);
        string[] run = null;
        switch (parts[0])
        {
            case "FIRST":
                run = list.FirstOrDefault();
                break;
            case "NEXT":
                run = ghostTime == 0 ? list.LastOrDefault() : list.LastOrDefault(r => IsBetter(folder, int.Parse(r[0]), ghostTime));
                break;
            case "OWN":
                run = list.FirstOrDefault(r => r[1] == parts[2]);
                break;
            case "NICK":
                run = list.FirstOrDefault(r => r[1] == parts[4]);
                break;
            case "TIME":
                run = list.OrderBy(r => Math.Abs(int.Parse(r[0]) - autoTime)).FirstOrDefault();
                break;
        }
        return run == null ? "NONE" : "OK|" + run[0] + "|" + run[3];
    }

    /// <summary>
    /// "credit=amount_tries" of the player with that token (amount 0 when no tries are left), else
    /// "error=" and the reason's key.
    /// </summary>
    public string Credit(string nick, string token)
    {
        string[] account = this.Account(nick);
        if (account == null || account[1] != token)
        {
            return "error=login";
        }
        int[] left = this.Credits(nick);
        if (left == null)
        {
            return "error=nocredit";
        }
        return "credit=" + (left[1] > 0 ? left[0] : 0) + "_" + left[1];
    }

    private int[] Credits(string nick)
    {
        string file = Path.Combine(this.credits, nick);
        return File.Exists(file) ? File.ReadAllText(file).Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray() : null;
    }

    /// <summary>
    /// The folder of a ranking: mode, track and weather of the race key, and the type; null for a key
    /// not of that form.
    /// </summary>
    private string RankingFolder(string raceKey, string rankingType)
    {
        string[] key = raceKey.Split(',', '|');
        int mode, weather, kind;
        if (key.Length < 3 || !int.TryParse(key[0], out mode) || !int.TryParse(key[2], out weather) || !int.TryParse(rankingType, out kind)
            || !Regex.IsMatch(key[1], "^[A-Za-z0-9_]+$"))
        {
            return null;
        }
        return Path.Combine(this.runs, mode + "_" + key[1] + "_" + weather + "_" + kind);
    }

    /// <summary>
    /// The runs of a ranking, best first: time, nick, location, ghost.
    /// </summary>
    private List<string[]> Runs(string folder)
    {
        if (folder == null || !Directory.Exists(folder))
        {
            return new List<string[]>();
        }
        List<string[]> list = Directory.GetFiles(folder).Select(file =>
        {
            string[] lines = File.ReadAllText(file).Split('\n');
            string[] head = lines[0].Split('|');
            return new[] { head[0], Path.GetFileName(file), head[1], lines[1] };
        }).ToList();
        list.Sort((a, b) => IsBetter(folder, int.Parse(a[0]), int.Parse(b[0])) ? -1 : IsBetter(folder, int.Parse(b[0]), int.Parse(a[0])) ? 1 : 0);
        return list;
    }

    /// <summary>
    /// In time attack (mode 1) the higher result wins, in the other modes the lower time.
    /// </summary>
    private static bool IsBetter(string folder, int time, int other)
    {
        return Path.GetFileName(folder).StartsWith("1_") ? time > other : time < other;
    }

    /// <summary>
    /// The skier's location in the ghost (Base64 protobuf): the run's header (field 6), its location
    /// (field 3); 0 when it has none.
    /// </summary>
    private static long GhostLocation(string ghostData)
    {
        try
        {
            object header, location;
            ProtoFields(Convert.FromBase64String(ghostData)).TryGetValue(6, out header);
            return header is byte[] && ProtoFields((byte[])header).TryGetValue(3, out location) && location is long ? (long)location : 0;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>
    /// The fields of one protobuf message: varints as long, length-delimited ones as bytes.
    /// </summary>
    private static Dictionary<int, object> ProtoFields(byte[] data)
    {
        Dictionary<int, object> fields = new Dictionary<int, object>();
        int pos = 0;
        while (pos < data.Length)
        {
            long tag = Varint(data, ref pos);
            switch (tag & 7)
            {
                case 0:
                    fields[(int)(tag >> 3)] = Varint(data, ref pos);
                    break;
                case 1:
                    pos += 8;
                    break;
                case 2:
                    int length = (int)Varint(data, ref pos);
                    fields[(int)(tag >> 3)] = data.Skip(pos).Take(length).ToArray();
                    pos += length;
                    break;
                case 5:
                    pos += 4;
                    break;
                default:
                    throw new FormatException("wire type " + (tag & 7));
            }
        }
        return fields;
    }

    private static long Varint(byte[] data, ref int pos)
    {
        long value = 0;
        for (int shift = 0; ; shift += 7)
        {
            byte b = data[pos++];
            value |= (long)(b & 0x7f) << shift;
            if (b < 0x80)
            {
                return value;
            }
        }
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
