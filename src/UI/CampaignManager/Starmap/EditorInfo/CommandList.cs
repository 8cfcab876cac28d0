/*
 * Holds the command entries cloned from a template, which is hidden at Start; ActuatorList fills
 * the list and EditorInfoManager clears it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.UI.CampaignManager.Starmap.EditorInfo
{
    public class CommandList : MonoBehaviour
    {
        public Command commandTemplate;
        public List<Command> commands;

        private void Start()
        => this.commandTemplate.gameObject.SetActive(false);
    }
}
