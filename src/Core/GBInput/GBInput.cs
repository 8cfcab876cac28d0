/*
 * Holds one named input: a primary key slot and an optional secondary one, each with its own
 * modifier list, plus the category, names and priority that GBInputManager uses to enable, rank
 * and display it. Setters return the instance, so calls can be chained after creation.
 * getInputAsString builds a readable key combination through KeyNames and a localized table.
 * getKeySafe is the key check the manager uses for held keys and modifiers.
 */
using System.Collections.Generic;
using JALNERO.Extensions.String;
using UnityEngine;
using UnityEngine.Localization;

namespace JALNERO.Core.GBInput
{
    public class GBInput
    {
        /// <summary>
        /// Name of the input. GBInputManager uses it as the dictionary key and as the entry stored
        /// in its priority and disabled lists.
        /// </summary>
        public string inputType;
        public KeyCode keyCode;
        public List<KeyCode> modifiers;

        /// <summary>
        /// Second key slot, unbound when it is KeyCode.None.
        /// </summary>
        public KeyCode keyCode2;
        public List<KeyCode> modifiers2;

        public string category = "";
        public string displayName = "";
        public string summaryName = "";

        public static List<KeyCode> allowedModifiers = new List<KeyCode> {
            KeyCode.LeftControl,
            KeyCode.RightControl,
            KeyCode.LeftShift,
            KeyCode.RightShift,
            KeyCode.LeftAlt,
            KeyCode.RightAlt
        };

        public static List<KeyCode> ignoredKeys = new List<KeyCode>
        {

            KeyCode.AltGr

        };
        /// <summary>
        /// Compared by GBInputManager.BuildPriorities: an input with a higher value that shares a
        /// key blocks this one while that input is enabled.
        /// </summary>
        public int priority;
        /// <summary>
        /// When set, releasing another input whose modifiers include this input's key makes
        /// GBInputManager ignore this input's next release.
        /// </summary>
        public bool hasActiveHoldState;
        /// <summary>
        /// inputType names of higher-priority inputs that share a key.
        /// GBInputManager.BuildPriorities fills this list and ClearPriorityList empties it.
        /// </summary>
        public List<string> higherPriorityInputs = new List<string>();



        public GBInput(string inputType, KeyCode keyCode, KeyCode keyCode2 = KeyCode.None)
        {
            this.inputType = inputType;
            this.keyCode = keyCode;
            this.keyCode2 = keyCode2;

            // Both modifier lists start empty rather than null, so the manager can read Count
            // without checks.
            this.modifiers = new List<KeyCode>();
            this.modifiers2 = new List<KeyCode>();
        }

        public GBInput setCategory(string newCategory) {

            // An empty category becomes Uncategorised. GBInputManager.set calls this with an empty
            // string for every new input, so new inputs start in Uncategorised.
            if (newCategory == "") {

                newCategory = "Uncategorised";
            }
            this.category = newCategory;
            return this;

        }

        public GBInput SetPriority(int newPriority) { 
            
            this.priority = newPriority;
            return this;
        }

        public GBInput setDisplayName(string newName) {

            this.displayName = newName;
            return this;
        }
        /// <summary>
        /// When no display name was set, falls back to inputType passed through the
        /// CamelCaseToTitleCase string extension.
        /// </summary>
        public string getDisplayName() {
            if (this.displayName != "")
            {

                return this.displayName;
            }
            else {

                return inputType.CamelCaseToTitleCase();
            }
        }

        public GBInput setSummaryName(string newName)
        {

            this.summaryName = newName;
            return this;
        }
        public string getSummaryName()
        {
            
            return this.summaryName;
        }

        /// <summary>
        /// Reads a held key with one special case: LeftControl counts only when RightAlt is not
        /// also held, so a LeftControl reported together with RightAlt is not taken as Control.
        /// Every other key goes straight to Input.GetKey.
        /// </summary>
        public static bool getKeySafe(KeyCode key) {

            if (key == KeyCode.LeftControl)
            {
                if (Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightAlt))
                {

                    return true;
                }
            }
            else
            {

                return Input.GetKey(key);

                
            }

            return false;
        }

