/*
 * Records which balls are joined, as a two-way map from each ball id to the ids it is joined with.
 * It can serialize that map and rebuild the joints on live balls. AppendNotExists and DestroyJoint
 * keep both directions in step, and RestoreJoints looks both ids up in World.Balls and calls
 * AppendJoint.
 */
using Assets.Game;
using Assets.Infos;
using System.Collections.Generic;
using System.IO;

public class BallJointCollection : ISerialize
{
    /// <summary>
    /// The inner dictionaries serve as sets: every value stored is true, and only the keys are read
    /// or written.
    /// </summary>
    private Dictionary<int, Dictionary<int, bool>> _joints = new Dictionary<int, Dictionary<int, bool>>();

    public BallJointCollection()
    {
    }


    public void Clear()
    {
        _joints.Clear();
    }

    /// <summary>
    /// Results are concatenated, so a partner shared by two input balls appears twice.
    /// </summary>
    public List<int> GetAllJoints(List<int> balls)
    {
        var result = new List<int>();
        for (var i = 0; i < balls.Count; i++)
        {
            var joints = GetJoints(balls[i]);
            if (joints != null)
            {
                result.AddRange(joints);
            }
        }
        return result;
    }

    public Dictionary<int, bool>.KeyCollection GetJoints(int ballId)
    {
        Dictionary<int, bool> result;
        if (!_joints.TryGetValue(ballId, out result))
        {
            return null;
        }
        // The key view reflects later changes to that ball's joints; an unknown id gives null.
        return result.Keys;
    }

    public void DestroyJoint(int ballId)
    {
        Dictionary<int, bool> result;
        if (_joints.TryGetValue(ballId, out result))
        {
            // The ball is removed from each partner's set before its own entry is dropped; a
            // partner left with no joints keeps an empty entry.
            foreach (var pair in result)
            {
                Dictionary<int, bool> set;
                if (_joints.TryGetValue(pair.Key, out set))
                {
                    set.Remove(ballId);
                }
            }
            _joints.Remove(ballId);
        }
    }

    public void RestoreJoints()
    {
        foreach (var pair1 in _joints)
        {
            Ball ball1;
            if (World.Balls.TryGetValue(pair1.Key, out ball1))
            {
                // Each joint is stored in both directions, so AppendJoint is called once from each
                // side; ids no longer in World.Balls are skipped.
                foreach (var pair2 in pair1.Value)
                {
                    Ball ball2;
                    if (World.Balls.TryGetValue(pair2.Key, out ball2))
                    {
                        ball1.AppendJoint(ball2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when both directions already existed or both balls are the same. Example:
    /// joining 1 and 2 the first time adds 1→2 and 2→1 and returns false; a second call returns
    /// true.
    /// </summary>
    public bool AppendNotExists(Ball ball, Ball otherBall)
    {
        if (ball.Id == otherBall.Id)
        {
            return true;
        }
        Dictionary<int, bool> joints;
        if (!_joints.TryGetValue(ball.Id, out joints))
        {
            joints = new Dictionary<int, bool>();
            _joints.Add(ball.Id, joints);
        }
        var result = true;
        if (!joints.ContainsKey(otherBall.Id))
        {
            joints.Add(otherBall.Id, true);
            result = false;
        }

        if (!_joints.TryGetValue(otherBall.Id, out joints))
        {
            joints = new Dictionary<int, bool>();
            _joints.Add(otherBall.Id, joints);
        }
        if (!joints.ContainsKey(ball.Id))
        {
            joints.Add(ball.Id, true);
            result = false;
        }

        return result;
    }

    public void Serialize(BinaryWriter writer)
    {
        // Layout: the entry count, then for each entry the ball id, its partner count and the
        // partner ids; the true values are not written.
        writer.Write(_joints.Count);
        foreach (var pair in _joints)
        {
            writer.Write(pair.Key);
            writer.Write(pair.Value.Count);
            foreach (var pair2 in pair.Value)
            {
                writer.Write(pair2.Key);
            }
        }
    }

    public void Deserialize(BinaryReader reader)
    {
        // Entries are added to what is already held, and Dictionary.Add throws on a ball id
        // already present, so call Clear first when reloading. Partners equal to their own key are
        // dropped.
        var count = reader.ReadInt32();
        for (int i = count; i > 0; i--)
        {
            var key = reader.ReadInt32();
            var countJoints = reader.ReadInt32();
            var set = new Dictionary<int, bool>();
            for (; countJoints > 0; countJoints--)
            {
                var value = reader.ReadInt32();
                if (value != key)
                {
                    set.Add(value, true);
                }
            }
            _joints.Add(key, set);
        }
    }
}
