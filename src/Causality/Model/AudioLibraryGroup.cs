/*
 * Groups keyed audio items, looking clips up by key through a dictionary and picking random clips
 * while trying to avoid an immediate repeat. The serialized item list is the source of truth, and
 * Setup rebuilds the lookup and last-picked index from it, since neither is serialized. Each item
 * returns its assigned clip or loads one from Resources by path.
 */
using System.Collections.Generic;
using Causality.Model.Data;
using UnityEngine;

namespace Causality.Model
{
	[System.Serializable]
	public class AudioLibraryGroup
	{
		[SerializeField] private string _groupName = "Default";
		[SerializeField] private List<AudioLibraryItem> _items = new List<AudioLibraryItem>();

		public AudioLibraryGroup (string groupName)
		{
			_groupName = groupName;
			_itemLookup = new Dictionary<string, AudioLibraryItem> ();
		}

		public string name {
			get { return _groupName; }
		}

		public AudioLibraryItem[] items {
			get { return _items.ToArray (); }
		}

		public void Setup ()
		{
			_lastRandomIndex = -1;
			_itemLookup = new Dictionary<string, AudioLibraryItem> ();
			for (int i = 0; i < _items.Count; i++) {
				AudioLibraryItem item = _items [i];
				// Dictionary.Add throws on a duplicate key, so keys must be unique within a group.
				_itemLookup.Add (item.key, item);
			}
		}

		public void AddItem (AudioLibraryItem item)
		{
			_items.Add (item);
			_itemLookup.Add (item.key, item);
		}

		public AudioClip GetRandom (bool excludeLast = true)
		{
			int length = _items.Count;
			// With excludeLast false, an empty group gives -1, and so a null clip.
			_lastRandomIndex = excludeLast ? GetRandomIndexExcluding (length, _lastRandomIndex) : (length > 0 ? Random.Range (0, length) : -1);
			return _lastRandomIndex >= 0 ? _items [_lastRandomIndex].LoadClip () : null;
		}

		public AudioClip GetAudioClip (string key)
		{
			return _itemLookup.ContainsKey (key) ? _itemLookup [key].LoadClip () : null;
		}

		private int GetRandomIndexExcluding (int length, int last)
		{
			// Zero items gives -1 (no clip), and one item gives 0, so a lone clip always repeats.
			if (length <= 1)
				return length - 1;

			int value = -1;
			int attempts = 0;
			// Capped at 10 draws, so if every draw hits the last index it is returned anyway.
			do {
				value = Random.Range (0, length);
				attempts++;
			} while (value == last && attempts < 10);

			return value;
		}

		private int _lastRandomIndex;
		private Dictionary<string, AudioLibraryItem> _itemLookup;
	}

	[System.Serializable]
	public class AudioLibraryItem
	{
		[SerializeField] private bool _preload;
		[SerializeField] private string _key = string.Empty;
		[SerializeField] private string _resourcePath = string.Empty;
		[SerializeField] private string _assetID = string.Empty;
		[SerializeField] private AudioClip _clip;

		public AudioLibraryItem (string key, string resourcePath)
		{
			_key = key;
			_resourcePath = resourcePath;
		}

		public AudioLibraryItem (string key, AudioClip clip)
		{
			_key = key;
			_clip = clip;
		}

		public string key {
			get { return _key; }
		}

		public virtual AudioClip LoadClip ()
		{
			// An assigned clip wins; otherwise Resources.Load runs on every call.
			return _clip != null ? _clip : Resources.Load<AudioClip> (_resourcePath);
		}
	}
}
