/*
 * Turns Unity key codes into display text and tracks how quickly a key is pressed again. KeyNames
 * maps common keys to short labels, and when it is given a localization table it prefers a
 * translated entry looked up by the key's name. PressTime keeps the three most recent press times
 * for one key. recordPress must be called on the frame the key goes down. doublePress and
 * triplePress only give a meaningful answer later in that same frame, and they compare the gaps
 * against the shared GBInputManager.doublePressTime window.
 */
namespace JALNERO.Core.GBInput
{
	using UnityEngine;
	using System.Collections.Generic;
	using JALNERO.Core.GBInput;
	
	public class KeyNames
	{
		/// <summary>
		/// Short fallback labels, used when a translation table is supplied but has no entry for
		/// the key. Keys missing from this map are shown by their enum name.
		/// </summary>
		public static Dictionary<KeyCode, string> names = new()
		{
			{KeyCode.LeftControl, "LCtrl"},
			{KeyCode.RightControl, "RCtrl"},
			{KeyCode.LeftShift, "LShift"},
			{KeyCode.RightShift, "RShift"},
			{KeyCode.LeftAlt, "LAlt"},
			{KeyCode.RightAlt, "RAlt"},
			{KeyCode.Backspace, "BkSp"},
			{KeyCode.Delete, "Del"},
			{KeyCode.Clear, "Clear"},
			{KeyCode.Return, "Enter"},
			{KeyCode.Pause, "Pause"},
			{KeyCode.Escape, "Esc"},
			{KeyCode.Space, "Space"},
			{KeyCode.Keypad0, "Kp0"},
			{KeyCode.Keypad1, "Kp1"},
			{KeyCode.Keypad2, "Kp2"},
			{KeyCode.Keypad3, "Kp3"},
			{KeyCode.Keypad4, "Kp4"},
			{KeyCode.Keypad5, "Kp5"},
			{KeyCode.Keypad6, "Kp6"},
			{KeyCode.Keypad7, "Kp7"},
			{KeyCode.Keypad8, "Kp8"},
			{KeyCode.Keypad9, "Kp9"},
			{KeyCode.KeypadPeriod, "Kp."},
			{KeyCode.KeypadDivide, "Kp/"},
			{KeyCode.KeypadMultiply, "Kp*"},
			{KeyCode.KeypadMinus, "Kp-"},
			{KeyCode.KeypadPlus, "Kp+"},
			{KeyCode.KeypadEnter, "KpEnt"},
			{KeyCode.KeypadEquals, "Kp="},
			{KeyCode.UpArrow, "Up"},
			{KeyCode.DownArrow, "Down"},
			{KeyCode.LeftArrow, "Left"},
			{KeyCode.RightArrow, "Right"},
			{KeyCode.Insert, "Ins"},
			{KeyCode.Home, "Home"},
			{KeyCode.End, "End"},
			{KeyCode.PageUp, "PgUp"},
			{KeyCode.PageDown, "PgDn"},
			{KeyCode.Alpha0, "0"},
			{KeyCode.Alpha1, "1"},
			{KeyCode.Alpha2, "2"},
			{KeyCode.Alpha3, "3"},
			{KeyCode.Alpha4, "4"},
			{KeyCode.Alpha5, "5"},
			{KeyCode.Alpha6, "6"},
			{KeyCode.Alpha7, "7"},
			{KeyCode.Alpha8, "8"},
			{KeyCode.Alpha9, "9"},
			{KeyCode.Exclaim, "!"},
			{KeyCode.DoubleQuote, "\""},
			{KeyCode.Hash, "#"},
			{KeyCode.Dollar, "$"},
			{KeyCode.Percent, "%"},
			{KeyCode.Ampersand, "&"},
			{KeyCode.Quote, "'"},
			{KeyCode.LeftParen, "("},
			{KeyCode.RightParen, ")"},
			{KeyCode.Asterisk, "*"},
			{KeyCode.Plus, "+"},
			{KeyCode.Comma, ","},
			{KeyCode.Minus, "-"},
			{KeyCode.Period, "."},
			{KeyCode.Slash, "/"},
			{KeyCode.Colon, ":"},
			{KeyCode.Semicolon, ";"},
			{KeyCode.Less, "<"},
			{KeyCode.Greater, ">"},
			{KeyCode.Question, "?"},
			{KeyCode.At, "@"},
			{KeyCode.LeftBracket, "["},
			{KeyCode.RightBracket, "]"},
			{KeyCode.Backslash, @"\"},
			{KeyCode.Caret, "^"},
			{KeyCode.Underscore, "_"},
			{KeyCode.BackQuote, "`"},
			{KeyCode.None, "None"},
		};

		/// <summary>
		/// The translation path runs only when the key is in names and the table is not null.
		/// Otherwise the enum name is returned, so with no table LeftControl comes back as
		/// "LeftControl" rather than "LCtrl".
		/// </summary>
		public static string getName(KeyCode keyCode, UnityEngine.Localization.LocalizedStringTable controlTranslations = null)
		{
			string defaultKeyName;
			
			if(names.TryGetValue(keyCode, out defaultKeyName) && controlTranslations != null)
			{
				UnityEngine.Localization.Tables.StringTableEntry entry;
				if (keyCode != KeyCode.None)
				{
					// Entries are looked up as "key" followed by the enum name; for example,
					// KeyCode.Space becomes "keySpace".
					entry = controlTranslations.GetTable().GetEntry("key" + keyCode);
				}
				else
				{
					// KeyCode.None is looked up under its own entry, "keyNoneChosen", rather than
					// "keyNone".
					entry = controlTranslations.GetTable().GetEntry("keyNoneChosen");
				}
				
				if(entry != null)
				{
					return entry.LocalizedValue;
				}
				else
				{
					// With no translated entry, the short label from names is used instead.
					return defaultKeyName;
				}


			}
			else
			{
				return keyCode.ToString();
			}
		}
		
		/// <summary>
		/// Returns the localized text for any table key, or the key itself when there is no table
		/// or no matching entry.
		/// </summary>
		public static string getName(string translationKey, UnityEngine.Localization.LocalizedStringTable controlTranslations = null)
		{
			if(controlTranslations != null)
			{
				var entry = controlTranslations.GetTable().GetEntry(translationKey);
				if(entry != null)
				{
					return entry.LocalizedValue;
				}
				else
				{
					return translationKey;
				}
			}
			else
			{
				return translationKey;
			}
		}
	}

