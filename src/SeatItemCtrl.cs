/*
 * Drives one seat at a poker table: the player's name, photo, level, cash, bet chips, move status,
 * hole cards, action pop-up, chat bubble, turn timer, and the win and gift animations. setData
 * loads the seat record from the room and either fills the seat or clears and hides it. The room
 * panel then calls the other methods as a hand goes on. Several effects chain NGUI tweens whose
 * onFinished callbacks name a method on this seat (restoreChips, hideMessage, removeMessage) to
 * undo the effect. A null _data marks an empty seat.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
[Serializable]
public class SeatItemCtrl : MonoEventDispatcher
{
	private TweenScale _tweenScale;
	private TweenAlpha _tweenAlpha;
	private TweenPosition _tweenPosition;
	public GameObject GiftBox;
	public GameObject Container;
	public UILabel Name;
	public UISprite Progress;
	public GameObject Chips;
	public ThumbCtrl ChipThumb;
	public UILabel ChipCash;
	public UILabel UserCash;
	public GameObject UserCards;
	public UIButton PhotoFrame;
	public ThumbCtrl Photo;
	public UILabel SideInfo;
	public UILabel Message;
	public GameObject OuterGlow;
	public GameObject PopUp;
	public GameObject PopUpBg;
	public UILabel Level;
	public UILabel Status;
	public GameObject UserCard1;
	public GameObject UserCard2;
	/// <summary>
	/// The seat record from RoomBase.getSeatInfo, where "u" is the user id and "c" is the seat's
	/// cash. It is null for an empty seat, which isSeatActive reports.
	/// </summary>
	private Hashtable _data;
	private UserBase _user;
	/// <summary>
	/// Set by showCards. When setData redraws the seat, it decides whether the cards are drawn at
	/// 0.9 scale (revealed) or 0.6 scale.
	/// </summary>
	private bool _cards_revealed;
	private RoomBase _room;
	/// <summary>
	/// The chips' starting local position, captured in Awake. restoreChips puts the chips back here
	/// after a bet animation.
	/// </summary>
	private Vector3 _chips_pos_org;
	private GiftBoxCtrl _gift;
	/// <summary>
	/// Holds the running auto-hide coroutine, so that a second avatar click can stop it.
	/// </summary>
	private IEnumerator _hide_popup;
	private Boo.Lang.Hash moveDisplayNames;
	/// <summary>
	/// Maps player status codes from the room to the labels that updateStatus shows. A code missing
	/// from this map hides the status label.
	/// </summary>
	public SeatItemCtrl()
	{
		moveDisplayNames = new Boo.Lang.Hash();
		moveDisplayNames.Add("ch", "Check");
		moveDisplayNames.Add("cl", "Call");
		moveDisplayNames.Add("rs", "Raise");
		moveDisplayNames.Add("ali", "All-In");
		moveDisplayNames.Add("fld", "Fold");
	}
	public virtual void Awake()
	{
		// Read before any tween moves the chips, so restoreChips has a true resting point.
		_chips_pos_org = Chips.transform.localPosition;
		SideInfo.text = string.Empty;
		Message.gameObject.SetActive(false);
		PopUp.SetActive(false);
		Chips.SetActive(false);
		Status.gameObject.SetActive(false);
		clearAllData();
	}
	/// <summary>
	/// An occupied seat is activated and shows its cash at once. The name, photo and level appear
	/// only after getOrFetchUser calls back, and a null user leaves them cleared. A seat that is
	/// not a player in the hand, or whose status is "fld", is shrunk and greyed. The table seat
	/// image moves forward 40 units for an occupied seat and 0 for an empty one.
	/// </summary>
	public virtual void setData(string seat_id, RoomBase room)
	{
		_room = room;
		_data = _room.getSeatInfo(seat_id);
		if (_data != null)
		{
			gameObject.SetActive(true);
			updateUserCash(_data);
			string user_id = _data["u"].ToString();
			Main.instance.userStore.getOrFetchUser(user_id, new CallableAction<UserBase>(delegate(UserBase user)
			{
				if (RuntimeServices.EqualityOperator(user, null))
				{
					Debug.Log("asd");
					return;
				}
				_user = user;
				setName(_data);
				setPhoto(_data);
				setLevel();
			}));
			bool is_player = _room.isPlayer(seat_id);
			bool has_folded = _room.getPlayerStatus(seat_id) == "fld";
			if (!is_player || has_folded)
			{
				setWaitState(true);
			}
			else
			{
				setWaitState(false);
			}
			OuterGlow.SetActive(false);
			if (_cards_revealed)
			{
				UserCards.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
			}
			else
			{
				UserCards.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			}
			setSideInfo(string.Empty);
			updateStatus(_room.getPlayerStatus(seat_id));
			PokerRoomPanelCtrl.instance.animateTableSeat(seat_id, 40f);
		}
		else
		{
			clearAllData();
			PokerRoomPanelCtrl.instance.animateTableSeat(seat_id, 0f);
			gameObject.SetActive(false);
		}
	}
	public virtual void showProgress()
	{
		showProgress(0f);
	}
	/// <summary>
	/// from is the share of the turn time already used. Values above 1 are clamped to 1. The tween
	/// time is the PWD game setting scaled by the remaining share and cut to an int: with PWD 20
	/// and from 0.25, (int)(20 × 0.75) = 15. The fill then runs from 0.25 to 1 over that time and
	/// calls TweenProgressFill on each update.
	/// </summary>
	public virtual void showProgress(float from)
	{
		scaleSeat(1.15f);
		if (!(from <= 1f))
		{
			from = 1f;
		}
		object tableIdValue = PokerRoomPanelCtrl.instance._room.info("tbid", string.Empty);
		if (!(tableIdValue is string))
		{
			tableIdValue = RuntimeServices.Coerce(tableIdValue, typeof(string));
		}
		string tableId = (string)tableIdValue;
		Items.getItem(tableId);
		int time = (int)(UnityBuiltins.parseInt(Util.getGameConf("PWD").ToString()) * (1f - from));
		Hashtable tweenArgs = new Boo.Lang.Hash();
		tweenArgs["from"] = from;
		tweenArgs["to"] = 1;
		tweenArgs["time"] = time;
		tweenArgs["onUpdate"] = "TweenProgressFill";
		iTween.ValueTo(gameObject, tweenArgs);
	}
	public virtual void TweenProgressFill(float val)
	{
		Progress.fillAmount = val;
	}
	/// <summary>
	/// iTween.Stop stops every iTween on this GameObject, including the fill started by
	/// showProgress. The fill is then emptied and the seat returns to normal size.
	/// </summary>
	public virtual void stopProgress()
	{
		scaleSeat(1f);
		iTween.Stop(gameObject);
		Progress.fillAmount = 0f;
	}
	public virtual void scaleSeat(float val)
	{
		_tweenScale = TweenScale.Begin(Container, 0.2f, new Vector3(val, val, val));
	}
	public virtual void updateUserCash(Hashtable data)
	{
		UserCash.text = Util.formatCash(RuntimeServices.UnboxInt64(data["c"]));
	}
	/// <summary>
	/// Zero or negative amounts leave the chips unchanged. The chip image comes from the
	/// CASINO_CHIPS item group, at the denomination that Util.getChipDenomination picks for the
	/// amount.
	/// </summary>
	public virtual void updateChips(long cash)
	{
		if (cash <= 0)
		{
			return;
		}
		if (!Chips.activeSelf)
		{
			Chips.SetActive(true);
		}
		string chipDenomination = Util.getChipDenomination(cash);
		object groupItem = Items.getGroupItem("CASINO_CHIPS", chipDenomination);
		if (!(groupItem is Hashtable))
		{
			groupItem = RuntimeServices.Coerce(groupItem, typeof(Hashtable));
		}
		Hashtable conf = (Hashtable)groupItem;
		ChipThumb.setUrl(Util.getThumb(conf));
		updateChipCash(cash);
	}
	public virtual void hideChips()
	{
		Chips.SetActive(false);
	}
	public virtual void updateChipCash(long cash)
	{
		ChipCash.text = Util.formatCashPostFix(cash);
	}
	/// <summary>
	/// Names longer than 6 characters are cut to their first 6, so "Alexander" shows as "Alexan".
	/// </summary>
	public virtual void setName(Hashtable data)
	{
		object name = _user.name();
		if (!(name is string))
		{
			name = RuntimeServices.Coerce(name, typeof(string));
		}
		if (((string)name).Length > 6)
		{
			Name.text = _user.name().ToString().Substring(0, 6);
			return;
		}
		Name.text = (string)name;
	}
	public virtual void setPhoto(Hashtable data)
	{
		Photo.setAvatar(_user);
	}
	private void setLevel()
	{
		Level.text = _user.stats("l", 1L).ToString();
	}
	/// <summary>
	/// Shows a label only for codes in moveDisplayNames, such as "rs" becoming "Raise". An empty or
	/// unknown code hides the label.
	/// </summary>
	public virtual void updateStatus(string name_key)
	{
		if (name_key != string.Empty && !RuntimeServices.EqualityOperator(moveDisplayNames[name_key], null))
		{
			Status.gameObject.SetActive(true);
			Status.text = moveDisplayNames[name_key].ToString();
		}
		else
		{
			Status.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Sets the chips' y to minus the original y, so an original y of 50 becomes -50. restoreChips
	/// does this again for seats above the table's centre.
	/// </summary>
	public virtual void reverseChipsPosition()
	{
		Vector3 localPosition = Chips.transform.localPosition;
		localPosition.y = _chips_pos_org.y * -1f;
		Chips.transform.localPosition = localPosition;
	}
	/// <summary>
	/// Moves the pop-up to the negative-x side whatever its current sign, and sets the background's
	/// y scale to -1 to mirror it.
	/// </summary>
	public virtual void reversePopUpPosition()
	{
		float x = Mathf.Abs(PopUp.transform.localPosition.x) * -1f;
		Vector3 localPosition = PopUp.transform.localPosition;
		localPosition.x = x;
		PopUp.transform.localPosition = localPosition;
		Vector3 localScale = PopUpBg.transform.localScale;
		localScale.y = -1;
		PopUpBg.transform.localScale = localScale;
	}
	/// <summary>
	/// An empty card array changes nothing. Each card id is looked up in the CARDS item group as
	/// "C" plus the id, so 12 becomes "C12". The first two items go to UserCard1 and UserCard2. The
	/// revealed flag stays set, so a later setData keeps the cards at 0.9 scale.
	/// </summary>
	public virtual void showCards(UnityScript.Lang.Array cards, bool doAnimate)
	{
		if (cards.length == 0)
		{
			return;
		}
		setRevealed(true);
		UserCards.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
		UnityScript.Lang.Array card_items = new UnityScript.Lang.Array();
		IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(cards);
		while (enumerator.MoveNext())
		{
			int card_id = RuntimeServices.UnboxInt32(enumerator.Current);
			UnityRuntimeServices.Update(enumerator, card_id);
			object groupItem = Items.getGroupItem("CARDS", "C" + card_id);
			if (!(groupItem is Hashtable))
			{
				groupItem = RuntimeServices.Coerce(groupItem, typeof(Hashtable));
			}
			Hashtable item = (Hashtable)groupItem;
			card_items.push(item);
		}
		if (UserCard1 != null)
		{
			CardCtrl cardCtrl = (CardCtrl)UserCard1.GetComponent(typeof(CardCtrl));
			object card1 = card_items[0];
			if (!(card1 is Hashtable))
			{
				card1 = RuntimeServices.Coerce(card1, typeof(Hashtable));
			}
			cardCtrl.showCard((Hashtable)card1, doAnimate);
		}
		if (UserCard2 != null)
		{
			CardCtrl cardCtrl2 = (CardCtrl)UserCard2.GetComponent(typeof(CardCtrl));
			object card2 = card_items[1];
			if (!(card2 is Hashtable))
			{
				card2 = RuntimeServices.Coerce(card2, typeof(Hashtable));
			}
			cardCtrl2.showCard((Hashtable)card2, doAnimate);
		}
	}
	/// <summary>
	/// Both cards turn upright over 0.3 seconds. Card 2 ends at 359.99 degrees instead of 0, so
	/// that blending from 352 turns it about 8 degrees rather than almost a full turn back.
	/// </summary>
	public virtual void straightCards()
	{
		float duration = 0.3f;
		if (UserCard1 != null && UserCard1.gameObject != null)
		{
			Quaternion toRotation = Quaternion.identity;
			toRotation.eulerAngles = new Vector3(0f, 0f, 0f);
			TweenRotation tweenRotation = TweenRotation.Begin(UserCard1, duration, toRotation);
			tweenRotation.from = new Vector3(0f, 0f, 0f);
			tweenRotation.delay = 0f;
		}
		if (UserCard2 != null && UserCard2.gameObject != null)
		{
			Quaternion toRotation2 = Quaternion.identity;
			toRotation2.eulerAngles = new Vector3(0f, 0f, 359.99f);
			TweenRotation tweenRotation2 = TweenRotation.Begin(UserCard2, duration, toRotation2);
			tweenRotation2.from = new Vector3(0f, 0f, 352f);
			tweenRotation2.delay = 0f;
		}
	}
	public virtual bool isSeatActive()
	{
		return !RuntimeServices.EqualityOperator(_data, null);
	}
	/// <summary>
	/// A waiting seat is shrunk to 0.9 and its photo is tinted grey (150, 150, 150). An active seat
	/// is shown at full size with a white tint.
	/// </summary>
	public virtual void setWaitState(bool state)
	{
		if (state)
		{
			scaleSeat(0.9f);
			((UITexture)Photo.GetComponent(typeof(UITexture))).color = Util.getColor(150, 150, 150, 255);
		}
		else
		{
			scaleSeat(1f);
			((UITexture)Photo.GetComponent(typeof(UITexture))).color = Util.getColor(255, 255, 255, 255);
		}
	}
	/// <summary>
	/// Converts the target chip's world position into this seat's local space through a throwaway
	/// child object. The child takes the chip's world position, its localPosition is read, and both
	/// objects are destroyed. The chips then wait 0.5 seconds, slide to that point over 0.3
	/// seconds, and call restoreChips when they finish.
	/// </summary>
	public virtual void animateChips(GameObject chip)
	{
		float duration = 0.3f;
		float delay = 0.5f;
		Vector3 from = Chips.transform.localPosition;
		GameObject marker = new GameObject();
		GameObject markerInstance = Util.createInstance(marker, this.gameObject);
		markerInstance.transform.position = chip.transform.position;
		Vector3 localPosition = markerInstance.transform.localPosition;
		UnityEngine.Object.Destroy(markerInstance);
		UnityEngine.Object.Destroy(marker);
		TweenPosition tweenPosition = TweenPosition.Begin(Chips, duration, localPosition);
		tweenPosition.from = from;
		tweenPosition.delay = delay;
		EventDelegate eventDelegate = new EventDelegate();
		eventDelegate.target = this;
		eventDelegate.methodName = "restoreChips";
		EventDelegate.Set(tweenPosition.onFinished, eventDelegate);
	}
	/// <summary>
	/// Hides the chips, puts them back at their starting point, and mirrors them again for seats
	/// placed above the table's centre (y &gt; 0).
	/// </summary>
	private void restoreChips()
	{
		Chips.SetActive(false);
		Chips.transform.localPosition = _chips_pos_org;
		if (gameObject.transform.localPosition.y > 0)
		{
			reverseChipsPosition();
		}
	}
	/// <summary>
	/// Ids that start with "npc:" are ignored. Clicking your own seat opens your profile. On any
	/// other seat, each click toggles the action pop-up, which hides itself after 5 seconds.
	/// </summary>
	public virtual void onClickUserAvatar()
	{
		object userIdValue = _data["u"];
		if (!(userIdValue is string))
		{
			userIdValue = RuntimeServices.Coerce(userIdValue, typeof(string));
		}
		string user_id = (string)userIdValue;
		if (user_id.Substring(0, 4) == "npc:")
		{
			return;
		}
		if (user_id == Main.instance.user.user_id)
		{
			onClickBtnProfile();
		}
		else if (PopUp.activeSelf)
		{
			PopUp.SetActive(false);
			// The running timer is stopped, so it cannot hide a pop-up reopened later.
			StopCoroutine(_hide_popup);
		}
		else
		{
			PopUp.SetActive(true);
			// The coroutine is stored so the branch that closes the pop-up can stop it.
			StartCoroutine(_hide_popup = hidePopUp());
		}
	}
	private IEnumerator hidePopUp()
	{
		yield return new WaitForSeconds(5f);
		PopUp.SetActive(false);
	}
	public virtual void onClickBtnGift()
	{
		PopUp.SetActive(false);
		Boo.Lang.Hash options = new Boo.Lang.Hash();
		options.Add("no_queue", true);
		options.Add("u", _data["u"]);
		options.Add("tbid", PokerRoomPanelCtrl.instance._room.info("tbid", string.Empty));
		WindowManager.instance.showWindow(UIController.instance.GiftWindow, options);
	}
	public virtual void onClickBtnProfile()
	{
		PopUp.SetActive(false);
		object userIdValue = _data["u"];
		if (!(userIdValue is string))
		{
			userIdValue = RuntimeServices.Coerce(userIdValue, typeof(string));
		}
		UIController.instance.showProfileWindow((string)userIdValue);
	}
	public virtual void onClickBtnMessage()
	{
		PopUp.SetActive(false);
		PokerRoomPanelCtrl.instance.onClickBtnChat();
		PokerRoomPanelCtrl.instance.playerChatPanel.onClickChatPack();
	}
	/// <summary>
	/// Coroutine. It lights the winner glow and moves the given chip over 1 second to the seat's
	/// position plus the cash label's offset. When that tween ends, the panel's destroyWinChips is
	/// called by name. After the same second, the cash is redrawn from winning["sd"], which is read
	/// as a seat record with "c".
	/// </summary>
	public virtual IEnumerator giveWinChips(Hashtable winning, GameObject chip)
	{
		OuterGlow.SetActive(true);
		float anim_time = 1f;
		Vector3 to = gameObject.transform.localPosition + UserCash.transform.localPosition;
		TweenPosition tweenPosition = TweenPosition.Begin(chip, anim_time, to);
		EventDelegate eventDel = new EventDelegate();
		eventDel.target = PokerRoomPanelCtrl.instance;
		eventDel.methodName = "destroyWinChips";
		EventDelegate.Set(tweenPosition.onFinished, eventDel);
		yield return new WaitForSeconds(anim_time);
		updateUserCash(winning["sd"] as Hashtable);
	}
	public virtual void resetWinnerState()
	{
		OuterGlow.SetActive(false);
	}
	public virtual void setSideInfo(string msg)
	{
		SideInfo.text = msg;
	}
	/// <summary>
	/// Fades the bubble in over 0.2 seconds and then starts hideMessage. hideMessage waits 3
	/// seconds, fades out over 0.2 seconds and calls removeMessage. SetStartToCurrentValue lets a
	/// message that arrives during a fade continue from the current alpha.
	/// </summary>
	public virtual void setMessage(string msg)
	{
		Message.gameObject.SetActive(true);
		TweenAlpha tweenAlpha = TweenAlpha.Begin(Message.gameObject, 0.2f, 1f);
		tweenAlpha.delay = 0f;
		tweenAlpha.SetStartToCurrentValue();
		EventDelegate eventDelegate = new EventDelegate();
		eventDelegate.target = this;
		eventDelegate.methodName = "hideMessage";
		EventDelegate.Set(tweenAlpha.onFinished, eventDelegate);
		Message.text = msg;
	}
	public virtual void hideMessage()
	{
		TweenAlpha tweenAlpha = TweenAlpha.Begin(Message.gameObject, 0.2f, 0f);
		tweenAlpha.delay = 3f;
		tweenAlpha.SetStartToCurrentValue();
		EventDelegate eventDelegate = new EventDelegate();
		eventDelegate.target = this;
		eventDelegate.methodName = "removeMessage";
		EventDelegate.Set(tweenAlpha.onFinished, eventDelegate);
	}
	private void removeMessage()
	{
		Message.gameObject.SetActive(false);
	}
	public virtual UserBase getUser()
	{
		return _user;
	}
	public virtual void setRevealed(bool state)
	{
		_cards_revealed = state;
	}
	/// <summary>
	/// The gift box is destroyed at once and its reference cleared, so applyGift builds a new one
	/// next time. Labels are emptied, the level shows "0", and the photo's material is removed.
	/// </summary>
	private void clearAllData()
	{
		if (_gift != null)
		{
			UnityEngine.Object.DestroyImmediate(_gift.gameObject);
			_gift = null;
		}
		Name.text = string.Empty;
		SideInfo.text = string.Empty;
		Status.text = string.Empty;
		Level.text = "0";
		((UITexture)Photo.GetComponent(typeof(UITexture))).material = null;
	}
	/// <summary>
	/// The offset is 80 units along the direction from the parent's origin to the seat. A seat at
	/// (0, 200) gives an angle of 90 degrees and an offset of (0, 80). When state is true, the
	/// container slides in from the offset to zero and the seat fades in. When it is false, the
	/// container slides out to the offset and the seat fades out.
	/// </summary>
	public virtual void animateSeat(bool state)
	{
		Vector3 from = new Vector3(0f, 0f, 0f);
		Vector3 position = new Vector3(0f, 0f, 0f);
		float alpha = 0f;
		float alphaFrom = 0f;
		Vector3 localPosition = gameObject.transform.localPosition;
		float angle = Mathf.Atan2(localPosition.y, localPosition.x);
		float distance = 80f;
		Vector3 offset = new Vector3(distance * Mathf.Cos(angle), distance * Mathf.Sin(angle), 0f);
		if (state)
		{
			position = offset;
			alpha = 1f;
		}
		else
		{
			from = offset;
			alphaFrom = 1f;
		}
		_tweenAlpha = TweenAlpha.Begin(gameObject, 0.5f, alpha);
		_tweenAlpha.from = alphaFrom;
		_tweenPosition = TweenPosition.Begin(Container, 0.3f, from);
		_tweenPosition.from = position;
	}
	/// <summary>
	/// Each seat keeps a single gift box, created from the GiftBox prefab on first use. It starts
	/// at the sending seat's world position and slides to local (-56, 0, 0) over 0.8 seconds.
	/// </summary>
	public virtual void applyGift(Hashtable giftConf, SeatItemCtrl from_seat)
	{
		if (_gift == null)
		{
			GameObject giftBox = Util.createInstance(GiftBox, this.gameObject);
			_gift = (GiftBoxCtrl)giftBox.GetComponent(typeof(GiftBoxCtrl));
		}
		_gift.setData(giftConf);
		_gift.gameObject.transform.position = from_seat.transform.position;
		float duration = 0.8f;
		TweenPosition.Begin(_gift.gameObject, duration, new Vector3(-56f, 0f, 0f));
	}
}
