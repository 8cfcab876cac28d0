/*
 * Reflects over script command classes to map stored parameter data onto their public fields. Each
 * method turns the command's name into a type by formatting it into the pool pattern and calling
 * Type.GetType. It then scans that type's public members for MapsToParameterAttribute, alone or
 * paired with a location, mission or required-field marker. The lookups return a member name or
 * null. fillUnspecifiedFields instead writes field defaults into the command's parameter data,
 * using getParameterCount to judge whether any slots can be missing. ConditionInfo reuses
 * getParameterCount for condition types.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

using JALNERO.Core.Data;
using JALNERO.Core.Data.DFScript;
using JALNERO.Core.Attributes;

using JALNERO.Core.DFScript.Exceptions;

namespace JALNERO.Core.DFScript.Common {
    public class CommandInfo {
        /// <summary>
        /// Returns the name of the first public member whose mapped index equals index, or null
        /// when none does. commandPoolNameSpace is a format pattern whose {0} receives the command
        /// name, so "Pool.{0}" with command "TutorialMessage" looks up "Pool.TutorialMessage".
        /// </summary>
        public static string getParameterNameByIndex(DFScriptController.CommandData command, string commandPoolNameSpace, int index) {
            string commandName = command.command;
            var myType = Type.GetType( string.Format(commandPoolNameSpace, commandName ) );

            // Type.GetType returns null rather than throwing when no such type exists, so this
            // check is what turns a bad name into UnknownCommandException.
            if(myType == null) {
                throw new UnknownCommandException("Unknown command: " + string.Format(commandPoolNameSpace, commandName));
            }

            // GetMembers lists public members only and in no guaranteed order, so if two members
            // declared the same index, which one is returned is not fixed.
            System.Reflection.MemberInfo[] info = myType.GetMembers();

            for(int i  = 0; i < info.Length; i ++) {
                object[] attributes = info[i].GetCustomAttributes(true);
                MapsToParameterAttribute mpAttr = null;

                // Keeps the first MapsToParameterAttribute found on the member; the null guard
                // stops later ones from replacing it.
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
        /// Counts public members carrying MapsToParameterAttribute, whatever their indices, so gaps
        /// or repeats do not change the count. SpawnItemGroupAtPosition maps indices 0 to 12 and
        /// counts 13. BaseCommand.delay has no such attribute and is not counted.
        /// </summary>
        public static int getParameterCount(Type commandType) {
            int count = 0;

            System.Reflection.MemberInfo[] info = commandType.GetMembers();

            for(int i  = 0; i < info.Length; i ++) {
                object[] attributes = info[i].GetCustomAttributes(true);
                MapsToParameterAttribute mpAttr = null;

                foreach(var attr in attributes) {
                    if(mpAttr == null) {
                        mpAttr = attr as MapsToParameterAttribute;
                    }
                }

                if(mpAttr != null) {
                    count ++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the first mapped member that is also marked IsLocationFieldAttribute, or null.
        /// Both attributes must sit on the same member; a location marker on an unmapped member is
        /// not returned.
        /// </summary>
        public static string getLocationParameter(DFScriptController.CommandData command, string commandPoolNameSpace) {
            string commandName = command.command;
            var myType = Type.GetType( string.Format(commandPoolNameSpace, commandName ) );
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
        /// Same scan as getLocationParameter, matching IsMissionFieldAttribute instead of the
        /// location marker.
        /// </summary>
        public static string getMissionParameter(DFScriptController.CommandData command, string commandPoolNameSpace) {
            string commandName = command.command;
            var myType = Type.GetType( string.Format(commandPoolNameSpace, commandName ) );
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
        /// Writes a default into each mapped parameter that is null or empty in
        /// command.parameterData, storing it as a string and changing command in place. The default
        /// comes from a freshly constructed instance of the command type, made through its
        /// parameterless constructor.
        /// </summary>
        public static void fillUnspecifiedFields(DFScriptController.CommandData command, string commandPoolNameSpace) {
            string commandName = command.command;
            var myType = Type.GetType( string.Format(commandPoolNameSpace, commandName ) );

            if(myType == null) {
                throw new UnknownCommandException("Unknown command: " + string.Format(commandPoolNameSpace, commandName));
            }

            System.Reflection.MemberInfo[] allMembersInfo = myType.GetMembers();

            // Filling runs only when the type maps more parameters than the data holds. With
            // SpawnItemGroupAtPosition's 13 mapped fields and 11 stored entries the loop runs.
            // With 13 stored entries nothing is filled, even if some of them are empty.
            if(getParameterCount(myType) > command.parameterData.parameters.Count) {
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
                        if(command.parameterData.IsNullOrEmpty(allMembersInfo[i].Name)) {
                            // A new instance is made for each member, so the value is the field's
                            // initializer or its type default. startingHull gives 1.0f, stored as
                            // "1", and allowNewOrders gives "True". The cast requires each mapped
                            // member to be a field.
                            object fieldValue = ((System.Reflection.FieldInfo)allMembersInfo[i]).GetValue(Activator.CreateInstance(myType));
                            // Unset reference fields such as itemGroup yield null and leave the
                            // slot empty. An empty-string initializer is non-null, so it is still
                            // written.
                            if(fieldValue != null) {
                                command.parameterData.setValue(allMembersInfo[i].Name, fieldValue.ToString());
                            }
                        }
                    }
                }
            }
        }
    }
}
