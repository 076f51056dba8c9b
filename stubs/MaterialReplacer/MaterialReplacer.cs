// Replacement for the MaterialReplacer helper: records a prefab for a shader swap, and when the
// game's start-up runs (ObjectDB.Awake), its renderers' materials get the shader of that type.
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

public static class MaterialReplacer
{
    public enum ShaderType
    {
        PieceShader,
        VegetationShader,
        RockShader,
        RugShader,
        GrassShader,
        CustomCreature,
        UseUnityShader
    }

    private static readonly Dictionary<GameObject, ShaderType> ObjectsForShaderReplace = new();
    private static Harmony _harmony;

    public static IReadOnlyDictionary<GameObject, ShaderType> Registered => ObjectsForShaderReplace;

    public static void RegisterGameObjectForShaderSwap(GameObject go, ShaderType type)
    {
        ObjectsForShaderReplace[go] = type;
        if (_harmony != null) return;
        _harmony = new Harmony("org.bepinex.helpers.MaterialReplacer");
        _harmony.Patch(AccessTools.DeclaredMethod(typeof(ObjectDB), nameof(ObjectDB.Awake)), postfix: new HarmonyMethod(AccessTools.DeclaredMethod(typeof(MaterialReplacer), nameof(ReplaceAllMaterialsWithOriginal))));
    }

    private static void ReplaceAllMaterialsWithOriginal()
    {
        foreach (KeyValuePair<GameObject, ShaderType> pair in ObjectsForShaderReplace)
        {
            if (pair.Key == null) continue;
            string shaderName = pair.Value switch
            {
                ShaderType.PieceShader => "Custom/Piece",
                ShaderType.VegetationShader => "Custom/Vegetation",
                ShaderType.RockShader => "Custom/StaticRock",
                ShaderType.RugShader => "Custom/Rug",
                ShaderType.GrassShader => "Custom/Grass",
                ShaderType.CustomCreature => "Custom/Creature",
                _ => "Standard"
            };
            foreach (Renderer renderer in pair.Key.GetComponentsInChildren<Renderer>(true))
                foreach (Material material in renderer.sharedMaterials)
                    if (material != null) material.shader = Shader.Find(shaderName);
        }
    }
}
