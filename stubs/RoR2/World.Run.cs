// Stand-in for the game's run, difficulties, stages, scenes, chat and unlockables.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RoR2
{
    public enum DifficultyIndex { Easy, Normal, Hard }

    public class DifficultyDef
    {
        public string nameToken;
        public bool countsAsHardMode;
        public DifficultyDef(string nameToken, bool countsAsHardMode) { this.nameToken = nameToken; this.countsAsHardMode = countsAsHardMode; }
    }

    public static class DifficultyCatalog
    {
        static readonly List<DifficultyDef> defs = new List<DifficultyDef> {
            new DifficultyDef("DIFFICULTY_EASY_NAME", false), new DifficultyDef("DIFFICULTY_NORMAL_NAME", false), new DifficultyDef("DIFFICULTY_HARD_NAME", true) };

        public static DifficultyDef GetDifficultyDef(DifficultyIndex index) => index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;

        // Stand-in entry: what a mod's added difficulty registers.
        public static DifficultyIndex AddDifficulty(DifficultyDef def) { defs.Add(def); return (DifficultyIndex)(defs.Count - 1); }
    }

    public class RuleBook
    {
        public DifficultyIndex difficulty;
        public RuleBook(DifficultyIndex difficulty) { this.difficulty = difficulty; }
        public DifficultyIndex FindDifficulty() => difficulty;
    }

    public class GameEndingDef : ScriptableObject
    {
        public bool isWin;
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
        public RuleBook ruleBook;
    }

    public class Run : MonoBehaviour
    {
        static Run current;
        public static Run instance => current ? current : null;
        public static event Action<Run, RunReport> onClientGameOverGlobal;

        public int stageClearCount;
        public int participatingPlayerCount = 1;
        public RuleBook ruleBook = new RuleBook(DifficultyIndex.Normal);

        // Stand-in entry: begins a run (the host's players) on its first scene.
        public static Run BeginRun(string firstSceneName = "flatstage", DifficultyIndex difficulty = DifficultyIndex.Normal, int playerCount = 1)
        {
            if (instance) Destroy(instance.gameObject);
            current = null;
            Stage.LoadScene(firstSceneName);
            current = new GameObject("Run").AddComponent<Run>();
            current.ruleBook = new RuleBook(difficulty);
            current.participatingPlayerCount = playerCount;
            return current;
        }

        // Stand-in entry: the game is over with this ending; every client hears of it.
        public RunReport EndRun(GameEndingDef ending)
        {
            var report = new RunReport { gameEnding = ending, ruleBook = ruleBook };
            if (current == this) current = null;
            Debug.Log("Run over: " + (ending ? ending.name + (ending.isWin ? " (win)" : " (loss)") : "abandoned"));
            onClientGameOverGlobal?.Invoke(this, report);
            Destroy(gameObject);
            return report;
        }
    }

    public class SceneDef
    {
        public string cachedName;
    }

    public static class SceneCatalog
    {
        static readonly Dictionary<string, SceneDef> defs = new Dictionary<string, SceneDef>();

        // Every scene name is a flat stage here.
        public static SceneDef GetSceneDefFromSceneName(string name)
        {
            // An unknown name gets a new SceneDef here. The game's catalog gives null for a scene
            // it does not know.
            if (!defs.TryGetValue(name, out var def)) defs[name] = def = new SceneDef { cachedName = name };
            return def;
        }
    }

    public class Stage : MonoBehaviour
    {
        static Stage current;
        public static Stage instance => current ? current : null;
        SceneDef nextScene;

        public void BeginAdvanceStage(SceneDef destination) { nextScene = destination; }

        void FixedUpdate()
        {
            if (nextScene != null && current == this) { var next = nextScene; nextScene = null; LoadScene(next.cachedName); }
        }

        // Stand-in entry (the host's `scene`): loads a scene with the objects resources.json gives it; every scene after the run's first counts a cleared stage.
        public static Stage LoadScene(string sceneName)
        {
            if (instance)
            {
                if (Run.instance) Run.instance.stageClearCount++;
                DestroyImmediate(instance.gameObject);
            }
            SceneManager.LoadScene(sceneName);
            var go = new GameObject("Stage: " + sceneName);
            current = go.AddComponent<Stage>();
            var placed = Resources.Load<GameObject>("scenes").transform.Find(sceneName); // the scene's own named objects, if it has any
            if (placed) Instantiate(placed.gameObject, Vector3.zero, Quaternion.identity, go.transform);
            go.AddComponent<SceneDirector>();
            Debug.Log("Scene loaded: " + sceneName + (Run.instance ? ", stages cleared " + Run.instance.stageClearCount : ""));
            return current;
        }
    }

    public class SceneDirector : MonoBehaviour
    {
        void Start() => On.RoR2.SceneDirector.InvokeStart(this);

        internal void StartCore() { }
    }

    public static class Chat
    {
        public static readonly List<string> log = new List<string>();

        public class SimpleChatMessage
        {
            public string baseToken;
        }

        public static void SendBroadcastChat(SimpleChatMessage message)
        {
            // The token is stored and printed exactly as given. The game's broadcast localizes it
            // and sends it over the network to every client.
            log.Add(message.baseToken);
            Console.WriteLine("[chat] " + message.baseToken);
        }
    }

    // The game's record of granted unlockables (achievements grant them through here).
    public static class UnlockableCatalog
    {
        static readonly List<string> granted = new List<string>();
        public static event Action<string> onUnlockableGranted;
        public static IReadOnlyList<string> grantedUnlockables => granted;

        public static bool IsGranted(string unlockableName) => granted.Contains(unlockableName);

        public static void Grant(string unlockableName)
        {
            if (string.IsNullOrEmpty(unlockableName) || granted.Contains(unlockableName)) return;
            granted.Add(unlockableName);
            Debug.Log("Unlocked: " + unlockableName);
            onUnlockableGranted?.Invoke(unlockableName);
        }

        public static void Clear() => granted.Clear();
    }
}
