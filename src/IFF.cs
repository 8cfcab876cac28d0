/*
 * Tracks which faction a ship belongs to. On each change it updates the IFFManager registry, hull
 * colours, the stored ship stock and the AI weapon behaviour together.
 */
using JALNERO.Core;
using JALNERO.Core.Data;
using JALNERO.Core.DFScript.Missions;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical.Ship;
using UnityEngine;

public class IFF
{
    public OperationsControl ops;
    public Faction faction;

    public IFF(OperationsControl ops)
    {
        this.ops = ops;
    }

    /// <summary>
    /// Resolves the id through the current match's campaign faction data, then delegates to the
    /// Faction overload.
    /// </summary>
    public void setFaction(int factionId, bool setColor = true, bool fireEvent = true, bool isCapture = false)
    {
        setFaction(JALNERO.Service<SupervisorService>.GetInstance().match.state.campaignPackage.factionData.getById(factionId), setColor, fireEvent, isCapture);
    }

    public void setFaction(Faction faction, bool setColor = true, bool fireEvent = true, bool isCapture = false)
    {
        // The old faction is deregistered before the new one is registered, so the ship is listed
        // under one faction at a time. On the first call the old faction is still null.
        IFFManager.deRegister(ops, this.faction);
        this.faction = faction;
        IFFManager.register(ops, faction);

        setFactionColor(faction.areas, faction.line1, faction.line2);

        if(ops.databaseShip != null && ops.databaseShip.shipStock != null)
        {
            ops.databaseShip.shipStock.setFaction(faction, isCapture);
            if (isCapture)
            {
                ops.databaseShip.shipStock.setMovementOverride(CommandMovementOverride.Default);
            }
        }

        // Every faction change resets the AI to fire at will.
        ops.aiControl.setWeaponBehaviour(JALNERO.Core.Tactical.Ship.AI.WeaponBehaviours.FireAtWill);
        if(fireEvent)
        {
            JALNERO.Service<SupervisorService>.GetInstance().events.FireShipChangeFaction(ops, isCapture);
        }
    }

    public void setFactionColor(Color areas, Color line1, Color line2)
    {
        Renderer[] renders = ops.gameObject.GetComponentsInChildren<Renderer>();
        MaterialPropertyBlock props = new MaterialPropertyBlock();

        props.SetColor("_Lines1", line1);
        props.SetColor("_Lines2", line2);
        props.SetColor("_Areas", areas);

        foreach(Renderer render in renders)
        {
            render.SetPropertyBlock(props);
        }
    }

    /// <summary>
    /// When no faction is set yet, assigns the local player's faction without recolouring or firing
    /// an event.
    /// </summary>
    public Faction getFaction()
    {
        if(faction == null)
        {
            setFaction(ops.match.state.factionStates.localPlayerFaction, false, false);
        }
        return faction;
    }

    /// <summary>
    /// Only removes the registry entry; colours and the stored faction are left as they are.
    /// </summary>
    public void destroy()
    {
        IFFManager.deRegister(ops, faction);
    }
}
