using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

// The engine stand-in is one static world: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the player does (the Init scene with its RootNode) on data/ (or a copy of it
/// the test may change) with a temporary save folder, and runs frames.
/// </summary>
public sealed class GameHost : IDisposable
{
    public const string InitScene = "Init__PRECACHED__";

    private readonly string temp = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The data folder the game reads: data/, or the temporary copy.
    /// </summary>
    public readonly string Data;

    public readonly string Save;

    /// <summary>
    /// Starts the game; changeData gets a temporary copy of data/ to change first.
    /// </summary>
    public GameHost(Action<string> changeData = null)
    {
        this.Save = Path.Combine(this.temp, "save");
        this.Data = FindData();
        if (changeData != null)
        {
            string copy = Path.Combine(this.temp, "data");
            CopyFolder(this.Data, copy);
            changeData(copy);
            this.Data = copy;
        }
        this.Start();
    }

    /// <summary>
    /// A fresh world on the same data and save folder (the next start of the game).
    /// </summary>
    public void Start()
    {
        EngineHost.Start(this.Data, this.Save, 960, 640);
        EngineHost.RegisterScene(InitScene, () => new GameObject("Init").AddComponent<RootNode>());
        AvatarScenes.Register();
        RaceLevel.Register(this.Data);
        Application.LoadLevel(InitScene);
    }

    /// <summary>
    /// Runs frames until done holds (true) or maxFrames have run (false).
    /// </summary>
    public bool RunUntil(Func<bool> done, int maxFrames = 300)
    {
        for (int frame = 0; frame < maxFrames; frame++)
        {
            if (done())
            {
                return true;
            }
            EngineHost.RunFrame();
        }
        return done();
    }

    /// <summary>
    /// Runs frames until the shared T is attached below the root; fails the test otherwise.
    /// </summary>
    public T Reach<T>(int maxFrames = 300) where T : State
    {
        if (!this.RunUntil(() => State.FetchOrCreate<T>().IsAttached(), maxFrames))
        {
            throw new Xunit.Sdk.XunitException(typeof(T).Name + " not reached; log:\n" + string.Join("\n", EngineHost.Log));
        }
        return State.FetchOrCreate<T>();
    }

    /// <summary>
    /// data/ above the test binaries, else above this source file (builds may go to another folder).
    /// </summary>
    public static string FindData([CallerFilePath] string sourceFile = null)
    {
        foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(sourceFile) })
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "data", "Bundles")))
                {
                    return Path.Combine(dir.FullName, "data");
                }
            }
        }
        throw new DirectoryNotFoundException("data/ not found above " + AppContext.BaseDirectory + " or " + sourceFile);
    }

    private static void CopyFolder(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
        {
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }
        foreach (string dir in Directory.GetDirectories(from))
        {
            CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }

    public void Dispose()
    {
        if (Directory.Exists(this.temp))
        {
            Directory.Delete(this.temp, true);
        }
    }
}
