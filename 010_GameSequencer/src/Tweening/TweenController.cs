using UnityEngine;

namespace Tweening
{
    /// <summary>
    /// Executes tweens. Singleton object which manages all the tweens.
    /// </summary>
    public class TweenController : SingletonBehaviour<TweenController>
    {
        /// <summary>
        /// Occurs when the update..
        /// </summary>
        public event VoidDelegate UpdateEvent;


        /// <summary>
        /// Encapsulates a method that performs an action every frame..
        /// </summary>
        private void Update()
        {
            // Runs once per frame while the controller is enabled, and does nothing when no one
            // has subscribed.
            UpdateEvent?.Invoke();
        }

        /// <summary>
        /// Pause all tweens..
        /// </summary>
        public void Pause()
        {
            // Tween.Tweens is reached through the type and shared by all tweens, and there is
            // nothing to pause while it is null.
            if (Tween.Tweens == null)
            {
                return;
            }

            // Every registered tween is paused in list order.
            for (int i = 0; i < Tween.Tweens.Count; i++)
            {
                Tween.Tweens[i].Pause();
            }
        }

        /// <summary>
        /// Continue all tweens..
        /// </summary>
        public void Resume()
        {
            if (Tween.Tweens == null)
            {
                return;
            }

            for (int i = 0; i < Tween.Tweens.Count; i++)
            {
                Tween.Tweens[i].Resume();
            }
        }

        protected override void OnDestroy()
        {
            // The shared tween list is emptied before the singleton's own teardown in
            // base.OnDestroy.
            Tween.Tweens.Clear();
            base.OnDestroy();
        }
    }
}
