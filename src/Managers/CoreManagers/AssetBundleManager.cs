/*
 * Loads one asset bundle from the streaming assets folder and serves sprites from it. WakeUp sets
 * a placeholder progress value between 40 and 79, builds the file path and starts the load
 * coroutine. Once the bundle is open, ManagerIsReady marks it loaded, sets progress to 100 and
 * posts AssetBundleLoaded. GetSprite opens the bundle itself if needed, using the filePath that
 * WakeUp sets.
 */
using UnityEngine;
using System.IO;
using Managers;
using System.Collections;
using BaseClasses;
using System.Collections.Generic;
using CoreManagers;

namespace CoreManagers {

	public class AssetBundleManager : Singleton<AssetBundleManager> {

		private AssetBundle bundle;
		public int 	   progressValue;
		public bool isLoaded;

		string filePath = string.Empty;
		Dictionary<string, Sprite>  _textures;

		List<FileInfo> _allFiles;
		int _totalItemCount;
		int _loadedItemCount;

		private AssetBundleManager() {
		}

		public void WakeUp() {
			isLoaded      = false;
			progressValue = Random.Range(40, 80);

			filePath = System.IO.Path.Combine(Application.streamingAssetsPath, "spassets_android");

			StartCoroutine(LoadBundleWithPath());
		}

		private void ManagerIsReady() {
			isLoaded = true;
			progressValue=100;
			NotificationCenter.instance.PostNotification(this,SPConstants.NotificationType.AssetBundleLoaded);
			if (_allFiles!=null && _allFiles.Count > 0) _allFiles.Clear();
		}

		public Sprite GetSprite(string name) {
			if (bundle == null) bundle = AssetBundle.LoadFromFile(filePath);
			if (bundle.Contains(name)) {
				return bundle.LoadAsset<Sprite>(name);
			} else {
				// Names that are not in the bundle fall back to the asset named no_texture.
				return bundle.LoadAsset<Sprite>("no_texture");
			}
		}

		public IEnumerator LoadBundleWithPath() {

			if(bundle == null) {
				bundle = AssetBundle.LoadFromFile(filePath);
				ManagerIsReady();
				yield return null;

			} else {
				ManagerIsReady();
			}

		}
	}
}
