/*
 * Looks up the ship shaders once, in the constructor, under six fixed names, and builds one
 * material from the outline shader.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALNERO.Core.Supervisor
{
    /// <summary>
    /// Shaders and materials shared by every ship, looked up by name.
    /// </summary>
    public class SupervisorMedia
    {
        public Dictionary<string, Shader> starshipShaders = new Dictionary<string, Shader>();
        public Dictionary<string, Material> starshipMaterials = new Dictionary<string, Material>();

        public SupervisorMedia()
        {
            foreach (string name in new[] { "outline", "schematic", "normal", "hybrid", "hybridEmission", "pbr" })
            {
                starshipShaders[name] = Shader.Find(name);
            }
            // Only the outline material is made here; after construction starshipMaterials holds
            // no other entry.
            starshipMaterials["outline"] = new Material(starshipShaders["outline"]);
        }
    }
}
