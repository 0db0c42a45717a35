using UnityEngine;

/// <summary>
/// The lightning between two balls of an electro chain, on each ball's "Electricity" child.
/// </summary>
public class Electrecity : MonoBehaviour
{
    private SpriteRenderer _renderer;

    public SpriteRenderer Renderer
    {
        get
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<SpriteRenderer>();
            }
            return _renderer;
        }
    }

    /// <summary>
    /// Places the sprite halfway between the balls and stretches it over their distance in ball
    /// sizes.
    /// </summary>
    public void Init(Ball from, Ball to)
    {
        Vector2 a = from.CachedTransform.position;
        Vector2 b = to.CachedTransform.position;
        transform.position = (a + b) / 2;
        transform.localScale = new Vector3(Vector2.Distance(a, b) / Assets.Game.World.Phisics.BallSize.x, 1, 1);
        Renderer.enabled = true;
    }
}
