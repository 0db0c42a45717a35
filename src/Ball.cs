/*
 * Runs one ball in a Unity scene. It caches its collider, rigidbody, renderer and child effect
 * objects, links itself to neighbour balls with spring joints, and switches between a kinematic
 * floor state and free physics. Visual and physics tuning depend on PackManager.CurentPackId, read
 * each time pack settings are applied. Balls are pooled: DefaultDestroyBall hides a ball and
 * appends it to a static dead list, and CreateBall restores the first dead ball before asking the
 * factory for a new one, then registers it in Game.World.Balls under its Id. The static Mass,
 * GravityScale and BallsSizeMultiplier are shared by all balls, and ApplyChanges pushes them to
 * every live and pooled ball.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets; using Game = Assets.Game;
using Assets.Infos;
using Assets.Packs;
using SmartLocalization;
using UnityEngine;

public class Ball : MonoBehaviour
{
    /// <summary>
    /// Uniform x and y scale for every ball; it also scales the spring rest distance, so 1.2 gives
    /// 45 * 1.2 = 54.
    /// </summary>
    public static float BallsSizeMultiplier;
	
	/// <summary>
	/// A new ball starts as floor, and ApplyPackChanges writes mass and gravity only when this is
	/// false.
	/// </summary>
	private bool _isFloor = true;
    private CircleCollider2D _cachedCollider2D;
    private CircleCollider2D _cachedRadiusCollider2D;
    private ParticleSystem _burstEffect;
    private Transform _burstEffectTransform;
    private Electrecity _electrecity;
    private Transform _cashedTransform;
    /// <summary>
    /// Neighbour balls keyed by their Id; it holds the same keys as _joins.
    /// </summary>
    private Dictionary<int, Ball> _joinsBalls = new Dictionary<int, Ball>();
    /// <summary>
    /// One entry per neighbour Id. The value is null on the side that did not create the link,
    /// because each pair's real joint sits on the ball that started the link.
    /// </summary>
    private Dictionary<int, AnchoredJoint2D> _joins = new Dictionary<int, AnchoredJoint2D>();
    /// <summary>
    /// Disabled joints released by RemoveJoint; AppendJoint reuses them before adding a new
    /// SpringJoint2D component.
    /// </summary>
    private List<AnchoredJoint2D> _freeJoins = new List<AnchoredJoint2D>();

    /// <summary>
    /// Found once by child name and cached in the field; the other lazy properties below follow the
    /// same pattern.
    /// </summary>
    public ParticleSystem BurstEffect
    {
        get
        {
            if (_burstEffect == null)
            {
                _burstEffect = CachedTransform.FindChild("BurstEffect").GetComponent<ParticleSystem>();
            }
            return _burstEffect;
        }
    }

    public Transform BurstEffectTransform
    {
        get
        {
            if (_burstEffectTransform == null)
            {
                _burstEffectTransform = BurstEffect.gameObject.transform;
            }
            return _burstEffectTransform;
        }
    }

    public Electrecity Electrecity
    {
        get
        {

            if (_electrecity == null)
            {
                _electrecity = CachedTransform.FindChild("Electricity").GetComponent<Electrecity>();
            }

            return _electrecity;
        }
    }

    public CircleCollider2D CachedCollider2D
    {
        get
        {
            if (_cachedCollider2D == null)
            {
                _cachedCollider2D = gameObject.GetComponent<CircleCollider2D>();
            }
            return _cachedCollider2D;
        }
    }

    public CircleCollider2D CachedRadiusCollider2D
    {
        get
        {
            if (_cachedRadiusCollider2D == null)
            {
                _cachedRadiusCollider2D = gameObject.transform.FindChild("Radius").GetComponent<CircleCollider2D>();
            }
            return _cachedRadiusCollider2D;
        }
    }

    private GameObject _shadow;
    private GameObject Shadow
    {
        get
        {
            if (_shadow == null)
            {
                // OfType<Transform> on a Transform enumerates direct children only, and Single
                // throws unless exactly one of them is named Shadow.
                _shadow = CachedTransform.OfType<Transform>().Single(x => x.name == "Shadow").gameObject;
            }
            return _shadow;
        }
    }

    /// <summary>
    /// Pack 2 hides the shadow and every other pack shows it.
    /// </summary>
    private void ApplyShadow()
    {
        switch (PackManager.CurentPackId)
        {
            case 2:
                Shadow.SetActive(false);
                break;

            default:
                Shadow.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Sets burst material, colour and size per pack; pack ids outside 0 to 3 leave the particle
    /// system unchanged. Colours are written as 0 to 255 values divided by 255, giving the 0 to 1
    /// range Color expects.
    /// </summary>
    private void ApplyBurstEffect()
    {
        switch (PackManager.CurentPackId)
        {
            case 0:
                BurstEffect.GetComponent<ParticleSystemRenderer>().material = Game.World.Prefabs.Factory.ForestSplashMaterial;
                BurstEffect.startColor = new Color(103f / 255f, 141f / 255f, 47f / 255f);
                BurstEffect.startSize = 25f;
                break;

            case 1:
                BurstEffect.GetComponent<ParticleSystemRenderer>().material = Game.World.Prefabs.Factory.CircusSplashMaterial;
                BurstEffect.startColor = new Color(255f / 255f, 230f / 255f, 145f / 255f);
                BurstEffect.startSize = 25f;
                break;

            case 2:
                BurstEffect.GetComponent<ParticleSystemRenderer>().material = Game.World.Prefabs.Factory.MetalSplashMaterial;
                BurstEffect.startColor = new Color(255f / 255f, 230f / 255f, 145f / 255f);
                BurstEffect.startSize = 5f;
                break;

            case 3:
                BurstEffect.GetComponent<ParticleSystemRenderer>().material = Game.World.Prefabs.Factory.MetalSplashMaterial;
                BurstEffect.startColor = new Color(255f / 255f, 232f / 255f, 141f / 255f);
                BurstEffect.startSize = 7f;
                break;

        }

    }

    /// <summary>
    /// Shared physics values for non-floor balls, copied into rigidbodies by CreateBall,
    /// UnsetFloor, DefaultRestoreBall and ApplyPackChanges.
    /// </summary>
    public static float Mass;
    public static float GravityScale;

    /// <summary>
    /// Pack 3 uses a slightly smaller body (21) with a wider Radius collider (32); all other packs
    /// use 22 and 28. These are local radii, so the transform scale multiplies them.
    /// </summary>
    private void SetColliderRadius()
    {
        if (PackManager.CurentPackId == 1)
        {
            CachedCollider2D.radius = 22f;
            CachedRadiusCollider2D.radius = 28f;
        }
        else if (PackManager.CurentPackId == 3)
        {
            CachedCollider2D.radius = 21f;
            CachedRadiusCollider2D.radius = 32f;
        }
        else
        {
            CachedCollider2D.radius = 22f;
            CachedRadiusCollider2D.radius = 28f;
        }
    }

    /// <summary>
    /// Re-applies pack settings to one ball. Mass and gravity are skipped for floor balls so they
    /// keep their kinematic floor setup; scale, collider radii, burst effect and the springs of
    /// both pooled and active joints are always updated.
    /// </summary>
    private void ApplyPackChanges()
    {
        if (!IsFloor)
        {
            CachedRigidBody.gravityScale = GravityScale;
            CachedRigidBody.mass = Mass;
        }
        CachedTransform.localScale = new Vector3(BallsSizeMultiplier, BallsSizeMultiplier, 1f);

        SetColliderRadius();

        ApplyBurstEffect();

        // foreach casts each AnchoredJoint2D to SpringJoint2D; null entries from _joins pass
        // through and are skipped by SetJointProperties.
        foreach (SpringJoint2D freeJoin in _freeJoins)
        {
            SetJointProperties(freeJoin);
        }

        foreach (SpringJoint2D j in _joins.Values)
        {
            SetJointProperties(j);
        }
    }

    /// <summary>
    /// Every pack uses the same scaled rest distance of 45. Only stiffness differs: packs 1 and 3
    /// use frequency 16 and damping 5, pack 2 uses 10 and 3, and any other pack a soft 2 and 0.4.
    /// </summary>
    private void SetJointProperties(SpringJoint2D join)
    {
        if (join == null)
            return;

        if (PackManager.CurentPackId == 3)
        {
            join.distance = 45f * Ball.BallsSizeMultiplier;
            join.frequency = 16;
            join.dampingRatio = 5;

        }
        else if (PackManager.CurentPackId == 2)
        {
            join.distance = 45f * Ball.BallsSizeMultiplier;
            join.frequency = 10;
            join.dampingRatio = 3;

        }
        else if (PackManager.CurentPackId == 1)
        {
            join.distance = 45f * Ball.BallsSizeMultiplier;
            join.frequency = 16;
            join.dampingRatio = 5;
        }
        else
        {
            join.distance = 45f * Ball.BallsSizeMultiplier;
            join.frequency = 2;
            join.dampingRatio = 0.4f;
        }

    }
	
    private Rigidbody2D _cachedRigidBody;
    public Rigidbody2D CachedRigidBody
    {
        get
        {
            if (_cachedRigidBody == null)
            {
                _cachedRigidBody = gameObject.GetComponent<Rigidbody2D>();
            }

            return _cachedRigidBody;
        }
    }
    /// <summary>
    /// The starting call (isOther false) takes a pooled joint or adds a SpringJoint2D, connects it
    /// to the other rigidbody and records it. The reciprocal call records only a null joint and the
    /// neighbour. If the Id is already a key, that side does nothing, so repeated calls add no
    /// extra joints.
    /// </summary>
    private void AppendJoint(Ball otherBall, bool isOther)
    {
        if (otherBall == null || otherBall == this)
            return;
        lock (this)
        {
            if (!_joins.ContainsKey(otherBall.Id))
            {
                if(!isOther)
                {
                    AnchoredJoint2D join = null;
                    // Discards null entries from the front of the pool until a usable joint is
                    // found or the pool is empty.
                    while (join == null && _freeJoins.Count > 0)
                    {
                        join = _freeJoins[0];
                        _freeJoins.RemoveAt(0);
                    }
                    if (join == null)
                    {
                        SpringJoint2D newJoin = gameObject.AddComponent<SpringJoint2D>();
                        join = newJoin;
                        SetJointProperties(newJoin);
                    }
                    _joins.Add(otherBall.Id, join);
                    // Keeps the two linked balls colliding with each other.
                    join.collideConnected = true;
                    join.connectedBody = otherBall.CachedRigidBody;
                    join.enabled = true;
                }
                else
                    _joins.Add(otherBall.Id, null);
                _joinsBalls.Add(otherBall.Id, otherBall);
            }
        }

        // The reciprocal call runs outside the lock, and isOther true stops the recursion after
        // one step.
        if(!isOther)
            otherBall.AppendJoint(this, true);
    }

    public Transform CachedTransform
    {
        get
        {
            if (_cashedTransform == null)
            {
                _cashedTransform = gameObject.transform;
            }

            return _cashedTransform;
        }
    }

    private int _id;

    /// <summary>
    /// The setter mirrors the value into the public BallId field.
    /// </summary>
    public int Id
    {
        get { return _id; }
        set
        {
            _id = value;
            BallId = value;
        }
    }

    public int BallId;

    public DateTime EnterCollDate;


    public bool IsFloor
    {
        get { return _isFloor; }
        set {_isFloor = value;}
    }

    /// <summary>
    /// Turns the ball into a free ball: shared mass and gravity, a dynamic body, and
    /// SplashPlayCount reset to 3.
    /// </summary>
    public void UnsetFloor()
    {
        SplashPlayCount = 3;
        CachedRigidBody.mass = Mass;
        CachedRigidBody.gravityScale = GravityScale;
        CachedRigidBody.isKinematic = false;
        _isFloor = false;

        
    }

    /// <summary>
    /// Makes the ball a floor ball: kinematic, so physics forces do not move it, with mass 1000 and
    /// gravity scale 2.
    /// </summary>
    public void SetFloor()
    {
        SplashPlayCount = 3;
        CachedRigidBody.isKinematic = true;
        CachedRigidBody.mass = 1000f;
        CachedRigidBody.gravityScale = 2f;
        _isFloor = true;
        
    }

    private SpriteRenderer _cachedRenderer;
    private SpriteRenderer _renderer;
    /// <summary>
    /// The component is fetched once; the check is repeated inside the lock so only the first
    /// reader assigns it.
    /// </summary>
    public SpriteRenderer Renderer
    {
        get
        {
            if (_cachedRenderer == null)
            {
                lock (this)
                {
                    if (_cachedRenderer == null)
                    {
                        _cachedRenderer = gameObject.GetComponent<SpriteRenderer>();
                    }
                }
            }
            return _cachedRenderer;
        }
    }

    /// <summary>
    /// Depth-first walk over linked, non-floor balls, adding Ids to result until it holds count
    /// entries. Ids in excludedIds or already in result are skipped, so each ball is counted once and
    /// cycles end.
    /// </summary>
    public bool GetInnerJoinBalls(List<int> excludedIds, List<int> result, int count)
    {
        // Collects eligible neighbours first, before any recursion changes result.
        List<Ball> resultsNextLoop = new List<Ball>();
        var joinBalls = GetJoinsBalls();
        foreach (var joinBall in joinBalls)
        {
            if (joinBall == null)
                continue;

            if (excludedIds.Contains(joinBall.Id) || result.Contains(joinBall.Id))
                continue;

            if (joinBall.IsFloor)
                continue;
            resultsNextLoop.Add(joinBall);
        }


        foreach (var internalJoinBall in resultsNextLoop)
        {
            // A deeper walk may already have added this neighbour.
            if (result.Contains(internalJoinBall.Id))
                continue;
            result.Add(internalJoinBall.Id);
            if (result.Count >= count)
                return true;

            // Descends only once result holds more than one Id, or when this neighbour is the only
            // eligible one. With result empty and eligible A and B, A is added (count 1) without
            // descending, then B is added (count 2) and walked. With only A, A is added and walked
            // at once.
            if (result.Count > 1 || resultsNextLoop.Count == 1)
            {

                if (internalJoinBall.GetInnerJoinBalls(excludedIds, result, count))
                    return true;

            }
            
        }
        // Reports whether the target count was reached after all branches.
        return result.Count >= count;
        
    }

    private Assets.BallType _ballType;

    /// <summary>
    /// Also sets the renderer colour and sprite from the current pack's factory.
    /// </summary>
    public Assets.BallType BallType
    {
        get { return _ballType; }
        set
        {
            _ballType = value;
            Renderer.color = PackManager.Factory.GetBallColor(value);
            Renderer.sprite = PackManager.Factory.GetBallSprite(value);
        }
    }

    /// <summary>
    /// Returns a copy, so callers can iterate while links are added or removed.
    /// </summary>
    public List<Ball> GetJoinsBalls()
    {
        lock (_joinsBalls)
        {
            return _joinsBalls.Values.ToList();
        }
    }

    /// <summary>
    /// Breaks links to neighbours farther than 69 units when their types differ, unless the
    /// neighbour is Electro or Bomb. Each break removes the link on both balls and asks the
    /// container's Joints to destroy joints for both Ids. It iterates an array copy because
    /// RemoveJoint edits _joinsBalls.
    /// </summary>
    public void FixLongDistanceJoint()
    {
        var joinsArray = _joinsBalls.Values.ToArray();
        foreach (var b in joinsArray)
        {
            if (b == null)
                continue;

            if (BallType == b.BallType || b.BallType == BallType.Electro || b.BallType == BallType.Bomb)
                continue;

            float distance = Vector2.Distance(CachedTransform.position, b.CachedTransform.position);

            if (distance > 69f)
            {
                RemoveJoint(b);
                Game.World.Instance.Cicle.BallContainer.Joints.DestroyJoint(Id);
                Game.World.Instance.Cicle.BallContainer.Joints.DestroyJoint(b.Id);

                if (BallType == b.BallType)
                {
                    if (!IsExistsJointBallHisType())
                        Game.World.Instance.Cicle.BallContainer.Chains.ToNewChain(Id, BallType, IsFloor);

                    if (b.IsExistsJointBallHisType())
                        Game.World.Instance.Cicle.BallContainer.Chains.ToNewChain(b.Id, b.BallType, b.IsFloor);
                }
            }
        }
    }

    public ParticleSystem BombParticle
    {
        get
        {
            if (_bombParticle == null)
            {
                _bombParticle = CachedTransform.FindChild("DeadBall_Bomb").GetComponent<ParticleSystem>();
            }
            return _bombParticle;
        }
    }

    private GameObject _bombObject;
    private GameObject BombObject
    {
        get
        {
            if (_bombObject == null)
            {
                _bombObject = gameObject.transform.FindChild("Bomb").gameObject;
            }
            return _bombObject;
        }
    }

    private SpriteRenderer _bombSprite;
    private SpriteRenderer BombSprite
    {
        get
        {
            if (_bombSprite == null)
            {
                _bombSprite = BombObject.GetComponent<SpriteRenderer>();
            }
            return _bombSprite;
        }
    }

    public bool IsForce { get; set; }

    public int SplashPlayCount { get; set; }
    public bool IsBomb;
    public bool IsDestroyed { get; set; }

    public Assets.BallType BombType;
    private ParticleSystem _deadParticle;
    private ParticleSystem _deadLeafParticle;
    private ParticleSystem _deadSmokeParticle;
    private ParticleSystem _deadStarParticle;
    private ParticleSystem _bombParticle;

    /// <summary>
    /// Each call flips the indicator: a BombOn or ElectroOn sprite becomes BombOff, and any other
    /// sprite becomes ElectroOn for electro bombs or BombOn otherwise. Non-bombs return false with
    /// the sprite untouched.
    /// </summary>
    public bool UpdateBomb()
    {
        if (!IsBomb)
            return false;

        if(BombSprite.sprite == PackManager.Factory.BombOn || BombSprite.sprite == PackManager.Factory.ElectroOn)
            BombSprite.sprite = PackManager.Factory.BombOff;
        else if (BombType == BallType.Electro)
            BombSprite.sprite = PackManager.Factory.ElectroOn;
        else 
            BombSprite.sprite = PackManager.Factory.BombOn;

        return true;
    }

    /// <summary>
    /// Shows the Bomb child and stores the type that UpdateBomb reads; DefaultDestroyBall hides it
    /// again and clears IsBomb.
    /// </summary>
    public void SetAsBomb(Assets.BallType bombType)
    {
        BombObject.SetActive(true);
        BombType = bombType;
        IsBomb = true;
    }

    /// <summary>
    /// Destroyed balls waiting for reuse. The list also serves as the lock for create, destroy,
    /// restore and ApplyChanges.
    /// </summary>
    private static List<Ball> _deadBalls = new List<Ball>();

    /// <summary>
    /// Applies the current statics and pack to the empty-ball template, every ball in
    /// Game.World.Balls and every pooled ball.
    /// </summary>
    public static void ApplyChanges()
    {
        lock (_deadBalls)
        {
            Game.World.StaticRenderer.EmptyBall.transform.localScale = new Vector3(BallsSizeMultiplier, BallsSizeMultiplier, 1f);

            foreach (var b in Game.World.Balls.Values)
            {
                b.ApplyPackChanges();
            }
            foreach (var b in _deadBalls)
            {
                b.ApplyPackChanges();
            }
        }
    }

    /// <summary>
    /// Uses overrideId when given, otherwise GamePad.GetNextId(), and names the object after that
    /// Id. Dictionary.Add throws if the Id is already registered in Game.World.Balls.
    /// </summary>
    public static Ball CreateBall(Assets.BallType type, int? overrideId = null)
    {
        Ball result;

        lock (_deadBalls)
        {
            if (_deadBalls.Count == 0)
            {
                result = PackManager.Factory.CreateBall(type).GetComponent<Ball>();
                // Only factory-built balls set the burst effect here; pooled balls already had it
                // applied.
                result.ApplyBurstEffect();
            }
            else
            {
                // Takes the front of the pool, so the earliest destroyed ball is reused first;
                // DefaultRestoreBall removes it from the list.
                result = _deadBalls[0];
                result.DefaultRestoreBall();
                // Moves the reused ball to the world origin.
                result.transform.position = new Vector3();
            }
            result.CachedTransform.localScale = new Vector3(BallsSizeMultiplier, BallsSizeMultiplier, 1f);
            result.Id = overrideId != null ? overrideId.Value : GamePad.GetNextId();
            result.name = result.Id.ToString();
            result.BallType = type;
            result.SetColliderRadius();
            result.ApplyShadow();

            result.CachedRigidBody.mass = Mass;
            result.CachedRigidBody.gravityScale = GravityScale;
            Game.World.Balls.Add(result.Id, result);
        }
        return result;
    }

    private GameObject _deadBall;
    private GameObject _radius;

    private GameObject RadiusObject
    {
        get
        {
            if (_radius == null)
            {
                _radius = CachedTransform.OfType<Transform>().Single(x => x.name == "Radius").gameObject;
            }
            return _radius;
        }
    }

    private Collider2D _radiusCollider;
    private Collider2D RadiusCollider
    {
        get
        {
            if (_radiusCollider == null)
            {
                _radiusCollider = RadiusObject.GetComponent<Collider2D>();
            }
            return _radiusCollider;
        }
    }

    private GameObject _effectObject;

    public void ApplyEffect(GameObject effectObject)
    {
        _effectObject = effectObject;
    }

    /// <summary>
    /// Moves the ball into the pool. It removes every link on both sides, disables collision,
    /// rendering, shadow and radius, makes the body kinematic, picks a death particle by bomb flag
    /// and then by pack, destroys any attached effect object and appends itself to _deadBalls. With
    /// isPlayDestroy false, no particle plays and the Electricity child is hidden instead.
    /// </summary>
    public void DefaultDestroyBall(bool isPlayDestroy = true)
    {
        lock (_deadBalls)
        {
            if (!isPlayDestroy)
            {
                Electrecity.gameObject.SetActive(false);
            }
            BombObject.SetActive(false);
            IsDestroyed = true;

            // Iterates a copy because RemoveJoint removes entries from _joinsBalls.
            foreach (var b in _joinsBalls.Values.ToList())
            {
                RemoveJoint(b);
            }

            CachedCollider2D.enabled = false;
            CachedCollider2D.isTrigger = true;
            CachedRigidBody.isKinematic = true;
            Renderer.enabled = false;
            Shadow.SetActive(false);
            RadiusObject.SetActive(false);

            if (_deadBall == null)
            {
                _deadBall = CachedTransform.OfType<Transform>().Single(x => x.name == "DeadBall").gameObject;
            }

            if (isPlayDestroy)
            {
                if (IsBomb || BallType == Assets.BallType.Bomb)
                {
                    // Darkens each channel by 0.3, so a renderer colour of (1, 0.6, 0.4) gives
                    // (0.7, 0.3, 0.1).
                    BombParticle.startColor = Renderer.color + new Color(-0.3f, -0.3f, -0.3f);
                    BombParticle.Play();
                }
                else
                {
                    switch (PackManager.CurentPackId)
                    {
                        case 0:
                            if (_deadLeafParticle == null)
                            {
                                _deadLeafParticle = CachedTransform.FindChild("DeadBall_Leaves").gameObject.GetComponent<ParticleSystem>();
                            }
                            // Stopping before Play restarts a running emission from the beginning.
                            if (_deadLeafParticle.isPlaying) { _deadLeafParticle.Stop(); }
                            _deadLeafParticle.Play();
                            break;

                        case 1:
                            if (_deadStarParticle == null)
                            {
                                _deadStarParticle = CachedTransform.FindChild("DeadBall_Star").gameObject.GetComponent<ParticleSystem>();
                            }
                            if (_deadStarParticle.isPlaying) { _deadStarParticle.Stop(); }
                            _deadStarParticle.Play();
                            break;
                        default:
                            if (_deadParticle == null)
                            {
                                _deadParticle = _deadBall.GetComponent<ParticleSystem>();
                            }
                            if (_deadParticle.isPlaying) { _deadParticle.Stop(); }
                            _deadParticle.startColor = Renderer.color;
                            _deadParticle.Play();
                            break;
                    }
                }
            }
            if (_effectObject != null)
            {
                Destroy(_effectObject);
            }
            IsBomb = false;


            _deadBalls.Add(this);
        }
    }

    /// <summary>
    /// Reverses DefaultDestroyBall and expects it to have run first, because _deadBall is assigned
    /// only there. It stops death particles, re-enables collider, renderer, radius and the shadow
    /// (except in pack 2), resets the body to a free non-floor ball and leaves the pool.
    /// </summary>
    public void DefaultRestoreBall()
    {
        lock (_deadBalls)
        {
            if (BombParticle.isPlaying) { BombParticle.Stop(); }
            if (_deadParticle == null)
            {
                _deadParticle = _deadBall.GetComponent<ParticleSystem>();
            }
            if (_deadParticle.isPlaying) { _deadParticle.Stop(); }
            Electrecity.gameObject.SetActive(false);
            CachedCollider2D.enabled = true;
            Renderer.enabled = true;
            if (PackManager.CurentPackId != 2)
            {
                Shadow.SetActive(true);
            }

            RadiusObject.SetActive(true);
            SplashPlayCount = 3;
            CachedRigidBody.mass = Mass;
            CachedRigidBody.gravityScale = GravityScale;
            CachedRigidBody.isKinematic = false;
            _isFloor = false;
            _deadBalls.Remove(this);
            IsDestroyed = false;
            
        }

    }

    /// <summary>
    /// True if any linked neighbour has the same BallType as this ball.
    /// </summary>
    public bool IsExistsJointBallHisType()
    {
        foreach (var bh in _joinsBalls.Values.ToList())
        {
            if (bh.BallType == BallType)
            {
                return true;
            }
        }
        return false;
    }

    public void RemoveJoint(Ball otherBall)
    {
        RemoveJoint(otherBall, false);
    }
    public void AppendJoint(Ball otherBall)
    {
        AppendJoint(otherBall, false);
    }
    /// <summary>
    /// If this side holds a real joint, it is disabled, detached and returned to the pool. Both map
    /// entries are then dropped, and the other ball is called once with isOther true.
    /// </summary>
    private void RemoveJoint(Ball otherBall, bool isOther)
    {
        if (otherBall == null || otherBall == this)
            return;
        lock (this)
        {
            AnchoredJoint2D join;
            if (_joins.TryGetValue(otherBall.Id, out join))
            {
                if (join != null)
                {
                    join.enabled = false;
                    join.connectedBody = null;
                    _freeJoins.Add(join);
                }
                _joins.Remove(otherBall.Id);
                _joinsBalls.Remove(otherBall.Id);
            }
        }
        if (!isOther)
            otherBall.RemoveJoint(this, true);
    }

    /// <summary>
    /// Captures id, type, world position, velocity and floor state in a BallInfo.
    /// </summary>
    public Assets.Infos.BallInfo ToInfo()
    {
        return new BallInfo()
        {
            Id = Id,
            BallType = BallType,
            X = gameObject.transform.position.x,
            Y = gameObject.transform.position.y,
            VelocityX = CachedRigidBody.velocity.x,
            VelocityY = CachedRigidBody.velocity.y,
            IsFloor = IsFloor
        };
    }
}
