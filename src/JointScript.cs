/*
 * Trigger handler on a child of a Ball. When a collider whose name parses as an int enters, it
 * looks that id up in World.Balls and joins it to the parent Ball through
 * World.Instance.BallJoint.
 */
using Assets.Game;
using UnityEngine;

public class JointScript : MonoBehaviour
{
    private Ball _ball;

    private Ball Ball
    {
        get
        {
            if (_ball == null)
            {
                _ball = GetComponentInParent<Ball>();
            }
            return _ball;
        }
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        int id;
        if (!int.TryParse(other.name, out id))
        {
            return;
        }
        var ball = World.Balls[id];
        World.Instance.BallJoint(Ball, ball);
    }
}
