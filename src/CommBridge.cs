/*
 * Holds a static reference, set in Awake, to the scene object whose FBRoot and GoogleRoot receive
 * login messages.
 */
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class CommBridge : MonoBehaviour
{
	[NonSerialized]
	public static CommBridge instance;

	public GameObject FBRoot;

	public GameObject GoogleRoot;

	public virtual void Awake()
	{
		instance = this;
	}
}
