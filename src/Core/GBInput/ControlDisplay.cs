/*
 * Builds a one-time control hint when the component wakes. Each name in GBInputNames is looked up
 * first among GBInputManager's bindings and then among its aliases. The primary key of each
 * resolved binding becomes a TextMeshPro sprite tag in keysText, and the display names are joined
 * into nameText. The manager's tables must be filled before Awake runs, because nothing here
 * refreshes the text later.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace JALNERO.Core.GBInput
{
public class ControlDisplay : MonoBehaviour
{
    /// <summary>
    /// Input type or alias names, shown in this order. Entry 0 also picks the sprite asset and
    /// decides whether a summary name replaces the display names.
    /// </summary>
    public string[] GBInputNames;
    public TextMeshProUGUI keysText;
    public TextMeshProUGUI nameText;

    public TMP_SpriteAsset keys;
    public TMP_SpriteAsset mouse;


    void Awake()
    {
        string keysTextString = "";
        string nameTextString = "";

        Dictionary<string, GBInput> bindings = GBInputManager.getBindings();
        Dictionary<string, GBInputAlias> aliases = GBInputManager.getAliases();

        GBInput binding = null;
        GBInputAlias alias = null;

        bool hasSummaryName = false; ;

        string s;
        for (int i = 0; i < GBInputNames.Length; i++)
        {
            if (bindings.ContainsKey(GBInputNames[i]))
            {
                binding = bindings[GBInputNames[i]];
                alias = null;
            }
            else if (aliases.ContainsKey(GBInputNames[i])) {
                binding = aliases[GBInputNames[i]].aliasFor;
                alias = aliases[GBInputNames[i]];
            }
            if (binding != null) { 

                // Only the first entry chooses the sprite asset for the whole text, so in a list
                // mixing mouse buttons and keys, every sprite comes from the asset chosen here.
                if (i == 0) {
                    if (binding.getSummaryName() != "")
                    {
                        hasSummaryName = true;
                    }

                    if (binding.keyCode.ToString().StartsWith("Mouse"))
                    {
                        keysText.spriteAsset = mouse;
                    }
                    else
                    {
                        keysText.spriteAsset = keys;
                    }
                }

                if (i > 0) {
                    keysTextString += " ";
                }

                // The KeyCode enum name is renamed where the sprite sheet uses another name. For
                // example, Mouse0 becomes LeftClick and both shift keys become Shift, while a name
                // such as A passes through unchanged.
                s = binding.keyCode.ToString();

                switch (s) {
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

                }

                keysTextString += "<sprite name=\"" + s + "\">";

                // Display names are concatenated with no separator, and an alias's name is used
                // instead of its target binding's name.
                if (!hasSummaryName) {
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
                
        }

        // The summary text comes from the binding left after the loop, the last resolved entry,
        // although the decision to use it was made from the first entry.
        if (hasSummaryName) {
            nameTextString = binding.getSummaryName();
        }

        keysText.text = keysTextString;
        nameText.text = nameTextString;
    }

    

}
}
