/*
 * Holds a renderer and a sprite array, and on each UpdateMethod call shows the sprite for the time
 * since construction. It returns false once that time is past the last sprite. Destroy then hides
 * the renderer, and Dispose drops both references.
 */
using System;
using Assets.Game.Base;
using UnityEngine;

namespace Assets.Game
{
    /// <summary>
    /// Plays a sprite array on a renderer, one frame every 1 / framePerMs milliseconds, and hides
    /// the renderer after the last frame when asked to.
    /// </summary>
    public class AnimationUpdater : IDisposable, IUpdate
    {
        private readonly float _framePerMs;
        private SpriteRenderer _render;
        private Sprite[] _animationSprites;
        private readonly DateTime _begin;

        public bool DestroyOnEnd { get; private set; }

        public AnimationUpdater(float framePerMs, SpriteRenderer render, Sprite[] animationSprites, bool disableOnEnd)
        {
            _framePerMs = framePerMs;
            _render = render;
            _animationSprites = animationSprites;
            _begin = DateTime.Now;
            DestroyOnEnd = disableOnEnd;
        }

        public bool UpdateMethod(DateTime now)
        {
            // The frame index is elapsed milliseconds times _framePerMs, truncated. With 0.01, 250
            // ms gives frame 2, and a 10-sprite array ends at 1000 ms.
            var frame = (int)((now - _begin).TotalMilliseconds * _framePerMs);
            if (frame >= _animationSprites.Length)
            {
                return false;
            }

            _render.sprite = _animationSprites[frame];
            return true;
        }

        public void Destroy()
        {
            _render.enabled = false;
        }

        public void Dispose()
        {
            _render = null;
            _animationSprites = null;
        }
    }
}
