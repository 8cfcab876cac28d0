/*
 * Writes the current match state to an autosave file without freezing the game. The state is
 * exported and then turned into a JSON object by a coroutine that calls continueAutoSave when it
 * is done. The JSON is printed to text in slices sized to the frame budget and written to disk.
 * autoSaveInProgress blocks overlapping saves from the start call until the file is written.
 */
using JALNERO.Core.Data.GameState;
using Defective.JSON;
using JALNERO.Core.Supervisor;
using JALNERO.Sys;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace JALNERO.Core.CampaignManager
{
    public class AutosaveController : MonoBehaviour
    {
        bool autoSaveInProgress = false;
        Paths paths;

        float maxFrameWait = 0.014f;

        private void Awake()
        {
            paths = new Paths();
            autoSaveInProgress = false;
        }

        /// <summary>
        /// Returns false and does nothing while a save is still running; the save directory is
        /// created first so the final write has a folder.
        /// </summary>
        public bool startAutoSave()
        {
            if (!autoSaveInProgress) {
                Directory.CreateDirectory(paths.getSavePath());

                float stageStart = Time.realtimeSinceStartup;

                StateData stateData = Service<SupervisorService>.GetInstance().match.state.exportStateData();
                
                Debug.Log("Collect data: " + (Time.realtimeSinceStartup - stageStart).ToString());

                stageStart = Time.realtimeSinceStartup;

                // The flag is set before the coroutine starts, since a small save may finish at
                // once; it is cleared only at the end of finishAutosave.
                autoSaveInProgress = true;
  
                StartCoroutine(stateData.getJSONObjectCoroutine(false, continueAutoSave, true));

                Debug.Log("Create JSON start: " + (Time.realtimeSinceStartup - stageStart).ToString());

                return true;
            }
            return false;
        }  
        
        /// <summary>
        /// Callback for getJSONObjectCoroutine; runs the text stage as its own coroutine.
        /// </summary>
        public void continueAutoSave(JSONObject jsonData)
        {
            StartCoroutine(finishAutosave(jsonData));
        }

        public IEnumerator finishAutosave(JSONObject jsonData)
        {
            float time = Time.realtimeSinceStartup;

            float frameTime = Time.realtimeSinceStartup;
            IEnumerator<string> stringifyTask = jsonData.PrintAsync(false).GetEnumerator();
            // Each MoveNext does one slice of printing, and a frame is yielded once 0.014 s has
            // passed since the last yield.
            while (stringifyTask.MoveNext())
            {
                if (Time.realtimeSinceStartup > frameTime + maxFrameWait)
                {
                    yield return null;
                    frameTime = Time.realtimeSinceStartup;
                }
            }
            string jsonOutput = stringifyTask.Current;

            Debug.Log("Convert to string: " + (Time.realtimeSinceStartup - time).ToString());

            time = Time.realtimeSinceStartup;

            // The file name is fixed, so each autosave overwrites the previous one.
            File.WriteAllText(paths.getSavePath() + "/autosave." + StateData.extension, jsonOutput);

            Debug.Log("Save file: " + (Time.realtimeSinceStartup - time).ToString());

            autoSaveInProgress = false;
        }
    }
}
