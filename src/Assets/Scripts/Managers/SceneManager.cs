/*
 * Switches full-screen views by destroying every object tagged Scene and instantiating a prefab
 * loaded from Resources under the Canvas, recording the current scene name. It offers two ways to
 * track which view is on top: a stack of view names and a numeric counter. It also keeps a
 * parameter store keyed by controller type: SetParam fills it by type, and a BaseSceneController
 * reads its own entries back with GetParams using its runtime type.
 */
using System;
using System.Collections.Generic;
using static SPConstants;
using BaseClasses;
using Newtonsoft.Json.Linq;
using APIs;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Managers{
	public class SceneManager : Singleton<SceneManager>
	{
        /// <summary>
        /// Starts as LaunchScene; Banned compares against this value to decide whether to switch.
        /// </summary>
        public string currentScene = "LaunchScene";
        private string _previousScene;

        public Transform mainSceneTransform;

        /// <summary>
        /// Keyed first by controller type, then by parameter name. A type has no entry until
        /// SetParam is called for it.
        /// </summary>
        Dictionary<Type, Dictionary<string, System.Object>> _sceneParameters = new Dictionary<Type, Dictionary<string, System.Object>>();

        private SceneManager()
        {
        }

        public void WakeUp()
        {
        }

        private List<string> _openViews = new List<string>();

        void Start()
        {
            base.Start();
        }

        public void AddToOpenViews(string viewName)
        {
            this._openViews.Add(viewName);
        }

        /// <summary>
        /// Searches from the end and removes only the most recent entry with that name, so earlier
        /// duplicates stay. Example: removing A from [A, B, A] gives [A, B].
        /// </summary>
        public void RemoveFromOpenViews(string viewName)
        {
            for (int i = (this._openViews.Count - 1); i > -1; i--)
            {
                if (this._openViews[i] == viewName) {
                    this._openViews.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// True only when the name is the last one added and still open; an empty list gives false.
        /// </summary>
        public bool IsOnTop(string viewName)
        {
            if (this._openViews.Count == 0)
            {
                return false;
            }
            else if (this._openViews[this._openViews.Count - 1] == viewName)
            {
                return true;
            }

            return false;
        }

        private void GotoScene(string sceneName)
        {
            // Only objects tagged Scene are destroyed, so the loaded prefab needs that tag to be
            // removed by the next switch. A Resources prefab named exactly sceneName and an object
            // named Canvas must exist.
            GameObject[] scenes = GameObject.FindGameObjectsWithTag("Scene");
            //Destroy any old scene that is there
            foreach(GameObject scene in scenes){
                Destroy(scene);
            }
            //Instantiate new scene
            currentScene = ""+sceneName;
            GameObject sceneToPlace = Resources.Load <GameObject>(sceneName);
            GameObject sceneGameObject = Instantiate<GameObject>(sceneToPlace, GameObject.Find("Canvas").transform);
            sceneGameObject.name = sceneName;
        }

        public void GotoRegisterScene()
        {
            this.currentScene = "RegisterScene";
            this.GotoScene (this.currentScene);
        }

        public void GotoMenuScene()
        {
            this.currentScene = "MenuScene";
            this.GotoScene (this.currentScene);
        }

        public void GotoLobbyScene()
        {
            this.currentScene = "LobbyScene";
            this.GotoScene (this.currentScene);
        }

        public void GotoRoomsScene()
        {
            this.currentScene = "RoomsScene";
            this.GotoScene (this.currentScene);
        }

        public void GotoGameScene()
        {
            this.currentScene = "GameScene";
            this.GotoScene (this.currentScene);
        }

        public void GotoLaunchScene()
        {
            this.currentScene = "LaunchScene";
            this.GotoScene(this.currentScene);
        }

        /// <summary>
        /// Adds or overwrites a single value. An existing dictionary for the type is updated in
        /// place, and other keys are kept.
        /// </summary>
        public void SetParam(Type controller, string key, System.Object value)
        {
            Dictionary<string, System.Object> param = new Dictionary<string, object>() { { key, value } };

            if (this._sceneParameters.ContainsKey(controller))
            {
                Dictionary<string, System.Object> parameters = this._sceneParameters[controller];
                if (parameters.ContainsKey(key))
                {
                    parameters[key] = value;
                }
                else
                {
                    parameters.Add(key, value);
                }
                this._sceneParameters[controller] = parameters;
            }
            else
            {
                this._sceneParameters.Add(controller, param);
            }
        }

        /// <summary>
        /// Looks up by the controller's runtime type, so a value stored under a base type is not
        /// found for a subclass. Returns null, not an empty dictionary, when nothing was set.
        /// </summary>
        public Dictionary<string, System.Object> GetParams(BaseSceneController controller)
        {
            if (!this._sceneParameters.ContainsKey(controller.GetType()))
            {
                return null;
            }

            return this._sceneParameters[controller.GetType()];
        }

        public void RemoveParams(BaseSceneController controller)
        {
            if (this._sceneParameters.ContainsKey(controller.GetType()))
            {
                this._sceneParameters.Remove(controller.GetType());
            }
        }

        /// <summary>
        /// Counter behind AmIOnTop: each AddToOnScreenList returns the next number, and
        /// RemoveFromSceneList steps back by one. Example: two adds return 1 and 2; after one
        /// remove, id 1 is on top again.
        /// </summary>
        int sceneCounter = 0;

        public int AddToOnScreenList()
        {
            sceneCounter++;
            return sceneCounter;
        }

        public void RemoveFromSceneList()
        {
            sceneCounter--;
        }

        public bool AmIOnTop(int sceneId)
        {
            return sceneId == sceneCounter;
        }

        public Transform GetCurrentSceneTransform()
        {
            return mainSceneTransform;
        }
	}
}
