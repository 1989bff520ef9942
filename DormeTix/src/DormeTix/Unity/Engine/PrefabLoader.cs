/*
 * Keeps one persistent loader object that pulls GameObject prefabs from Resources into static
 * caches and instantiates them on request. Awake enforces a single instance kept across scene
 * loads, and Start indexes the inspector groups by key and starts loading the essential bundle.
 * LoadGroupAsync and UnloadGruopAsync run the Loader and Unloader coroutines on that instance,
 * gated by the busy flags and reporting 0 to 1 through the progress events. Load and Import read
 * the caches synchronously and fall back to Resources.Load, and because all caches and flags are
 * static they outlive any one instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using DormeTix.CSharp.System;
using DormeTix.CSharp.System.Collections;

namespace DormeTix.Unity.Engine
{
    public class PrefabLoader : MonoBehaviour
    {
        /// <summary>
        /// Reserved key for the essential bundle; it is also PrefabPathBundle's default key, so a
        /// group left at the default registers as "Essential" and UnloadGruopAsync will always
        /// refuse it.
        /// </summary>
        private const string KEY_ESSENTIAL = "Essential";

        /// <summary>
        /// Essential 에셋들의 패스
        /// </summary>
        [SerializeField]
        private PrefabPathBundle _essentialPaths;

        /// <summary>
        /// 그룹들의 패스들
        /// </summary>
        [SerializeField]
        private List<PrefabPathBundle> _groupPaths;

        // 프로퍼티
        public static PrefabLoader instance { get; private set; }

        private static Dictionary<string, PrefabPathBundle> _groupPathDictionary { get; } = new Dictionary<string, PrefabPathBundle>();

        /// <summary>
        /// Filled only by the essential load in Start; nothing in this class removes entries, so
        /// Unload and Unloader leave essential prefabs cached.
        /// </summary>
        private static Dictionary<string, GameObject> _essentialObjects { get; } = new Dictionary<string, GameObject>();

        /// <summary>
        /// Prefabs from group loads and synchronous Load, keyed by resource path and shared by all
        /// groups, so a path listed in two groups is one entry; Load may store null for a path that
        /// does not resolve.
        /// </summary>
        private static Dictionary<string, GameObject> _loadedObjects { get; } = new Dictionary<string, GameObject>();

        /// <summary>
        /// 로딩이 진행중인지 여부
        /// </summary>
        public static bool isLoaderBusy { get; set; } = false;

        /// <summary>
        /// Key of the group being loaded, set before its coroutine starts and cleared when Loader
        /// finishes; UnloadGruopAsync refuses this key.
        /// </summary>
        private static string _loadingGroupKey;

        /// <summary>
        /// 언로딩이 진행중인지 여부
        /// </summary>
        public static bool isUnloaderBusy { get; set; } = false;

        public static UnityEvent<float> onLoadProgress { get; } = new UnityEvent<float>();

        public static UnityEvent<float> onUnloadProgress { get; } = new UnityEvent<float>();

        /// <summary>
        /// 에셋 로딩의 스레드 우선순위
        /// </summary>
        public static ThreadPriority backgroundLoadingPriority
        {
            get
            {
                return Application.backgroundLoadingPriority;
            }
            set
            {
                Application.backgroundLoadingPriority = value;
            }
        }

        #region /* --- Override --- */
        private void Awake()
        {
            // A second loader destroys its own GameObject and returns before touching instance,
            // leaving the first one as the singleton.
            if (instance)
            {
                Destroy(this.gameObject);
                return;
            }
            instance = this;

            // 이름과 Dont 설정
            this.name = nameof(PrefabLoader);
            DontDestroyOnLoad(this.gameObject);
        }

        private void Start()
        {
            // 그룹 패스 그룹 별 딕셔너리 할당
            if (!_groupPaths.IsNullOrEmpty())
            {
                foreach (PrefabPathBundle prefabPathBundle in _groupPaths)
                {
                    // Null bundles and empty keys are skipped, and a key already present keeps its
                    // first bundle; because the dictionary is static, a later instance's Start
                    // also leaves earlier keys in place.
                    if (prefabPathBundle != null
                        && !string.IsNullOrEmpty(prefabPathBundle.key)
                        && !_groupPathDictionary.ContainsKey(prefabPathBundle.key))
                    {
                        _groupPathDictionary.Add(prefabPathBundle.key, prefabPathBundle);
                    }
                }
            }

            // 필수 패스 에셋 로딩
            if (_essentialPaths != null)
            {
                // The essential load runs with isEssential true so results go to
                // _essentialObjects; unlike LoadGroupAsync, Start does not check isLoaderBusy
                // first.
                _loadingGroupKey = KEY_ESSENTIAL;
                StartCoroutine(Loader(_essentialPaths, true));
            }
        }

        protected void OnDestroy()
        {
            // Clears instance only when this object is the registered one, so the duplicate
            // destroyed in Awake does not wipe the real singleton.
            if (instance && instance.Equals(this))
            {
                instance = null;
            }
        }
        #endregion

        #region /* --- Loader / Coroutine --- */
        /// <summary>
        /// 주어진 경로의 오브젝트를 로드하는 코루틴
        /// </summary>
        private IEnumerator Loader(PrefabPathBundle prefabBundle, bool isEssential = false)
        {
            // A null bundle or empty list ends at once, without changing isLoaderBusy or raising
            // any progress event.
            if (prefabBundle == null || prefabBundle.paths.IsNullOrEmpty())
            {
                yield break;
            }

            // Set before the first yield, so while this load is pending LoadGroupAsync refuses
            // another; if every path is skipped the flag is set and cleared without yielding.
            isLoaderBusy = true;
            onLoadProgress?.Invoke(0);

            // 패스의 개수를 산출
            int pathCount = prefabBundle.paths.Count;
            // 한 단계의 퍼센티지
            float oneStepProgress = 1f / pathCount;

            for (int i = 0; i < pathCount; i++)
            {
                string path = prefabBundle.paths[i];

                // 패스가 유효하고 Essential 인 경우 Essential 딕셔너리에 없는 경우
                // 패스가 유효하고 Essential 이 아닌 경우 이미 로드된 오브젝트에 없는 경우
                if (!string.IsNullOrEmpty(path)
                    && ((isEssential && !_essentialObjects.ContainsKey(path))
                    || (!isEssential && !_loadedObjects.ContainsKey(path))))
                {
                    // 비동기 로딩
                    ResourceRequest result = Resources.LoadAsync<GameObject>(path);
                    // 현재 단계까지의 퍼센테이지를 산출
                    float stepProgress = oneStepProgress * i;

                    while (!result.isDone)
                    {
                        // Path i owns the slice starting at i / pathCount; the request's progress
                        // is scaled into that slice and clamped to 0..1, so with 4 paths, i = 2
                        // and request progress 0.5 this reports 0.5 / 4 + 0.5 = 0.625.
                        float progress = Math.Max(0, Math.Min(1, (result.progress / pathCount) + stepProgress));
                        onLoadProgress?.Invoke(progress);
                        yield return new WaitForSeconds(float.MinValue);
                    }

                    // A null asset, meaning no GameObject was found at the path, leaves the path
                    // uncached, so a later Load retries it synchronously.
                    if (result.asset) // 불러오기 성공했을 경우만
                    {
                        GameObject resource = (GameObject)result.asset;

                        if (isEssential)
                        {
                            _essentialObjects.Add(path, resource);
                        }
                        else
                        {
                            // The indexer tolerates a key that a synchronous Load added during the
                            // wait, overwriting it with this asset.
                            _loadedObjects[path] = resource;
                        }
                    }
                }
            }

            isLoaderBusy = false;
            _loadingGroupKey = null;

            onLoadProgress?.Invoke(1);
        }

        /// <summary>
        /// 로드된 오브젝트를 언로드하는 코루틴
        /// </summary>
        private IEnumerator Unloader(PrefabPathBundle prefabBundle)
        {
            if (prefabBundle == null || prefabBundle.paths.IsNullOrEmpty())
            {
                yield break;
            }

            isUnloaderBusy = true;
            onUnloadProgress?.Invoke(0);

            int pathCount = prefabBundle.paths.Count;
            float oneStepProgress = 1f / pathCount;

            for (int i = 0; i < pathCount; i++)
            {
                string path = prefabBundle.paths[i];

                // 패스가 유효하고 이미 로드된 오브젝트에 존재하는 경우
                if (!string.IsNullOrEmpty(path) && _loadedObjects.ContainsKey(path) && _loadedObjects[path] != null)
                {
                    // Removal is by path in the shared cache, so a prefab also listed by another
                    // loaded group is dropped for that group too; entries cached as null are left
                    // in place.
                    _loadedObjects.Remove(path);

                    // Reported only for removed paths, after removal: with 4 paths all present the
                    // values are 0, 0.25, 0.5 and 0.75, then 1 after the loop.
                    onUnloadProgress?.Invoke(Math.Max(0, Math.Min(1, oneStepProgress * i)));

                    yield return new WaitForSeconds(float.MinValue);
                }
            }

            // Frees assets no longer referenced; the AsyncOperation it returns is not awaited, so
            // the busy flag clears and 1 is sent while unloading may still run.
            Resources.UnloadUnusedAssets();

            isUnloaderBusy = false;
            onUnloadProgress?.Invoke(1);
        }
        #endregion

        #region /* --- Methods --- */
        /// <summary>
        /// 주어진 키의 그룹을 로드한다.
        /// </summary>
        public static bool LoadGroupAsync(string key)
        {
            // Returns whether a load was started, not finished; completion shows as isLoaderBusy
            // going false and onLoadProgress reporting 1.
            if (!instance || isLoaderBusy)
            {
                return false;
            }
            else if (string.IsNullOrEmpty(key) || _groupPathDictionary.IsNullOrEmpty() || !_groupPathDictionary.ContainsKey(key))
            {
                return false;
            }

            _loadingGroupKey = key;
            instance.StartCoroutine(instance.Loader(_groupPathDictionary[key]));
            return true;
        }

        /// <summary>
        /// 주어진 키의 그룹을 언로드한다.
        /// </summary>
        public static bool UnloadGruopAsync(string key)
        {
            // Only isUnloaderBusy gates this, so a group can unload while a different one loads;
            // the essential key, the loading key, unknown keys and an empty cache are refused.
            if (!instance || isUnloaderBusy)
            {
                return false;
            }
            else if (string.IsNullOrEmpty(key) || key.Equals(KEY_ESSENTIAL)
                || key.Equals(_loadingGroupKey) || _loadedObjects.IsNullOrEmpty()
                || !_groupPathDictionary.ContainsKey(key))
            {
                return false;
            }

            instance.StartCoroutine(instance.Unloader(_groupPathDictionary[key]));
            return true;
        }

        /// <summary>
        /// 주어진 경로의 오브젝트를 로드한다.
        /// </summary>
        public static GameObject Load(string path)
        {
            // Lookup order is the essential cache, then the loaded cache, then Resources.Load; a
            // key mapped to null counts as missing.
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // Essential 딕셔너리에 존재하면 그거
            if (_essentialObjects.ContainsKey(path) && _essentialObjects[path] != null)
            {
                return _essentialObjects[path];
            }
            // 이미 로드된 오브젝트 딕셔너리에 존재하면 그거
            else if (_loadedObjects.ContainsKey(path) && _loadedObjects[path] != null)
            {
                return _loadedObjects[path];
            }

            // 정 없으면 로드하자
            try
            {
                // Resources.Load returns null for a missing path and that null is still cached;
                // Add throws if the path is already a key, such as one cached as null before, and
                // the catch then logs and returns null.
                GameObject resource = Resources.Load<GameObject>(path);
                _loadedObjects.Add(path, resource);

                return resource;
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// 주어진 경로의 오브젝트를 언로드한다.
        /// </summary>
        public static bool Unload(string path)
        {
            // Only group and Load entries can be removed; essential paths and entries cached as
            // null return false, and each removal runs Resources.UnloadUnusedAssets without
            // waiting for it.
            if (_loadedObjects.ContainsKey(path) && _loadedObjects[path] != null)
            {
                try
                {
                    _loadedObjects.Remove(path);
                    Resources.UnloadUnusedAssets();
                    return true;
                }
                catch (Exception e)
                {
                    Debug.LogError(e.StackTrace);
                }
            }
            return false;
        }

        /// <summary>
        /// 주어진 경로를 에셋을 주어진 트랜스폼 루트로 임포트하고 T컴포넌트를 리턴한다.
        /// </summary>
        public static T ImportAndGetComponent<T>(string path, Transform root)
        {
            // Returns default, null for component types, when Import fails; otherwise
            // GetComponent's result, which is null if the prefab root lacks T.
            GameObject resource = Import(path, root);
            return resource ? resource.GetComponent<T>() : default;
        }

        /// <summary>
        /// 주어진 경로를 에셋을 주어진 트랜스폼 루트로 임포트하고 T컴포넌트를 리턴한다.
        /// </summary>
        public static T ImportAndGetComponentInChildren<T>(string path, Transform root)
        {
            GameObject resource = Import(path, root);
            return resource ? resource.GetComponentInChildren<T>() : default;
        }

        /// <summary>
        /// 주어진 경로를 에셋을 주어진 트랜스폼 루트로 임포트한다.
        /// </summary>
        public static GameObject Import(string path, Transform root)
        {
            if (!root)
            {
                return null;
            }

            GameObject resource = Load(path);
            if (!resource)
            {
                return null;
            }

            return Instantiate(resource, root, false);
        }
        #endregion

        [Serializable]
        private class PrefabPathBundle
        {
            /// <summary>
            /// 로딩할 에셋의 경로들
            /// </summary>
            [SerializeField]
            private List<string> _paths;

            [SerializeField]
            private string _key = KEY_ESSENTIAL;

            // 프로퍼티
            internal string key
            {
                get
                {
                    return _key;
                }
            }

            internal List<string> paths
            {
                get
                {
                    return _paths;
                }
            }
        }
    }
}
