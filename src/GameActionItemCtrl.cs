/*
 * Holds three label references for a name, a message and cards, without behaviour.
 */
using UnityEngine;

[System.Serializable]
public class GameActionItemCtrl : MonoEventDispatcher
{
	public UILabel Name;
	public UILabel Message;
	public UILabel Cards;
}
