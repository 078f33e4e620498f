// Stand-in for Unity's Component and Behaviour (UnityEngine): the link to the GameObject, GetComponent helpers, enabled.
namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal bool awoken, enabledState, started, doomed;

        public override string name
        {
            get { return gameObject != null ? gameObject.name : base.name; }
            set
            {
                if (gameObject != null)
                    gameObject.name = value;
                else
                    base.name = value;
            }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Runs Awake once the object is active, then OnEnable/OnDisable as (active and enabled) changes.</summary>
        internal void Refresh()
        {
            var mb = this as MonoBehaviour;
            if (mb == null || destroyed || !gameObject.live)
                return;
            if (!awoken)
            {
                if (!gameObject.activeInHierarchy)
                    return;
                awoken = true;
                EngineLoop.Send(this, "Awake");
            }
            bool on = !destroyed && mb.enabled && gameObject.activeInHierarchy;
            if (on == enabledState)
                return;
            enabledState = on;
            if (on)
            {
                EngineLoop.Send(this, "OnEnable");
                // Queued on every enable, but RunStarts skips a behaviour whose Start has already
                // run.
                EngineLoop.QueueStart(mb);
            }
            else
            {
                EngineLoop.Send(this, "OnDisable");
            }
        }

        internal void TearDown()
        {
            if (destroyed)
                return;
            if (this is MonoBehaviour mb)
            {
                if (enabledState)
                {
                    enabledState = false;
                    EngineLoop.Send(this, "OnDisable");
                }
                mb.StopAllCoroutines();
                if (awoken)
                    EngineLoop.Send(this, "OnDestroy");
            }
            destroyed = true;
            EngineLoop.anyDestroyed = true;
        }
    }

    public class Behaviour : Component
    {
        private bool enabledField = true;

        public bool isActiveAndEnabled => enabledField && gameObject.activeInHierarchy;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value)
                    return;
                enabledField = value;
                if (gameObject != null)
                    Refresh();
            }
        }
    }
}
