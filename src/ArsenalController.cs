/*
 * The arsenal screen that stores which items the player owns and which one of each kind is
 * equipped. Awake loads six bool arrays and their selected indexes from PlayerPrefs. It creates or
 * pads each array to 4 slots, grants a one-time gift, then refreshes the view. SelectItem equips
 * an owned item or opens a confirmation or error panel. ConfirmBuy reruns the same logic on the
 * remembered item with purchase enabled, which unlocks it, equips it and deducts gold. RefreshAll
 * redraws the gold text and every item.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

public class ArsenalController : MonoBehaviour
{
	/// <summary>
	/// Matched against ArsenalItemController.Type in ManageItem; SWORD is 0 and the rest follow in
	/// order.
	/// </summary>
	public enum ArsenalItem
	{
		SWORD   = 0, 
		SHURIKEN,
		ARROW,
		SKIN,
		EYE,
		TATOO,
	};

	public GameObject ConfirmationPanel;
	public GameObject ErrorPanel;
	public Text GoldText;
	public GameObject GiftPanel;
	public Text GiftText;

	/// <summary>
	/// Each array holds an owned flag per item index, saved under an "Arsenal…" key; each Selected
	/// field holds the equipped index under its own key.
	/// </summary>
	[HideInInspector]
	public bool[] Skins;
	[HideInInspector]
	public bool[] Eyes;
	[HideInInspector]
	public bool[] Swords;
	[HideInInspector]
	public bool[] Shurikens;
	[HideInInspector]
	public bool[] Arrows;
	[HideInInspector]
	public bool[] Tatoos;

	[HideInInspector]
	public int SelectedSkin;
	[HideInInspector]
	public int SelectedEye;
	[HideInInspector]
	public int SelectedSword;
	[HideInInspector]
	public int SelectedShuriken;
	[HideInInspector]
	public int SelectedArrow;
	[HideInInspector]
	public int SelectedTatoo;

	/// <summary>
	/// Item waiting for purchase confirmation; set only when the confirmation panel opens and
	/// cleared at the start of every ManageItem call.
	/// </summary>
	private GameObject _selectedItem;


	void Awake ()
	{
		this._selectedItem = null;

		Skins = PlayerPrefsX.GetBoolArray ("ArsenalSkins");


		// An empty stored array is treated as a first run: 4 slots with only slot 0 owned and
		// selected, written straight back.
		if (Skins.Length == 0) {
			Skins = new bool[4];
			Skins[0] = true;
			Skins[1] = false;
			Skins[2] = false;
			Skins[3] = false;
			
			SelectedSkin = 0;

			PlayerPrefsX.SetBoolArray("ArsenalSkins", Skins);
			PlayerPrefs.SetInt("SelectedSkin", SelectedSkin);
		} else {

            // Saves with fewer than 4 slots are padded with unowned slots and rewritten; longer
            // arrays are kept as they are.
            if(CheckForResize(ref Skins, 4)) {
                PlayerPrefsX.SetBoolArray("ArsenalSkins", Skins);
            }

			// PlayerPrefs.GetInt returns 0 when the key is missing.
			SelectedSkin = PlayerPrefs.GetInt ("SelectedSkin");
		}
	
		Eyes = PlayerPrefsX.GetBoolArray ("ArsenalEyes");
		
		if (Eyes.Length == 0) {
			Eyes = new bool[4];
			Eyes[0] = true;
			Eyes[1] = false;
			Eyes[2] = false;
			Eyes[3] = false;
			
			SelectedEye = 0;
			
			PlayerPrefsX.SetBoolArray("ArsenalEyes", Eyes);
			PlayerPrefs.SetInt("SelectedEye", SelectedEye);
		} else {

            if(CheckForResize(ref Eyes, 4)) {
                PlayerPrefsX.SetBoolArray("ArsenalEyes", Eyes);
            }

			SelectedEye = PlayerPrefs.GetInt ("SelectedEye");
		}

		Swords = PlayerPrefsX.GetBoolArray ("ArsenalSwords");
		
		if (Swords.Length == 0) {
			Swords = new bool[4];
			Swords[0] = true;
			Swords[1] = false;
			Swords[2] = false;
			Swords[3] = false;
			
			SelectedSword = 0;
			
			PlayerPrefsX.SetBoolArray("ArsenalSwords", Swords);
			PlayerPrefs.SetInt("SelectedSword", SelectedSword);
		} else {

            if(CheckForResize(ref Swords, 4)) {
                PlayerPrefsX.SetBoolArray("ArsenalSwords", Swords);
            }

			SelectedSword = PlayerPrefs.GetInt ("SelectedSword");
		}

		Shurikens = PlayerPrefsX.GetBoolArray ("ArsenalShurikens");
		
		if (Shurikens.Length == 0) {
			Shurikens = new bool[4];
			Shurikens[0] = true;
			Shurikens[1] = false;
			Shurikens[2] = false;
			Shurikens[3] = false;
			
			SelectedShuriken = 0;
			
			PlayerPrefsX.SetBoolArray("ArsenalShurikens", Shurikens);
			PlayerPrefs.SetInt("SelectedShuriken", SelectedShuriken);
		} else {

            if(CheckForResize(ref Shurikens, 4)) {
                PlayerPrefsX.SetBoolArray("ArsenalShurikens", Shurikens);
            }

			SelectedShuriken = PlayerPrefs.GetInt ("SelectedShuriken");
		}

		Arrows = PlayerPrefsX.GetBoolArray ("ArsenalArrows");
		
		if (Arrows.Length == 0) {
			Arrows = new bool[4];
			Arrows[0] = true;
			Arrows[1] = false;
			Arrows[2] = false;
			Arrows[3] = false;
			
			SelectedArrow = 0;
			
			PlayerPrefsX.SetBoolArray("ArsenalArrows", Arrows);
			PlayerPrefs.SetInt("SelectedArrow", SelectedArrow);
		} else {

            if(CheckForResize(ref Arrows, 4)) {
                PlayerPrefsX.SetBoolArray("ArsenalArrows", Arrows);
            }

			SelectedArrow = PlayerPrefs.GetInt ("SelectedArrow");
		}

		Tatoos = PlayerPrefsX.GetBoolArray ("ArsenalTatoos");		
		if (Tatoos.Length == 0) {
			Tatoos = new bool[4];
			Tatoos[0] = true;
			Tatoos[1] = false;
			Tatoos[2] = false;
			Tatoos[3] = false;
			
			SelectedTatoo = 0;
			
			PlayerPrefsX.SetBoolArray("ArsenalTatoos", Tatoos);
			PlayerPrefs.SetInt("SelectedTatoo", SelectedTatoo);
		} else {

            if(CheckForResize(ref Tatoos, 4)) {
                PlayerPrefsX.SetBoolArray("ArsenalTatoos", Tatoos);
            }

			SelectedTatoo = PlayerPrefs.GetInt ("SelectedTatoo");
            // A stored tatoo selection of -1 is replaced by 0 and saved.
            if(SelectedTatoo == -1) {
                SelectedTatoo = 0;
                PlayerPrefs.SetInt("SelectedTatoo", SelectedTatoo);
            }
		}
		
		// One-time gift: with the "Gift" flag unset and at least 6 stored levels where levels[5]
		// >= 0, the first item still locked is unlocked. The order checked is sword 2, sword 1,
		// shuriken 1, then arrow 1. For Swords [T,F,T,F] this grants sword 1. The flag is set even
		// when nothing was left to unlock, but the panel appears only when something was.
		if (!PlayerPrefsX.GetBool ("Gift", false)) {
			int[] levels = GameManager.Instance.GetLevelsInPlayerPrefs ();
			if (levels != null && levels.Length > 5) {
				string message = string.Empty;
				if (levels[5] >= 0) {
					if (!Swords[2]) {
						Swords[2] = true;
						PlayerPrefsX.SetBoolArray("ArsenalSwords", Swords);
						message = "WoodSword";
					} else if (!Swords[1]) {
						Swords[1] = true;
						PlayerPrefsX.SetBoolArray("ArsenalSwords", Swords);
						message = "GoldenSword";
					} else if (!Shurikens[1]) {
						Shurikens[1] = true;
						PlayerPrefsX.SetBoolArray("ArsenalShurikens", Shurikens);	
						message = "GoldenShuriken";
					} else if (!Arrows[1]) {
						Arrows[1] = true;
						PlayerPrefsX.SetBoolArray("ArsenalArrows", Arrows);
						message = "GoldenArrow";
					}

					PlayerPrefsX.SetBool ("Gift", true);
					if (!string.IsNullOrEmpty(message)) {
						// The gift text is built from three localized strings, with the item's
						// localized name coloured.
						GiftText.text = I18N.Instance.Get("GiftText") + System.Environment.NewLine + "<color=#003366>" + I18N.Instance.Get(message) + "</color>" + System.Environment.NewLine + I18N.Instance.Get("GiftText2");
						GiftPanel.SetActive (true);
					}
				}
			}
		}

		RefreshAll ();
	}

	public void CloseGiftPanel ()
	{
		GiftPanel.SetActive (false);
	}

    /// <summary>
    /// Grows the array in place to newSize and returns true only when it grew; [a,b,c] with newSize
    /// 4 becomes [a,b,c,false]. Equal or longer arrays are left untouched and false is returned.
    /// </summary>
    private bool CheckForResize(ref bool[] oldArray, int newSize)
    {
        bool resized = false;

        if(oldArray.Length < newSize) {
            resized = true;
            bool[] newArray = new bool[newSize];
            for(int i = 0; i < newArray.Length; i++) {
                if(i < oldArray.Length) {
                    newArray[i] = oldArray[i];
                } else {
                    newArray[i] = false;
                }
            }
            oldArray = newArray;
        }

        return resized;
    }

	/// <summary>
	/// Has three outcomes per item. An owned item is equipped and saved. An unowned item with
	/// confirmBuy is unlocked, equipped and saved. An unowned item without confirmBuy sets
	/// notCompleted. An index outside the array matches no branch and only leads to a refresh.
	/// </summary>
	private void ManageItem (GameObject item, bool confirmBuy)
	{
		this._selectedItem = null;

		ArsenalItemController itemCtrl = item.GetComponent <ArsenalItemController> ();

		bool notCompleted = false;

		switch (itemCtrl.Type) {
			case ArsenalItem.SKIN:
				int skinIndex = itemCtrl.Index;
				if (skinIndex >= 0 && skinIndex < Skins.Length){
					if (Skins[skinIndex]) {
						this.SelectedSkin = skinIndex;
						PlayerPrefs.SetInt("SelectedSkin", skinIndex);
					} else if (confirmBuy){
						Skins[skinIndex] = true;
						this.SelectedSkin = skinIndex;
						PlayerPrefsX.SetBoolArray("ArsenalSkins", Skins);
						PlayerPrefs.SetInt("SelectedSkin", this.SelectedSkin);
					} else {
						notCompleted = true;
					}
				}
				break;
			case ArsenalItem.EYE:
				int eyeIndex = itemCtrl.Index;
				if (eyeIndex >= 0 && eyeIndex < Eyes.Length){
					if (Eyes[eyeIndex]){
						this.SelectedEye = eyeIndex;
						PlayerPrefs.SetInt("SelectedEye", eyeIndex);
					} else if (confirmBuy) {
						Eyes[eyeIndex] = true;
						this.SelectedEye = eyeIndex;
						PlayerPrefsX.SetBoolArray("ArsenalEyes", Eyes);
						PlayerPrefs.SetInt("SelectedEye", this.SelectedEye);
					} else {
						notCompleted = true;
					}
				}
				break;
			case ArsenalItem.SWORD:
				int swordIndex = itemCtrl.Index;
				if (swordIndex >= 0 && swordIndex < Swords.Length){
					if (Swords[swordIndex]) {
						this.SelectedSword = swordIndex;
						PlayerPrefs.SetInt("SelectedSword", swordIndex);
					} else if (confirmBuy) {
						Swords[swordIndex] = true;
						this.SelectedSword = swordIndex;
						PlayerPrefsX.SetBoolArray("ArsenalSwords", Swords);
						PlayerPrefs.SetInt("SelectedSword", this.SelectedSword);
					} else {
						notCompleted = true;
					}
				}
				break;
			case ArsenalItem.SHURIKEN:
				int shurikenIndex = itemCtrl.Index;
				if (shurikenIndex >= 0 && shurikenIndex < Shurikens.Length){
					if (Shurikens[shurikenIndex]) {
						this.SelectedShuriken = shurikenIndex;
						PlayerPrefs.SetInt("SelectedShuriken", shurikenIndex);
					} else if (confirmBuy) {
						Shurikens[shurikenIndex] = true;
						this.SelectedShuriken = shurikenIndex;
						PlayerPrefsX.SetBoolArray("ArsenalShurikens", Shurikens);
						PlayerPrefs.SetInt("SelectedShuriken", this.SelectedShuriken);
					} else {
						notCompleted = true;
					}
				}
				break;
			case ArsenalItem.ARROW:
				int arrowIndex = itemCtrl.Index;
				if (arrowIndex >= 0 && arrowIndex < Arrows.Length){
					if (Arrows[arrowIndex]) {
						this.SelectedArrow = arrowIndex;
						PlayerPrefs.SetInt("SelectedArrow", arrowIndex);
					} else if (confirmBuy) {
						Arrows[arrowIndex] = true;
						this.SelectedArrow = arrowIndex;
						PlayerPrefsX.SetBoolArray("ArsenalArrows", Arrows);
						PlayerPrefs.SetInt("SelectedArrow", this.SelectedArrow);
					} else {
						notCompleted = true;
					}
				}
				break;
			case ArsenalItem.TATOO:
				int tatooIndex = itemCtrl.Index;
				if (tatooIndex >= 0 && tatooIndex < Tatoos.Length){
					if (Tatoos[tatooIndex]) {
						this.SelectedTatoo = tatooIndex;
						PlayerPrefs.SetInt("SelectedTatoo", tatooIndex);
					} else if (confirmBuy) {
						Tatoos[tatooIndex] = true;
						this.SelectedTatoo = tatooIndex;
						PlayerPrefsX.SetBoolArray("ArsenalTatoos", Tatoos);
						PlayerPrefs.SetInt("SelectedTatoo", this.SelectedTatoo);
					} else {
						notCompleted = true;
					}
				}
				break;
		}

		int playerGold = PlayerPrefs.GetInt ("PlayerGold", 0);

		// Unowned items open the error panel when the cost exceeds the gold (cost 100, gold 80).
		// Otherwise (gold 120) the item is remembered for ConfirmBuy and the confirmation panel
		// opens.
		if (notCompleted) {
			if (itemCtrl.Cost > playerGold) {
				this.ErrorPanel.SetActive(true);
				return;
			} else {
				this._selectedItem = item;
				this.ConfirmationPanel.SetActive(true);
				return;
			}
		} else {
			// After a confirmed purchase the cost is taken from the gold when it fits: 120 gold
			// and cost 100 leaves 20.
			if (confirmBuy && itemCtrl.Cost <= playerGold) {
				PlayerPrefs.SetInt ("PlayerGold", playerGold - itemCtrl.Cost);
			}
			RefreshAll ();
		}
	}

	/// <summary>
	/// Passes false, so an unowned item can only open a panel here, never be bought.
	/// </summary>
	public void SelectItem (GameObject item)
	{
		ManageItem (item, false);
	}

	/// <summary>
	/// Reruns ManageItem on the item remembered when the confirmation panel opened; with none
	/// stored it only hides the panel.
	/// </summary>
	public void ConfirmBuy ()
	{
		if (this._selectedItem != null) {
			ManageItem (this._selectedItem, true);
		}

		this.ConfirmationPanel.SetActive (false);
	}

	public void CancelBuy ()
	{
		this.ConfirmationPanel.SetActive (false);
	}

	public void CloseErrorPanel ()
	{
		this.ErrorPanel.SetActive (false);
	}

	public void BackToMenu ()
	{
		GameManager.Instance.CurrentLevel = 0;
		// CurrentLevel is reset to 0 before the menu scene loads.
		SceneManager.LoadScene ("Menu");
	}

	private void RefreshAll ()
	{
		// The localized "YourGold" string is a format string that receives the gold amount as its
		// first argument.
		this.GoldText.text = string.Format (I18N.Instance.Get ("YourGold"), PlayerPrefs.GetInt ("PlayerGold", 0));

		// Every ArsenalItemController found in the scene redraws itself from the current state.
		ArsenalItemController[] items = FindObjectsOfType <ArsenalItemController> ();
		foreach (ArsenalItemController item in items) {
			item.Refresh();
		}
	}
}
