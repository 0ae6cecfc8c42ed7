/*
 * Two lazy singleton bases for components. Getting instance looks for an existing object of type
 * T, and only if none is found creates a GameObject named after the type and adds T. The first
 * variant also marks the instance to survive scene loads on every get; the Simple variant does
 * not. Release destroys the instance's GameObject and clears the field. Quitting the application
 * clears the field as well.
 */
using UnityEngine;

namespace PELTARO {
	public class SingletonMonoBehaviourClass<T> : MonoBehaviour where T : UnityEngine.Object, new() {
		/// <summary>
		/// Each closed generic type has its own static field, so every T keeps its own instance.
		/// </summary>
		private static T s_Instance = null;

		public static T instance {
			get {
				if ((UnityEngine.Object)s_Instance == null) {
					s_Instance = (T)FindObjectOfType(typeof(T));
				}
				if ((UnityEngine.Object)s_Instance == null) {
					GameObject go = new GameObject(typeof(T).ToString());
					s_Instance = go.AddComponent(typeof(T)) as T;
				}
				// Called on every get, not only when the instance is first found or created.
				DontDestroyOnLoad(s_Instance);
				return s_Instance;
			}
		}

		public static void Release() {
			if ((UnityEngine.Object)s_Instance != null) {
				MonoBehaviour obj = s_Instance as MonoBehaviour;
				Destroy(obj.gameObject);
				s_Instance = null;
			}
		} 
		protected virtual void OnApplicationQuit(){			
			s_Instance = null;
		}


	}


	public class SingletonMonoBehaviourClassSimple<T> : MonoBehaviour where T : UnityEngine.Object, new() {
		private static T s_Instance = null;
		
		public static T instance {
			get {
				if ((UnityEngine.Object)s_Instance == null) {
					s_Instance = (T)FindObjectOfType(typeof(T));
				}
				if ((UnityEngine.Object)s_Instance == null) {
					GameObject go = new GameObject(typeof(T).ToString());
					s_Instance = go.AddComponent(typeof(T)) as T;
				}
				// Unlike the class above, this instance is not kept across scene loads.
				return s_Instance;
			}
		}
		
		public static void Release() {
			if ((UnityEngine.Object)s_Instance != null) {
				MonoBehaviour obj = s_Instance as MonoBehaviour;
				Destroy(obj.gameObject);
				s_Instance = null;
			}
		} 
		protected virtual void OnApplicationQuit(){			
			s_Instance = null;
		}
		
		
	}
}
