/*
 * Every frame, writes the slider's value times multiplier plus add into the text label, rounded to
 * one decimal.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderValueUI : MonoBehaviour
{
    public Slider slider;
    public TMP_Text text;
    public float multiplier = 1f;
    public float add;
    void Update()
    {
        // With value 0.25 and multiplier 10, the result 2.5 shows as "2.5", while 2.0 shows as
        // "2".
        text.text = string.Format("{0:0.#}", slider.value * multiplier + add);
    }
}
