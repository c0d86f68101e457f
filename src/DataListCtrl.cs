/*
 * Renders a list by reusing a pool of item objects keyed by position. For each item, renderItems
 * takes the pooled object at that index or instantiates componentType. It parents the object here,
 * activates it and sends it setData with the item, its index and shared options. Pooled objects
 * beyond the item count are deactivated rather than destroyed.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;
using Array = UnityScript.Lang.Array;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class DataListCtrl : MonoEventDispatcher
{
	 /// <summary>
	 /// Keys are boxed ints 0..n-1 added in order, so Count is one past the highest index.
	 /// </summary>
	 Hashtable _instances = new Hashtable();
	
	 public virtual object getInstance (int index)
	 {
		 return _instances[index];
	 }
	
	 public virtual void  renderItems (object @params)
	 {
		 GameObject _componentType = ((@params as Hashtable)["componentType"] as GameObject);
		 Array _items = ((@params as Hashtable)["items"] as Array);
		 Hashtable _options = ((@params as Hashtable)["options"] as Hashtable) ?? new Hash();
		 int _itemsCount = 0;
		 GameObject _element = null;
		 {
		     foreach (object _e in _items)
		     {
		         // A destroyed pooled object compares equal to null in Unity and is recreated
		         // here.
		         Object _instance = (_instances[_itemsCount] as GameObject);
		         if (_instance == null)
		         {
		             _instance = (Instantiate(_componentType));
		             _instances[_itemsCount] = _instance;
		         }
		         _element = (_instances[_itemsCount] as GameObject);
		         _element.transform.parent = this.transform;
		         _element.transform.localScale = new Vector3(1, 1, 1);
		         _element.SetActive(true);
		         Hash _data = new Hash();
		         _data.Add("item", _e);
		         _data.Add("index", _itemsCount);
		         _data.Add("options", _options);
		         _element.SendMessage("setData", _data);
		         
		         _itemsCount++;
		     }
		 }
		
		 // Example: rendering 5 items and then 3 reuses objects 0–2 and hides 3 and 4.
		 for (int i = _itemsCount; i < _instances.Count; i++)
		 {
		     _element = (_instances[i] as GameObject);
		     if (_element != null) _element.SetActive(false);
		 }
		
		 
	 }
}
