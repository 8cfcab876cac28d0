/*
 * Adds funds to the local player's faction by a set amount. AwardFactory also uses it as the
 * fallback when another random award finds nothing to give.
 */
using JALNERO.Core.Common.ItemDrops;
using JALNERO.Core.Data;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.Common.DropAwards
{
	/// <summary>
	/// Resources award gives mat to local player
	/// </summary>
	public class ResourceAward : IAward
	{
		private bool _isApplied;
		private float amount;
		private static Sprite resourcesImage;


		public ResourceAward(ItemDropFactory.Rarity rarity)
		{
			
			// Rarity is ignored; each rarity-based award is worth 100 funds.
			amount = 100;
			if (resourcesImage == null)
			{
				// Loaded once into the static field and reused by later instances.
				resourcesImage = Resources.Load<Sprite>("UI/icons/managerIcons/resources");
			}
		
		}
		public ResourceAward(int amount)
		{
			
			this.amount = amount;
		}


		public bool isFulfilled()
		{
			return true;
		}

		public bool isApplied()
		{
			return _isApplied;
		}

		public void applyAward()
		{
			Faction faction=Service<SupervisorService>.GetInstance().match.state.factionStates.localPlayerFaction;
			// Resources are credited through addToFunds, with the amount cast to int.
			Service<SupervisorService>.GetInstance().match.state.factionStates.addToFunds(faction.factionId, (int) amount, false);
			_isApplied = true;
		}
		
		public Sprite getIcon()
		{
			return resourcesImage;
		}

		public string getName()
		{
			return "Resources Award";
		}


		public string getDescription()
		{
			return amount.ToString();
		}

		public bool wasNew()
		{
			return false;
		}



	}
}
