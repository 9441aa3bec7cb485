using System;
using UnityEngine;

namespace GameChat.UI
{
    /// <inheritdoc/>
    /// <summary>
    /// Default UI Chat Message implementation
    /// </summary>
    public class UIChatMessage : FactoryItemBehaviour
    {
        /// <inheritdoc/>
        public RectTransform Rect => rect;
        
        /// <summary>
        /// Shared pool for all the UI Chat Messages
        /// <br/>
        /// Can contain metadata if specialized UI chat messages are needed
        /// </summary>
        protected UIChatMessageSharedPool sharedPool;
        
        /// <summary>
        /// Parent the <see cref="UIChatMessage"/> should be parented under (by convention)
        /// </summary>
        protected RectTransform parent;
        
        /// <summary>
        /// Assigned in the inspector, and exposed read-only through Rect, which subclasses use to
        /// size and parent themselves.
        /// </summary>
        [SerializeField]
        private RectTransform rect;

        private event Action<float> OnUpdateHeight;

        /// <summary>
        /// Setup an instance of UIChat from a pool
        /// </summary>
        /// <remarks>
        /// Note that changes to the reference after this Setup might impact the message since the reference isn't copied
        /// </remarks>
        public void Setup(UIChatMessageManager.MessageReference reference, RectTransform parent, UIChatMessageSharedPool sharedPool)
        {
            // parent and sharedPool are stored before OnSetup runs, so overrides can already use
            // them; UIChatMessageChat reparents under parent and copies its width there.
            this.parent = parent;
            this.sharedPool = sharedPool;
            OnSetup(reference);
        }

        /// <summary>
        /// Virtual setup to be implemented by inherited instances
        /// </summary>
        protected virtual void OnSetup(UIChatMessageManager.MessageReference reference)
        {
        }

        /// <summary>
        /// Calculates the message's height
        /// </summary>
        public virtual void UpdateHeight()
        {
        }
    }
}
