/*
 * Registers the first constructed object of each derived type as Instance; constructing a second
 * throws until Destroy clears it.
 */
using UnityEngine;
using System;

abstract class HSingleton<T> where T : HSingleton<T> {
	public static T Instance {
		get;
		private set;
	}

	public HSingleton() {
		if (Instance == null)
			Instance = (T)this;
		else
			throw new Exception("Can't be create twice!");
	}

	public void Destroy() {
		Instance = null;
	}

	public static T Inst() {
		return Instance;
	}
}
