/*
 * Builds a screen-space gameplay HUD in code during Awake and refreshes it every frame from the
 * level loader, level state, input recorder and the two characters. BuildInterface creates panels,
 * texts and bar fills through CreatePanel, CreateText and CreateBar, and keeps references that
 * Update later writes to without null checks, so Awake must run before any Update or notification.
 * Start fills in any reference that Configure or the inspector left null by searching the scene.
 * Update compares the level index, echo-link flag and completion flag with the values it saw last
 * frame to raise one-shot notifications, and momentum-node activations raise them through a static
 * event. All notifications share one slot that fades out on unscaled time.
 */
using EchoReflection.Characters;
using EchoReflection.Input;
using EchoReflection.World;
using UnityEngine;
using UnityEngine.UI;

namespace EchoReflection.Presentation
{
    /// <summary>
    /// Runtime gameplay interface: clear level communication, echo-link state,
    /// momentum mode readouts and transient event notifications.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class GameHudController : MonoBehaviour
    {
        /// <summary>
        /// Scene references that Configure can overwrite and Start searches for when null. Update
        /// draws nothing until the loader, level state and recorder are all set, while the two
        /// characters may stay null.
        /// </summary>
        [SerializeField] private LevelLoader levelLoader;
        [SerializeField] private LevelStateController levelState;
        [SerializeField] private EchoInputRecorder inputRecorder;
        [SerializeField] private RealCharacterController realCharacter;
        [SerializeField] private ReflectionCharacterController echoCharacter;
        [SerializeField] private TextMesh teachingBanner;

        /// <summary>
        /// Widgets created by BuildInterface in Awake. Update and ShowNotification use them without
        /// null checks.
        /// </summary>
        private Text levelIndexText;
        private Text levelTitleText;
        private Text shardText;
        private Text goalText;
        private Text linkText;
        private Text syncText;
        private Text notificationText;
        private Text hintText;
        /// <summary>
        /// Fill rects whose anchorMax.x SetFill moves to show a 0..1 value.
        /// </summary>
        private RectTransform delayFill;
        private RectTransform primeMomentumFill;
        private RectTransform echoMomentumFill;
        private RectTransform syncFill;
        private CanvasGroup notificationGroup;
        private Font font;
        /// <summary>
        /// Last-seen values used to detect changes. Starting at -1 makes the first working Update
        /// announce the current level, unless its index is itself -1.
        /// </summary>
        private int observedLevel = -1;
        private bool observedLink;
        private bool observedComplete;
        /// <summary>
        /// Unscaled time at which the current notification has fully faded. Update turns the time
        /// remaining into alpha.
        /// </summary>
        private float notificationUntil;

        /// <summary>
        /// References injected here before Start keep Start from searching the scene for them.
        /// </summary>
        public void Configure(
            LevelLoader configuredLoader,
            LevelStateController configuredLevelState,
            EchoInputRecorder configuredRecorder,
            RealCharacterController configuredReal,
            ReflectionCharacterController configuredEcho,
            TextMesh configuredTeachingBanner)
        {
            levelLoader = configuredLoader;
            levelState = configuredLevelState;
            inputRecorder = configuredRecorder;
            realCharacter = configuredReal;
            echoCharacter = configuredEcho;
            teachingBanner = configuredTeachingBanner;
        }

        private void Awake()
        {
            BuildInterface();
        }

        /// <summary>
        /// The event is static, so OnDisable removes the handler. Without that, a disabled or
        /// destroyed HUD would still be called.
        /// </summary>
        private void OnEnable()
        {
            MomentumNode2D.Activated += HandleMomentumNode;
        }

        private void OnDisable()
        {
            MomentumNode2D.Activated -= HandleMomentumNode;
        }

        /// <summary>
        /// Each lookup runs only for a field that is still null, so inspector or Configure
        /// references take priority. Any reference still missing after Start is never searched for
        /// again.
        /// </summary>
        private void Start()
        {
            if (levelLoader == null)
            {
                levelLoader = Object.FindFirstObjectByType<LevelLoader>();
            }

            if (levelState == null)
            {
                levelState = Object.FindFirstObjectByType<LevelStateController>();
            }

            if (inputRecorder == null)
            {
                inputRecorder = Object.FindFirstObjectByType<EchoInputRecorder>();
            }

            if (realCharacter == null)
            {
                realCharacter = Object.FindFirstObjectByType<RealCharacterController>();
            }

            if (echoCharacter == null)
            {
                echoCharacter = Object.FindFirstObjectByType<ReflectionCharacterController>();
            }
        }

        private void Update()
        {
            // Without these three references the readouts have no data source, so the frame is
            // skipped and every widget keeps its last text.
            if (levelLoader == null || levelState == null || inputRecorder == null)
            {
                return;
            }

            int currentLevel = levelLoader.CurrentLevelIndex;
            // A level change also clears observedComplete, so the completion notice can fire once
            // per level. Index 0 is shown as ORBIT 01.
            if (currentLevel != observedLevel)
            {
                observedLevel = currentLevel;
                observedComplete = false;
                ShowNotification($"ORBIT {currentLevel + 1:00}  //  CALIBRATING", new Color(0.45f, 0.86f, 1f), 1.35f);
            }

            levelIndexText.text = $"ORBIT {currentLevel + 1:00} / {levelLoader.LevelCount:00}";
            // Replaces the title's bullet separator with the HUD's slash style. When no level is
            // loaded, a placeholder is shown.
            levelTitleText.text = levelLoader.CurrentLevel != null
                ? levelLoader.CurrentLevel.Title.Replace("  •  ", "   //   ")
                : "LOADING PARALLEL ORBIT";

            if (hintText != null && teachingBanner != null)
            {
                string prompt = teachingBanner.text;
                // The skip prompt is added only for Autoplay teaching levels. Otherwise the banner
                // text is mirrored unchanged.
                if (levelLoader.CurrentLevel != null && levelLoader.CurrentLevel.TeachingMode == LevelTeachingMode.Autoplay)
                {
                    prompt += "     //     SPACE / GAMEPAD A TO SKIP";
                }

                // The hint's text and color are copied from the world-space banner every frame, so
                // the hint follows whatever sets that banner.
                hintText.text = prompt;
                hintText.color = teachingBanner.color;
            }

            shardText.text = $"SHARDS  {levelState.CollectedCount:00} / {levelState.RequiredCollectibleCount:00}";
            goalText.text = $"PRIME  {(levelState.IsRealAtGoal ? "●" : "○")}     ECHO  {(levelState.IsReflectionAtGoal ? "●" : "○")}";

            // The buffering countdown rounds up: with progress 0.4 and a 3 s delay it shows
            // ceil(0.6 × 3) = 2s.
            float progress = inputRecorder.DelayProgress;
            SetFill(delayFill, progress);
            linkText.text = inputRecorder.IsEchoLinkActive
                ? $"ECHO LINK  ONLINE   //   {inputRecorder.DelaySeconds:0.0}s DELAY"
                : $"ECHO LINK  BUFFERING   {Mathf.CeilToInt((1f - progress) * inputRecorder.DelaySeconds)}s";
            linkText.color = inputRecorder.IsEchoLinkActive ? new Color(0.58f, 0.96f, 1f) : new Color(0.72f, 0.66f, 0.92f);

            // Fires only on the frame the link goes from inactive to active. If the link drops and
            // then reconnects, it fires again.
            if (inputRecorder.IsEchoLinkActive && !observedLink)
            {
                ShowNotification("ECHO LINK ONLINE", new Color(0.58f, 0.96f, 1f), 1.35f);
            }
            observedLink = inputRecorder.IsEchoLinkActive;

            // A missing character counts as zero speed. A bar is full at a horizontal speed of 9
            // units per second, so 4.5 fills half, and anything above 9 is clamped by SetFill.
            float primeSpeed = realCharacter == null ? 0f : Mathf.Abs(realCharacter.Velocity.x);
            float echoSpeed = echoCharacter == null ? 0f : Mathf.Abs(echoCharacter.Velocity.x);
            SetFill(primeMomentumFill, primeSpeed / 9.0f);
            SetFill(echoMomentumFill, echoSpeed / 9.0f);

            // Sync falls linearly with the speed gap and reaches zero at a gap of 7. Speeds 6 and
            // 2.5 differ by 3.5, giving 1 − 0.5 = 0.5, shown as 50%. Equal speeds, including both
            // at rest, show 100%.
            float sync = 1f - Mathf.Clamp01(Mathf.Abs(primeSpeed - echoSpeed) / 7f);
            SetFill(syncFill, sync);
            syncText.text = $"MOMENTUM SYNC  {Mathf.RoundToInt(sync * 100f):00}%";

            // Notifications raised in the same frame overwrite each other. Completion is raised
            // last, so it wins over the level and link notices.
            if (levelState.IsComplete && !observedComplete)
            {
                observedComplete = true;
                ShowNotification("PARALLEL ALIGNMENT COMPLETE", new Color(0.48f, 1f, 0.68f), 2.4f);
            }

            // Alpha stays at 1 until the last third of a second, then fades linearly: 0.2 s left
            // gives 0.6. Unscaled time keeps the fade running even when the time scale is zero.
            float notificationTimeLeft = notificationUntil - Time.unscaledTime;
            notificationGroup.alpha = notificationTimeLeft <= 0f ? 0f : Mathf.Clamp01(notificationTimeLeft * 3f);
        }

        private void HandleMomentumNode(MomentumNode2D node, CharacterController2D actor)
        {
            // Any actor that is not a RealCharacterController is labelled ECHO, and any role other
            // than Impulse reads STABILIZED.
            string actorName = actor is RealCharacterController ? "PRIME" : "ECHO";
            string role = node.Role == MomentumNodeRole.Impulse ? "IMPULSE +" : "STABILIZED";
            Color color = node.Role == MomentumNodeRole.Impulse
                ? new Color(0.2f, 0.96f, 1f)
                : new Color(1f, 0.55f, 0.24f);
            ShowNotification($"{actorName}  //  {role}", color);
        }

        /// <summary>
        /// There is only one notification slot. Each call replaces its text and color and restarts
        /// the timer at full opacity, 1.35 s by default.
        /// </summary>
        private void ShowNotification(string message, Color color, float duration = 1.35f)
        {
            notificationText.text = message;
            notificationText.color = color;
            notificationUntil = Time.unscaledTime + duration;
            notificationGroup.alpha = 1f;
        }

        private void BuildInterface()
        {
            // Tries Unity's built-in legacy font first and falls back to an OS font. Every Text
            // made by CreateText uses this field, so it must be set before any of them are
            // created.
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (font == null)
            {
                font = Font.CreateDynamicFontFromOSFont(new[] { "Segoe UI", "Arial" }, 24);
            }

            GameObject canvasObject = new GameObject("Gameplay HUD Canvas");
            canvasObject.transform.SetParent(transform, false);
            // An overlay canvas with sorting order 200 draws over overlay canvases with a lower
            // order. The scaler makes every size and position below a unit of a 1920×1080 layout,
            // weighting width and height equally.
            Canvas canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 200;
            CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            canvasObject.AddComponent<GraphicRaycaster>();

            // CreatePanel derives pivot (0,1) from these anchors, so the offset places the panel
            // 34 units in from the left and 32 down from the top.
            RectTransform levelPanel = CreatePanel("Level Panel", canvasObject.transform, new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(34f, -32f), new Vector2(560f, 106f), new Color(0.025f, 0.055f, 0.11f, 0.88f));
            levelIndexText = CreateText("Level Index", levelPanel, "ORBIT 01 / 05", 20, TextAnchor.MiddleLeft, new Color(0.38f, 0.82f, 1f), new Vector2(0f, 24f), new Vector2(510f, 30f));
            levelTitleText = CreateText("Level Title", levelPanel, "LOADING", 23, TextAnchor.MiddleLeft, Color.white, new Vector2(0f, -18f), new Vector2(510f, 38f));

            // Anchored and pivoted at the top-right corner, so the negative x offset moves the
            // panel inward from the right edge.
            RectTransform objectivePanel = CreatePanel("Objective Panel", canvasObject.transform, Vector2.one, Vector2.one,
                new Vector2(-34f, -32f), new Vector2(430f, 106f), new Color(0.025f, 0.055f, 0.11f, 0.88f));
            shardText = CreateText("Shard Count", objectivePanel, "SHARDS  00 / 00", 25, TextAnchor.MiddleRight, new Color(1f, 0.78f, 0.25f), new Vector2(0f, 23f), new Vector2(380f, 34f));
            goalText = CreateText("Goal State", objectivePanel, "PRIME ○     ECHO ○", 20, TextAnchor.MiddleRight, new Color(0.66f, 0.86f, 1f), new Vector2(0f, -19f), new Vector2(380f, 32f));

            RectTransform linkPanel = CreatePanel("Echo Link Panel", canvasObject.transform, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0f, -32f), new Vector2(610f, 82f), new Color(0.055f, 0.035f, 0.12f, 0.90f));
            linkText = CreateText("Echo Link State", linkPanel, "ECHO LINK", 20, TextAnchor.UpperCenter, Color.white, new Vector2(0f, -10f), new Vector2(560f, 28f));
            delayFill = CreateBar("Delay", linkPanel, new Vector2(0f, 13f), new Vector2(540f, 13f), new Color(0.12f, 0.18f, 0.28f, 0.9f), new Color(0.48f, 0.56f, 1f));

            // Placed 132 units below the top centre, just under the echo link panel, which starts
            // 32 units down and is 82 units tall.
            RectTransform hintPanel = CreatePanel("Teaching Hint Panel", canvasObject.transform, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0f, -132f), new Vector2(940f, 50f), new Color(0.025f, 0.05f, 0.1f, 0.72f));
            hintText = CreateText("Teaching Hint", hintPanel, string.Empty, 19, TextAnchor.MiddleCenter, new Color(0.72f, 0.86f, 1f), Vector2.zero, new Vector2(900f, 38f));

