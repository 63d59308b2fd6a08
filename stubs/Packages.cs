// Stand-ins for the packages beside the engine: scene loading (UnityEngine.SceneManagement), the
// post-processing stack's settings (UnityEngine.Rendering.PostProcessing), the pathfinding
// package's Seeker (Pathfinding) and the camera fade (CameraFading). There is no renderer and no
// navigation graph here: a path runs straight from start to end, and a fade has nothing to fade.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        /// <summary>The host's builder of each scene, by build index, as the build settings list them.</summary>
        public static Action[] scenes = new Action[0];
        private static int active;

        public static Scene GetActiveScene() => new Scene { buildIndex = active };

        /// <summary>Destroys the scene's objects and builds the scene again; Awake runs once it is all built.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.Clear();
            active = sceneBuildIndex;
            Engine.loading = true;
            scenes[sceneBuildIndex]();
            Engine.loading = false;
            Engine.AwakeAll();
        }
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class FloatParameter
    {
        public float value;
    }

    public class PostProcessEffectSettings : Object
    {
        public bool active = true;
    }

    public class Grain : PostProcessEffectSettings { }

    public class Vignette : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
    }

    public class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter();
    }

    public class PostProcessProfile : Object
    {
        private readonly List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings, new()
        {
            var s = new T();
            settings.Add(s);
            return s;
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting != null;
        }
    }

    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile = new PostProcessProfile();
    }
}

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
    }

    public class Seeker : MonoBehaviour
    {
        /// <summary>Paths are made at once, so no request is ever pending.</summary>
        public bool IsDone() => true;

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            var path = new Path { vectorPath = { start, end } };
            callback(path);
            return path;
        }
    }
}

namespace CameraFading
{
    public static class CameraFade
    {
        /// <summary>Nothing to fade: the callback runs at once.</summary>
        public static void Out(Action onComplete) => onComplete();

        public static void In() { }
    }
}
