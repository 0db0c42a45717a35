using Assets.Game;
using UnityEngine;

public class RoofScript : MonoBehaviour
{
    private BallContainer _endedContainer;

    public void OnTriggerEnter2D(Collider2D other)
    {
        int id;
        // Only colliders whose name parses as a ball id count as balls. A board ball reaching
        // the roof ends the running game, once per game.
        if (!int.TryParse(other.name, out id) || !World.Balls.ContainsKey(id))
        {
            return;
        }
        var cicle = World.Instance.Cicle;
        if (cicle.State != GameState.GameStarted || cicle.BallContainer == _endedContainer)
        {
            return;
        }
        _endedContainer = cicle.BallContainer;
        cicle.AppendUpdate(new GameEndUpdate(cicle.BallContainer));
    }
}
