using UnityEngine;

/// <summary>
/// Updates the attached popup list with the current supported languages.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
    UIPopupList mList;

    void Awake()
    {
        mList = GetComponent<UIPopupList>();
        Refresh();
    }

    /// <summary>
    /// Choosing an item sets the global Localization.language to that item's text.
    /// </summary>
    void Start() { EventDelegate.Add(mList.onChange, delegate { Localization.language = UIPopupList.current.value; }); }

    /// <summary>
    /// Rebuild the popup list of languages.
    /// </summary>

    public void Refresh()
    {
        // If no languages are known, the list keeps its current items.
        if (mList != null && Localization.knownLanguages != null)
        {
            mList.Clear();

            for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
                mList.items.Add(Localization.knownLanguages[i]);

            // Selects the active language so the popup shows it after rebuilding.
            mList.value = Localization.language;
        }
    }
}
