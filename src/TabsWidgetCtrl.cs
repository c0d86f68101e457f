/*
 * Tabbed widget that renders tab buttons through a DataListCtrl and the widgets of the selected
 * tab. setOptions hides the widget and tags every tab with a fresh group number. It marks one tab
 * selected, renders the tab list, then builds that tab's widgets one depth above its own. Deferred
 * coroutines re-lay the tables, reset the scroll views and show the widget again. Clicking a tab
 * reselects by id and rebuilds the content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Array = UnityScript.Lang.Array;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class TabsWidgetCtrl : ScrollWidgetCtrl
{
	 public GameObject TabsWindowTab;
	
	 public DataListCtrl TabsList;
	
	 public GameObject ContentTable;
	
	 public GameObject ScrollView;

	 public GameObject ScrollViewContent;
	 
	 private Array instances;
	
	 [NonSerialized]
	 public static int _tab_group_counter = 10;
	
	 public override void  setOptions (Hashtable options)
	 {
		 Array tabs = options["tabs"] as Array;
		
		 ((UIWidget) this.GetComponent(typeof(UIWidget))).alpha = 0;
		
		 // tab groups
		 renderTabs(tabs);
		
	 }
	
	 /// <summary>
	 /// Expects at least one tab, since tabs[index] is read even when none is flagged.
	 /// </summary>
	 private void  renderTabs (Array tabs)
	 {
		 _tab_group_counter++;
		 int index = 0;
		 int idx = 0;
		 {
		     foreach (object _t in tabs)
		     {
		         System.Collections.Hashtable tab = (System.Collections.Hashtable) _t;
		         tab["group"] = _tab_group_counter;
		         // When several tabs are flagged selected, the last one wins; with none, index
		         // stays 0.
		         if (RuntimeServices.EqualityOperator(tab["selected"], true))
		         {
		             index = idx;
		         }
		         idx++;
		     }
		 }
		 ((tabs[index] as Hashtable))["selected"] = true;
		 
		 Hash _listParams = new Hash();
		 _listParams.Add("items", tabs);
		 _listParams.Add("componentType", TabsWindowTab);
		 TabsList.SendMessage("renderItems", _listParams);
		 resetScrollTabs();
		 Hashtable _firstTab = (tabs[index] as Hashtable);
		 renderWidgets((Array) _firstTab["widgets"]);
	 }
	
	 private void  renderWidgets (Array items)
	 {
		 Util.destroyAllChildren(ContentTable);
		 // Content widgets sit one level above this widget's stored depth: 16 gives 17.
		 int __depth = ((ScrollWidgetCtrl) this.GetComponent(typeof(ScrollWidgetCtrl))).depth + 1;
		 instances = new Array();
		 {
		     foreach (object item in items)
		     {
			     System.Collections.Hashtable _params = (System.Collections.Hashtable) item;
			     GameObject _cInstance = Util.createInstance((GameObject) _params["prefab"], ContentTable.gameObject);
			     ScrollWidgetCtrl _instanceController = ((ScrollWidgetCtrl) _cInstance.GetComponent(typeof(ScrollWidgetCtrl)));
			     _instanceController.updateDepth(__depth);
			     _instanceController.setOptions((System.Collections.Hashtable)  _params["options"]);
			     instances.Add(_cInstance);
		     }
		 }
		
		 resetScrollContent();
	 }
	
	 public virtual void  resetScrollContent()
	 {
		 ((UITable) ContentTable.GetComponent(typeof(UITable))).Reposition();
		StartCoroutine(_resetScrollContent());
	 }
	
	 public virtual IEnumerator _resetScrollContent ()
	 {
		 yield return null;
		 ((UITable) ContentTable.GetComponent(typeof(UITable))).Reposition();
		
		 if (ScrollViewContent)
		     ((UIScrollView) ScrollViewContent.GetComponent(typeof(UIScrollView))).ResetPosition();
	 }
	 
	 public virtual void  resetScrollTabs()
	 {
		 StartCoroutine(_resetScrollTabs());
	 }
	
	 /// <summary>
	 /// Runs a frame after the tab items are sent. It lays out the tab list, resets its scroll view
	 /// and makes the widget visible again.
	 /// </summary>
	 public virtual IEnumerator _resetScrollTabs ()
	 {
		 yield return null;
		 ((UITable) TabsList.GetComponent(typeof(UITable))).Reposition();
		 ((UIScrollView) ScrollView.GetComponent(typeof(UIScrollView))).ResetPosition();
		 ((UIWidget) this.GetComponent(typeof(UIWidget))).alpha = 1;
		
		 // The enclosing table is repositioned one frame after this widget's own layout.
		 yield return null;
		 repositionParent();
	 }
	
	 public override void  updateDepth (int depth)
	 {
		 base.updateDepth(depth);
		 ((UIPanel) ScrollView.GetComponent(typeof(UIPanel))).depth = (depth + 1);
		 {
		     // Every child of ContentTable is expected to carry a ScrollWidgetCtrl.
		     for (int i = ContentTable.gameObject.transform.childCount - 1; i >= 0; i--)
		     {
		         ((ScrollWidgetCtrl) ContentTable.gameObject.transform.GetChild(i).gameObject.GetComponent(typeof(ScrollWidgetCtrl))).updateDepth((depth + 1));
		     }
		 }
	 }
	
	 public virtual void  onClickTab (TabsWidgetTabCtrl tab)
	 {
		 Hashtable data = tab.getData();
		 Array tabs = new Array(TabsList.GetComponentsInChildren(typeof(TabsWidgetTabCtrl)));
		  {
				foreach (object _t in tabs)
				{
						TabsWidgetTabCtrl t = ((TabsWidgetTabCtrl) _t);
						{
						    // Selection is decided by matching "id", so tabs sharing an id are all
						    // selected.
						    t.setSelected(RuntimeServices.EqualityOperator(t.getData()["id"], data["id"]));
						}
				}
		  }
		 renderWidgets((Array) data["widgets"]);
		 // Reapplies the stored depth to the scroll panel and to every child of ContentTable.
		 updateDepth(depth);
	 }
}
