/*
 * Drives the game from typed commands. The constructor resets the engine, seeds Unity's random
 * generator, points the data path at the given folder, registers the scenes, then opens MainMenu
 * and runs one frame. Run splits a line into a command word and the rest of the line. It then acts
 * on the current scene by pressing a button, setting a slider, faking a map drag, passing board
 * coordinates to Board.Touch, or printing the state, and afterwards advances the engine by whole
 * frames. Buttons, sliders and texts are found through Active and matched by object name or shown
 * label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Does Unity's part: builds the scenes, runs the frames and turns typed commands into the player's taps.</summary>
public class Host
{
    public Host(int seed, string dataDir)
    {
        // The engine is reset and the seed fixed before any scene is built, so scene setup already
        // draws from the seeded generator.
        Engine.Reset();
        UnityEngine.Random.InitState(seed);
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = dataDir;
        Scenes.Register();
        Engine.LoadScene("MainMenu");
        Engine.Frame();
    }

    public bool Running => Engine.Running;

    /// <summary>Runs one command, then one second of frames (or the seconds waited); returns what it prints.</summary>
    public string Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        // rest keeps inner spaces, so labels of several words work: "click Play Now" gives the
        // command click and the rest "Play Now".
        string rest = line.Trim().Substring(words[0].Length).Trim();
        string output = "";
        float seconds = 1f;
        switch (words[0])
        {
            case "click":
                CanvasGroup transition = GameObject.FindGameObjectWithTag("Transition")?.GetComponent<CanvasGroup>();
                // A button named Bridge is only pressed by exactly "click Bridge". Any button must
                // also be interactable and not sit under a CanvasGroup that blocks raycasts.
                Button button = Find<Button>(rest, b => b.interactable && (b.name != "Bridge" || rest == "Bridge") && Reachable(b.transform));
                // A covering transition refuses the click even when the button exists. The break
                // still lets the following frames run.
                if (transition != null && transition.blocksRaycasts)
                {
                    output = "the screen is covered\n";
                }
                else if (button == null)
                {
                    output = "no button " + rest + "\n";
                }
                else
                {
                    button.onClick.Invoke();
                }
                break;
            case "slide":
                if (words.Length < 3)
                {
                    return "slide needs a slider and a value\n";
                }
                // Everything before the last space is the slider's name. "slide Music Slider 0.5"
                // gives "Music Slider" and 0.5, and the value is parsed with the invariant culture
                // so the dot works in any locale.
                string name = rest.Substring(0, rest.LastIndexOf(' '));
                Slider slider = Find<Slider>(name, s => true);
                if (slider == null)
                {
                    output = "no slider " + name + "\n";
                }
                else
                {
                    slider.value = float.Parse(words[words.Length - 1], System.Globalization.CultureInfo.InvariantCulture);
                }
                break;
            case "scroll":
                // Any word other than up, or no word, scrolls to the bottom.
                Scroll(words.Length > 1 && words[1] == "up");
                break;
            case "swipe":
            case "tap":
                // Every word after the command must be an integer, or int.Parse throws. Two
                // numbers tap a cell and four drag from the first cell to the second, so swipe and
                // tap differ only in how many numbers follow.
                output = Board.Touch(words.Skip(1).Select(int.Parse).ToArray());
                break;
            case "wait":
                if (words.Length < 2)
                {
                    return "wait needs seconds\n";
                }
                seconds = float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
                break;
            case "show":
                output = Show();
                // With zero seconds, show only reads the scene and no frame runs.
                seconds = 0;
                break;
            case "quit":
                // Escape is queued as pressed before the frames below run.
                Input.Pressed.Add(KeyCode.Escape);
                break;
            default:
                return "unknown command " + words[0] + "\n";
        }
        // Messages set inside the switch still advance time; the early returns do not.
        Frames(seconds);
        return output;
    }

    public void Frames(float seconds)
    {
        // The frame count is seconds / Engine.Step, rounded. With a step of 0.02, one second gives
        // 50 frames, and 0.01 second gives 0.5, which Math.Round's banker's rounding takes to 0.
        // The loop also stops early once the engine stops running.
        for (int i = 0; i < Math.Round(seconds / Engine.Step) && Engine.Running; i++)
        {
            Engine.Frame();
        }
    }

    /// <summary>
    /// Disabled Behaviours are dropped, while components that are not Behaviours have no enabled
    /// flag and pass. Results follow Engine.All's order, so Find returns the first match in that
    /// order.
    /// </summary>
    private static IEnumerable<T> Active<T>() where T : Component
        => Engine.All.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).Where(c => c != null && !(c is Behaviour b && !b.enabled));

    /// <summary>The text that a button or a slider shows: its own or its first child's that has one.</summary>
    public static string Label(GameObject go)
    {
        // Only direct children are searched, and the first one with a TMP_Text wins; with none,
        // the label is empty.
        TMP_Text text = go.GetComponent<TMP_Text>();
        for (int i = 0; text == null && i < go.transform.childCount; i++)
        {
            text = go.transform.GetChild(i).GetComponent<TMP_Text>();
        }
        return text?.text ?? "";
    }

    /// <summary>No CanvasGroup above it lets raycasts through, as Unity's raycast asks.</summary>
    private static bool Reachable(Transform t)
        => t == null || (t.GetComponent<CanvasGroup>() is not CanvasGroup g || g.blocksRaycasts || !g.enabled) && Reachable(t.parent);

    /// <summary>
    /// usable is checked first. A component then matches when its object's name or its Label equals
    /// label exactly, including case.
    /// </summary>
    public static T Find<T>(string label, Func<T, bool> usable) where T : Component
        => Active<T>().FirstOrDefault(c => usable(c) && (c.name == label || Label(c.gameObject) == label));

    private static void Scroll(bool up)
    {
        // Expects an active ScrollRect carrying an EventTrigger, as the main menu's map has; First
        // throws when no ScrollRect is active.
        ScrollRect scroll = Active<ScrollRect>().First();
        EventTrigger drag = scroll.GetComponent<EventTrigger>();
        // Mimics a drag: BeginDrag callbacks, then the jump to the top (1) or bottom (0), then
        // EndDrag. onValueChanged is raised by hand with the same position so its listeners,
        // GetScrollVector and Print as wired in MainMenuScene, see the move.
        drag.triggers.Where(t => t.eventID == EventTriggerType.BeginDrag).ToList().ForEach(t => t.callback.Invoke());
        scroll.verticalNormalizedPosition = up ? 1f : 0f;
        scroll.onValueChanged.Invoke(new Vector2(0, up ? 1f : 0f));
        drag.triggers.Where(t => t.eventID == EventTriggerType.EndDrag).ToList().ForEach(t => t.callback.Invoke());
        // The map spawner then receives OnTriggerStay2D with a null collider argument.
        Engine.Send(GameObject.FindGameObjectWithTag("MapSystem").GetComponent<MapSpawner>(), "OnTriggerStay2D", (Collider2D)null);
    }

    /// <summary>Every active text (name: text), every active button ([label], "(off)" when it can't be pressed), the board in a level.</summary>
    public static string Show()
    {
        var sb = new StringBuilder();
        // Texts that only repeat their button's label are left out, since the button line below
        // prints that label.
        foreach (TMP_Text text in Active<TMP_Text>().Where(t => t.text != "" && !IsLabel(t)))
        {
            sb.Append(text.name).Append(": ").Append(text.text).Append('\n');
        }
        foreach (Button button in Active<Button>())
        {
            string label = Label(button.gameObject);
            // The label is added only when it differs from the name. A button Play showing PLAY
            // prints [Play PLAY], while one showing Play prints [Play].
            sb.Append('[').Append(button.name).Append(label != "" && label != button.name ? " " + label : "").Append(']')
                .Append(button.interactable ? "" : " (off)").Append('\n');
        }
        foreach (Slider slider in Active<Slider>())
        {
            // The 0.## format prints 0.5 as 0.5 and 1 as 1.
            sb.Append(slider.name).Append(" = ").Append(slider.value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
        }
        AudioSource music = GameObject.FindGameObjectWithTag("Music")?.GetComponent<AudioSource>();
        if (music != null && music.isPlaying)
        {
            sb.Append("music: ").Append(music.clip?.name).Append(" at ").Append(music.volume.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
        }
        // Board.Print adds nothing outside a level.
        sb.Append(Board.Print());
        return sb.ToString();
    }

    private static bool IsLabel(TMP_Text text)
    {
        Transform parent = text.transform.parent;
        // A text counts as a label when it is not on a button itself, its parent is a button, and
        // it equals that button's Label.
        return text.GetComponent<Button>() == null && parent != null && parent.GetComponent<Button>() != null && Label(parent.gameObject) == text.text;
    }
}