            RectTransform momentumPanel = CreatePanel("Momentum Telemetry", canvasObject.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(0f, 28f), new Vector2(720f, 116f), new Color(0.025f, 0.045f, 0.09f, 0.86f));
            CreateText("Prime Momentum Label", momentumPanel, "PRIME", 17, TextAnchor.MiddleLeft, new Color(1f, 0.76f, 0.3f), new Vector2(-300f, 25f), new Vector2(90f, 26f));
            primeMomentumFill = CreateBar("Prime Momentum", momentumPanel, new Vector2(-115f, 25f), new Vector2(260f, 11f), new Color(0.12f, 0.16f, 0.22f), new Color(1f, 0.66f, 0.2f));
            CreateText("Echo Momentum Label", momentumPanel, "ECHO", 17, TextAnchor.MiddleLeft, new Color(0.65f, 0.64f, 1f), new Vector2(-300f, -14f), new Vector2(90f, 26f));
            echoMomentumFill = CreateBar("Echo Momentum", momentumPanel, new Vector2(-115f, -14f), new Vector2(260f, 11f), new Color(0.12f, 0.16f, 0.22f), new Color(0.52f, 0.48f, 1f));
            syncText = CreateText("Sync Label", momentumPanel, "MOMENTUM SYNC  100%", 18, TextAnchor.MiddleCenter, new Color(0.62f, 0.94f, 1f), new Vector2(220f, 25f), new Vector2(250f, 28f));
            syncFill = CreateBar("Sync", momentumPanel, new Vector2(220f, -14f), new Vector2(210f, 13f), new Color(0.12f, 0.16f, 0.22f), new Color(0.28f, 0.9f, 0.82f));

