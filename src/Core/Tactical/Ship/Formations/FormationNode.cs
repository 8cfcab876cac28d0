/*
 * Gives one ship its own formation at each of three levels (squadron, formation, group formation)
 * and tracks which formation, possibly another ship's, it is currently assigned to at each level.
 * Assigning moves the ship out of the old assigned formation's ship list and into the new one, so
 * the ship lists and the assigned fields must change together. The static putInFormation and
 * inheritHigherFormationAssignmentsFrom build on this to group ships. The node starts assigned to
 * its own formations, and init must run before use so each formation knows its owning ship and
 * level. Saving records each assigned formation by its owner's refName, and loading resolves that
 * name back to the owner's own formation at the same level.
 */
using static JALNERO.Core.Data.GameState.ShipStateData.ShipTacticalStateData;
using JALNERO.Core.GameState.Stock;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Tactical.Ship.Formations {
    [Serializable]
    public class FormationNode {
        public Formation mySquadron;
        public Formation myFormation;
        public Formation myFormationGroup;

        public Formation assignedSquadron;
        public Formation assignedFormation;
        public Formation assignedFormationGroup;

        private OperationsControl ops;
        /// <summary>
        /// Enum.GetValues returns values sorted by their underlying numbers, which sets the level
        /// order used by getLowestFormationAssignment and inheritHigherFormationAssignmentsFrom.
        /// </summary>
        private Array formationEnumValues;

        public FormationNode(OperationsControl ops) {
            this.ops = ops;
            mySquadron = new Formation();
            assignedSquadron = mySquadron;
            myFormation = new Formation();
            assignedFormation = myFormation;
            myFormationGroup = new Formation();
            assignedFormationGroup = myFormationGroup;
            formationEnumValues = Enum.GetValues(typeof(FormationType));
        }

        public void init() {
            mySquadron.init(ops, FormationType.Squadron);
            myFormation.init(ops, FormationType.Formation);
            myFormationGroup.init(ops, FormationType.GroupFormation);
        }

        public Formation getMyFormation(FormationType type) {
            switch (type) {
                case FormationType.Squadron:
                    return mySquadron;
                case FormationType.Formation:
                    return myFormation;
                case FormationType.GroupFormation:
                    return myFormationGroup;
            }
            return null;
        }

        public Formation getAssignedFormation(FormationType type) {
            switch (type) {
                case FormationType.Squadron:
                    return assignedSquadron;
                case FormationType.Formation:
                    return assignedFormation;
                case FormationType.GroupFormation:
                    return assignedFormationGroup;
            }
            return null;
        }

        /// <summary>
        /// Only the ship's own squadron is marked, whatever squadron it is assigned to.
        /// </summary>
        public void setCollidersDirty() {
            mySquadron.collidersDirty = true;
        }

        /// <summary>
        /// Does nothing if already assigned to f. Otherwise the current assignment at f's level
        /// must be non-null, since the ship is removed from it before being added to f at
        /// insertIndex, which is passed unchanged to addShip.
        /// </summary>
        public void assignTo(Formation f, int insertIndex = -1) {
            if (getAssignedFormation(f.formationType) != f) { //we aren't already assigned to this formation
                getAssignedFormation(f.formationType).removeShip(ops);
                f.addShip(ops, insertIndex);
                switch (f.formationType) {
                    case FormationType.Squadron:
                        assignedSquadron = f;
                        break;
                    case FormationType.Formation:
                        assignedFormation = f;
                        break;
                    case FormationType.GroupFormation:
                        assignedFormationGroup = f;
                        break;
                }
            }
        }

        /// <summary>
        /// First leaves a foreign formation and clears the field. Then it points back at the own
        /// formation and adds the ship to its list if missing; when the field was already null only
        /// this second step runs.
        /// </summary>
        public void assignToOwn(FormationType fType) {
            if (getAssignedFormation(fType) != null && getAssignedFormation(fType) != getMyFormation(fType)) {
                getAssignedFormation(fType).removeShip(ops);
                switch (fType) {
                    case FormationType.Squadron:
                        assignedSquadron = null;
                        break;
                    case FormationType.Formation:
                        assignedFormation = null;
                        break;
                    case FormationType.GroupFormation:
                        assignedFormationGroup = null;
                        break;
                }
            }

            if (getAssignedFormation(fType) != getMyFormation(fType)) {
                switch (fType) {
                    case FormationType.Squadron:
                        assignedSquadron = mySquadron;
                        break;
                    case FormationType.Formation:
                        assignedFormation = myFormation;
                        break;
                    case FormationType.GroupFormation:
                        assignedFormationGroup = myFormationGroup;
                        break;
                }

                if (!(getMyFormation(fType).ships.Contains(ops)))
                    getMyFormation(fType).addShip(ops);
            }
        }

        /// <summary>
        /// Returns the ship to its own group formation before unregistering that formation, taking
        /// it out of any other ship's group list first.
        /// </summary>
        public void unregister() {
            if (!isAssignedToOwn(FormationType.GroupFormation))
                assignTo(myFormationGroup);
            myFormationGroup.unRegister();
        }

        public bool isAssignedToOwn(FormationType fType) {
            return getAssignedFormation(fType) == getMyFormation(fType);
        }

        public bool isAssignedToOwnForAll() {
            return isAssignedToOwn(FormationType.Squadron) && isAssignedToOwn(FormationType.Formation) && isAssignedToOwn(FormationType.GroupFormation);
        }

        /// <summary>
        /// Returns the node of whichever ship owns the currently assigned squadron.
        /// </summary>
        public FormationNode getSquadronLeader() {
            return getAssignedFormation(FormationType.Squadron).GetOwner().formationNode;
        }

        /// <summary>
        /// Returns the first level, in enum order, where the ship is in another ship's formation.
        /// If it is in its own formation at every level, its own Formation-level formation is
        /// returned.
        /// </summary>
        public Formation getLowestFormationAssignment() {
            Formation returnFor = null;
            foreach (FormationType fType in formationEnumValues) {
                if (!isAssignedToOwn(fType)) {
                    return getAssignedFormation(fType);
                }
            }
            if (returnFor == null)
                returnFor = getMyFormation(FormationType.Formation);
            return returnFor;
        }

        /// <summary>
        /// The first ship acts as owner: it is put back in its own formation of fType and that
        /// formation's shape is set, then every other ship joins it. With ships A, B and C, A's
        /// formation gets all three and is returned; an empty list returns null and changes
        /// nothing.
        /// </summary>
        public static Formation putInFormation(List<OperationsControl> opsList, FormationShapes shape = FormationShapes.Line, FormationType fType = FormationType.Formation) {
            for (int i = 0; i < opsList.Count; i++) {
                if (i == 0) {
                    opsList[i].formationNode.assignToOwn(fType);
                    opsList[i].formationNode.getMyFormation(fType).setShape(shape);
                }
                else {
                    opsList[i].formationNode.assignTo(opsList[0].formationNode.getMyFormation(fType));
                }
            }

            if (opsList.Count > 0)
                return opsList[0].formationNode.getMyFormation(fType);
            return null;
        }

        /// <summary>
        /// Walks the levels in enum order and skips every level up to and including fType. At each
        /// later level where ops is in a foreign formation, this node joins that same formation,
        /// using ops's index in its ship list as the insert index.
        /// </summary>
        public void inheritHigherFormationAssignmentsFrom(OperationsControl ops, FormationType fType) {
            bool shouldInherit = true;
            foreach (FormationType item in formationEnumValues) {
                if (!shouldInherit && !ops.formationNode.isAssignedToOwn(item)) {
                    int insertIndex = ops.formationNode.getAssignedFormation(item).ships.IndexOf(ops);
                    assignTo(ops.formationNode.getAssignedFormation(item), insertIndex);
                }
                if (item == fType)
                    shouldInherit = false;
            }
        }

        /// <summary>
        /// Each assigned formation must be non-null and have an owner, since only the owner's
        /// refName is saved.
        /// </summary>
        public FormationNodeStateData exportStateData() {
            FormationNodeStateData returnFor = new FormationNodeStateData() {
                mySquadron = mySquadron.exportStateData(),
                myFormation = myFormation.exportStateData(),
                myFormationGroup = myFormationGroup.exportStateData(),

                assignedSquadron = assignedSquadron.GetOwner().databaseShip.shipStock.refName,
                assignedFormation = assignedFormation.GetOwner().databaseShip.shipStock.refName,
                assignedFormationGroup = assignedFormationGroup.GetOwner().databaseShip.shipStock.refName
            };
            return returnFor;
        }

        public void importStateData(FormationNodeStateData fnsd) {
            mySquadron.importStateData(fnsd.mySquadron);
            myFormation.importStateData(fnsd.myFormation);
            myFormationGroup.importStateData(fnsd.myFormationGroup);

            // An assignment resolves to the named ship's own formation at that level. An empty
            // name leaves the field as it is, which for a freshly constructed node is its own
            // formation.
            if (fnsd.assignedSquadron != "") {
                assignedSquadron = ShipStock.findByRefName(fnsd.assignedSquadron).ops.formationNode.mySquadron;
            }
            if (fnsd.assignedFormation != "") {
                assignedFormation = ShipStock.findByRefName(fnsd.assignedFormation).ops.formationNode.myFormation;
            }
            if (fnsd.assignedFormationGroup != "") {
                assignedFormationGroup = ShipStock.findByRefName(fnsd.assignedFormationGroup).ops.formationNode.myFormationGroup;
            }
        }
    }
}
