/*
 * Holds one lazily created T for each type argument, created with its parameterless constructor on
 * the first GetInstance. Init drops it so the next call builds a new one.
 */
using UnityEngine;

namespace JALNERO
{
	public abstract class Service<T> where T : class, new ()
	{
		private static T _instance;

		public static void Init()
		{
			Debug.Log ("Service reset");
			_instance = default (T);
		}
		public static T GetInstance ()
		{
			if (_instance == null)
				_instance = new T();
			return _instance;
		}
	}
}
