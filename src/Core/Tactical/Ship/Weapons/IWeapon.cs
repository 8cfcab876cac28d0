/*
 * Contract for a weapon that carries its WeaponData, a Modifier, and the OperationsControl that
 * fired it, each with a setter and a getter.
 */
using JALNERO.Core.Data;

namespace JALNERO.Core.Tactical.Ship.Weapons
{
    internal interface IWeapon
    {
        void setWeaponData(WeaponData data);

        WeaponData getWeaponData();

        void setModifier(Modifier modifier);

        Modifier getModifier();

        void setFiredBy(OperationsControl ops);

        OperationsControl getFiredBy();
    }
}
