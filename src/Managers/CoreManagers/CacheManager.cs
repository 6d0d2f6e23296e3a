/*
 * Keeps sprites in memory by string key, in two tiers. Low-priority entries go into a capped map
 * whose insertion order is tracked in a list, so the oldest one can be evicted and its texture
 * destroyed. High and Highest entries share one map that nothing here trims. ContainsImage checks
 * the current user's avatar URL only against the high tier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Managers;
using BaseClasses;
using System.Linq;

namespace CoreManagers {
	public class CacheManager : Singleton<CacheManager> {

		public enum CachePriority {
			Low,
			High,
			Highest
		}

		//Image Cache
		private Dictionary<string, Sprite> _highPriorityImageCache = new Dictionary<string, Sprite>();
		private Dictionary<string, Sprite> _lowPriorityImageCache = new Dictionary<string, Sprite>();
		private List<string> _imageCacheKeyInsert = new List<string>();

		private CacheManager() {
		}

		void Start() {
			base.Start();
		}

		public void CacheImage(string imgURL, Sprite sprite) {
			CacheImage(imgURL, sprite, CachePriority.Low);
		}

		public void CacheImage(string key, Sprite sprite, CachePriority priority){

			switch(priority)
			{
			case CachePriority.Low:
				// Eviction runs when more than 50 keys are held, and before the new key is
				// checked. The map can therefore reach 51 entries, and adding a key that is
				// already cached still drops the oldest entry.
				if(_lowPriorityImageCache.Keys.Count > 50){
					string lowKey = _imageCacheKeyInsert.First();
					_imageCacheKeyInsert.RemoveAt(0);
					Sprite unusedSprite = _lowPriorityImageCache[lowKey];
					_lowPriorityImageCache.Remove(lowKey);
					Destroy(unusedSprite.texture);
					Destroy(unusedSprite);
					unusedSprite = null;
				}
				if(!_lowPriorityImageCache.ContainsKey(key)){
					_imageCacheKeyInsert.Add(key);
					_lowPriorityImageCache.Add(key, sprite);
				}
				break;
			case CachePriority.High:
				if(!_highPriorityImageCache.ContainsKey(key)){
					_highPriorityImageCache.Add(key, sprite);
				}
				break;
			case CachePriority.Highest:
				if(!_highPriorityImageCache.ContainsKey(key)){
					_highPriorityImageCache.Add(key, sprite);
			}
			break;
			}
		}

		public Sprite ContainsImage(string imgURL){
			
			// The query string is ignored only for the avatar comparison; the lookups below still
			// use the full URL.
			if(imgURL.Split('?')[0].Equals(ProfileViewModel.instance.myProfile.AvatarURL)){
				if(_highPriorityImageCache.ContainsKey(imgURL)){
					return _highPriorityImageCache[imgURL];
				}
				else{
					return null;
				}
			} 
			else{

				if(_highPriorityImageCache.ContainsKey(imgURL)){
					return _highPriorityImageCache[imgURL];
				}
				else if(_lowPriorityImageCache.ContainsKey(imgURL)){
					return _lowPriorityImageCache[imgURL];
				}
				return null;
			}
		}
	}
}
