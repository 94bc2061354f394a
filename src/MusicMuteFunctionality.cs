/*
 * Pushes the slider's value into the mixer parameter named by faderName whenever the slider
 * changes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class MusicMuteFunctionality : MonoBehaviour
{     
    public AudioMixer masterMixer;     
    public Slider slider;
    public string faderName; 
    private void Start ()
    {
        // Only later changes are forwarded; the slider's starting value is never applied to the
        // mixer.
        slider.onValueChanged.AddListener (a => { 
            ValueChange ();
        });   
    }

    private void ValueChange()
    {
        var sliderValue = slider.value;
        masterMixer.SetFloat(faderName, sliderValue);
    }     
}