        /// <summary>
        /// An index of 0 or 1 formats that slot as its modifiers joined by " + " and then its key.
        /// An index of -1 asks for a combined form, used only when both slots have the same key and
        /// the same number of modifiers; otherwise it falls back to slot 0. Any other index returns
        /// null.
        /// </summary>
        public string getInputAsString(int index, LocalizedStringTable controlTranslations)
        {

            string s = null;
            
            if (index == -1) {

                bool same = true;

                if (keyCode != keyCode2 || modifiers.Count != modifiers2.Count) {

                    same = false;
                   
                }

                if (!same)
                {
                    index = 0;
                    
                }
            }
            

            if (index == -1)
            {
                s = "";
                // Modifiers are compared by position. Where one slot has the left key and the
                // other the right key of a pair, the generic name is used. For example, modifiers
                // [LeftShift] and modifiers2 [RightShift] on key A give the keyShift name, then "
                // + ", then the name of A.
                for (int i = 0; i < modifiers.Count; i++) {

                    if (modifiers[i] == KeyCode.LeftShift || modifiers2[i] == KeyCode.LeftShift) {
                        if (modifiers[i] == KeyCode.RightShift || modifiers2[i] == KeyCode.RightShift)
                        {
                            if (modifiers[i] != modifiers2[i]) {

                                s += KeyNames.getName("keyShift", controlTranslations) + " + ";
                                continue;
                            }
                        }
                    }

                    if (modifiers[i] == KeyCode.LeftControl || modifiers2[i] == KeyCode.LeftControl)
                    {
                        if (modifiers[i] == KeyCode.RightControl || modifiers2[i] == KeyCode.RightControl)
                        {
                            if (modifiers[i] != modifiers2[i])
                            {

                                s += KeyNames.getName("keyControl", controlTranslations) + " + ";
                                continue;
                            }
                        }
                    }

                    if (modifiers[i] == KeyCode.LeftAlt || modifiers2[i] == KeyCode.LeftAlt)
                    {
                        if (modifiers[i] == KeyCode.RightAlt || modifiers2[i] == KeyCode.RightAlt)
                        {
                            if (modifiers[i] != modifiers2[i])
                            {

                                s += KeyNames.getName("keyAlt", controlTranslations) + " + ";
                                continue;
                            }
                        }
                    }

                    // Positions that are identical, or that are not a left/right pair, use the
                    // primary slot's modifier name.
                    s += KeyNames.getName(modifiers[i], controlTranslations) + " + ";
                }
                s += KeyNames.getName(keyCode, controlTranslations);
            }else if (index == 0) {

                s = "";

                for (int i = 0; i < modifiers.Count; i++)
                {

                    s += KeyNames.getName(modifiers[i], controlTranslations) + " + ";
                }
                s += KeyNames.getName(keyCode, controlTranslations);
            }
            else if(index == 1)
            {
                s = "";

                for (int i = 0; i < modifiers2.Count; i++)
                {

                    s += KeyNames.getName(modifiers2[i], controlTranslations) + " + ";
                }
                s += KeyNames.getName(keyCode2, controlTranslations);
            }

            return s;

        }

        public void setHasActiveHoldState(bool newVal) {

            hasActiveHoldState = newVal;
        }

        /// <summary>
        /// Copies identity, keys and category only. The modifier lists are the same List objects as
        /// the original's, and names, priority and hold state keep their defaults.
        /// </summary>
        public GBInput(GBInput original) {
            inputType = original.inputType;
            keyCode = original.keyCode;
            keyCode2 = original.keyCode2;
            modifiers = original.modifiers;
            modifiers2 = original.modifiers2;
            category = original.category;

        }

        public void setModifiers(List<KeyCode> modifiers)
        {
            // Stores a copy, so later edits to the caller's list do not change the binding.
            this.modifiers = new List<KeyCode>(modifiers);
        }
        public void setModifiers2(List<KeyCode> modifiers)
        {
            this.modifiers2 = new List<KeyCode>(modifiers);
        }

        public void ClearPriorityList() {

            higherPriorityInputs.Clear();
        }
        public void AddHigherPriorityInput(GBInput inputName) {


            // Only the name is stored. GBInputManager.HasPriority looks it up in its table on each
            // check.
            higherPriorityInputs.Add(inputName.inputType);


        }

    }
}
