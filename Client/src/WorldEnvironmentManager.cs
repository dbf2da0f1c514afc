/*
 * Switches the skybox material between its two blend states by world: 0 for no world or the world
 * named Void Nexus, and 1 for every other world.
 */
using UnityEngine;
using VoidKingdoms.Game;

public class WorldEnvironmentManager : MonoBehaviour
{
    [SerializeField]
    private Material skyboxMaterial;

    public void SetWorld(World world)
    {
        if (world == null || world.Name == "Void Nexus")
        {
            SetSkyboxBlend(0.0f);
        }
        else
        {
            SetSkyboxBlend(1.0f);
        }
    }

    private void SetSkyboxBlend(float factor)
    {
        skyboxMaterial.SetFloat("_BlendFactor", factor);
    }

    /// <summary>
    /// Puts the blend back to 0 on quit, since runtime edits to a material asset persist in the
    /// editor.
    /// </summary>
    private void OnApplicationQuit()
    {
        skyboxMaterial.SetFloat("_BlendFactor", 0.0f);
    }
}
