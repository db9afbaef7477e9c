using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class controls one shop item, setting its price, like weapons, strikes, etc.
/// Also controls if the item is locked and its effects.
/// </summary>
public class ArsenalItemController : MonoBehaviour
{
    /// <summary>
    /// The cost
    /// </summary>
    public int Cost;
    /// <summary>
    /// The index
    /// </summary>
    public int Index;
    /// <summary>
    /// The type
    /// </summary>
    public ArsenalController.ArsenalItem Type;
    /// <summary>
    /// The check mark
    /// </summary>
    public Image CheckMark;
    /// <summary>
    /// The padlock
    /// </summary>
    public Image Padlock;
    /// <summary>
    /// The text
    /// </summary>
    public Text Text;
    /// <summary>
    /// The arsenal controller
    /// </summary>
    private ArsenalController _arsenalController;

    /// <summary>
    /// Refreshes this instance.
    /// </summary>
    public void Refresh()
    {
        // The controller is searched for again on every refresh. FindObjectOfType scans the scene,
        // so avoid calling Refresh every frame.
        _arsenalController = FindObjectOfType<ArsenalController>();

        // Type chooses which selected index and ownership array this item reads. A Type not listed
        // here leaves the item's visuals unchanged.
        switch(Type)
        {
            case ArsenalController.ArsenalItem.ARROW:
            {
                ConfigItem(_arsenalController.SelectedArrow, _arsenalController.Arrows);
                break;
            }
            case ArsenalController.ArsenalItem.EYE:
            {
                ConfigItem(_arsenalController.SelectedEye, _arsenalController.Eyes);
                break;
            }
            case ArsenalController.ArsenalItem.SHURIKEN:
            {
                ConfigItem(_arsenalController.SelectedShuriken, _arsenalController.Shurikens);
                break;
            }
            case ArsenalController.ArsenalItem.SKIN:
            {
                ConfigItem(_arsenalController.SelectedSkin, _arsenalController.Skins);
                break;
            }
            case ArsenalController.ArsenalItem.SWORD:
            {
                ConfigItem(_arsenalController.SelectedSword, _arsenalController.Swords);
                break;
            }
            case ArsenalController.ArsenalItem.TATOO:
            {
                ConfigItem(_arsenalController.SelectedTatoo, _arsenalController.Tatoos);
                break;
            }
        }
    }

    /// <summary>
    /// Configures the item.
    /// </summary>
    /// <param name="selected">The selected.</param>
    /// <param name="list">The list.</param>
    private void ConfigItem(int selected, bool[] list)
    {
        // The price text is always written, but it is only visible while the item is still locked.
        Text.text = Cost.ToString();

        // The check mark shows only when this item's Index equals the selected index of its
        // category.
        if(selected == Index)
        {
            CheckMark.enabled = true;
        }
        else
        {
            CheckMark.enabled = false;
        }

        // Index must lie inside the array bounds or this throws. A true entry means owned, so the
        // padlock and price are hidden.
        if(list[Index])
        {
            Padlock.enabled = false;
            Text.enabled = false;
        }
        else
        {
            Padlock.enabled = true;
            Text.enabled = true;
        }
    }
}
