// The start: sets the screen and the save folder, builds the Init scene (its one object carries RootNode), then
// runs frames and reads commands, one a line, from the script file or standard input. See README.md.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

internal static class Program
{
    /// <summary>
    /// Name of the first scene loaded; its builder only creates an "Init" object carrying RootNode.
    /// </summary>
    private const string InitScene = "Init__PRECACHED__";

    private static int Main(string[] args)
    {
        string save = DefaultSaveFolder();
        string script = null;
        int width = 1280, height = 720;
        // Each flag consumes the argument after it. An unknown argument, a flag with nothing after
        // it, or a --screen value that does not parse prints usage and exits with 2.
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            if (args[i] == "--save" && value != null)
                save = args[++i];
            else if (args[i] == "--script" && value != null)
                script = args[++i];
            else if (args[i] == "--screen" && value != null && TryParseSize(value, out width, out height))
                i++;
            else
            {
                Console.Error.WriteLine("usage: dotnet run --project player -- [--save DIR] [--screen WxH] [--script FILE]");
                return 2;
            }
        }
        // && binds before ||, so this fails when a given script file is missing or when the save
        // path names an existing file; a save folder that does not exist yet passes.
        if (script != null && !File.Exists(script) || File.Exists(save))
        {
            Console.Error.WriteLine(File.Exists(save) ? "--save: " + save + " is a file, not a folder" : "--script: no such file: " + script);
            return 2;
        }
        // The search starts from the executable's folder and only then tries the current folder.
        string data = FindData(AppContext.BaseDirectory) ?? FindData(Directory.GetCurrentDirectory());
        if (data == null)
        {
            Console.Error.WriteLine("data/ not found above " + AppContext.BaseDirectory + " or the current folder");
            return 1;
        }

        EngineHost.EchoLog = true;
        // The host must be started before scenes are registered, and the Init scene must be
        // registered before LoadLevel asks for it.
        EngineHost.Start(data, save, width, height);
        EngineHost.RegisterScene(InitScene, () => new GameObject("Init").AddComponent<RootNode>());
        RaceLevel.Register(data);
        AvatarScenes.Register();
        Application.LoadLevel(InitScene);

        TextReader input = script != null ? File.OpenText(script) : Console.In;
        string line;
        // Reading stops at end of input, at "quit", or once the host reports a quit request.
        while (!EngineHost.QuitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            if (line == "quit")
                break;
            // A command that is not understood is echoed to standard error with "? " in front, and
            // reading goes on.
            if (!Run(line))
                Console.Error.WriteLine("? " + line);
        }
        return 0;
    }

    /// <summary>One command; false if it is not understood.</summary>
    private static bool Run(string line)
    {
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        // Splitting on spaces with empty entries removed lets several spaces separate arguments.
        string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        float[] numbers = new float[words.Length];
        bool numeric = true;
        for (int i = 0; i < words.Length; i++)
            numeric &= float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]);
        KeyCode key;
        switch (command)
        {
            case "frames":
                if (!numeric || words.Length != 1)
                    return false;
                // The cast truncates, so "frames 2.9" runs 2 frames.
                EngineHost.RunFrames((int)numbers[0]);
                return true;
            case "seconds":
                if (!numeric || words.Length != 1)
                    return false;
                // Seconds are converted at 30 frames each; "seconds 2" runs 60 frames.
                EngineHost.RunFrames((int)Math.Round(numbers[0] * 30f));
                return true;
            case "click":
                if (!numeric || words.Length != 2)
                    return false;
                EngineHost.Click(numbers[0], numbers[1]);
                return true;
            case "press":
                // Even when no drawn text matches, the command counts as understood, and the
                // message goes to standard output.
                if (!EngineHost.Press(rest))
                    Console.WriteLine("press: nothing drawn with the text \"" + rest + "\"");
                return true;
            case "type":
                EngineHost.Type(rest);
                return true;
            case "key":
                // Key names are matched without regard to case, so "key escape" gives
                // KeyCode.Escape.
                if (!Enum.TryParse(rest, true, out key))
                    return false;
                EngineHost.Key(key);
                return true;
            case "tilt":
                if (!numeric || words.Length != 3)
                    return false;
                EngineHost.Tilt(new Vector3(numbers[0], numbers[1], numbers[2]));
                return true;
            case "screen":
                Console.Write(EngineHost.ScreenText());
                return true;
        }
        return false;
    }

    private static bool TryParseSize(string text, out int width, out int height)
    {
        // Lowercasing lets both "1280x720" and "1280X720" split into two parts; both must parse as
        // positive integers.
        string[] parts = text.ToLowerInvariant().Split('x');
        width = height = 0;
        return parts.Length == 2 && int.TryParse(parts[0], out width) && int.TryParse(parts[1], out height) && width > 0 && height > 0;
    }

    /// <summary>The repo's data/ folder: the first folder upwards from start that holds data/ beside src/.</summary>
    private static string FindData(string start)
    {
        // Moves up through parent folders until the root, whose Parent is null.
        for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
        {
            if (Directory.Exists(Path.Combine(dir.FullName, "data")) && Directory.Exists(Path.Combine(dir.FullName, "src")))
                return Path.Combine(dir.FullName, "data");
        }
        return null;
    }

    private static string DefaultSaveFolder()
    {
        string home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // Uses the temp folder when local application data has no path.
        return Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, "SkiRacingGame");
    }
}
