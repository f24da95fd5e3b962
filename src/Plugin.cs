/*
 * Scans the on-screen TextMeshPro texts on a timer and hides any end-of-game banner whose
 * winner-name part is empty or a numeric placeholder. While such a banner is on screen, it can
 * also hide stray placeholder texts and every renderer under the banner's announcement root. Each
 * hidden component is kept as a Hidden record with its earlier alpha in one of two dictionaries
 * keyed by instance ID. LateUpdate re-applies the hiding every frame, and later scans restore
 * whatever no longer qualifies. Awake must bind and parse the settings before Update runs. Scan
 * first decides whether a broken banner exists, then hides texts, then hides announcement parts,
 * then releases records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace HideEarlyWinText
{
    /// <summary>
    /// Hides the Flockade end-of-game announcement while its banner has no winner name
    /// (the name is empty or still contains a placeholder like "{0}").
    ///
    /// The mod watches the displayed texts and hides the broken ones. While the banner is
    /// broken, it can also hide every part of the announcement object (configurable,
    /// EndGameAnnouncement by default). The hiding is enforced again every frame and is
    /// reverted on a later scan once the texts are no longer broken.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// BepInEx uses this GUID to identify the plugin and to name its config file, so changing
        /// it leaves existing user settings behind.
        /// </summary>
        public const string PluginGuid = "cotl.flockadewintextfix";
        public const string PluginName = "Flockade Win Text Fix";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// These strings are log text and also tags: Scan compares a reason against
        /// ReasonPlaceholder to set IsPlaceholder, so the two must stay different.
        /// </summary>
        private const string ReasonBanner = "banner without winner name";
        private const string ReasonPlaceholder = "unresolved placeholder";

        /// <summary>
        /// Matches only numeric placeholders such as {0} or {12}. Text like {name} or {} does not
        /// count.
        /// </summary>
        private static readonly Regex Placeholder = new Regex(@"\{\d+\}", RegexOptions.Compiled);
        /// <summary>
        /// Clean runs this after LineBreak, so a &lt;br&gt; first becomes a space instead of being
        /// removed and joining two words.
        /// </summary>
        private static readonly Regex RichTextTag = new Regex("<[^>]*>", RegexOptions.Compiled);
        private static readonly Regex LineBreak = new Regex(@"<br\s*/?>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex Spaces = new Regex(@"\s+", RegexOptions.Compiled);

        private ConfigEntry<bool> hideBanner;
        private ConfigEntry<string> bannerPhrases;
        private ConfigEntry<bool> hideWholeAnnouncement;
        private ConfigEntry<string> announcementRoots;
        private ConfigEntry<bool> hidePlaceholders;
        private ConfigEntry<bool> placeholdersOnlyWithBanner;
        private ConfigEntry<bool> logDetails;
        private ConfigEntry<float> scanInterval;
        private ConfigEntry<KeyboardShortcut> dumpKey;

        /// <summary>
        /// Parsed forms of the two pipe-separated settings. They start empty, so phrase and root
        /// lookups find nothing until ParseLists runs.
        /// </summary>
        private string[] phrases = new string[0];
        private string[] rootNames = new string[0];

        /// <summary>
        /// Both maps are keyed by Unity instance ID. A record is stored only when Hide actually
        /// changed something, so every stored record is one that Restore can undo.
        /// </summary>
        private readonly Dictionary<int, Hidden> hiddenTexts = new Dictionary<int, Hidden>();
        private readonly Dictionary<int, Hidden> hiddenParts = new Dictionary<int, Hidden>();

        /// <summary>
        /// Compared with unscaled time, so scanning keeps its pace even when the game's time scale
        /// is zero.
        /// </summary>
        private float nextScan;
        /// <summary>
        /// Makes the "while hidden" report appear once per hiding episode. Scan resets it when the
        /// last announcement part is released.
        /// </summary>
        private bool episodeReported;
        /// <summary>
        /// reportRoot is the announcement root last reported. reportPending and reportAt schedule
        /// the single follow-up report one second after the parts reappear.
        /// </summary>
        private Transform reportRoot;
        private bool reportPending;
        private float reportAt;

        private void Awake()
        {
            hideBanner = Config.Bind("Banner", "HideBannerWithoutName", true,
                "Hide the 'X wins Flockade' banner while the winner's name is still empty.");
            bannerPhrases = Config.Bind("Banner", "BannerPhrases",
                "выигрывает бодалию|wins flockade",
                "Banner text (without the name), separated by |. Case is ignored. " +
                "Whatever stands BEFORE the phrase is treated as the winner's name. " +
                "Add the text for your game language here if it is missing.");
            hideWholeAnnouncement = Config.Bind("Banner", "HideWholeAnnouncement", true,
                "While the banner is broken, hide EVERYTHING inside the announcement object " +
                "(this also hides the wool icon and any other leftovers).");
            announcementRoots = Config.Bind("Banner", "AnnouncementRootNames",
                "EndGameAnnouncement",
                "Name(s) of the object that contains the whole announcement, separated by |. " +
                "Real hierarchy: Flockade(Clone)/Container/GameScreen/EndGameAnnouncement. " +
                "If no such object is found above the banner, its parent object is used.");
            hidePlaceholders = Config.Bind("Placeholders", "HideUnresolvedPlaceholders", true,
                "Hide texts that still contain unfilled placeholders like {0} or {1}.");
            placeholdersOnlyWithBanner = Config.Bind("Placeholders", "OnlyWhileBannerIsBroken", true,
                "Hide the {0}/{1} texts only while the broken banner is on screen " +
                "(safer: texts that legitimately contain braces are left alone otherwise).");
            logDetails = Config.Bind("Debug", "LogDetails", false,
                "Write a short report about the announcement's parts to the log " +
                "(when they get hidden, right after they are shown again, and 1 second later).");
            scanInterval = Config.Bind("General", "ScanIntervalSeconds", 0.1f,
                "How often the screen is checked, in seconds.");
            dumpKey = Config.Bind("Debug", "DumpKey", new KeyboardShortcut(KeyCode.F8),
                "Press this key to write a list of all on-screen texts and a report about the " +
                "announcement to BepInEx/HideEarlyWinText_dump.txt.");

            ParseLists();
            // Re-parsing on SettingChanged lets phrases or root names edited at runtime take
            // effect on the next scan without a restart.
            bannerPhrases.SettingChanged += (c, d) => ParseLists();
            announcementRoots.SettingChanged += (c, d) => ParseLists();

            Logger.LogInfo(PluginName + " " + PluginVersion + " loaded.");
        }

        private void ParseLists()
        {
            phrases = SplitList(bannerPhrases.Value);
            rootNames = SplitList(announcementRoots.Value);
        }

        /// <summary>
        /// Splits on '|', trims each piece and drops empty pieces. For example, " a | |b " gives
        /// ["a","b"], and null or "" gives an empty array.
        /// </summary>
        private static string[] SplitList(string value)
        {
            List<string> result = new List<string>();
            if (!string.IsNullOrEmpty(value))
            {
                string[] parts = value.Split('|');
                for (int i = 0; i < parts.Length; i++)
                {
                    string s = parts[i].Trim();
                    if (s.Length > 0) result.Add(s);
                }
            }
            return result.ToArray();
        }

        private void Update()
        {
            // Checked before the scan throttle, so the dump key responds on any frame.
            if (dumpKey.Value.IsDown()) DumpToFile();

            // The delayed report fires once, and only if the game object still exists.
            if (reportPending && Time.unscaledTime >= reportAt)
            {
                reportPending = false;
                if (reportRoot != null) Logger.LogInfo(BuildReport("1 s after it was shown again", reportRoot));
            }

            if (Time.unscaledTime < nextScan) return;
            // The interval is clamped to at least 0.05 s. A setting of 0 therefore gives at most
            // 20 scans per second.
            nextScan = Time.unscaledTime + Mathf.Max(0.05f, scanInterval.Value);

            try
            {
                Scan();
            }
            catch (Exception e)
            {
                Logger.LogError(e);
                // After an exception, the next scan waits 5 seconds so a repeating error does not
                // flood the log at scan rate.
                nextScan = Time.unscaledTime + 5f;
            }
        }

        /// <summary>
        /// Runs after the game's own Update, where fades may raise alpha or re-enable renderers.
        /// Zeroing them again here keeps hidden items invisible between scans.
        /// </summary>
        private void LateUpdate()
        {
            foreach (Hidden h in hiddenTexts.Values) Enforce(h);
            foreach (Hidden h in hiddenParts.Values) Enforce(h);
        }

        private void Scan()
        {
            TMP_Text[] all = FindObjectsOfType<TMP_Text>();

            // While anything still shows the broken banner, the mod is allowed to hide the
            // rest of the announcement as well.
            bool bannerPresent = false;
            // Runs as a separate first pass because Reason needs to know whether a broken banner
            // is anywhere on screen, not just among texts already checked.
            if (hideBanner.Value)
            {
                for (int i = 0; i < all.Length; i++)
                {
                    TMP_Text t = all[i];
                    if (t == null || !t.isActiveAndEnabled) continue;
                    if (IsBrokenBanner(Clean(t.text))) { bannerPresent = true; break; }
                }
            }

            for (int i = 0; i < all.Length; i++)
            {
                TMP_Text t = all[i];
                if (t == null || !t.isActiveAndEnabled) continue;

                string reason = Reason(Clean(t.text), bannerPresent);
                if (reason == null) continue;

                int id = t.GetInstanceID();
                // An already hidden text is skipped. Hiding it again would read its enforced alpha
                // of 0, leave the record untouched and lose the saved alpha.
                if (hiddenTexts.ContainsKey(id)) continue;

                Hidden h = MakeHidden(t);
                // A placeholder record keeps the announcement parts hidden even after the banner
                // itself recovers (see keepParts below).
                h.IsPlaceholder = reason == ReasonPlaceholder;
                h.Description = reason + ": " + PathOf(t.transform) + " \"" + Shorten(OneLine(t.text)) + "\"";
                Hide(h);
                // An untouched text (e.g. still at alpha 0 before a fade-in) is not stored, so a
                // later scan hides it once it becomes visible.
                if (!h.Touched) continue;
                hiddenTexts[id] = h;
                Logger.LogInfo("Hidden -> " + h.Description);
            }

            // Parts are hidden after texts so that HideSubtree can skip CanvasRenderers already
            // owned by a record in hiddenTexts.
            if (hideWholeAnnouncement.Value && bannerPresent) HideAnnouncementParts(all);

            // Release what is no longer broken.
            List<int> freedTexts = new List<int>();
            // A text is freed if Unity reports it destroyed or if its cleaned text no longer gives
            // a reason. Keys are collected first because a Dictionary cannot be changed while it
            // is being enumerated.
            foreach (KeyValuePair<int, Hidden> kv in hiddenTexts)
            {
                TMP_Text t = kv.Value.Owner as TMP_Text;
                if (t == null || Reason(Clean(t.text), bannerPresent) == null) freedTexts.Add(kv.Key);
            }
            foreach (int id in freedTexts)
            {
                Hidden h = hiddenTexts[id];
                Restore(h);
                hiddenTexts.Remove(id);
                Logger.LogInfo("Shown again -> " + h.Description);
            }

            // Parts stay hidden while the banner is broken or while any placeholder text is still
            // hidden. For example, if the banner now shows a name but a "{1}" text is still
            // hidden, the parts remain hidden.
            bool keepParts = bannerPresent;
            if (!keepParts)
            {
                foreach (Hidden h in hiddenTexts.Values)
                {
                    if (h.IsPlaceholder) { keepParts = true; break; }
                }
            }

            List<int> freedParts = new List<int>();
            foreach (KeyValuePair<int, Hidden> kv in hiddenParts)
            {
                // When keepParts is false, every part is released at once. Parts whose owners were
                // destroyed are dropped in any case.
                if (kv.Value.Owner == null || !keepParts) freedParts.Add(kv.Key);
            }
            foreach (int id in freedParts)
            {
                Hidden h = hiddenParts[id];
                Restore(h);
                hiddenParts.Remove(id);
                Logger.LogInfo("Shown again -> " + h.Description);
            }

            // An episode ends only when this scan released parts and none remain. That clears
            // episodeReported so the next broken banner is reported again, and it schedules the
            // one-second follow-up report.
            if (freedParts.Count > 0 && hiddenParts.Count == 0)
            {
                episodeReported = false;
                if (logDetails.Value && reportRoot != null)
                {
                    Logger.LogInfo(BuildReport("just shown again", reportRoot));
                    reportPending = true;
                    reportAt = Time.unscaledTime + 1f;
                }
            }
        }

        /// <summary>
        /// The banner test comes first, so "{0} P!" (P being a configured phrase) is tagged as a
        /// banner rather than a placeholder. "Score {1}" counts as a placeholder only while a
        /// banner is broken, or when OnlyWhileBannerIsBroken is off. Empty text never gets a
        /// reason.
        /// </summary>
        private string Reason(string s, bool bannerPresent)
        {
            if (s.Length == 0) return null;
            if (hideBanner.Value && IsBrokenBanner(s)) return ReasonBanner;
            if (hidePlaceholders.Value && Placeholder.IsMatch(s))
            {
                if (bannerPresent || !placeholdersOnlyWithBanner.Value) return ReasonPlaceholder;
            }
            return null;
        }

        /// <summary>
        /// For each phrase, only the text before its first case-insensitive match is treated as the
        /// name. For example, "Alice P!" gives the name "Alice", which is neither empty nor a
        /// placeholder, so the loop tries the next phrase and finally returns false.
        /// </summary>
        private bool IsBrokenBanner(string s)
        {
            if (s.Length == 0) return false;

            for (int i = 0; i < phrases.Length; i++)
            {
                int idx = s.IndexOf(phrases[i], StringComparison.OrdinalIgnoreCase);
                if (idx < 0) continue;

                string name = s.Substring(0, idx).Trim();
                if (name.Length == 0) return true;                       // "выигрывает бодалию!"
                if (Placeholder.IsMatch(name)) return true;              // "{0} выигрывает бодалию!"
            }
            return false;
        }

        /// <summary>
        /// Each broken banner hides its own root. When several banners share a root, the
        /// ContainsKey checks in HideSubtree prevent duplicate records.
        /// </summary>
        private void HideAnnouncementParts(TMP_Text[] all)
        {
            for (int i = 0; i < all.Length; i++)
            {
                TMP_Text t = all[i];
                if (t == null || !t.isActiveAndEnabled) continue;
                if (!IsBrokenBanner(Clean(t.text))) continue;

                Transform root = FindAncestorByName(t.transform, rootNames);
                // If no named ancestor exists, the banner's direct parent becomes the root. A
                // banner with no parent is skipped.
                if (root == null) root = t.transform.parent;
                if (root == null) continue;

                HideSubtree(root);
            }
        }

        /// <summary>
        /// The search starts at the parent, so the text's own object never matches. The nearest
        /// matching ancestor wins, and an empty name list always returns null.
        /// </summary>
        private static Transform FindAncestorByName(Transform start, string[] names)
        {
            Transform tr = start.parent;
            while (tr != null)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    if (string.Equals(tr.name, names[i], StringComparison.OrdinalIgnoreCase)) return tr;
                }
                tr = tr.parent;
            }
            return null;
        }

        /// <summary>
        /// GetComponentsInChildren(false) includes the root's own components but skips inactive
        /// objects. Parts that are activated later are picked up by a later scan while the banner
        /// stays broken.
        /// </summary>
        private void HideSubtree(Transform root)
        {
            // CanvasRenderers carry the alpha of UI images and texts.
            CanvasRenderer[] crs = root.GetComponentsInChildren<CanvasRenderer>(false);
            for (int i = 0; i < crs.Length; i++)
            {
                CanvasRenderer c = crs[i];
                if (c == null) continue;

                int id = c.GetInstanceID();
                if (hiddenParts.ContainsKey(id)) continue;

                TMP_Text t = c.GetComponent<TMP_Text>();
                // A text already hidden for its own reason keeps that single record, which holds
                // the real earlier alpha.
                if (t != null && hiddenTexts.ContainsKey(t.GetInstanceID())) continue;

                Hidden h = new Hidden { Owner = c, Canvas = c };
                Hide(h);
                // Parts whose alpha is already near 0 are not stored, so a later scan can hide
                // them once they fade in.
                if (!h.Touched) continue;

                h.Description = "announcement part: " + PathOf(c.transform) + " [" + ComponentNames(c.gameObject) + "]";
                hiddenParts[id] = h;
                Logger.LogInfo("Hidden -> " + h.Description);
            }

            // Plain Renderers cover sprites, particles and anything else drawn in the world.
            Renderer[] rs = root.GetComponentsInChildren<Renderer>(false);
            for (int i = 0; i < rs.Length; i++)
            {
                Renderer r = rs[i];
                // Disabled renderers are skipped. Restore re-enables every renderer it hid, so
                // hiding one that was already off would wrongly turn it on later.
                if (r == null || !r.enabled) continue;

                int id = r.GetInstanceID();
                if (hiddenParts.ContainsKey(id)) continue;

                Hidden h = new Hidden { Owner = r, Renderer = r };
                Hide(h);
                if (!h.Touched) continue;

                h.Description = "announcement renderer: " + PathOf(r.transform) + " [" + r.GetType().Name + "]";
                hiddenParts[id] = h;
                Logger.LogInfo("Hidden -> " + h.Description);
            }

            // Logged once per episode. The root is kept so the reports after release describe the
            // same subtree.
            if (logDetails.Value && !episodeReported && hiddenParts.Count > 0)
            {
                episodeReported = true;
                reportRoot = root;
                Logger.LogInfo(BuildReport("while hidden", root));
            }
        }

        /// <summary>
        /// UGUI texts draw through a CanvasRenderer and other TMP texts through a Renderer. Only
        /// the matching field is filled, and Hide acts on whichever is set.
        /// </summary>
        private static Hidden MakeHidden(TMP_Text t)
        {
            Hidden h = new Hidden { Owner = t };
            if (t is TextMeshProUGUI) h.Canvas = t.GetComponent<CanvasRenderer>();
            else h.Renderer = t.GetComponent<Renderer>();
            return h;
        }

        /// <summary>
        /// An alpha at or below 0.001 counts as not shown and is left alone. Otherwise the alpha is
        /// saved before zeroing, so Restore brings back, say, 0.8 instead of 1. Touched records
        /// whether anything changed.
        /// </summary>
        private static void Hide(Hidden h)
        {
            if (h.Canvas != null)
            {
                float alpha = h.Canvas.GetAlpha();
                if (alpha > 0.001f)
                {
                    h.PrevAlpha = alpha;
                    h.Canvas.SetAlpha(0f);
                    h.Touched = true;
                }
            }

            if (h.Renderer != null && h.Renderer.enabled)
            {
                h.Renderer.enabled = false;
                h.Touched = true;
            }
        }

        /// <summary>
        /// Untouched records are ignored. Each value is written only when it has drifted back, so
        /// nothing is set when nothing changed.
        /// </summary>
        private static void Enforce(Hidden h)
        {
            if (!h.Touched) return;

            if (h.Canvas != null && h.Canvas.GetAlpha() > 0f) h.Canvas.SetAlpha(0f);
            if (h.Renderer != null && h.Renderer.enabled) h.Renderer.enabled = false;
        }

        /// <summary>
        /// Renderers are re-enabled unconditionally, because Hide only disables ones that were
        /// enabled.
        /// </summary>
        private static void Restore(Hidden h)
        {
            if (!h.Touched) return;

            if (h.Canvas != null) h.Canvas.SetAlpha(h.PrevAlpha);
            if (h.Renderer != null) h.Renderer.enabled = true;
        }

        /// <summary>
        /// For example, "&lt;b&gt;Alice&lt;/b&gt;&lt;br&gt;  wins" becomes "Alice wins": line
        /// breaks turn into spaces, tags are removed, and whitespace runs are collapsed and
        /// trimmed.
        /// </summary>
        private static string Clean(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return string.Empty;
            string s = LineBreak.Replace(raw, " ");
            s = RichTextTag.Replace(s, string.Empty);
            return Spaces.Replace(s, " ").Trim();
        }

        /// <summary>
        /// CR becomes a space and LF becomes a literal \n, so each logged or dumped text stays on
        /// one line.
        /// </summary>
        private static string OneLine(string s)
        {
            return s == null ? string.Empty : s.Replace("\r", " ").Replace("\n", "\\n");
        }

        /// <summary>
        /// Caps logged text at 160 characters plus "...".
        /// </summary>
        private static string Shorten(string s)
        {
            return s.Length <= 160 ? s : s.Substring(0, 160) + "...";
        }

        /// <summary>
        /// Builds a root-first path such as "A/B/C" by prepending each parent's name.
        /// </summary>
        private static string PathOf(Transform t)
        {
            StringBuilder sb = new StringBuilder(t.name);
            Transform p = t.parent;
            while (p != null) { sb.Insert(0, p.name + "/"); p = p.parent; }
            return sb.ToString();
        }

        /// <summary>
        /// Transform, RectTransform and CanvasRenderer are left out because almost every UI element
        /// has them. Null entries are skipped.
        /// </summary>
        private static string ComponentNames(GameObject go)
        {
            Component[] cs = go.GetComponents<Component>();
            List<string> names = new List<string>();
            for (int i = 0; i < cs.Length; i++)
            {
                Component c = cs[i];
                if (c == null) continue;
                string n = c.GetType().Name;
                if (n == "Transform" || n == "RectTransform" || n == "CanvasRenderer") continue;
                names.Add(n);
            }
            return string.Join(",", names.ToArray());
        }

        /// <summary>
        /// Includes inactive objects so the report shows the whole subtree. Paths are made relative
        /// to the root: a child ".../Root/Icon" is listed as "/Icon". One counter is shared, so
        /// canvas lines stop after 60 and renderer lines stop once the running count passes 80.
        /// </summary>
        private string BuildReport(string title, Transform root)
        {
            StringBuilder sb = new StringBuilder();
            string rootPath = PathOf(root);
            sb.AppendLine("Report [" + title + "] " + rootPath);

            int shown = 0;
            CanvasRenderer[] crs = root.GetComponentsInChildren<CanvasRenderer>(true);
            for (int i = 0; i < crs.Length; i++)
            {
                CanvasRenderer c = crs[i];
                if (c == null) continue;
                if (++shown > 60) { sb.AppendLine("  ..."); break; }

                string p = PathOf(c.transform);
                string rel = p.Length > rootPath.Length ? p.Substring(rootPath.Length) : "(root)";
                sb.Append("  ").Append(rel);
                sb.Append(" | ").Append(ComponentNames(c.gameObject));
                sb.Append(" | active=").Append(c.gameObject.activeInHierarchy);
                sb.Append(" alpha=").Append(c.GetAlpha().ToString("0.00", CultureInfo.InvariantCulture));
                sb.Append(" inherited=").Append(c.GetInheritedAlpha().ToString("0.00", CultureInfo.InvariantCulture));

                TMP_Text t = c.GetComponent<TMP_Text>();
                if (t != null) sb.Append(" | text=\"").Append(Shorten(OneLine(t.text))).Append("\"");

                Image img = c.GetComponent<Image>();
                if (img != null && img.sprite != null) sb.Append(" | sprite=").Append(img.sprite.name);

                sb.AppendLine();
            }

            Renderer[] rs = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < rs.Length; i++)
            {
                Renderer r = rs[i];
                if (r == null) continue;
                if (++shown > 80) { sb.AppendLine("  ..."); break; }

                string p = PathOf(r.transform);
                string rel = p.Length > rootPath.Length ? p.Substring(rootPath.Length) : "(root)";
                sb.Append("  [renderer] ").Append(rel);
                sb.Append(" | ").Append(r.GetType().Name);
                sb.Append(" | active=").Append(r.gameObject.activeInHierarchy);
                sb.Append(" enabled=").AppendLine(r.enabled.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Appends to the file, so repeated presses build up a log. Roots are deduplicated by
        /// instance ID and found by name only, without the parent fallback, so each named
        /// announcement root is reported once.
        /// </summary>
        private void DumpToFile()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("==== mod " + PluginVersion + "   " +
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "   scene: " + SceneManager.GetActiveScene().name);
            sb.AppendLine("-- Active TMP texts: path | raw text | hidden by the mod --");

            Dictionary<int, Transform> roots = new Dictionary<int, Transform>();
            TMP_Text[] all = FindObjectsOfType<TMP_Text>();
            for (int i = 0; i < all.Length; i++)
            {
                TMP_Text t = all[i];
                if (t == null || !t.isActiveAndEnabled) continue;

                sb.AppendLine(PathOf(t.transform) + " | \"" + Shorten(OneLine(t.text)) + "\" | hidden=" +
                    hiddenTexts.ContainsKey(t.GetInstanceID()));

                Transform r = FindAncestorByName(t.transform, rootNames);
                if (r != null) roots[r.GetInstanceID()] = r;
            }

            foreach (Transform r in roots.Values) sb.Append(BuildReport("F8", r));

            string path = Path.Combine(Paths.BepInExRootPath, "HideEarlyWinText_dump.txt");
            File.AppendAllText(path, sb.ToString() + Environment.NewLine, Encoding.UTF8);
            Logger.LogInfo("Dump saved to " + path);
        }

        /// <summary>
        /// One record per hidden component. Owner is checked for destruction and cast back to
        /// TMP_Text. PrevAlpha defaults to 1 and is only overwritten when a CanvasRenderer was
        /// actually faded.
        /// </summary>
        private sealed class Hidden
        {
            public Component Owner;
            public CanvasRenderer Canvas;
            public Renderer Renderer;
            public float PrevAlpha = 1f;
            public bool Touched;
            public bool IsPlaceholder;
            public string Description;
        }
    }
}
