// The start: plays the loader's and the game's part for the plug-in on the stand-ins in stubs/. It
// builds the Flockade announcement, loads the plug-in, shows each banner text given on the command
// line for half a second of frames, then presses the dump key.
using HideEarlyWinText;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

GameObject Child(GameObject parent, string name)
{
    GameObject go = new GameObject(name);
    go.transform.parent = parent.transform;
    return go;
}

TextMeshProUGUI UiText(GameObject parent, string name, string text)
{
    GameObject go = Child(parent, name);
    go.AddComponent<CanvasRenderer>();
    TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
    t.text = text;
    return t;
}

GameObject container = Child(new GameObject("Flockade(Clone)"), "Container");
GameObject announcement = Child(Child(container, "GameScreen"), "EndGameAnnouncement");
TextMeshProUGUI banner = UiText(announcement, "Banner", "");
GameObject wool = Child(announcement, "WoolIcon");
wool.AddComponent<CanvasRenderer>();
wool.AddComponent<Image>().sprite = new Sprite { name = "wool" };
UiText(announcement, "Reward", "+5");
UiText(container, "Score", "3 : 1");

new GameObject("BepInEx_Manager").AddComponent<Plugin>();

foreach (string text in args.Length > 0 ? args : new[] { "{0} wins Flockade!", "Player1 wins Flockade!" })
{
    banner.text = text;
    for (int i = 0; i < 30; i++) Engine.RunFrame(1f / 60);
}
Engine.Press(KeyCode.F8);
Engine.RunFrame(1f / 60);
