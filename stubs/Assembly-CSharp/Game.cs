// Заглушка сборки Assembly-CSharp (самой игры здесь нет): классы Lethal Company, которые трогает плагин,
// с полями игры и простой работой там, где её ждут запуск и тесты.
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

/// <summary>
/// Unlike the game, which shows the segments one after another over time, this stub writes every
/// segment at once, so only the last one stays in the subtitle boxes.
/// </summary>
public enum LevelWeatherType { None = -1, DustClouds, Rainy, Stormy, Foggy, Flooded, Eclipsed }

public class SelectableLevel : ScriptableObject
{
    public string PlanetName, LevelDescription;
    public LevelWeatherType currentWeather = LevelWeatherType.None;
}

public class InteractTrigger : MonoBehaviour
{
    public string hoverTip, disabledHoverTip, holdTip;
}

public class Item : ScriptableObject
{
    public string[] toolTips;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText, subText;
}

public class StunGrenadeItem : MonoBehaviour
{
    public string throwString;
}

[Serializable]
public class DialogueSegment
{
    public string speakerText, bodyText;
}

public class TimeOfDay : MonoBehaviour
{
    public DialogueSegment[] shipLeavingSoonDialogue, shipLeavingEarlyDialogue;
}

// Субтитры пилота: говорящий и его фраза на экране.
public class HUDManager : MonoBehaviour
{
    public TextMeshProUGUI dialogueBoxSpeakerText, dialogueBoxText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReadDialogue(DialogueSegment[] dialogueArray)
    {
        foreach (var d in dialogueArray)
        {
            dialogueBoxSpeakerText.text = d.speakerText;
            dialogueBoxText.text = d.bodyText;
        }
    }
}

// Экран на орбите: строки собираются в коде игры (их переводит code.json).
public class StartOfRound : MonoBehaviour
{
    public SelectableLevel currentLevel;
    public TextMeshProUGUI screenLevelDescription;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMapScreenInfoToCurrentLevel()
    {
        string weather = "Weather: " + currentLevel.currentWeather;
        screenLevelDescription.text = "Orbiting: " + currentLevel.PlanetName + "\n" + weather;
    }
}

public class TerminalNode : ScriptableObject
{
    public string displayText;
}

// Терминал: набранное уходит в RemovePunctuation, первое слово выбирает страницу по имени узла.
public class Terminal : MonoBehaviour
{
    public TMP_InputField screenText;
    public TerminalNode[] nodes;
    public TerminalNode noActionNode;
    public string currentText = "";

    public void OnSubmit()
    {
        string input = RemovePunctuation(screenText.text.Substring(currentText.Length));
        string word = input.Split(' ')[0];
        LoadNewNode(Array.Find(nodes, n => n.name == word) ?? noActionNode);
    }

    public void LoadNewNode(TerminalNode node) => currentText = screenText.text = TextPostProcess(node.displayText, node);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string RemovePunctuation(string s)
    {
        var kept = Array.FindAll(s.ToCharArray(), c => !char.IsPunctuation(c));
        return new string(kept).ToLower();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string TextPostProcess(string modifiedDisplayText, TerminalNode node) =>
        modifiedDisplayText.Replace("[currentDay]", DateTime.Now.DayOfWeek.ToString());
}
