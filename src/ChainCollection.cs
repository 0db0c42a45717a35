/*
 * Tracks groups of joined balls, called chains, by ball id and destroys them with scoring. _chains
 * maps each ball id to its ChainInfo, so several keys share one chain object, while
 * _chainsToDestroy queues chains by their own Id. TryAppend links or merges chains when two balls
 * touch and queues a chain once it holds a bomb or more than two non-floor balls; DestroyBomb and
 * AllocateChain queue bomb and electro chains. DestroyNextChains is given the current time and
 * destroys one eligible queued chain per call, awarding score and coins, then sets the flag that a
 * later CheckAppendFloor call uses to refill the floor. Serialize writes each distinct chain once
 * and Deserialize rebuilds the id map from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets;
using Assets.Game;
using Assets.Helpers;
using Assets.Packs;
using UnityEngine;
using Assets.Infos;
using System.Diagnostics;

public class ChainCollection : ISerialize
{
    /// <summary>
    /// Minimum age in milliseconds, measured from LastUpdatedDate, that a queued non-electro chain
    /// must reach before DestroyNextChains removes it.
    /// </summary>
    private const int DestroyIntervalMs = 270;
    /// <summary>
    /// Bomb and electro chains get a bonus multiplier of (ball count - 2) / 1.5, clamped to the
    /// range 0..6; for example, 8 balls give 4.
    /// </summary>
    private const float ElectroDestroyIntervalDivider = 1.5f;
    private const float ElectroDestroyIntervalLimit = 6;
    /// <summary>
    /// The electricity animation is passed its frame count divided by this value.
    /// </summary>
    private const int DestroyElectricityAnimationMs = 250;

    /// <summary>
    /// Set at the end of DestroyNextChains when fewer than 28 balls remain; CheckAppendFloor reads
    /// it and then clears it.
    /// </summary>
    private bool _checkFloor;
    /// <summary>
    /// Maps every ball id to the chain it belongs to, so several keys point to the same ChainInfo;
    /// this is why Serialize deduplicates the values.
    /// </summary>
    private readonly Dictionary<int, ChainInfo> _chains = new Dictionary<int, ChainInfo>();
    /// <summary>
    /// Keyed by ChainInfo.Id rather than by ball id, so a chain sits in the queue at most once.
    /// </summary>
    private readonly Dictionary<int, ChainInfo> _chainsToDestroy = new Dictionary<int, ChainInfo>();

    /// <summary>
    /// ChainInfo ids keep counting after this call because they come from a static counter.
    /// </summary>
    public void Clear()
    {
        _chains.Clear();
        _chainsToDestroy.Clear();
    }

    public bool IsNeedDestroyChains()
    {
        return _chainsToDestroy.Count > 0;
    }

    /// <summary>
    /// Returns null when the id is not mapped to any chain.
    /// </summary>
    public ChainInfo GetInfo(int id)
    {
        ChainInfo result;
        _chains.TryGetValue(id, out result);
        return result;
    }

    /// <summary>
    ///     Сделать новый, независимый чайн
    /// </summary>
    /// <param name="id"></param>
    /// <param name="type"></param>
    /// <param name="isFloor"></param>
    public void ToNewChain(int id, BallType type, bool isFloor)
    {
        // Detaches the ball from its current chain and gives it a fresh one-ball chain; a ball
        // that is already alone in its chain is left untouched.
        ChainInfo chain;
        _chains.TryGetValue(id, out chain);
        if (chain != null)
        {
            if (chain.GetBallsCount() == 1)
            {
                return;
            }
            {
                // The old chain loses this ball and gets a new timestamp, which delays its
                // destruction by DestroyIntervalMs again.
                chain.RemoveBall(id);
                chain.LastUpdatedDate = DateTime.Now;
            }
        }
        chain = new ChainInfo
        {
            LastUpdatedDate = DateTime.Now,
            Type = type
        };
        chain.AddBall(id, isFloor);

        // Remove followed by Add replaces the map entry; Add alone would throw on a key that
        // already exists.
        _chains.Remove(id);
        _chains.Add(id, chain);
    }

    public void CheckAppendFloor()
    {
        // The flag is cleared even when AppendFloor throws, so a failure is only logged and is not
        // retried on the next call.
        if (_checkFloor)
        {
            try
            {
                World.Instance.Cicle.BallContainer.AppendFloor();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }
            _checkFloor = false;
        }
    }

    /// <summary>
    ///     Уничтожить бомбы
    /// </summary>
    /// <param name="fromBall"></param>
    /// <param name="excludedIds"></param>
    public void DestroyBomb(Ball fromBall, List<int> excludedIds, bool fromBallInclude)
    {
        // Queues the balls hit by a bomb or electro ball for destruction. excludedIds keeps listed
        // balls out, and fromBallInclude decides whether fromBall itself joins the queued chain.
        // Any exception is logged and swallowed.
        try
        {
            ChainInfo bombChain = null;
            if (fromBall.BombType == BallType.Bomb)
            {
                List<Ball> bombs;
                // Bomb case: the blast covers fromBall's joined balls, plus fromBall itself when
                // it is included.
                if (fromBallInclude)
                {
                    bombs = new List<Ball>();
                    bombs.Add(fromBall);
                    bombs.AddRange(fromBall.GetJoinsBalls());
                }
                else
                {
                    // Without fromBall, only the balls joined to it are considered.
                    bombs = fromBall.GetJoinsBalls();  
                }
                foreach (var bomb in bombs)
                {
                    if (bomb == null)
                    {
                        continue;
                    }
                    if (excludedIds.Contains(bomb.Id))
                    {
                        continue;
                    }
                    // Floor balls are skipped and survive the blast.
                    if (!bomb.IsFloor)
                    {
                        ChainInfo chainInfo;
                        // A ball already in a chain turns that whole chain into a bomb chain and
                        // queues it, so all of its chain mates are destroyed too.
                        if (_chains.TryGetValue(bomb.Id, out chainInfo))
                        {
                            chainInfo.Type = BallType.Bomb;
                            AppendToDestroy(chainInfo);
                        }
                        else
                        {
                            // Balls that are not in any chain are gathered into one shared bomb
                            // chain, which is created on first need and queued once.
                            if (bombChain == null)
                            {
                                // This chain never gets a LastUpdatedDate, so it keeps
                                // DateTime.MinValue and DestroyNextChains picks it ahead of any
                                // timestamped chain.
                                bombChain = new ChainInfo
                                {
                                    Type = BallType.Bomb
                                };
                                AppendToDestroy(bombChain);
                            }
                            if (!bombChain.ContainsId(bomb.Id))
                            {
                                if (!_chains.ContainsKey(bomb.Id))
                                {
                                    _chains.Add(bomb.Id, bombChain);
                                }
                                bombChain.AddBall(bomb.Id, false);
                            }
                        }
                    }
                }
            } 
            else if (fromBall.BombType == BallType.Electro)
            {
                List<int> balls = new List<int>();
                // Electro case: collects into balls the ids of joined balls that are not listed in
                // excludedIds.
                fromBall.GetInnerJoinBalls(excludedIds, balls, 5);
                if (balls.Count > 0)
                {
                    // The electro chain is anchored on fromBall when it is included, and otherwise
                    // on the first collected id.
                    if (fromBallInclude)
                    {
                        AllocateChain(fromBall.Id, balls);
                    }
                    else
                    {
                        AllocateChain(balls[0], balls); 
                    }
                }
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log(ex.Message);
        }
    }

    /// <summary>
    /// Destroys at most one queued chain per call. The candidate is the chain with the earliest
    /// LastUpdatedDate among bomb chains, electro chains and chains with three or more non-floor
    /// balls. Non-electro chains also wait until DestroyIntervalMs has passed since their last
    /// update. The method then computes score and coins, may spawn a bonus bomb, shows floating
    /// digits, removes the balls, their map entries and their joints, and adds the score.
    /// </summary>
    public void DestroyNextChains(DateTime now)
    {
        ChainInfo chain = null;
        DateTime min = DateTime.MaxValue;
        List<int> ids = null;
        BallType type = BallType.B1;

        //Найти первый чайн в очереди
        foreach (var kvp in _chainsToDestroy)
        {
            var candidate = kvp.Value;
            // An empty or null queued entry is dropped and the call ends at once. Returning right
            // away also avoids continuing a foreach over a dictionary that was just modified,
            // which would throw.
            if (candidate == null || candidate.GetBallsCount() == 0)
            {
                _chainsToDestroy.Remove(kvp.Key);
                return;
            }
            if (candidate.LastUpdatedDate < min)
            {
                // Plain chains with two or fewer non-floor balls stay queued but are not picked.
                // ids holds only non-floor balls, so floor balls are not destroyed by this method.
                if (candidate.Type == BallType.Bomb || candidate.Type == BallType.Electro ||candidate.GetBallsCount(false) > 2)
                {
                    min = candidate.LastUpdatedDate;
                    chain = candidate;
                    ids = candidate.GetNotFloorBalls();
                    type = candidate.Type;
                }
            }
        }

        if (chain == null)
        {
            return;
        }

        // Electro chains skip the delay. For other chains, one updated 200 ms ago waits for a
        // later call, while one updated 300 ms ago is destroyed now.
        if ((now - min).TotalMilliseconds < DestroyIntervalMs && chain.Type != BallType.Electro)
        {
            return;
        }

        var scores = 0;

        var digitValues = new List<string>();
        var vectors = new List<Vector2>();
        var colors = new List<Color>();

        var isInfinity = World.Instance.Cicle.BallContainer.HardManager.IsInfinity;
        var mode = World.Instance.Cicle.BallContainer.HardManager.Mode;

        // Only plain colour chains add to the combo.
        if (chain.Type != BallType.Electro && chain.Type != BallType.Bomb)
        {
            World.Instance.Cicle.BallContainer.AppendCombo(1, type);
        }

        bool isMoneyFind = false;
        float counter = 1;
        float electrocityCounter = 0;

        // Size tiers for plain chains set the counter: 4 balls give 2, 5 give 3, 6 give 4, and 7
        // or more give 5. Smaller chains keep 1. Which bonus bomb or boom effect appears depends
        // on the tier and on whether pack 0 is active.
        if (chain.Type != BallType.Electro && chain.Type != BallType.Bomb)
        {
            if (ids.Count > 6)
            {
                counter = 5;
                if (PackManager.CurentPackId != 0 || ids.Count > 7)
                {
                    World.StaticRenderer.SetBombeAsLast();
                }
                else
                {
                    World.Gui.SetBoomVisible(true);
                }
            }
            else if (ids.Count > 5)
            {
                counter = 4;
                if (PackManager.CurentPackId != 0)
                {
                    World.Gui.SetBoomVisible(true);
                }
                else
                {
                    World.Instance.Cicle.BallContainer.AppendRandomBomb(BallType.Electro);
                }

            }
            else if (ids.Count > 4)
            {
                counter = 3;
                if (PackManager.CurentPackId != 0)
                {
                    World.Instance.Cicle.BallContainer.AppendRandomBomb(BallType.Electro);
                }
                else
                {
                    World.Instance.Cicle.BallContainer.AppendRandomBomb(BallType.Bomb);
                }
            }
            else if (ids.Count > 3)
            {
                counter = 2;
                if (PackManager.CurentPackId != 0)
                {
                    World.Instance.Cicle.BallContainer.AppendRandomBomb(BallType.Bomb);
                }
            }
        }
        else //электричество или бомбы
        {
            // For example, 8 ids give (8 - 2) / 1.5 = 4; 2 or fewer ids clamp to 0, and 11 or more
            // ids cap at 6.
            electrocityCounter = (ids.Count - 2) / ElectroDestroyIntervalDivider;
            if (electrocityCounter < 0)
            {
                electrocityCounter = 0;
            }
            if (electrocityCounter > ElectroDestroyIntervalLimit)
            {
                electrocityCounter = ElectroDestroyIntervalLimit;
            }
        }

        // digitValue is the number shown per ball, and chainScore is that per-ball value times the
        // ball count; both are then scaled by HardManager.Multiplier. For example, a plain 5-ball
        // chain with multiplier 1 gets counter 3, digit 30 and score 150.
        var digitValue = Convert.ToInt32(counter * 10) + Convert.ToInt32(electrocityCounter * 10);
        var chainScore = Convert.ToInt32(counter * ids.Count * 10) + Convert.ToInt32(electrocityCounter * ids.Count * 10);
        var multiplier = World.Instance.Cicle.BallContainer.HardManager.Multiplier;
        chainScore = Convert.ToInt32( chainScore * multiplier);
        digitValue = Convert.ToInt32(digitValue * multiplier);

        // Each consecutive pair of balls that still exist gets an electricity effect, so n balls
        // get n - 1 animations; ids whose balls are gone are skipped.
        if (chain.Type == BallType.Electro)
        {
            var balls = new List<Ball>();
            for (int i = 0; i < ids.Count; i++)
            {
                Ball ball;
                if (World.Balls.TryGetValue(ids[i], out ball))
                {
                    balls.Add(ball);
                }
            }

            for (int i = 0; i < balls.Count - 1; i++)
            {
                var b1 = balls[i];
                var b2 = balls[i + 1];

                b1.Electrecity.gameObject.SetActive(true);
                b1.Electrecity.Init(b1, b2);
                World.Instance.Cicle.AppendAnimation((float)World.Prefabs.Factory.ElectricityAnimation.Length / DestroyElectricityAnimationMs, b1.Electrecity.Renderer, World.Prefabs.Factory.ElectricityAnimation);
            }
        }

        // Each destroyed bomb raises counter, by two for electro bombs, and sets off its own
        // blast. This happens after the score was computed, so the increase only affects the coin
        // reward below.
        for (var index = 0; index < ids.Count; index++)
        {
            Ball ball;
            if (World.Balls.TryGetValue(ids[index], out ball))
            {
                if (ball.IsBomb)
                {
                    counter++;
                    if (ball.BombType == BallType.Electro)
                    {
                        counter++;
                    }
                    // The ids already being destroyed go in as the excluded ids, so the chained
                    // bomb cannot queue those balls again.
                    DestroyBomb(ball, ids, false);
                }
                // One floating digit per existing ball, shown at the ball's position in a
                // lightened version of its type colour.
                digitValues.Add(digitValue + "");
                vectors.Add(ball.CachedTransform.position);
                float value = 0.2f;
                Color c = World.StaticRenderer.Colors[(byte)ball.BallType];
                c = new Color(c.r + value, c.g + value, c.b + value, c.a);
                colors.Add(c);
            }
        }


        // The digit cluster centre is the middle of the balls' bounding box, offset by one ball
        // height along y. The coin label goes on the ball nearest that centre, half a ball height
        // further along y.
        if (vectors.Count > 0)
        {
            var minx = vectors.Min(p => p.x);
            var miny = vectors.Min(p => p.y);
            var maxx = vectors.Max(p => p.x);
            var maxy = vectors.Max(p => p.y);
            var c = new Vector2(minx + (maxx - minx) / 2, miny + (maxy - miny) / 2 + World.Phisics.BallSize.y); //координаты движения числа(сдвинуты в его центр)

            var cNear = c;
            float tempDistance = float.MaxValue;
            foreach (var vector2 in vectors)
            {
                var dist = Mathf.Abs(Vector2.Distance(c, vector2));
                if (dist < tempDistance)
                {
                    tempDistance = dist;
                    cNear = vector2;
                }
            }
            float yOffest = World.Phisics.BallSize.y / 2;

            // Coins are awarded only when counter exceeds 1: counter - 1, capped at 4. For
            // example, a 6-ball plain chain has counter 4 and gives 3 coins, and a bomb chain
            // holding one plain bomb ball reaches 2 and gives 1 coin.
            if (counter > 1)
            {
                var coinPosition = new Vector2(cNear.x, cNear.y + yOffest);

                int coinsCount = Convert.ToInt32(Math.Min(counter - 1, 4));
                World.Instance.Cicle.BallContainer.HardManager.AppendCoins(coinsCount);

                digitValues.Add("$" + coinsCount);
                vectors.Add(coinPosition);

                colors.Add(Color.white);

                yOffest += World.Phisics.BallSize.y / 2;

                isMoneyFind = true;
            }
        }

        scores += chainScore;
        if (digitValues.Count > 0)
        {
            UnityUiHelper.AppendDigit(digitValues, vectors, colors);
        }
        // Destroy drops the balls from World.Balls and their ids from _chains; the chain then
        // leaves the queue by its Id.
        Destroy(ids);
        RemoveFromDestroy(chain);

        // Joints are destroyed for every id of the chain, including ids whose balls were already
        // gone.
        BallJointCollection joints = World.Instance.Cicle.BallContainer.Joints;
        for (var index = 0; index < ids.Count; index++)
        {
            joints.DestroyJoint(ids[index]);
        }
        if (scores > 0)
        {
            World.Instance.Cicle.BallContainer.AppendScore(scores);
        }
        if (isMoneyFind)
        {
            World.Audios.PlayGetMoney();
        }
        // Sets the refill flag for CheckAppendFloor when fewer than 28 balls remain, and clears it
        // otherwise.
        _checkFloor = World.Balls.Count < 28;
    }

    /// <summary>
    /// Removes each id from its chain and from _chains, destroys the ball if it still exists, and
    /// plays each kind of destroy sound at most once per call. The chain found for the first mapped
    /// id is reused for the following ids until RemoveBall fails, at which point the id's own chain
    /// is looked up.
    /// </summary>
    public void Destroy(List<int> ids)
    {
        bool isSimpleDestroy = false;
        bool isBombDestroy = false;
        bool isElectroDestroy = false;

        ChainInfo chain = null;
        foreach (var id in ids)
        {
            if (chain == null)
            {
                if (!_chains.TryGetValue(id, out chain))
                {
                    continue;
                }
            }
            // A failed removal means the ids span more than one chain, so the lookup switches to
            // this id's chain.
            if (!chain.RemoveBall(id)) //конец потоко
            {
                if ( !_chains.TryGetValue(id, out chain))
                {
                    continue;
                }
                chain.RemoveBall(id);
            }
            _chains.Remove(id);
            Ball ball;
            if (World.Balls.TryGetValue(id, out ball))
            {
                World.Balls.Remove(ball.Id);
            
                // The sound kind comes from the chain type for electro chains and from the ball's
                // own type otherwise; the destroy call is the same in every branch.
                if (chain.Type == BallType.Electro)
                {
                    ball.DefaultDestroyBall(true);
                    isElectroDestroy = true;
                }
                else if (ball.BallType == BallType.Bomb)
                {
                    ball.DefaultDestroyBall(true);
                    isBombDestroy = true;
                }
                else
                {
                    ball.DefaultDestroyBall(true);
                    isSimpleDestroy = true;
                }
            }
        }
        if (isBombDestroy)
        {
            World.Audios.PlayDestroy();
        }
        if (isElectroDestroy)
        {
            World.Audios.PlayElectDestroy();
        }
        if (isSimpleDestroy)
        {
            World.Audios.PlayDestroy();
        }
    }

    /// <summary>
    /// _chains holds one entry per ball, so chains are deduplicated by reference before writing,
    /// and each is written once with its type and balls.
    /// </summary>
    public void Serialize(BinaryWriter writer)
    {
        List<ChainInfo> distinct = _chains.Values.Distinct().ToList();
        writer.Write(distinct.Count);
        foreach (var chainInfo in distinct)
        {
            chainInfo.Serialize(writer);
        }
    }

    /// <summary>
    /// Reads every chain first, then maps each of its ball ids to it; an id that is already mapped
    /// keeps its earlier chain. The map is not cleared first and the destroy queue is not rebuilt.
    /// </summary>
    public void Deserialize(BinaryReader reader)
    {
        int count = reader.ReadInt32();
        List<ChainInfo> list = new List<ChainInfo>();
        for (; count > 0; count--)
        {
            ChainInfo info = new ChainInfo();
            info.Deserialize(reader);
            list.Add(info);
        }
        foreach (ChainInfo info in list)
        {
            foreach (var kvp in info.GetAllBalls())
            {
                if (!_chains.ContainsKey(kvp.Key))
                {
                    _chains.Add(kvp.Key, info);
                }
            }
        }
    }

    /// <summary>
    /// For each given ball, calls World.Instance.BallJoint again with every ball it is joined to,
    /// passing true as the third argument. Ids missing from World.Balls are skipped.
    /// </summary>
    public void ReboundFloor(List<Ball> balls)
    {
        foreach (var ball in balls)
        {
            var joints = World.Instance.Cicle.BallContainer.Joints.GetJoints(ball.Id);
            if (joints == null)
            {
                continue;
            }
            foreach (var linkedId in joints)
            {
                // A ball's joint list can contain its own id, which is skipped.
                if (linkedId == ball.Id)
                {
                    continue;
                }
                Ball linkedBall;
                if (World.Balls.TryGetValue(linkedId, out linkedBall))
                {
                    World.Instance.BallJoint(ball, linkedBall, true);
                }
            }
        }
    }

    public bool ContainsKey(int id)
    {
        return _chains.ContainsKey(id);
    }

    /// <summary>
    /// Builds a new electro chain from electroBallId and otherBalls, takes each ball out of its
    /// previous chain, remaps it, and then queues the new chain. Its LastUpdatedDate stays at
    /// DateTime.MinValue, so DestroyNextChains picks it ahead of timestamped chains and without any
    /// delay.
    /// </summary>
    public void AllocateChain(int electroBallId, List<int> otherBalls)
    {
        var info = new ChainInfo
        {
            Type = BallType.Electro
        };
        info.AddBall(electroBallId, false);
        // Removing the ball from its old chain keeps that chain's counts right, and the map entry
        // must go too because Add throws on an existing key.
        if (_chains.ContainsKey(electroBallId))
        {
            var chainInfo = _chains[electroBallId];
            chainInfo.RemoveBall(electroBallId);
            _chains.Remove(electroBallId);
        }
        _chains.Add(electroBallId, info);
        foreach (int otherBall in otherBalls)
        {
            if (_chains.ContainsKey(otherBall))
            {
                var chainInfo = _chains[otherBall];
                chainInfo.RemoveBall(otherBall);
                _chains.Remove(otherBall);
            }
            _chains.Add(otherBall, info);
            // otherBalls can contain electroBallId (it is balls[0] when fromBall is excluded).
            // That id was just removed from info above, so here it is re-added rather than
            // duplicated.
            if (!info.ContainsId(otherBall))
            {
                info.AddBall(otherBall, false);
            }
        }
        if (_chainsToDestroy.ContainsKey(info.Id))
        {
            _chainsToDestroy.Remove(info.Id);
        }
        AppendToDestroy(info);
    }

    /// <summary>
    /// Called when two balls touch. It links them into one chain, creating, extending or merging
    /// chains as needed. It then queues the chain if it holds a bomb ball or more than two
    /// non-floor balls; immortal chains are exempt from the size rule.
    /// </summary>
    public void TryAppend(Ball ball, Ball otherBall)
    {
        if (ball.Id == otherBall.Id) //оно бывает и такое
        {
            return; 
        }
        ChainInfo chainInfo;
        _chains.TryGetValue(ball.Id, out chainInfo);
        ChainInfo otherChainInfo;
        _chains.TryGetValue(otherBall.Id, out otherChainInfo);

        if ((chainInfo != null && chainInfo.Type == BallType.Electro) || (otherChainInfo != null && otherChainInfo.Type == BallType.Electro)) //если в чайн входит бомба или одна из них являются бомбой
        {
            return; //не соединяем
        }

        // Neither ball is chained: a new chain of ball's type is created, both ids are mapped to
        // it, and the balls themselves are added further down.
        if (chainInfo == null && otherChainInfo == null)
        {
            chainInfo = new ChainInfo
            {
                Type = ball.BallType,
                LastUpdatedDate = DateTime.Now,
            };
            _chains.Add(ball.Id, chainInfo);
            _chains.Add(otherBall.Id, chainInfo);
        }
        else if (chainInfo == null || otherChainInfo == null)
        {
            // Exactly one ball is chained: the unchained ball joins that chain below.
            if (otherChainInfo != null)
            {
                chainInfo = otherChainInfo;
            }
        }
        else if (chainInfo != otherChainInfo)
        {
            // Both balls are in different chains: every ball of otherChainInfo moves into
            // chainInfo and its id is remapped. If the emptied chain was queued, DestroyNextChains
            // later drops it as an empty entry.
            foreach (var kvp in otherChainInfo.GetAllBalls())
            {
                if (!chainInfo.ContainsId(kvp.Key))
                {
                    chainInfo.AddBall(kvp.Key, kvp.Value);
                }
                _chains.Remove(kvp.Key);
                _chains.Add(kvp.Key, chainInfo);
            }
            otherChainInfo.ClearBalls();
        }


        // Maps whichever id is still unmapped after the case where only one ball was chained.
        if (!_chains.ContainsKey(ball.Id))
        {
            _chains.Add(ball.Id, chainInfo);
            chainInfo.LastUpdatedDate = DateTime.Now;
        }
        if (!_chains.ContainsKey(otherBall.Id))
        {
            _chains.Add(otherBall.Id, chainInfo);
            chainInfo.LastUpdatedDate = DateTime.Now;
        }

        // Removing and re-adding refreshes the ball's floor flag, moving it between the floor and
        // non-floor sets if IsFloor changed.
        chainInfo.RemoveBall(ball.Id);
        chainInfo.AddBall(ball.Id, ball.IsFloor);


        chainInfo.RemoveBall(otherBall.Id);
        chainInfo.AddBall(otherBall.Id, otherBall.IsFloor);

        chainInfo.LastUpdatedDate = DateTime.Now;

        // For example, a third same-type ball touching a two-ball chain gives 3 non-floor balls
        // and queues it. If either ball is a bomb, the whole chain becomes a bomb chain and is
        // queued regardless of size.
        if (ball.BallType == BallType.Bomb || otherBall.BallType == BallType.Bomb)
        {
            chainInfo.Type = BallType.Bomb;
            AppendToDestroy(chainInfo);
        }
        else if (chainInfo.GetBallsCount(false) > 2 && chainInfo.Type != BallType.Immortal)
        {
            AppendToDestroy(chainInfo);
        }
    }

    private void AppendToDestroy(ChainInfo info)
    {
        // Adds by chain Id only when that Id is absent, so repeated calls keep the first instance
        // queued.
        lock (_chainsToDestroy)
        {
            if (!_chainsToDestroy.ContainsKey(info.Id))
            {
                _chainsToDestroy.Add(info.Id, info);
            }
        }
    }

    private void RemoveFromDestroy(ChainInfo info)
    {
        lock (_chainsToDestroy)
        {
            _chainsToDestroy.Remove(info.Id);
        }
    }
}
