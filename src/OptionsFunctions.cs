/*
 * Links two Slider controls to AudioPool's effects and music volumes. SetSliders moves them to the
 * stored values, the Set methods copy slider values back, and SaveVols writes the save file.
 */
using UnityEngine;

public class OptionsFunctions : BaseMenuFunctions
{
    [SerializeField] private Slider gameVolume;
    [SerializeField] private Slider musicVolume;

    public void SetSliders()
    {
        Debug.Log("Setting sliders");
        gameVolume.SlideTo(AudioPool.effectsVolume);
        musicVolume.SlideTo(AudioPool.musicVolume);
    }

    public void SaveVols()
    {
        PlayerStats.WriteSaveToFile();
    }

    private void Update()
    {
        if (!mh.menuEnabled)
            return;

        // The first two buttons are handled as sliders, so they must be Slider instances or the
        // cast throws. Left input on any horizontal axis takes priority over right.
        if (mh.index < 2)
        {
            if (InputHandler.GetAxis(Axis.MenuHorizontal, AxisState.Negative, true) == 1f ||
                InputHandler.GetAxis(Axis.MenuHorizontal2, AxisState.Negative, true) == 1f ||
                InputHandler.GetAxis(Axis.Horizontal, AxisState.Negative, true) == 1f)
            {
                ((Slider)mh.buttons[mh.index]).Slide(-1);
            }
            else if (InputHandler.GetAxis(Axis.MenuHorizontal, AxisState.Positive, true) == 1f ||
                InputHandler.GetAxis(Axis.MenuHorizontal2, AxisState.Positive, true) == 1f ||
                InputHandler.GetAxis(Axis.Horizontal, AxisState.Positive, true) == 1f)
            {
                ((Slider)mh.buttons[mh.index]).Slide(1);
            }
        }
    }

    public void SetGameVolume()
    {
        AudioPool.effectsVolume = gameVolume.sliderValue;
    }

    public void SetMusicVolume()
    {
        AudioPool.musicVolume = musicVolume.sliderValue;
    }
}
