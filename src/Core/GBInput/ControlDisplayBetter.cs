/*
 * Renders a control hint split by device. Each name in GBInputNames resolves to a binding directly
 * or through an alias, and both of the binding's key slots are turned into sprite tags by
 * GetSpriteName. Tags for mouse buttons go to mouseText and all others go to keysText. updateDesc
 * runs each time the component is enabled and can be called again after bindings change. A text
 * that ends up empty is hidden, the divider shows only when both device texts have content, and
 * the display or summary name goes to nameText when that field is set.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace JALNERO.Core.GBInput
{
public class ControlDisplayBetter : MonoBehaviour
{
    public string[] GBInputNames;
    public TextMeshProUGUI keysText;

    /// <summary>
    /// Receives only sprites for KeyCodes whose names start with Mouse.
    /// </summary>
    public TextMeshProUGUI mouseText;

    public TextMeshProUGUI nameText;
    /// <summary>
    /// Active only when both keysText and mouseText end up non-empty.
    /// </summary>
    public GameObject divider;

    /// <summary>
    /// Rebuilding on every enable picks up rebinds made while the object was inactive.
    /// </summary>
    void OnEnable()
    {

        updateDesc();
    }


    public void updateDesc() {

        string keysTextString = "";
        string mouseTextString = "";
        string nameTextString = "";

        Dictionary<string, GBInput> bindings = GBInputManager.getBindings();
        Dictionary<string, GBInputAlias> aliases = GBInputManager.getAliases();

        GBInput binding = null;
        GBInputAlias alias = null;

        bool hasSummaryName = false; ;

        string spriteName;
        string spriteName2;
        for (int i = 0; i < GBInputNames.Length; i++) {
            // Null slots in the array are skipped without touching binding or alias.
            if (GBInputNames[i] != null) {
                if (bindings.ContainsKey(GBInputNames[i]))
                {
                    binding = bindings[GBInputNames[i]];
                    alias = null;
                }
                else if (aliases.ContainsKey(GBInputNames[i]))
                {
                    binding = aliases[GBInputNames[i]].aliasFor;
                    alias = aliases[GBInputNames[i]];
                }
                if (binding != null)
                {

                    if (i == 0)
                    {
                        if (binding.getSummaryName() != "")
                        {
                            hasSummaryName = true;
                        }


                    }

                    // The primary key is always shown. Its device is decided from the KeyCode
                    // name, so Mouse0 through Mouse6 land in mouseText.
                    spriteName = GetSpriteName(binding.keyCode);

                    if (binding.keyCode.ToString().StartsWith("Mouse"))
                    {
                        // A space goes in only when the target text already holds a tag, so the
                        // first sprite of each text has no leading space.
                        if (mouseTextString.Length > 0)
                        {
                            mouseTextString += " ";
                        }

                        mouseTextString += "<sprite name=\"" + spriteName + "\">";
                    }
                    else
                    {
                        if (keysTextString.Length > 0)
                        {
                            keysTextString += " ";
                        }
                        keysTextString += "<sprite name=\"" + spriteName + "\">";
                    }

                    // The secondary slot is shown only when bound, since KeyCode.None marks it as
                    // empty.
                    if (binding.keyCode2 != KeyCode.None) {

                        spriteName2 = GetSpriteName(binding.keyCode2);

                        if (binding.keyCode2.ToString().StartsWith("Mouse"))
                        {
                            if (mouseTextString.Length > 0)
                            {
                                mouseTextString += " ";
                            }
                            mouseTextString += "<sprite name=\"" + spriteName2 + "\">";
                        }
                        else
                        {
                            if (keysTextString.Length > 0)
                            {
                                keysTextString += " ";
                            }
                            keysTextString += "<sprite name=\"" + spriteName2 + "\">";
                        }

                    }



                    if (!hasSummaryName)
                    {
                        if (alias != null)
                        {
                            nameTextString += alias.getDisplayName();
                        }
                        else
                        {
                            nameTextString += binding.getDisplayName();
                        }
                    }
                }
                else {

                    Debug.Log("Binding was null");
                }
            }
                
        }

        // As in the name loop, the summary comes from the binding left after the loop, which is
        // the last resolved entry.
        if (hasSummaryName)
        {
            nameTextString = binding.getSummaryName();
        }

        // An empty text hides its object rather than leaving a blank line.
        if (keysTextString.Length > 0)
        {
            keysText.gameObject.SetActive(true);
            keysText.text = keysTextString;
            


        }
        else {

            keysText.gameObject.SetActive(false);
        }

        if (mouseTextString.Length > 0) {
            mouseText.gameObject.SetActive(true);
            mouseText.text = mouseTextString;
        }else
        {
            mouseText.gameObject.SetActive(false);
        }

        if (keysTextString.Length > 0 && mouseTextString.Length > 0)
        {
            divider.SetActive(true);
        }
        else
        {
            divider.SetActive(false);
        }

        // nameText is optional, and a null field just skips the name.
        if (nameText != null) { 
            nameText.text = nameTextString;
        }
    }

    /// <summary>
    /// Maps a KeyCode to its sprite name in the TextMeshPro sprite asset. Keys with a special
    /// sprite are renamed: KeyCode.Escape gives Esc and LeftBracket gives Bracket-Left. Any other
    /// code returns its enum name, so KeyCode.A gives A.
    /// </summary>
    public string GetSpriteName(KeyCode kc) { 
        
        string s = kc.ToString();

        switch (s)
        {
            case "Mouse0":
                s = "LeftClick";
                break;
            case "Mouse1":
                s = "RightClick";
                break;
            case "Mouse2":
                s = "MiddleClick";
                break;
            case "LeftShift":
            case "RightShift":
                s = "Shift";
                break;
            case "LeftControl":
            case "RightControl":
                s = "Ctrl";
                break;
            case "Greater":
                s = "GreaterThan";
                break;
            case "Less":
                s = "LessThan";
                break;
            case "Period":
                s = "Punctuation";
                break;
            case "Escape":
                s = "Esc";
                break;
            case "LeftBracket":
                s = "Bracket-Left";
                break;
            case "RightBracket":
                s = "Bracket-Right";
                break;

        }

        return s;

    }

}
}
