/*
 * Loads a level into the running game in two chained coroutines. The first loads either the
 * level's own scene or, with no level, the theme's background scene additively and makes it
 * active; it then starts the second on the supplied MonoBehaviour and ends without waiting for it.
 * The second instantiates the game prefabs, wires engine, display and input together, applies
 * theme materials, registers synced display objects, then shifts the containers and cameras to the
 * level's focus point and camera settings.
 */
using System.Collections;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Causality.Game;
using Causality.Game.Display;
using Causality.IO;
using Causality.Model;
using Causality.Model.Data;


using System;

namespace Causality.Game
{
    public static class GameLevelLoader
    {
        public static IEnumerator RoutineLoadLevel(LevelVO level, string levelData, ThemeVO theme, MonoBehaviour loader)
        {
            if(level != null)
            {
                // Additive loading keeps the scenes already open; SetActiveScene follows the load
                // so objects created afterwards are placed in the new scene.
                yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(level.scene, LoadSceneMode.Additive);
                UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName(level.scene));
                yield return null;
            }
            else
            {
                yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(theme.backgroundScene, LoadSceneMode.Additive);
                UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName(theme.backgroundScene));
                yield return null;

            }

            // Runs on loader, so stopping or destroying loader stops the component setup too.
            loader.StartCoroutine(RoutineLoadComponents(levelData, theme));
        }

        static IEnumerator RoutineLoadComponents(string levelData, ThemeVO theme)
        {
            var containerConnections = UtilsGeneric.InstantiateFromResource(ResourceDefs.kPrefabsGame + "PrefabConnectionMeshRenderer");
            var containerTiles = UtilsGeneric.InstantiateFromResource(ResourceDefs.kPrefabsGame + "PrefabLevelMeshRenderer");
            var containerElements = UtilsGeneric.InstantiateFromResource(ResourceDefs.kPrefabsGame + "PrefabGameController");
            var sceneComponents = UtilsGeneric.InstantiateFromResource<SceneComponents>(ResourceDefs.kPrefabsGame + "PrefabSceneComponents");
            sceneComponents.Setup();
            sceneComponents.cameraGame.backgroundColor = new Color32(0, 0, 0, 255);

            // Found by type after the prefabs are instantiated; FindObjectOfType returns null if
            // none is active, and the calls below would then throw.
            var engine = UnityEngine.Object.FindObjectOfType<GameEngine>();
            var display = UnityEngine.Object.FindObjectOfType<GameDisplay>();
            var inputController = UnityEngine.Object.FindObjectOfType<GameInputController>();
            yield return null;

            // UpdateMaterials runs before the level loads, while UpdateMaterialControllers waits
            // until a frame after engine, display and input are set up.
            var materials = Resources.Load<ThemeMaterials>(ResourceDefs.kData + "ThemeMaterials");
            materials.UpdateMaterials(theme);

            engine.Load(levelData);
            display.Configure(engine, sceneComponents, theme);
            inputController.Setup(engine, display);
            yield return null;

            materials.UpdateMaterialControllers(theme);

            var synced = UnityEngine.Object.FindObjectsOfType<AbstractGameDisplaySynced>();
            var i = 0;
            var l = synced.Length;
            for (; i < l; i++)
            {
                synced[i].SetDisplay(display, theme);
            }
            display.SetSyncList(synced);

            var focusPoint = engine.levelData.cameraFocusPoint;
            var floorCentre = GameDefs.GetWorldPosition((int)focusPoint.x, (int)focusPoint.y);
            // Moves the focus tile to tile (2, 2). Example: focus (3, 5) gives floorCentre (6, 0,
            // 10) and offset (-2, 0, -6), so the focus lands at world (4, 0, 4).
            var offset = -new Vector3(floorCentre.x - GameDefs.kTileSize * 2, 0, floorCentre.z - GameDefs.kTileSize * 2);

            containerConnections.transform.localPosition = offset;
            containerTiles.transform.localPosition = offset;
            containerElements.transform.localPosition = offset;

            // Both cameras get the level's ortho size and the same position, taken from cameraGame
            // and raised by cameraYOffset.
            if(Singleton<DisplayController>.instance.GetScaleGameCamera())
            {
                sceneComponents.cameraGame.orthographicSize = engine.levelData.cameraOrthoSize;
                sceneComponents.cameraGameTop.orthographicSize = engine.levelData.cameraOrthoSize;

                var p = sceneComponents.cameraGame.transform.position;
                p.y += engine.levelData.cameraYOffset;

                sceneComponents.cameraGame.transform.position = p;
                sceneComponents.cameraGameTop.transform.position = p;
            }

            yield return null;
        }
    }
}