	// Associates "last press times" with a key, allowing for easy tracking of double and triple presses for a key.
	public class PressTime
	{
		/// <summary>
		/// This flag is cleared when the previous press already closed a quick pair, so the press
		/// right after a double press is not reported as another double. See the trace in
		/// recordPress.
		/// </summary>
		public bool lastClickCanCompleteADoubleClick = true;
		/// <summary>
		/// Three-slot history with the oldest press at index 0 and the newest at index 2. It starts
		/// as zeros.
		/// </summary>
		public float[] lastPressTimes;
		/// <summary>
		/// Frame of the newest recorded press. doublePress and triplePress compare it with the
		/// current frame.
		/// </summary>
		public int lastPressFrame;
		public bool singleClickWaitExpired;
		
		public PressTime()
		{
			lastPressTimes = new float[3];
		}

		/// <summary>
		/// Newest recorded press time, in unscaled seconds.
		/// </summary>
		public float GetLastPressTime()
		{
			return lastPressTimes[2];
		}

		// Records the current press time
		public void recordPress()
		{
			// Only update if it has not been updated this frame
			if (Time.frameCount != this.lastPressFrame)
			{
				this.lastPressFrame = Time.frameCount;
				this.lastPressTimes[0] = this.lastPressTimes[1];
				this.lastPressTimes[1] = this.lastPressTimes[2];
				// Unscaled time keeps double-press detection working while Time.timeScale is
				// slowed or zero.
				this.lastPressTimes[2] = Time.unscaledTime;
			}
			else
			{
				// A second call in the same frame leaves both the history and the double-click
				// flag untouched.
				return;
			}

			// Example with a 0.3 s window and presses at 10.0, 10.1 and 10.2. After the second
			// press the history is [0, 10.0, 10.1], the flag is restored, and the press counts as
			// a double. After the third it is [10.0, 10.1, 10.2]; slots 0 and 1 are 0.1 apart, so
			// the flag clears and the third press counts only as a triple. The very first press
			// also clears the flag, because the two empty slots are both zero.
			if (this.lastClickCanCompleteADoubleClick && this.lastPressTimes[1] - this.lastPressTimes[0] <= GBInputManager.doublePressTime)
			{
				lastClickCanCompleteADoubleClick = false;
				return;
			}
			
			// Any press that does not clear the flag sets it again, so the press after a blocked
			// one can complete a double once more.
			if(this.lastClickCanCompleteADoubleClick == false)
			{
				lastClickCanCompleteADoubleClick = true;
			}
		}
		
		
		/// <summary>
		/// True only on the frame the press was recorded, when the two newest presses fall within
		/// the window and the flag allows it.
		/// </summary>
		public bool doublePress(){
			return (
				(
					(this.lastPressFrame == Time.frameCount) && 
					(this.lastPressTimes[2] - this.lastPressTimes[1] <= GBInputManager.doublePressTime) 
				) 
				&& 				
				(this.lastClickCanCompleteADoubleClick == true)
			);
		}
		
		/// <summary>
		/// Ignores the double-click flag. It needs three presses with both gaps inside the window,
		/// checked on the recording frame.
		/// </summary>
		public bool triplePress(){
			return (
				(
					(this.lastPressFrame == Time.frameCount) &&
					(this.lastPressTimes[2] - this.lastPressTimes[1] <= GBInputManager.doublePressTime) && 
					(this.lastPressTimes[1] - this.lastPressTimes[0] <= GBInputManager.doublePressTime)
				)
			);
		}
	}
}
