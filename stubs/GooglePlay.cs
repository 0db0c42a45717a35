// Replacement of the Android native plug-in's Google Play services part (global namespace): sign-in that
// succeeds at once, leaderboards kept per board id, saved games kept by name, and a message box that prints.
// Scores and saved games live in files (googleplay.txt, savedgames.txt) in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public enum GPConnectionState
{
    STATE_DISCONNECTED,
    STATE_CONNECTED
}

public class GooglePlayConnectionResult
{
    internal GooglePlayConnectionResult(bool isSuccess)
    {
        IsSuccess = isSuccess;
    }

    public bool IsSuccess { get; }
}

/// <summary>The sign-in to Google Play: always succeeds at once.</summary>
public class GooglePlayConnection
{
    private static readonly GooglePlayConnection _instance = new GooglePlayConnection();

    private GooglePlayConnection()
    {
    }

    public static GooglePlayConnection Instance => _instance;

    public static GPConnectionState State { get; private set; } = GPConnectionState.STATE_DISCONNECTED;

    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    public void Connect()
    {
        State = GPConnectionState.STATE_CONNECTED;
        ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult(true));
    }
}

/// <summary>
/// A "name TAB value" file in the data folder, read when first needed and read again when the data
/// folder has changed since.
/// </summary>
internal sealed class GooglePlayDataFile
{
    private readonly string _fileName;
    private string _loadedFrom;
    private Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);

    internal GooglePlayDataFile(string fileName)
    {
        _fileName = fileName;
    }

    private string FilePath => Path.Combine(Application.persistentDataPath, _fileName);

    internal Dictionary<string, string> Values
    {
        get
        {
            var path = FilePath;
            if (_loadedFrom != path)
            {
                _values = new Dictionary<string, string>(StringComparer.Ordinal);
                if (File.Exists(path))
                {
                    foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        var tab = line.LastIndexOf('\t');
                        if (tab > 0)
                        {
                            _values[line.Substring(0, tab)] = line.Substring(tab + 1);
                        }
                    }
                }
                _loadedFrom = path;
            }
            return _values;
        }
    }

    internal void Write()
    {
        var path = FilePath;
        var values = Values;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllLines(path, values.Select(pair => pair.Key + "\t" + pair.Value), Encoding.UTF8);
    }
}

/// <summary>Leaderboards: the best score submitted to each board id is kept.</summary>
public class GooglePlayManager
{
    private static readonly GooglePlayManager _instance = new GooglePlayManager();
    private readonly GooglePlayDataFile _scores = new GooglePlayDataFile("googleplay.txt");

    private GooglePlayManager()
    {
    }

    public static GooglePlayManager Instance => _instance;

    public void SubmitScoreById(string id, long score)
    {
        if (id == null)
        {
            return;
        }
        var scores = _scores.Values;
        string kept;
        long best;
        if (scores.TryGetValue(id, out kept) &&
            long.TryParse(kept, NumberStyles.Integer, CultureInfo.InvariantCulture, out best) && best >= score)
        {
            return;
        }
        scores[id] = score.ToString(CultureInfo.InvariantCulture);
        _scores.Write();
    }

    public void ShowLeaderBoardById(string id)
    {
        string kept;
        if (id != null && _scores.Values.TryGetValue(id, out kept))
        {
            Console.WriteLine("[google play] leaderboard " + id + ": " + kept);
        }
        else
        {
            Console.WriteLine("[google play] leaderboard " + id + ": no scores");
        }
    }
}

public class GP_SnapshotConflict
{
    private GP_SnapshotConflict()
    {
    }
}

public class GP_Snapshot
{
    internal GP_Snapshot(string name, byte[] bytes)
    {
        Name = name;
        this.bytes = bytes;
    }

    public string Name { get; }

    public byte[] bytes { get; }
}

public class GP_SpanshotLoadResult
{
    internal GP_SpanshotLoadResult(bool isSucceeded, GP_Snapshot snapshot)
    {
        IsSucceeded = isSucceeded;
        Snapshot = snapshot;
    }

    public bool IsSucceeded { get; }

    public GP_Snapshot Snapshot { get; }
}

/// <summary>Saved games ("snapshots"): byte blobs kept by name in savedgames.txt as Base64.</summary>
public class GooglePlaySavedGamesManager
{
    private static readonly GooglePlaySavedGamesManager _instance = new GooglePlaySavedGamesManager();
    private readonly GooglePlayDataFile _snapshots = new GooglePlayDataFile("savedgames.txt");

    private GooglePlaySavedGamesManager()
    {
    }

    public static GooglePlaySavedGamesManager Instance => _instance;

#pragma warning disable CS0067 // the two events below are never raised by this stand-in
    /// <summary>Never raised: there are no two versions of a snapshot to choose from.</summary>
    public static event Action<GP_SnapshotConflict> ActionConflict;

    public static event Action<GP_SpanshotLoadResult> ActionGameSaveLoaded;

    public static event Action<GP_SpanshotLoadResult> ActionGameSaveResult;

    /// <summary>Never raised: the list printed by ShowSavedGamesUI has no "new save" button to press.</summary>
    public static event Action ActionNewGameSaveRequest;
#pragma warning restore CS0067

    /// <summary>Prints the names of the saved snapshots instead of showing the picker.</summary>
    public void ShowSavedGamesUI(string title, int max, bool allowAdd, bool allowDelete)
    {
        var names = _snapshots.Values.Keys.ToList();
        Console.WriteLine("[google play] saved games (" + title + "): " + (names.Count == 0 ? "none" : string.Join(", ", names)));
    }

    public void CreateNewSnapshot(string name, string description, Texture2D cover, byte[] data, long playedTimeMs)
    {
        var bytes = data ?? new byte[0];
        _snapshots.Values[name ?? string.Empty] = Convert.ToBase64String(bytes);
        _snapshots.Write();
        ActionGameSaveResult?.Invoke(new GP_SpanshotLoadResult(true, new GP_Snapshot(name, bytes)));
    }

    /// <summary>Reports the bytes kept under the name (an empty array when there are none).</summary>
    public void LoadSpanshotByName(string name)
    {
        string kept;
        var bytes = new byte[0];
        if (name != null && _snapshots.Values.TryGetValue(name, out kept))
        {
            try
            {
                bytes = Convert.FromBase64String(kept);
            }
            catch (FormatException)
            {
            }
        }
        ActionGameSaveLoaded?.Invoke(new GP_SpanshotLoadResult(true, new GP_Snapshot(name, bytes)));
    }
}

/// <summary>The native message box: prints the title and the message.</summary>
public static class AndroidMessage
{
    public static void Create(string title, string message) =>
        Console.WriteLine("[message] " + title + ": " + message);
}
