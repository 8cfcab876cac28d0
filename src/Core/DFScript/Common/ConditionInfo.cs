/*
 * Mirrors CommandInfo for script conditions, mapping a condition's stored parameter data onto the
 * public fields of its condition class. The class name is condition.conditionType with "Condition"
 * appended, resolved through Type.GetType. Each method then scans public members for
 * MapsToParameterAttribute, optionally paired with a location, mission or required-field marker.
 * The lookups return a member name or null. fillUnspecifiedFields writes field defaults into the
 * condition's parameter data, relying on CommandInfo.getParameterCount to judge whether any slots
 * can be missing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Attributes;

using JALNERO.Core.DFScript.Exceptions;

namespace JALNERO.Core.DFScript.Common {
    public class ConditionInfo {
        /// <summary>
        /// Returns the first public member whose mapped index equals index, or null. Because of the
        /// suffix, conditionType "X" with pattern "Pool.{0}" resolves "Pool.XCondition".
        /// </summary>
        public static string getParameterNameByIndex(DFScriptController.ConditionData condition, string conditionPoolNameSpace, int index) {
            string conditionName = condition.conditionType;
            var myType = Type.GetType( string.Format(conditionPoolNameSpace, conditionName + "Condition" ) );
            System.Reflection.MemberInfo[] info = myType.GetMembers();

            for(int i  = 0; i < info.Length; i ++) {
                object[] attributes = info[i].GetCustomAttributes(true);
                MapsToParameterAttribute mpAttr = null;

                foreach(var attr in attributes) {
                    if(mpAttr == null) {
                        mpAttr = attr as MapsToParameterAttribute;
                    }
                }

                if(mpAttr != null) {
                    if(mpAttr.index == index) {
                        return info[i].Name;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first member carrying both MapsToParameterAttribute and
        /// IsLocationFieldAttribute, or null.
        /// </summary>
        public static string getLocationParameter(DFScriptController.ConditionData condition, string conditionPoolNameSpace) {
            string conditionName = condition.conditionType;
            // The type name here is the plain join of conditionPoolNameSpace, a dot and the
            // suffixed name, so this method expects a bare namespace rather than a {0} pattern.
            // For example, "Pool" with "X" looks up "Pool.XCondition".
            var myType = Type.GetType( conditionPoolNameSpace + "." + conditionName + "Condition");
            System.Reflection.MemberInfo[] info = myType.GetMembers();

            for(int i  = 0; i < info.Length; i ++) {
                object[] attributes = info[i].GetCustomAttributes(true);
                IsLocationFieldAttribute locationAttr = null;
                MapsToParameterAttribute mpAttr = null;

                foreach(var attr in attributes) {
                    if(mpAttr == null) {
                        mpAttr = attr as MapsToParameterAttribute;
                    }
                    if(locationAttr == null) {
                        locationAttr = attr as IsLocationFieldAttribute;
                    }
                }

                if(mpAttr != null && locationAttr != null) {
                    return info[i].Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as getLocationParameter, matching IsMissionFieldAttribute, but it resolves the
        /// type through the {0} pattern.
        /// </summary>
        public static string getMissionParameter(DFScriptController.ConditionData condition, string conditionPoolNameSpace) {
            string conditionName = condition.conditionType;
            var myType = Type.GetType( string.Format(conditionPoolNameSpace, conditionName + "Condition" ) );

            System.Reflection.MemberInfo[] info = myType.GetMembers();

            for(int i  = 0; i < info.Length; i ++) {
                object[] attributes = info[i].GetCustomAttributes(true);
                IsMissionFieldAttribute missionAttr = null;
                MapsToParameterAttribute mpAttr = null;

                foreach(var attr in attributes) {
                    if(mpAttr == null) {
                        mpAttr = attr as MapsToParameterAttribute;
                    }
                    if(missionAttr == null) {
                        missionAttr = attr as IsMissionFieldAttribute;
                    }
                }

                if(mpAttr != null && missionAttr != null) {
                    return info[i].Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes defaults into mapped parameters that are null or empty in
        /// condition.parameterData. It throws UnknownConditionException when the suffixed name
        /// resolves to no type.
        /// </summary>
        public static void fillUnspecifiedFields(DFScriptController.ConditionData condition, string conditionPoolNameSpace) {
            string conditionName = condition.conditionType;
            var myType = Type.GetType( string.Format(conditionPoolNameSpace, conditionName + "Condition" ) );

            if(myType == null) {
                throw new UnknownConditionException("Unknown condition: " + string.Format(conditionPoolNameSpace, conditionName + "Condition"));
            }

            System.Reflection.MemberInfo[] allMembersInfo = myType.GetMembers();

            // Filling runs only when the condition type maps more parameters than the data already
            // holds.
            if(CommandInfo.getParameterCount(myType) > condition.parameterData.parameters.Count) {
                for(int i  = 0; i < allMembersInfo.Length; i ++) {
                    object[] attributes = allMembersInfo[i].GetCustomAttributes(true);
                    ValidationIsRequiredFieldAttribute validationIsRequiredAttr = null;
                    MapsToParameterAttribute mpAttr = null;

                    foreach(var attr in attributes) {
                        if(mpAttr == null) {
                            mpAttr = attr as MapsToParameterAttribute;
                        }
                        if(validationIsRequiredAttr == null) {
                            validationIsRequiredAttr = attr as ValidationIsRequiredFieldAttribute;
                        }
                    }

                    if(mpAttr != null) {
                        if(condition.parameterData.IsNullOrEmpty(allMembersInfo[i].Name)) {
                            // Condition classes are built through a two-argument constructor with
                            // both arguments null. Each default read here is whatever the field
                            // holds after that constructor runs.
                            object fieldValue = ((System.Reflection.FieldInfo)allMembersInfo[i]).GetValue(Activator.CreateInstance(myType, new object[2]));
                            if(fieldValue != null) {
                                condition.parameterData.setValue(allMembersInfo[i].Name, fieldValue.ToString());
                            }
                        }
                    }
                }
            }
        }
    }
}
