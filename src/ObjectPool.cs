using UnityEngine;
using System.Collections.Generic;
using PELTARO;

/// <summary>
/// Pool of named prefabs: objects are asked for by prefab name and given back with PoolObject,
/// which deactivates them and keeps them under the pool for the next request.
/// </summary>
public class ObjectPool : SingletonMonoBehaviourClassSimple<ObjectPool> {
	public GameObject[] objectPrefabs;

	Dictionary<string, List<GameObject>> pooled = new Dictionary<string, List<GameObject>>();

	/// <summary>
	/// Hands back an active object of that prefab name: a pooled one if there is one, else a new
	/// copy of the prefab unless onlyPooled is set. Null when neither is possible.
	/// </summary>
	public GameObject GetObjectForType(string objectType, bool onlyPooled) {
		List<GameObject> list;
		if (pooled.TryGetValue(objectType, out list)) {
			while (list.Count > 0) {
				GameObject go = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
				// Skips objects destroyed while they sat in the pool.
				if (go == null) continue;
				go.transform.parent = null;
				go.SetActive(true);
				return go;
			}
		}
		if (onlyPooled) return null;
		foreach (GameObject prefab in objectPrefabs) {
			if (prefab != null && prefab.name == objectType) {
				GameObject go = Instantiate(prefab);
				// Named after its prefab so PoolObject files it under the same type.
				go.name = objectType;
				go.SetActive(true);
				return go;
			}
		}
		return null;
	}

	public void PoolObject(GameObject go) {
		List<GameObject> list;
		if (!pooled.TryGetValue(go.name, out list)) {
			list = new List<GameObject>();
			pooled.Add(go.name, list);
		}
		go.SetActive(false);
		go.transform.parent = transform;
		if (!list.Contains(go)) list.Add(go);
	}
}
