/*
 * Base controller: Awake resolves the IEventAggregator from IoC and OnDestroy unsubscribes this
 * object. Overrides of Awake must call the base before SubscribeEvents can work.
 */
using Caliburn.Micro;
using UnityEngine;

namespace PeldaRia.UI.Controller
{
    public class ViewController : MonoBehaviourWithLog
    {
        protected IEventAggregator messenger;

        /// <summary>
        /// Unity's overloaded == makes a destroyed component compare equal to null.
        /// </summary>
        public bool IsDestroyed => this == null;

        public T AddComponent<T>() where T : Component
        {
            return gameObject.AddComponent<T>();
        }

        protected virtual void Awake()
        {
            messenger = IoC.Get<IEventAggregator>();
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
            UnsubscribeEvents();
        }

        protected void SubscribeEvents()
        {
            messenger.SubscribeBeginOnUIThread(this);
        }

        protected void UnsubscribeEvents()
        {
            messenger?.Unsubscribe(this);
        }
    }
}