            // CreateText anchors to the parent's centre, so the anchors and pivot are reset to the
            // bottom-left corner and the position is set again.
            Text controls = CreateText("Controls", canvasObject.transform, "A D / ← →  MOVE     SPACE  JUMP     R  RESTART", 18,
                TextAnchor.LowerLeft, new Color(0.6f, 0.72f, 0.84f), new Vector2(34f, 24f), new Vector2(650f, 42f));
            controls.rectTransform.anchorMin = Vector2.zero;
            controls.rectTransform.anchorMax = Vector2.zero;
            controls.rectTransform.pivot = Vector2.zero;
            controls.rectTransform.anchoredPosition = new Vector2(34f, 22f);

            // With anchor y 0.58, CreatePanel picks pivot y 1, so the panel hangs down from 58% of
            // the screen height. The CanvasGroup starts at alpha 0, which hides the panel until
            // ShowNotification.
            RectTransform notification = CreatePanel("Notification", canvasObject.transform, new Vector2(0.5f, 0.58f), new Vector2(0.5f, 0.58f),
                Vector2.zero, new Vector2(660f, 64f), new Color(0.02f, 0.04f, 0.09f, 0.9f));
            notificationGroup = notification.gameObject.AddComponent<CanvasGroup>();
            notificationGroup.alpha = 0f;
            notificationText = CreateText("Notification Text", notification, string.Empty, 25, TextAnchor.MiddleCenter, Color.white, Vector2.zero, new Vector2(620f, 52f));
        }

        private RectTransform CreatePanel(
            string name,
            Transform parent,
            Vector2 anchorMin,
            Vector2 anchorMax,
            Vector2 position,
            Vector2 size,
            Color color)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            RectTransform rect = go.AddComponent<RectTransform>();
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            // The pivot follows the anchor side. For x, below 0.5 gives 0, above gives 1 and
            // exactly 0.5 centres; for y, below 0.5 gives 0 and anything else gives 1. A panel's
            // anchoredPosition is therefore the offset of its nearest corner or edge.
            rect.pivot = new Vector2(anchorMin.x < 0.5f ? 0f : (anchorMin.x > 0.5f ? 1f : 0.5f), anchorMin.y < 0.5f ? 0f : 1f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            Image image = go.AddComponent<Image>();
            image.color = color;
            // Raycasting is turned off on panels, texts and fills, so pointer raycasts do not hit
            // these graphics.
            image.raycastTarget = false;
            Outline outline = go.AddComponent<Outline>();
            outline.effectColor = new Color(0.24f, 0.56f, 0.8f, 0.35f);
            outline.effectDistance = new Vector2(1f, -1f);
            return rect;
        }

        private Text CreateText(
            string name,
            Transform parent,
            string value,
            int size,
            TextAnchor alignment,
            Color color,
            Vector2 position,
            Vector2 dimensions)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            RectTransform rect = go.AddComponent<RectTransform>();
            // Texts are anchored at the parent's centre, so position is an offset from that
            // centre. The overflow modes let text run past its rect instead of wrapping or being
            // clipped.
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = dimensions;
            Text text = go.AddComponent<Text>();
            text.font = font;
            text.text = value;
            text.fontSize = size;
            text.alignment = alignment;
            text.color = color;
            text.raycastTarget = false;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            return text;
        }

        private RectTransform CreateBar(string name, Transform parent, Vector2 position, Vector2 size, Color background, Color foreground)
        {
            // The track is a centred panel, and the fill stretches across it with a 2-unit inset.
            // SetFill later moves the fill's right anchor, so it grows from the left.
            RectTransform track = CreatePanel(name + " Track", parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), position, size, background);
            GameObject fillObject = new GameObject(name + " Fill");
            fillObject.transform.SetParent(track, false);
            RectTransform fill = fillObject.AddComponent<RectTransform>();
            fill.anchorMin = Vector2.zero;
            fill.anchorMax = Vector2.one;
            fill.pivot = new Vector2(0f, 0.5f);
            fill.offsetMin = new Vector2(2f, 2f);
            fill.offsetMax = new Vector2(-2f, -2f);
            Image image = fillObject.AddComponent<Image>();
            image.color = foreground;
            image.raycastTarget = false;
            return fill;
        }

        private static void SetFill(RectTransform fill, float value)
        {
            // Only anchorMax.x changes, clamped to 0..1. A value of 0.5 puts the fill's right
            // anchor at mid-track, and the -2 offset places its edge 2 units left of that point.
            Vector2 max = fill.anchorMax;
            max.x = Mathf.Clamp01(value);
            fill.anchorMax = max;
        }
    }
}
