/*
 * Keeps a static, process-wide table of named inputs and answers per-frame queries about them.
 * Inputs are registered or rebound with set, ranked with BuildPriorities, and switched on and off
 * singly or through category sets. get, getDown and getUp combine Unity key state with three
 * checks: the input is not disabled, no enabled higher-priority input shares its key, and its
 * modifiers match. getUp also records presses for double and triple detection and arms a one-time
 * suppression of an input held through a modifier. Priority lists are rebuilt only by
 * BuildPriorities, so it must run again after any set call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.GBInput {


    public class GBInputManager
    {

        static Dictionary<string, GBInput> inputs = new Dictionary<string, GBInput>();
        static Dictionary<string, GBInputAlias> inputAliases = new Dictionary<string, GBInputAlias>();
        /// <summary>
        /// One PressTime per input type, created on the first set and kept across rebinds. getUp
        /// records into it, and getDoubleUp and getTripleUp query it.
        /// </summary>
        static Dictionary<string, PressTime> pressTimes = new Dictionary<string, PressTime>();

        public static bool isOverGUI = false;

        public static float doubleClickTime = 0.5f;
        public static float doublePressTime = 0.5f;

        public static int boundingBoxDistance = 5;
        static Dictionary<KeyCode, Vector2> clickPositions = new Dictionary<KeyCode, Vector2>();
        static Dictionary<KeyCode, float> clickTimes = new Dictionary<KeyCode, float>();

        static List<KeyCode> modifiers = null;

        /// <summary>
        /// A single suppression slot: only one input can be dampened at a time, and a later arming
        /// overwrites dampenResponseInput.
        /// </summary>
        static bool dampenResponse = false;
        static string dampenResponseInput;

        /// <summary>
        /// Empties only the binding table; aliases, press times, category sets and the disabled
        /// list are kept.
        /// </summary>
        public static void reset()
        {
            inputs.Clear();

        }

        /// <summary>
        /// Uses the indexer, so an unknown name throws KeyNotFoundException.
        /// </summary>
        public static GBInput GetInputByName(string inputName) {

            return inputs[inputName];
        }


        /// <summary>
        /// Maps a category set name to a list of category names. disabledInputs holds input names,
        /// not categories.
        /// </summary>
        static Dictionary<string, List<string>> categorySets = new Dictionary<string, List<string>>();
        static List<string> disabledInputs = new List<string>();
        static string defaultCategorySet = "";

        public static void createCategorySet(string setName, bool isDefault = false) {

            // Dictionary.Add throws when the set name already exists. A true isDefault replaces
            // any earlier default.
            categorySets.Add(setName, new List<string>());

            if (isDefault)
            {

                defaultCategorySet = setName;
            }
        }

        public static void addCategoryToSet(string setName, string categoryName) {

            categorySets[setName].Add(categoryName);
        
                
        
        }

        /// <summary>
        /// Works only on inputs registered now: each input whose category is in the set is removed
        /// from or added to disabledInputs, and inputs registered later are not affected. Disabling
        /// never adds a name twice.
        /// </summary>
        public static void setCategorySetEnabled(string setName, bool enabled) {

            List<string> list = categorySets[setName];

            if (enabled)
            {
                for (int i = 0; i < list.Count; i++)
                {

                    foreach (KeyValuePair<string, GBInput> entry in inputs)
                    {

                        if (entry.Value.category == list[i])
                        {

                            if (disabledInputs.Contains(entry.Key))
                            {

                                disabledInputs.Remove(entry.Key);
                            }
                        }
                    }
                }
            }
            else
            {

                for (int i = 0; i < list.Count; i++)
                {

                    foreach (KeyValuePair<string, GBInput> entry in inputs)
                    {

                        if (entry.Value.category == list[i])
                        {

                            if (!disabledInputs.Contains(entry.Key))
                            {
                                disabledInputs.Add(entry.Key);

                            }
                        }
                    }
                }

            }
        
        }

        /// <summary>
        /// For inputs created by set, inputs[inputName].inputType equals inputName, so the disabled
        /// list stays keyed by input name on both paths.
        /// </summary>
        public static void SetInputEnabled(string inputName, bool enabled) {



            if (enabled)
            {
                Debug.Log("Enabling " + inputName);
                if (disabledInputs.Contains(inputs[inputName].inputType))
                {
                    disabledInputs.Remove(inputs[inputName].inputType);

                }

            }
            else {

                if (!disabledInputs.Contains(inputs[inputName].inputType))
                {
                    disabledInputs.Add(inputs[inputName].inputType);

                }

            }
        
        }

        /// <summary>
        /// Only enables. Categories outside the default set keep whatever state they had.
        /// </summary>
        public static void enableDefaultCategorySet() {

            setCategorySetEnabled(defaultCategorySet, true);

        }

        public static bool IsEnabled(string inputType) {

            

            return IsEnabled(inputs[inputType]);
        }

        public static bool IsEnabled(GBInput input) {

            return IsInputEnabled(input) && HasPriority(input);
        }

        static bool IsInputEnabled(GBInput input) {

            
            
            return !disabledInputs.Contains(input.inputType);
        }

        /// <summary>
        /// Returns false as soon as any input listed by BuildPriorities is not disabled. The listed
        /// input's own priority list is not consulted.
        /// </summary>
        static bool HasPriority(GBInput input) {
            
            for (int i = 0; i < input.higherPriorityInputs.Count; i++) {

                if (IsInputEnabled(inputs[input.higherPriorityInputs[i]])) {
                    return false;
                }
            }

            return true;
        }

        public static Dictionary<string, GBInputAlias> getAliases() {
            return inputAliases;
        }
        public static Dictionary<string, GBInput> getBindings() {
            return inputs;
        }
        /// <summary>
        /// Built on the first call, then returned as the same list each time, so edits by one
        /// caller are seen by every later caller.
        /// </summary>
        public static List<KeyCode> getModifiers() {
        
            if (modifiers == null) {

                modifiers = new List<KeyCode> {
                KeyCode.LeftAlt,
                KeyCode.LeftControl,
                KeyCode.LeftShift,
                KeyCode.RightAlt,
                KeyCode.RightControl,
                KeyCode.RightShift
            };
            }

            return modifiers;
        
        }

        /// <summary>
        /// Seeds click position and time entries for the three mouse buttons. Dictionary.Add throws
        /// if init runs twice.
        /// </summary>
        public static void init() {

            clickPositions.Add(KeyCode.Mouse0, new Vector2());
            clickPositions.Add(KeyCode.Mouse1, new Vector2());
            clickPositions.Add(KeyCode.Mouse2, new Vector2());

            clickTimes.Add(KeyCode.Mouse0, 0);
            clickTimes.Add(KeyCode.Mouse1, 0);
            clickTimes.Add(KeyCode.Mouse2, 0);


        }

        /// <summary>
        /// Registers an alias, and Dictionary.Add throws if the alias name is already taken. The
        /// alias holds the GBInput object current at this moment, so a later set for the same type
        /// leaves the alias pointing at the replaced object.
        /// </summary>
        public static GBInputAlias set(string name, GBInput forInput) {

            inputAliases.Add(name, new GBInputAlias(forInput));

            return inputAliases[name];
        }
        
        public static GBInput set(string inputType, KeyCode code1, List<KeyCode> modifiers = null, 
        KeyCode code2 = KeyCode.None, List<KeyCode> modifiers2 = null)
        {

            // Rebinding replaces the object but carries over hold state, category, display and
            // summary names, and priority. Modifiers and the priority list start empty again, so
            // modifiers must be passed again and BuildPriorities rerun.
            if (inputs.ContainsKey(inputType))
            {

                bool activeHoldState = inputs[inputType].hasActiveHoldState;
                string category = inputs[inputType].category;
                string displayName = inputs[inputType].displayName;
                string summaryName = inputs[inputType].summaryName;
                int priority = inputs[inputType].priority;

                inputs[inputType] = new GBInput(inputType, code1, code2);
                inputs[inputType].setHasActiveHoldState(activeHoldState);
                inputs[inputType].setCategory(category);
                inputs[inputType].setDisplayName(displayName);
                inputs[inputType].setSummaryName(summaryName);
                inputs[inputType].SetPriority(priority);

            }
            else
            {

                inputs.Add(inputType, new GBInput(inputType, code1, code2));

                inputs[inputType].setCategory("");
            }

            // A null or empty modifier list leaves the slot's fresh empty list in place.
            if (modifiers != null && modifiers.Count > 0)
            {
                inputs[inputType].setModifiers(modifiers);
            }
            if (modifiers2 != null && modifiers2.Count > 0)
            {
                inputs[inputType].setModifiers2(modifiers2);
            }

            if (!pressTimes.ContainsKey(inputType))
            {
                pressTimes.Add(inputType, new PressTime());
            }

            return inputs[inputType];
        }

        /// <summary>
        /// For every pair of inputs, the lower-priority one records the higher one when they share
        /// a bound key in any slot combination. For example, Jump at priority 0 on Space and
        /// Confirm at priority 1 on Space give Jump the list [Confirm], so Jump is blocked while
        /// Confirm is enabled. Equal priorities never block each other, and the work grows with the
        /// square of the input count.
        /// </summary>
        public static void BuildPriorities() {

            foreach (KeyValuePair<string, GBInput> input in inputs)
            {

                input.Value.ClearPriorityList();

                foreach (KeyValuePair<string, GBInput> input_toCompare in inputs)
                {

                    if (input_toCompare.Value.priority > input.Value.priority) {

                        // An empty slot (KeyCode.None) never counts as a shared key.
                        if ((input_toCompare.Value.keyCode != KeyCode.None && (input_toCompare.Value.keyCode == input.Value.keyCode || input_toCompare.Value.keyCode == input.Value.keyCode2)) ||
                            (input_toCompare.Value.keyCode2 != KeyCode.None && (input_toCompare.Value.keyCode2 == input.Value.keyCode || input_toCompare.Value.keyCode2 == input.Value.keyCode2)))
                        {


                            Debug.Log("Added " + input_toCompare.Key + " to " + input.Key);

                            input.Value.AddHigherPriorityInput(input_toCompare.Value);
                        }


                    }

                }

            }

            

        
        
        }
        public static void setHasActiveHoldState(string inputType, bool hasActiveHoldState = false)
        {
            inputs[inputType].setHasActiveHoldState(hasActiveHoldState);
        }

        /// <summary>
        /// A set of 1 uses the released input's primary modifiers; any other value uses the
        /// secondary ones. Every input with hasActiveHoldState whose primary or secondary key is
        /// among those modifiers arms suppression. For example, releasing Ctrl+S while Crouch holds
        /// on LeftControl arms Crouch, so Crouch's getUp returns false once when LeftControl is let
        /// go.
        /// </summary>
        public static void dampenInputsUsingModifierKeys(string inputType, int set)
        {


            List<KeyCode> modifiersSet;

            GBInput input = inputs[inputType];

            if (set == 1)
            {
                modifiersSet = input.modifiers;
            }
            else
            {
                modifiersSet = input.modifiers2;
            }

            foreach (KeyValuePair<string, GBInput> inputIn in inputs)
            {

                if (inputIn.Value.hasActiveHoldState)
                {


                    for (int i = 0; i < modifiersSet.Count; i++)
                    {

                        if (inputIn.Value.keyCode == modifiersSet[i] || inputIn.Value.keyCode2 == modifiersSet[i])
                        {

                            dampenResponse = true;
                            dampenResponseInput = inputIn.Key;
                        }
                    }
                }
            }
        }
        public static bool isDampened(string inputType) {

            if (dampenResponse && dampenResponseInput == inputType)
            {
                return true;
            }

            return false;
        }
        public static void clearDampen() {

            dampenResponse = false;
        }

        /// <summary>
        /// Held check: true when either slot's key is held according to getKeySafe and that slot's
        /// modifiers pass areModifiersCorrect.
        /// </summary>
        public static bool @get(string inputType)
        {
            GBInput input = inputs[inputType];
            bool enabled = IsEnabled(input);

            if (enabled)
            {
                bool primaryActive = GBInput.getKeySafe(input.keyCode) && areModifiersCorrect(inputType, 1);

                bool secondaryActive = GBInput.getKeySafe(input.keyCode2) && areModifiersCorrect(inputType, 2);

                return primaryActive || secondaryActive;
            }

            return false;

        }

        public static bool getDown(string inputType)
        {
            GBInput input = inputs[inputType];
            bool enabled = IsEnabled(input);

            if (enabled)
            {

                bool primaryActive = false;
                bool secondaryActive = false;

                // GetKeyDown is read directly, unlike in get, so the LeftControl and RightAlt case
                // in getKeySafe does not apply to the main key here.
                bool primaryKeyDown = Input.GetKeyDown(input.keyCode);
                bool secondaryKeyDown = Input.GetKeyDown(input.keyCode2);

                if (primaryKeyDown)
                {
                    primaryActive = areModifiersCorrect(inputType, 1);
                }

                if (secondaryKeyDown)
                {

                    secondaryActive = areModifiersCorrect(inputType, 2);
                }

                return primaryKeyDown && primaryActive || secondaryKeyDown && secondaryActive;
            }

            return false;
        
        }

        public static bool getUp(string inputType)
        {

            GBInput input = inputs[inputType];
            bool enabled = IsEnabled(input);

            if (enabled)
            {
                bool check = false;

                bool primaryActive = Input.GetKeyUp(input.keyCode) && areModifiersCorrect(inputType, 1);

                bool secondaryActive = Input.GetKeyUp(input.keyCode2) && areModifiersCorrect(inputType, 2);

                check = primaryActive || secondaryActive;

                if (check)
                {


                    // A dampened release is swallowed once, clears the flag and is not recorded as
                    // a press.
                    if (isDampened(inputType))
                    {
                        check = false;
                        clearDampen();
                    }
                    else
                    {
                        // Only releases that count are timed, so double and triple detection see
                        // the same events getUp reports.
                        pressTimes[inputType].recordPress();

                        // When both slots release in the same frame, the primary slot takes
                        // precedence, so only its modifiers arm suppression.
                        if (primaryActive)
                        {
                            dampenInputsUsingModifierKeys(inputType, 1);
                        }
                        else if (secondaryActive)
                        {
                            dampenInputsUsingModifierKeys(inputType, 2);
                        }

                    }


                }

                return check;
            }

            return false;
        
        }

        public static bool getDoubleUp(string inputType)
        {
            // Reads PressTime's double-press check without querying any key, and only while the
            // input is enabled.
            return IsEnabled(inputs[inputType]) && pressTimes[inputType].doublePress();
        
        }

        public static bool getTripleUp(string inputType)
        {
            return IsEnabled(inputs[inputType]) && pressTimes[inputType].triplePress();
        
        }

        /// <summary>
        /// Decides whether the given slot's modifier state lets the input fire. If the slot has
        /// modifiers, every listed one must be held, and extra held keys are allowed. If it has
        /// none, the plain key is refused when a modified binding on the same key has all its
        /// modifiers held, or when another binding uses this key as a modifier while that binding's
        /// own key and all its modifiers are held.
        /// </summary>
        public static bool areModifiersCorrect(string inputType, int set)
        {

            GBInput input = inputs[inputType];

            List<KeyCode> modifiersSet;
            KeyCode keyCode;

            if (set == 1)
            {
                keyCode = input.keyCode;
                modifiersSet = input.modifiers;
            }
            else {
                keyCode = input.keyCode2;
                modifiersSet = input.modifiers2;
            }

            if (modifiersSet.Count > 0)
            {
                bool missing = false;

                for (int i = 0; i < modifiersSet.Count; i++)
                {
                    if (!GBInput.getKeySafe(modifiersSet[i]))
                    {
                        missing = true;
                    }
                }

                return !missing;
            }
            else {

                // Example: Save on S with [LeftControl] and Down on S with no modifiers. While
                // LeftControl is held, Down returns false here, so only Save fires.
                foreach (KeyValuePair<string, GBInput> entry in inputs)
                {

                    // slot 1 checks each entry's primary slot, slot 2 its secondary slot, against
                    // this input's key.
                    for (int slot = 1; slot < 3; slot++)
                    {
                        if ((slot == 1 && entry.Value.keyCode == keyCode) || (slot == 2 && entry.Value.keyCode2 == keyCode))
                        {

                            List<KeyCode> slotModifiers;

                            if (slot == 1)
                            {
                                slotModifiers = entry.Value.modifiers;
                            }
                            else
                            {
                                slotModifiers = entry.Value.modifiers2;
                            }

                            if (slotModifiers.Count > 0)
                            {
                                bool missing = false;

                                for (int i = 0; i < slotModifiers.Count; i++)
                                {
                                    if (!GBInput.getKeySafe(slotModifiers[i]))
                                    {
                                        missing = true;
                                    }
                                }

                                if (!missing)
                                {
                                    return false;
                                }
                            }

                        }
                    }

                }

                // Example: Run on LeftShift alone and Dash on W with [LeftShift]. While W and
                // LeftShift are held, Run returns false. This check looks only at the other
                // inputs' slot matching set.
                foreach (KeyValuePair<string, GBInput> inputOther in inputs)
                {

                    if ((set == 1 && inputOther.Value.modifiers.Contains(input.keyCode) && GBInput.getKeySafe(inputOther.Value.keyCode)) ||
                        (set == 2 && inputOther.Value.modifiers2.Contains(input.keyCode2) && GBInput.getKeySafe(inputOther.Value.keyCode2))             )
                    {

                        List<KeyCode> otherModifiers;
                        if (set == 1)
                        {
                            otherModifiers = inputOther.Value.modifiers;
                        }
                        else
                        {
                            otherModifiers = inputOther.Value.modifiers2;
                        }

                        if (otherModifiers.Count > 0)
                        {
                            bool missing = false;

                            for (int i = 0; i < otherModifiers.Count; i++)
                            {
                                if (!GBInput.getKeySafe(otherModifiers[i]))
                                {
                                    missing = true;
                                }
                            }

                            if (!missing)
                            {

                                return false;
                            }
                        }

                    }
                }

            }


            // Reached when every listed modifier is held, or when no competing binding claimed the
            // key.
            return true;
        }
    }
}
