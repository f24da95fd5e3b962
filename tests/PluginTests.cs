/*
 * Runs the plug-in end to end under xUnit. Each test builds a small object tree: a root, a
 * container, a game screen and an end-game announcement that holds a banner whose text still
 * contains a {0} placeholder. It then loads the plug-in, optionally with a config file written
 * first, advances the engine by whole frames and checks alpha values, renderer flags, the log and
 * the dump file. The constructor must point the loader's root path at a fresh temp folder before
 * anything loads. Dispose removes every root object and that folder, so the next test starts
 * empty.
 */
using System;
using System.IO;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace HideEarlyWinText.Tests
{
    /// <summary>
    /// Drives the plug-in as the loader and the engine do. The engine stand-in keeps its objects in
    /// statics, so these tests share one class, run one after another and destroy what they built.
    /// </summary>
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// Full hierarchy path of the announcement as the plug-in prints it in log and dump lines;
        /// it must match the names the constructor gives the tree.
        /// </summary>
        private const string AnnouncementPath = "Flockade(Clone)/Container/GameScreen/EndGameAnnouncement";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and never
        /// reads another test's config, log or dump.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "HideEarlyWinText-" + Guid.NewGuid().ToString("N"));
        private readonly GameObject game = new GameObject("Flockade(Clone)");
        private readonly GameObject screen;
        private readonly GameObject announcement;
        private readonly TextMeshProUGUI banner;
        private GameObject loader;

        public PluginTests()
        {
            // Must be set before Load, because the config, log and dump paths the tests read are
            // all resolved under this root.
            Paths.BepInExRootPath = dir;
            screen = Child(Child(game, "Container"), "GameScreen");
            announcement = Child(screen, "EndGameAnnouncement");
            banner = UiText(announcement, "Banner", "{0} wins Flockade!");
        }

        public void Dispose()
        {
            // Only root transforms are destroyed; their children go with them, and entries already
            // reported as null are skipped.
            foreach (Transform t in Object.FindObjectsOfType<Transform>())
            {
                if (t != null && t.parent == null) Object.Destroy(t.gameObject);
            }
            // Recursive delete clears the config subfolder, the log and the dump in one call.
            Directory.Delete(dir, true);
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            if (parent != null) go.transform.parent = parent.transform;
            return go;
        }

        private static TextMeshProUGUI UiText(GameObject parent, string name, string text)
        {
            GameObject go = Child(parent, name);
            // The CanvasRenderer is added explicitly so Alpha and the plug-in always find one on
            // every UI text.
            go.AddComponent<CanvasRenderer>();
            TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        private static CanvasRenderer UiImage(GameObject parent, string name, float alpha)
        {
            GameObject go = Child(parent, name);
            CanvasRenderer c = go.AddComponent<CanvasRenderer>();
            // The alpha is set before the Image exists, so the plug-in sees the part's own
            // starting value, such as 0.8 or 0, which it must give back when it shows the part
            // again.
            c.SetAlpha(alpha);
            go.AddComponent<Image>();
            return c;
        }

        private Plugin Load(string config = null)
        {
            // The config file is written before the plug-in is added, so it is read at load time
            // rather than replaced by defaults.
            if (config != null)
            {
                Directory.CreateDirectory(Path.Combine(dir, "config"));
                File.WriteAllText(ConfigPath, config);
            }
            loader = new GameObject("BepInEx_Manager");
            // The host object is kept in loader so a test can destroy it and load a fresh plug-in
            // against a changed config file.
            return loader.AddComponent<Plugin>();
        }

        /// <summary>
        /// Frames of 0.1 s, the default scan interval.
        /// </summary>
        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.RunFrame(0.1f);
        }

        private static float Alpha(Component c) { return c.GetComponent<CanvasRenderer>().GetAlpha(); }

        private string ConfigPath { get { return Path.Combine(dir, "config", "cotl.flockadewintextfix.cfg"); } }

        private string Log { get { return File.ReadAllText(Path.Combine(dir, "LogOutput.log")); } }

        /// <summary>
        /// Counts occurrences by splitting: "a==b==" split on "==" gives three pieces, so the
        /// result is 2.
        /// </summary>
        private static int Count(string text, string part) { return text.Split(part).Length - 1; }

        [Fact]
        public void BrokenBannerHidesTheWholeAnnouncementUntilTheNameArrives()
        {
            CanvasRenderer icon = UiImage(announcement, "WoolIcon", 0.8f);
            CanvasRenderer shadow = UiImage(announcement, "Shadow", 0f);
            TextMeshProUGUI reward = UiText(announcement, "Reward", "+5");
            Renderer sparkle = Child(announcement, "Sparkle").AddComponent<Renderer>();
            TextMeshProUGUI score = UiText(screen, "Score", "3 : 1");
            // The banner starts a fade-in from alpha 0.
            banner.GetComponent<CanvasRenderer>().SetAlpha(0f);
            Load();
            Frames(2);
            banner.GetComponent<CanvasRenderer>().SetAlpha(1f);
            Frames(2);
            // Score lies outside the announcement and stays at 1; every part inside drops to 0,
            // including the renderer-only Sparkle.
            Assert.Equal(new[] { 0f, 0f, 0f, 0f, 1f }, new[] { Alpha(banner), icon.GetAlpha(), shadow.GetAlpha(), Alpha(reward), Alpha(score) });
            Assert.False(sparkle.enabled);

            banner.text = "Player1 wins Flockade!";
            Frames(2);
            // Each part returns to its own value: the icon to 0.8, and the shadow to 0, not 1.
            Assert.Equal(new[] { 1f, 0.8f, 0f, 1f, 1f }, new[] { Alpha(banner), icon.GetAlpha(), shadow.GetAlpha(), Alpha(reward), Alpha(score) });
            Assert.True(sparkle.enabled);
        }

        [Fact]
        public void PlaceholderTextIsHiddenOnlyWhileTheBrokenBannerIsOnScreen()
        {
            banner.text = "Player1 wins Flockade!";
            // A world text, drawn through its Renderer.
            GameObject points = Child(screen, "Points");
            Renderer pointsRenderer = points.AddComponent<Renderer>();
            points.AddComponent<TextMeshPro>().text = "{1} points";
            Load();
            Frames(2);
            // The placeholder is ignored while the banner carries a name; it only matters once the
            // banner breaks.
            Assert.True(pointsRenderer.enabled);

            banner.text = "{0} wins Flockade!";
            Frames(2);
            Assert.False(pointsRenderer.enabled);
        }

        [Fact]
        public void PlaceholderTextOnItsOwnIsHiddenWhenSetAndKeepsThePartsHidden()
        {
            banner.text = "Player1 wins Flockade!";
            CanvasRenderer icon = UiImage(announcement, "WoolIcon", 1f);
            TextMeshProUGUI points = UiText(screen, "Points", "{1} points");
            // With this switch off, placeholder text is hidden regardless of the banner, but the
            // announcement's parts are not.
            Load("[Placeholders]\nOnlyWhileBannerIsBroken = false\n");
            Frames(2);
            Assert.Equal(new[] { 0f, 1f }, new[] { Alpha(points), icon.GetAlpha() });

            banner.text = "{0} wins Flockade!";
            Frames(2);
            banner.text = "Player1 wins Flockade!";
            Frames(2);
            // The banner is fine again, yet the icon stays hidden because the unresolved
            // placeholder text is still on screen.
            Assert.Equal(new[] { 1f, 0f }, new[] { Alpha(banner), icon.GetAlpha() });

            points.text = "3 points";
            Frames(2);
            // Once the placeholder resolves, both the text and the parts are shown.
            Assert.Equal(new[] { 1f, 1f }, new[] { Alpha(points), icon.GetAlpha() });
        }

        /// <summary>
        /// Shows its object again every frame, as the game's own animations do.
        /// </summary>
        private class GameAnimation : MonoBehaviour
        {
            private void Update()
            {
                CanvasRenderer c = GetComponent<CanvasRenderer>();
                if (c != null) c.SetAlpha(1f);
                Renderer r = GetComponent<Renderer>();
                if (r != null) r.enabled = true;
            }
        }

        [Fact]
        public void HiddenPartsStayHiddenWhenTheGameShowsThemEveryFrame()
        {
            CanvasRenderer icon = UiImage(announcement, "WoolIcon", 1f);
            icon.gameObject.AddComponent<GameAnimation>();
            Renderer sparkle = Child(announcement, "Sparkle").AddComponent<Renderer>();
            sparkle.gameObject.AddComponent<GameAnimation>();
            Load();
            // Frames of 0.02 s are shorter than the 0.1 s scan interval, so this proves the hide
            // is reapplied every frame, after the animation's Update, and not only on scans.
            for (int i = 0; i < 5; i++)
            {
                Engine.RunFrame(0.02f);
                Assert.Equal(0f, icon.GetAlpha());
                Assert.False(sparkle.enabled);
            }
        }

        [Fact]
        public void SettingsAreWrittenReadOnLoadAndTheListsReparsedWhenChanged()
        {
            banner.text = "{0} gewinnt Flockade!";
            TextMeshProUGUI score = UiText(screen, "Score", "3 : 1");
            Load();
            Frames(2);
            // The default phrase list does not match this wording, so the banner counts as fine.
            Assert.Equal(1f, Alpha(banner));
            string config = File.ReadAllText(ConfigPath);
            foreach (string key in new[] { "HideBannerWithoutName", "BannerPhrases", "HideWholeAnnouncement",
                "AnnouncementRootNames", "HideUnresolvedPlaceholders", "OnlyWhileBannerIsBroken", "LogDetails",
                "DumpKey", "ScanIntervalSeconds" })
            {
                Assert.Contains("\n" + key + " = ", config);
            }

            Object.Destroy(loader);
            // Relies on the default BannerPhrases value containing "|wins flockade"; if it does
            // not, Replace changes nothing and the next assert fails.
            File.WriteAllText(ConfigPath, config.Replace("|wins flockade", "|wins flockade|gewinnt flockade"));
            Plugin plugin = Load();
            Frames(2);
            Assert.Equal(0f, Alpha(banner));

            // Bind on an existing key returns the live entry, so setting Value changes the setting
            // without a reload; with GameScreen as a root, the whole screen counts as the
            // announcement.
            plugin.Config.Bind("Banner", "AnnouncementRootNames", "", "").Value = "GameScreen";
            Frames(2);
            Assert.Equal(0f, Alpha(score));

            plugin.Config.Bind("Banner", "BannerPhrases", "", "").Value = "wins flockade";
            Frames(2);
            // Dropping the added phrase makes the banner fine again, which releases both the
            // banner and the score.
            Assert.Equal(new[] { 1f, 1f }, new[] { Alpha(banner), Alpha(score) });
        }

        [Fact]
        public void DumpKeyAppendsTheActiveTextsAndAReportOfTheAnnouncement()
        {
            UiText(screen, "Score", "3 : 1");
            UiText(screen, "Menu", "Pause").gameObject.SetActive(false);
            Load();
            // One frame runs first so the plug-in is started before the key press.
            Frames(1);
            Engine.Press(KeyCode.F8);
            Frames(2);
            string dump = File.ReadAllText(Path.Combine(dir, "HideEarlyWinText_dump.txt"));
            Assert.Equal(1, Count(dump, "==== mod 1.0.0"));
            Assert.Contains(AnnouncementPath + "/Banner | \"{0} wins Flockade!\" | hidden=True", dump);
            Assert.Contains("Flockade(Clone)/Container/GameScreen/Score | \"3 : 1\" | hidden=False", dump);
            // The inactive Menu text must not appear among the dumped texts.
            Assert.DoesNotContain("Pause", dump);
            Assert.Contains("Report [F8] " + AnnouncementPath + Environment.NewLine + "  /Banner | TextMeshProUGUI | active=True alpha=0.00", dump);

            Engine.Press(KeyCode.F8);
            Frames(1);
            // A second press appends a new section rather than overwriting, so the header count
            // grows to 2.
            Assert.Equal(2, Count(File.ReadAllText(Path.Combine(dir, "HideEarlyWinText_dump.txt")), "==== mod 1.0.0"));
        }

        [Fact]
        public void DetailReportsFollowEachHidingEpisode()
        {
            UiImage(announcement, "WoolIcon", 1f);
            Load("[Debug]\nLogDetails = true\n");
            Frames(3);
            // Three frames span several scans, yet only one report is logged for the whole hiding
            // episode.
            Assert.Equal(1, Count(Log, "Report [while hidden] " + AnnouncementPath));

            banner.text = "Player1 wins Flockade!";
            Frames(2);
            Assert.Contains("Report [just shown again]", Log);
            Frames(5);
            // 0.5 s after showing, the delayed report has not appeared; six more frames later,
            // past 1 s, it has.
            Assert.DoesNotContain("Report [1 s after it was shown again]", Log);
            Frames(6);
            Assert.Contains("Report [1 s after it was shown again]", Log);

            banner.text = "{0} wins Flockade!";
            Frames(2);
            // A new hiding episode writes a fresh while-hidden report.
            Assert.Equal(2, Count(Log, "Report [while hidden]"));
        }

        [Theory]
        [InlineData("<color=#FFD700>{0}</color> wins<br>Flockade!", null, true)]
        [InlineData("ВЫИГРЫВАЕТ БОДАЛИЮ!", null, true)]
        [InlineData("Player1 wins Flockade!", "| |wins flockade|", false)]
        public void BannerIsBrokenWithoutANameInFrontOfAPhrase(string text, string phrases, bool hidden)
        {
            banner.text = text;
            Load(phrases == null ? null : "[Banner]\nBannerPhrases = " + phrases + "\n");
            Frames(2);
            Assert.Equal(hidden ? 0f : 1f, Alpha(banner));
        }

        [Fact]
        public void WithoutAnAnnouncementRootTheBannersParentIsHidden()
        {
            GameObject popup = Child(game, "Popup");
            UiText(popup, "Banner", "{0} wins Flockade!");
            CanvasRenderer icon = UiImage(popup, "Icon", 1f);
            TextMeshProUGUI loose = UiText(null, "LooseBanner", "{0} wins Flockade!");
            Load();
            Frames(2);
            // Popup has no announcement root above it, so its parent is hidden, which takes the
            // sibling icon along; a banner with no parent hides only itself.
            Assert.Equal(new[] { 0f, 0f }, new[] { icon.GetAlpha(), Alpha(loose) });
            Assert.DoesNotContain("[Error", Log);
        }

        [Fact]
        public void DestroyedHiddenTextsAndPartsAreDropped()
        {
            CanvasRenderer icon = UiImage(announcement, "WoolIcon", 1f);
            CanvasRenderer star = UiImage(announcement, "Star", 1f);
            Load();
            Frames(2);
            Object.Destroy(icon.gameObject);
            Frames(2);
            // Destroying one hidden part is logged as released, and the other parts stay hidden.
            Assert.Contains("Shown again -> announcement part: " + AnnouncementPath + "/WoolIcon", Log);
            Assert.Equal(0f, star.GetAlpha());

            Object.Destroy(banner.gameObject);
            Frames(2);
            Assert.Contains("Shown again -> banner without winner name", Log);
            // Destroying the banner ends the episode, so the remaining part is restored.
            Assert.Equal(1f, star.GetAlpha());
            Assert.DoesNotContain("[Error", Log);
        }
    }
}
