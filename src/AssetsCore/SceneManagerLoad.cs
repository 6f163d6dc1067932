/*
 * Runs in the "Loader" scene and loads the scene named by SceneManager.Instanse.LastLevel in the
 * background, optionally freeing memory first. Start launches DoWork. DoWork waits for
 * UnloadResources if _unloadResources is set, then starts the async load and decides when the new
 * scene may activate. Activation happens as soon as loading allows if _allowSceneActivation is
 * set. If _waitForReadyToStart is set, activation is held until other code sets ReadyToStart,
 * which Update checks every frame. If neither is set, load() turns activation back on straight
 * away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetsCore;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace AssetsCore
{
    public class SceneManagerLoad : MonoBehaviour
    {
        [SerializeField] private bool _unloadResources;
        [SerializeField] private bool _waitForReadyToStart = false;
        /// <summary>
        /// Set by other code. It has effect only while _waitForReadyToStart is true, and only once
        /// the load has started.
        /// </summary>
        public bool ReadyToStart = false;
        [SerializeField] private bool _allowSceneActivation = true;

        /// <summary>
        /// Null until DoWork starts the load, so Update cannot touch it before then.
        /// </summary>
        private AsyncOperation async;

        void Start()
        {
            StartCoroutine(DoWork());
        }

        IEnumerator DoWork()
        {
            string lastLevel = SceneManager.Instanse.LastLevel;
            if (_unloadResources)
            {
                // The load starts only after cleanup has fully finished, including both 0.3 s
                // pauses.
                yield return StartCoroutine(UnloadResources());
            }

            async = Application.LoadLevelAsync(lastLevel);

            if (!_waitForReadyToStart)
            {
                async.allowSceneActivation = _allowSceneActivation;
            }
            else
            {
                // Activation is held here. Update releases it once ReadyToStart becomes true.
                async.allowSceneActivation = false;
            }

            // Only in this case is activation false at this point, and load() sets it back to
            // true.
            if (!_allowSceneActivation && !_waitForReadyToStart)
                StartCoroutine(load());
        }

        /// <summary>
        /// Pauses 0.3 s, then destroys sprite-collection instances and loose internal objects. It
        /// then runs two GC passes and waits for finalizers, polls Resources.UnloadUnusedAssets
        /// once per frame until it is done, and pauses 0.3 s more.
        /// </summary>
        IEnumerator UnloadResources()
        {
            yield return new WaitForSeconds(0.3f);

            DestroyDisconnectedResources();
            GC.Collect();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            var unloadResources = Resources.UnloadUnusedAssets();
            while (!unloadResources.isDone)
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.3f);
        }

        IEnumerator load()
        {
            async.allowSceneActivation = true;

            // Ends when the operation is done or progress reaches 0.9, whichever comes first.
            while (!async.isDone)
            {
                if (async.progress >= 0.9f)
                    break;
                yield return null;
            }
        }

        public void DestroyDisconnectedResources()
        {
            // Snapshot of every loaded object, including ones not in any scene. It is filtered
            // later by DestroyInternalObjects.
            var allObjects = new List<Object>(Resources.FindObjectsOfTypeAll(typeof(Object)));
            tk2dSpriteCollectionData[] allSpriteCollections =
                Resources.FindObjectsOfTypeAll(typeof (tk2dSpriteCollectionData)) as tk2dSpriteCollectionData[];

            foreach (var spriteCollection in allSpriteCollections)
            {
                if (spriteCollection.needMaterialInstance)
                {
                    if (spriteCollection.textureInsts != null)
                    {
                        foreach (var textureInst in spriteCollection.textureInsts)
                        {
                            // Destroyed instances are taken out of the snapshot, so
                            // DestroyInternalObjects does not destroy them a second time.
                            if (allObjects.Contains(textureInst))
                                allObjects.Remove(textureInst);
                            DestroyImmediate(textureInst);
                        }
                        // Nulling the arrays stops a later pass from meeting the destroyed entries
                        // again.
                        spriteCollection.textureInsts = null;
                    }
                    if (spriteCollection.materialInsts != null)
                    {
                        foreach (var materialInst in spriteCollection.materialInsts)
                        {
                            if (allObjects.Contains(materialInst))
                                allObjects.Remove(materialInst);
                            DestroyImmediate(materialInst);
                        }
                        spriteCollection.materialInsts = null;
                    }
                }
            }
            DestroyInternalObjects(allObjects.ToArray());
        }

        void DestroyInternalObjects(Object[] allObjects)
        {
            foreach (var obj in allObjects)
            {
                // An index of 0 means the name begins with the internal prefix.
                if (obj.name.IndexOf(tk2dSpriteCollectionData.internalResourcePrefix) == 0)
                {
                    DestroyImmediate(obj);
                }
            }
        }

        protected virtual void DoUnloadResources()
        {

        }

        void Update()
        {
            if (_waitForReadyToStart && ReadyToStart && async != null)
                async.allowSceneActivation = true;
        }

    }
}
