/*
 * Gives each subclass T one static instance slot, filled by SetInstance and emptied by
 * ClearInstance. Setup, Init and DeInit forward to overridable hooks, and SingletonHub calls these
 * steps in that order for every child. Setup, Init and DeInit throw while the slot is empty.
 */
using UnityEngine;

namespace Bounce.Singletons
{
    public abstract class SimpleSingletonBehaviour<T> : MonoBehaviour, ISimpleSingletonBehaviour 
        where T : SimpleSingletonBehaviour<T>
    {
        public static bool HasInstance => _instance != null;
        /// <summary>
        /// The field is static per closed type, so every T has its own slot, and Unity's == treats
        /// a destroyed component as null here.
        /// </summary>
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new System.Exception("No object exists with the SimpleSingletonBehaviour " + typeof(T).FullName);
                }

                return _instance;
            }
        }

        public static T InstanceOrNull => _instance;

        public static bool TryGetInstance(out T instance)
        {
            if (_instance == null)
            {
                instance = null;
                return false;
            }
            instance = _instance;
            return true;
        }

        /// <summary>
        /// The first call wins, and later calls leave the slot unchanged. The stored object is the
        /// first T on this GameObject.
        /// </summary>
        void ISimpleSingletonBehaviour.SetInstance()
        {
            if (_instance == null)
            {
                _instance = transform.GetComponent<T>();
            }
        }

        public static string _name = typeof(T).Name;

        /// <summary>
        /// The empty-slot check looks at the static slot, not at whether this object is the one
        /// stored. Position is reset to the origin before the hook runs.
        /// </summary>
        public void Setup()
        {
            if (_instance == null)
            {
                throw new System.Exception("Setup has not succeeded on " + typeof(T).FullName);
            }

            transform.position = Vector3.zero;

            this.OnSetupInternals();
        }
        
        public void Init()
        {
            if (_instance == null)
            {
                throw new System.Exception("Setup has not succeeded on " + typeof(T).FullName);
            }

            this.OnInstanceSetup();
        }

        public void DeInit()
        {
            if (_instance == null)
            {
                throw new System.Exception("Singleton isnt initialized " + typeof(T).FullName);
            }
            
            this.OnInstanceDestroy();
        }

        public void ClearInstance()
        {
            _instance = null;
        }

        // Used for setup only. Not to be confused with OnInstanceSetup().
        protected virtual void OnSetupInternals()
        {
        }

        protected virtual void OnInstanceSetup()
        {
        }

        protected virtual void OnInstanceDestroy()
        {
        }
    }
}
