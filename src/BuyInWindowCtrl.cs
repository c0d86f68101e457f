/*
 * Lets the player pick a buy-in amount for the table whose id arrives in the "tbid" option, then
 * starts the buy-in. setOptions stores that id and sizes the slider. Slider position and amount
 * are tied by one rule: amount = "mnbi" + first "mbl" figure × step index. The upper end is the
 * lesser of "mxbi" and the user's "c" stat. The buy-in button sends the amount to an open room
 * panel, or opens one with it.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class BuyInWindowCtrl : ClosableWindowCtrl
{
	public GameObject BuyInSlider;
	public UILabel Chips;
	
	private string table_id = string.Empty;
	
	public virtual void setOptions (Hashtable options) {
		base.setOptions(options);
		// table_id must be set before the slider is sized, because setBuyInSliderSteps reads the
		// table config through it.
		table_id = (string)options["tbid"];
		setBuyInSliderSteps();
	}
	
	public virtual void setBuyInSliderSteps(){
		Hashtable tbConf = Items.getItem(table_id);
		long min_buyin = long.Parse((tbConf["C"] as Hashtable)["mnbi"] as string);
		long max_buyin = long.Parse((tbConf["C"] as Hashtable)["mxbi"] as string);
		string betlimits = (tbConf["C"] as Hashtable)["mbl"] as string;
		// Only the part before the first '/' of "mbl" is used as the step size; with "100/50" each
		// step is 100.
		long max_big_blind = long.Parse(betlimits.Split('/')[0]);
		long user_coins = Main.instance.user.stats("c");
		int sliders_steps = 0;
		
		// Steps span from the minimum to whichever is lower, the table maximum or the user's
		// coins. Example: mnbi 1000, mxbi 10000, step 100, coins 5000 gives (5000-1000)/100+1 = 41
		// steps.
		if( max_buyin > user_coins )
			sliders_steps = (int)((user_coins - min_buyin) / max_big_blind + 1);
		else
			sliders_steps = (int)((max_buyin - min_buyin) / max_big_blind + 1);
		
		BuyInSlider.GetComponent<UISlider>().numberOfSteps = sliders_steps;
		// Starts the slider just under the middle; with 41 steps that lands on step
		// round(0.445×40) = 18.
		BuyInSlider.GetComponent<UISlider>().sliderValue = 0.445f;
		showBuyInSliderValue();
	}
	
	
	public virtual long getCurrentBuyInSliderValue(){
		float slValue = BuyInSlider.GetComponent<UISlider>().sliderValue;
		float steps = BuyInSlider.GetComponent<UISlider>().numberOfSteps;
		// Turns the 0..1 slider value back into a whole step index, so the amount is always a
		// multiple of the step above the minimum.
		int numStepRounded = (int)Mathf.Round((slValue * (steps-1)));
		
		Hashtable tbConf = Items.getItem(table_id);
		long min_buyin = long.Parse((tbConf["C"] as Hashtable)["mnbi"] as string);
		string betlimits = (tbConf["C"] as Hashtable)["mbl"] as string;
		long max_big_blind = long.Parse(betlimits.Split('/')[0]);
		// Example: minimum 1000, step 100, index 18 gives 2800.
		return min_buyin + ((max_big_blind * numStepRounded));
	}
	
	
	public virtual void showBuyInSliderValue(){
		long pValue = getCurrentBuyInSliderValue();
		Chips.text = "$" + Util.formatCash(pValue);
	}
	
	public virtual void onClickBtnBuyIn(){
		// With a room panel already open, that panel takes the amount and is handed close to call
		// afterwards; otherwise a new room panel is loaded with table id and amount and this
		// window closes at once.
		if(PokerRoomPanelCtrl.instance)
			PokerRoomPanelCtrl.instance.buyInFromWindow(getCurrentBuyInSliderValue(), new CallableAction(close));
		else{
			UIController.instance.loadPokerRoomPanel(new Boo.Lang.Hash {
				{ "tbid", table_id },
				{ "buyin", getCurrentBuyInSliderValue() }
			});
			close();
		}
	}
}
