/*
 * Main menu. Start prepares the scenes, snaps to the audio snapshot and clears the chosen save
 * file to -1. StartGame and Quit fire the camera's "FadeOut" trigger, store an action in
 * onFadeOut, and schedule TriggerFunction to run it 4.75 s later.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MainMenuFunctions : BaseMenuFunctions
{
    [SerializeField]
    AudioMixerSnapshot snapshot;

    protected override void Start()
    {
        FadeLoader.SetupScenes();
        snapshot.TransitionTo(0);
        PlayerStats.saveFile = -1;
        base.Start();
    }

    public void TriggerTransition()
    {
        Camera.main.GetComponent<Animator>().SetTrigger("FadeOut");
        // Invoke uses scaled time and looks the method up by name, so the string must match
        // TriggerFunction.
        Invoke("TriggerFunction", 4.75f);
    }

    public void StartGame(int save)
    {
        TriggerTransition();
        PlayerStats.saveFile = save;
        // Assigning the action after scheduling still works, because the callback runs 4.75 s
        // later.
        onFadeOut = StartGameAction;
    }

    public void StartGameAction()
    {
        PlayerStats.Load(true);
    }

    public void Quit()
    {
        TriggerTransition();
        onFadeOut = QuitAction;
    }

    public void QuitAction()
    {
        Application.Quit();
    }

    public void OpenKickstarter()
    {
        Application.OpenURL("https://crowdfunding.example/projects/game");
    }

    public void OpenSteamPage()
    {
        Application.OpenURL("https://store.example/app/game");
    }

    public override void DisableMenu()
    {
        base.DisableMenu();

        // Staggers the button delays. At least two buttons must exist; the third is optional.
        mh.buttons[0].delayTime = 1;
        mh.buttons[1].delayTime = 1.3f;
        if (mh.buttons.Count >= 3)
        {
            mh.buttons[2].delayTime = 1.4f;
        }
    }
}
