/*
 * Reads a dialogue text file and walks it block by block, feeding DialogueHandler. EnterDialogue
 * uses the player's talk count for filePath to pick the block labelled "startN::" and checks its
 * requirement line. ParseCommands then runs the "//" command lines after the label, and GetSay
 * takes the next plain line as speech. GetChoices collects the "//[path] text" lines that follow.
 * When the player confirms a choice, SelectChoice jumps to the line labelled "path::" and the
 * cycle repeats until a "close" command calls EndDialogue.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DialogueParser : MonoBehaviour
{
    public string filePath;
    string[] dialogue;

    [SerializeField]
    Sprite avatar;

    [SerializeField]
    public AudioClip[] saySounds;
    [SerializeField]
    public bool saySoundsOn;

    const string VISIBLE = "visible";
    public const string VOICEACTING = "voiceActing";

    public string npcName, say;

    /// <summary>
    /// Index into dialogue of the current label, or of the current say line after GetSay.
    /// </summary>
    [SerializeField]
    int pointer;

    public bool finished, justExited;

    public List<string> choices = new List<string>();
    public List<string> choicePaths = new List<string>();

    protected DialogueTrigger dt;

    /// <summary>
    /// Delay before a voice clip; 0.5 seconds on entering, then 0.1 once a clip has played.
    /// </summary>
    float waitToSay = 0.5f;

    protected virtual void Start()
    {
        dt = GetComponent<DialogueTrigger>();
        LoadDialogue();

        // A negative talk count marks the file's conversation as finished.
        if (PlayerStats.Instance.GetTalk(filePath) < 0)
            finished = true;
    }

    public void LoadDialogue()
    {
        // Falls back to the EN folder when the current language has no file.
        TextAsset t = (TextAsset)Resources.Load("Localization/" + Localization.currentLanguage + "/Dialogues/" + filePath);
        if (t == null)
            t = (TextAsset)Resources.Load("Localization/" + "EN" + "/Dialogues/" + filePath);
        // Blank lines are dropped, so every index, including the saySounds index used by
        // PlayVoice, counts only non-empty lines.
        dialogue = t.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        // When no name is set, the file's first line is the speaker name.
        if (npcName == string.Empty)
            npcName = dialogue[0];
    }

    public virtual void EnterDialogue(AudioClip enterSound)
    {
        waitToSay = 0.5f;

        if (PlayerStats.Instance.GetTalk(filePath) < 0)
        {
            finished = true;
            return;
        }
        bool can = false;
        DialogueHandler.dh.SetAvatar(avatar);

        for (int i = 0; i < dialogue.Length; i++)
        {
            // With a talk count of 1, this looks for "start2::". A match whose requirement fails
            // leaves the loop running, so a later line with the same label can still be picked.
            if (dialogue[i].StartsWith("start" + (PlayerStats.Instance.GetTalk(filePath) + 1) + "::"))
            {
                pointer = i;
                if (HasItem())
                {
                    can = true;
                    PlayerStats.Instance.IncTalk(filePath, 1);
                    break;
                }
            }
        }

        if (!can)
        {
            if (PlayerStats.Instance.GetTalk(filePath) == 0)
                return;
            // Example: with count 2 and no usable "start3::", the count drops to 1, and the retry
            // finds "start2::" and raises it back to 2, replaying the latest block. At count 0,
            // nothing starts.
            PlayerStats.Instance.IncTalk(filePath, -1);
            EnterDialogue(enterSound);
        }
        else
        {
            PlayerStats.inDialogue = true;
            DialogueHandler.currentDialogue = this;
            DialogueHandler.selected = 0;

            if (saySoundsOn)
                AudioPool.DimLoops(0.225f);

            DialogueHandler.Enable();
            // An automatic trigger is stopped from starting the dialogue again while it is
            // running.
            if (GetComponent<DialogueTrigger>() && GetComponent<DialogueTrigger>().automatic)
                GetComponent<DialogueTrigger>().canStart = false;

            NextDialogue(enterSound);
        }
    }
    public bool HasItem()
    {
        // The line after the label can name a requirement: "//needsong N" checks
        // songCollection[N], and "//need item" checks GetItem for the text after "//need ".
        if (dialogue[pointer + 1].StartsWith("//needsong"))
        {
            int index = -1;
            // Text begins after "//needsong "; a missing or unparsable number leaves index -1,
            // so the block needs no song.
            if (!int.TryParse(dialogue[pointer + 1].Substring(Mathf.Min(11, dialogue[pointer + 1].Length)), out index))
                index = -1;
            if (index == -1)
                return true;
            return PlayerStats.Instance.songCollection[index];
        }else if (dialogue[pointer + 1].StartsWith("//need"))
        {
            string item = dialogue[pointer + 1].Substring(7);
            return PlayerStats.Instance.GetItem(item);
        }
        return true;
    }
    void NextDialogue(AudioClip sound = null)
    {
        ParseCommands();
        // ParseCommands may have run "close", and Disable clears inDialogue, so nothing more is
        // drawn.
        if (PlayerStats.inDialogue)
        {
            if (sound)
                AudioPool.PlayOneShot(sound);
            say = GetSay();
            GetChoices();
            DrawDialogue();
        }
    }
    void ParseCommands()
    {
        string com;
        int commandPointer = 1;
        // Commands are the consecutive "//" lines directly after the label. Each Substring offset
        // skips the keyword and one space, as in "give " (5) or "learnSong " (10).
        while(dialogue[pointer+commandPointer].StartsWith("//"))
        {
            com = dialogue[pointer + commandPointer].Substring(2);
            if (com.StartsWith("give"))
                GiveItem(com.Substring(5));
            else if (com.StartsWith("remove"))
                RemoveItem(com.Substring(7));
            else if (com.Equals("close"))
                EndDialogue();
            else if (com.StartsWith("auto"))
            {
                if (dt)
                    dt.automatic = com.Contains("true");
            }
            else if (com.StartsWith("radius"))
            {
                float r;
                // A failed parse leaves r at 0; the trigger range gets the square of the value.
                float.TryParse(com.Substring(7), out r);
                if (dt)
                    dt.range = r * r;
            }
            else if (com.StartsWith("learnSong"))
            {
                if (com.Length <= 10)
                    NewPlayer.Instance.anim.CelebrateSong();
                else
                {
                    int songIndex;
                    int.TryParse(com.Substring(10), out songIndex);
                    NewPlayer.Instance.anim.CelebrateSong(songIndex);
                }
            }
            else if (com.Equals("end"))
            {
                finished = true;
                PlayerStats.Instance.EndTalk(filePath);
            }
            commandPointer++;
            if (pointer + commandPointer >= dialogue.Length)
                break;
        }
    }
    void GiveItem(string input)
    {
        string[] com = input.Split(new char[] { ' ' });
        if (com.Length < 1)
            return;
        // "give name" adds a plain item, while "give name true" adds the name once for each
        // InventoryItem component on this object.
        if (com.Length < 2)
            PlayerStats.Instance.AddItem(com[0]);
        else
            AddObjectItem(com[0], com[1] == "true");
    }
    void AddObjectItem(string itemName, bool hasPrefab)
    {
        InventoryItem[] items = gameObject.GetComponents<InventoryItem>();
        foreach (InventoryItem item in items)
            PlayerStats.Instance.AddItem(itemName, item, hasPrefab);
    }
    void RemoveItem(string input)
    {
        string[] com = input.Split(new char[] { ' ' });
        if (com.Length < 1)
            return;
        if (com.Length < 2)
            PlayerStats.Instance.RemoveItem(com[0]);
        else
            PlayerStats.Instance.RemoveItem(com[0], false, com[1] == "true");
    }
    string GetSay()
    {
        int linenumber = pointer;
        // Speech is the first line after the label that does not start with "//". The pointer
        // moves there so GetChoices reads from it, and the two-character sequence backslash n
        // becomes a newline.
        for (int i = pointer + 1; i < dialogue.Length; i++)
        {
            if (dialogue[i].StartsWith("//"))
                continue;

            pointer = i;
            StartCoroutine(PlayVoice(i));
            return dialogue[i].Replace("\\n", "\n");
        }
        Debug.LogError("No dialogue found in " + filePath + " (line " + linenumber + ").");
        return string.Empty;
    }
    void GetChoices()
    {
        choices = new List<string>();
        choicePaths = new List<string>();
        // Choices are the "//[" lines right after the say line; e.g. "//[yes] Sure" gives path
        // "yes" and text "Sure". The first other line stops the scan.
        for (int i = pointer + 1; i < dialogue.Length; i++)
        {
            if (dialogue[i].StartsWith("//["))
            {
                int bracketIndex = dialogue[i].IndexOf("]");
                choicePaths.Add(dialogue[i].Substring(3, bracketIndex - 3));
                string currentChoice = dialogue[i].Substring(bracketIndex + 1);
                if (currentChoice.StartsWith(" "))
                    currentChoice = currentChoice.Substring(1);
                choices.Add(currentChoice);
            }
            else
                break;
        }
    }
    void DrawDialogue()
    {
        DialogueHandler.dh.nameBox.text = npcName;
        DialogueHandler.dh.sayBox.text = "\"" + say + "\"";
        // The handler gets this same list object, not a copy.
        DialogueHandler.dh.choices = choices;

        // Hides the choice boxes that are still active before totalChoices is replaced by the new
        // count.
        for (int i = 0; i < DialogueHandler.dh.choiceBoxAnims.Count; i++)
        {
            if (!DialogueHandler.dh.choiceBoxAnims[i].gameObject.activeInHierarchy)
                continue;
            DialogueHandler.dh.choiceBoxAnims[i].SetBool(VISIBLE, false);
            DialogueHandler.dh.selectBoxAnims[i].SetBool(VISIBLE, false);
        }

        DialogueHandler.totalChoices = choices.Count;
        DialogueHandler.StartChoice();
    }
    public void SelectChoice(int c)
    {
        for (int i = 0; i < dialogue.Length; i++)
        {
            // Jumps to the line labelled "path::", whose following lines are parsed like a new
            // block.
            if (dialogue[i].StartsWith(choicePaths[c] + "::"))
            {
                pointer = i;
                DialogueHandler.selected = 0;
                NextDialogue();
                break;
            }
        }
    }
    protected virtual void EndDialogue()
    {
        justExited = true;
        // Undoes the DimLoops from EnterDialogue and stops the voice loop.
        if (saySoundsOn)
        {
            AudioPool.StopLoop(VOICEACTING, 0);
            AudioPool.RestoreLoops();
        }
        DialogueHandler.Disable();
        InputHandler.BlockFrame();
    }

    IEnumerator PlayVoice(int whichSound)
    {
        yield return new WaitForSeconds(waitToSay);
        if (saySoundsOn)
        {
            AudioPool.StopLoop(VOICEACTING);
            // The clip index is the say line's index in dialogue, so saySounds must line up with
            // the file's non-empty lines.
            if (whichSound < saySounds.Length && saySounds[whichSound] != null)
            {
                AudioPool.PlayLoop(saySounds[whichSound], VOICEACTING, 0.5f, 0.5f, 1, false);
                waitToSay = 0.1f;
            }
        }
    }
}
