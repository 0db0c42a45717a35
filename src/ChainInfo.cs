/*
 * Holds one chain: a unique Id taken from a static counter under a lock, the chain's BallType, the
 * time it last changed, and its ball ids. The ids are split into a non-floor set and a floor set,
 * each keyed by id with the floor flag as value. Counting, membership and removal look at both
 * sets, while GetNotFloorBalls returns only the non-floor ones. Serialize writes the type as a
 * byte, the total count, then each id with its floor flag. Deserialize reads the same layout,
 * skips ids it already holds and stamps the chain with the current time.
 */
using Assets.Game;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets;
using Assets.Helpers;
using UnityEngine;
using Assets.Infos;
using System;

public class ChainInfo:ISerialize
{
    static int _nextId;
    public int Id;
    public DateTime LastUpdatedDate;
    public BallType Type;

    private Dictionary<int, bool> _balls = new Dictionary<int, bool>();
    private Dictionary<int, bool> _floorBalls = new Dictionary<int, bool>();

    public ChainInfo()
    {
        lock (_lock)
        {
            Id = _nextId++;
        }
    }
    private static object _lock = new object();

    public List<int> GetNotFloorBalls()
    {
        return _balls.Keys.ToList();
    }

    public IEnumerable<KeyValuePair<int, bool>> GetAllBalls()
    {
        foreach (var ball in _balls)
        {
            yield return ball;
        }

        foreach (var floorBall in _floorBalls)
        {
            yield return floorBall;
        }
    }

    public void ClearBalls()
    {
        _floorBalls.Clear();
        _balls.Clear();
    }

    /// <summary>
    /// Dictionary.Add throws when the id is already in the chosen set.
    /// </summary>
    public void AddBall(int id, bool isFloor)
    {
        if (isFloor){
            _floorBalls.Add(id, isFloor);
        }else
        {
            _balls.Add(id, isFloor);
        }
    }

    /// <summary>
    /// Returns true if the id was in either set.
    /// </summary>
    public bool RemoveBall(int id)
    {
        var removed = _balls.Remove(id);
        if (_floorBalls.Remove(id))
        {
            removed = true;
        }
        return removed;
    }

    public int GetBallsCount(bool floorAppend = true)
    {
        if (floorAppend)
        {
            return _balls.Count + _floorBalls.Count;
        }
        return _balls.Count;
    }

    public bool ContainsId(int id)
    {
        return _balls.ContainsKey(id) || _floorBalls.ContainsKey(id);
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write((byte)Type);
        writer.Write(GetBallsCount());

        foreach (var kvp in GetAllBalls())
        {
            writer.Write(kvp.Key); //ball id
            writer.Write(kvp.Value); //isFloor
        }
    }

    public void Deserialize(BinaryReader reader)
    {
        LastUpdatedDate = DateTime.Now;
        Type = (BallType)reader.ReadByte();
        var count = reader.ReadInt32();
        for (; count > 0; count--)
        {
            var id = reader.ReadInt32();
            var isFloor = reader.ReadBoolean();
            if (!ContainsId(id))
            {
                AddBall(id, isFloor);
            }
        }
    }
}
