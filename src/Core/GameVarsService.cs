/*
 * Holds named tuning values in two typed dictionaries that the constructor fills; the getters look
 * values up by key, so asking for an unregistered key throws KeyNotFoundException.
 */
using JALNERO.Core.GBInput;
using JALNERO.Sys;
using JALNERO.Console;
using UnityEngine;
using UnityEngine.Localization;
using Defective.JSON;
using JALNERO.Core.Database;
using UnityEngine.Audio; 
using System.Collections.Generic;

namespace JALNERO.Core {
    public class GameVarsService {
        private Dictionary<string, int> ints = new Dictionary<string, int>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        public GameVarsService() {
            // This is the only value registered, so the ints dictionary starts empty.
            floats.Add("shipExplosionOverlap", 1.0f);
        }

        public int getInt(string key) {
            return ints[key];
        }

        public float getFloat(string key) {
            return floats[key];
        }
    }
}
