using System;

namespace Assets.Game.Base
{
    /// <summary>
    /// A job stepped by Cicle.OnCicleUpdate until UpdateMethod returns false.
    /// </summary>
    public interface IUpdate : IDisposable
    {
        bool DestroyOnEnd { get; }

        bool UpdateMethod(DateTime now);

        void Destroy();
    }
}
