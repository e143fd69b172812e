/*
 * Holds folder prefixes for loading resources, grouped as audio, data, textures, materials and
 * prefabs. Each value ends with a slash, so a file name can be appended directly.
 */
using UnityEngine;

namespace Causality
{
    public static class ResourceDefs
    {
        public const string kAudio = "Audio/";
        /// <summary>
        /// Nested folders spell out their full path rather than being built from the parent
        /// constant.
        /// </summary>
        public const string kAudioSFX = "Audio/SFX/";
        public const string kAudioMusic = "Audio/Music/";

        public const string kData = "Data/";
        public const string kDataLevels = "Data/Levels/";
        public const string kDataLevelSets = "Data/LevelSets/";

        public const string kTextures = "Textures/";
        public const string kMaterials = "Materials/";

        public const string kPrefabs = "Prefabs/";
        public const string kPrefabsGame = "Prefabs/Game/";
        /// <summary>
        /// Prefab subfolders split game components, display, tutorials and view components under
        /// separate paths.
        /// </summary>
        public const string kPrefabsGameComponents = "Prefabs/Game/Components/";
        public const string kPrefabsGameDisplay = "Prefabs/Game/Display/";
        public const string kPrefabsGameTutorials = "Prefabs/Game/Tutorials/";
        public const string kPrefabsView = "Prefabs/View/";
        public const string kPrefabsViewComponents = "Prefabs/View/Components/";
    }
}
