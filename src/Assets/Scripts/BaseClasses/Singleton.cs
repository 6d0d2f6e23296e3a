/*
 * Lazily provides one shared component of type T. The instance getter first looks for an existing
 * T in the scene. Only when none exists does it create a new GameObject carrying T, kept alive
 * across scene loads. Once any Singleton<T> is destroyed, the getter returns null for the rest of
 * the run.
 */
using UnityEngine;

namespace BaseClasses
{
    public class Singleton<T>: BaseMonoBehaviour where T : BaseMonoBehaviour
    {
        /// <summary>
        /// Static fields in a generic class exist once per T, so each singleton type tracks its own
        /// instance and quitting flag.
        /// </summary>
        private static T _instance = null;
        private static System.Object _lock = new System.Object();
        private static bool applicationIsQuitting = false;

        public static T instance
        {
            get
            {
                if(applicationIsQuitting)
                {
                    return null;
                }
                
                lock(_lock)
                {
                    if(_instance == null)
                    {
                        _instance = (T) FindObjectOfType(typeof(T));
                        
                        // When several T objects are present, the first one found is returned and
                        // no new one is created.
                        if(FindObjectsOfType(typeof(T)).Length > 1)
                        {
                            return _instance;
                        }
                        
                        if(_instance == null)
                        {
                            GameObject singleton = new GameObject();
                            _instance = singleton.AddComponent<T>();
                            singleton.name = "(singleton) " + typeof(T);
                            
                            DontDestroyOnLoad(singleton);
                            
                        }
                    }

                    return _instance;
                }
            }
        }

        public void OnDestroy()
        {
            base.OnDestroy();

            applicationIsQuitting = true;
        }
    }
}
