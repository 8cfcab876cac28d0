/*
 * Cycles through credit entries on a timer. Because it uses unscaled time, it keeps running while
 * the time scale is zero. The first text line shows the role, using the localized name when one is
 * set, and the second shows the names joined by newlines.
 */
using JALNERO.UI.Animation;
using UnityEngine;
using UnityEngine.Localization;

namespace JALNERO.Menu
{
	[System.Serializable]
	public class CreditPair
	{
		public string roleName;
		public LocalizedString roleNameTranslation;
		public string[] roleCredit;
	}

	public class Credits : MonoBehaviour
	{
		[SerializeField] public CreditPair[] creditPairs;
		/// <summary>
		/// Starts at -1 so the first change moves to entry 0. nextCreditChangeAt starts at 0, so
		/// that change happens on the first frame.
		/// </summary>
		public int creditIndex = -1;
		public float creditTime = 5;
		private float nextCreditChangeAt;
		
		public System.Collections.Generic.List<TextPrinter> lines;

		void Update()
		{
			if (nextCreditChangeAt <= Time.unscaledTime)
			{
				creditIndex++;
				// Wraps back to the first entry after the last one.
				if (creditIndex > creditPairs.Length - 1)
					creditIndex = 0;

				nextCreditChangeAt = Time.unscaledTime + creditTime;
				
				// First role name (use translation if possible)
				if (!creditPairs[creditIndex].roleNameTranslation.IsEmpty)
				{
					  lines[0].text = creditPairs[creditIndex].roleNameTranslation.GetLocalizedString();
				}
				else
				{
					lines[0].text = creditPairs[creditIndex].roleName;
				}
				
				// Then names
				if (creditPairs[creditIndex].roleCredit.Length == 0)
					lines[1].text = "";
				else
				{
					lines[1].text = string.Join('\n', creditPairs[creditIndex].roleCredit);
				}
			}
		}
	}
	
}
