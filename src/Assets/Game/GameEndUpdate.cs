/*
 * Removes the bomb when created, then polls until the container reports no bomb or 5 seconds have
 * passed, and then switches Cicle to GameEnd. DestroyOnEnd is false, so GameEnd's clearing of the
 * list only removes it.
 */
using System;
using Assets.Game.Base;

namespace Assets.Game
{
    public class GameEndUpdate : IDisposable, IUpdate
    {
        private BallContainer _container;
        private readonly DateTime _begin;

        public GameEndUpdate(BallContainer container)
        {
            _container = container;
            container.DestroyBomb();
            _begin = DateTime.Now;
        }

        public bool DestroyOnEnd
        {
            get { return false; }
        }

        public bool UpdateMethod(DateTime now)
        {
            if (!_container.IsBombFound() || (now - _begin).TotalMilliseconds > 5000)
            {
                // Called from inside Cicle's update loop; GameEnd empties that same list under the
                // lock this thread already holds.
                World.Instance.Cicle.StateChange(GameState.GameEnd);
                return false;
            }

            return true;
        }

        public void Destroy()
        {
        }

        public void Dispose()
        {
            _container = null;
        }
    }
}
