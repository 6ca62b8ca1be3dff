/*
 * Tints a shared set of UI graphics by time. Every frame it reads the current time from
 * TimeManager, samples the image gradient once for all registered Images and the text gradient
 * once for all registered Texts, and assigns those colors. Awake publishes the component as the
 * static instance, through which other code adds or removes graphics at runtime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    [ScanClassForReload]
    public class MenuGraphicTimedUI : MonoBehaviour
    {
        /// <summary>
        /// Both gradient defaults are plain white at both ends, so an unedited component keeps its
        /// graphics white at any time.
        /// </summary>
        [SerializeField] private Gradient imageGradient = new(){
            colorKeys = new[]
            {
                new GradientColorKey(Color.white, 0),
                new GradientColorKey(Color.white, 1),
            }};

        [SerializeField] private Gradient textGradient = new(){
            colorKeys = new[]
            {
                new GradientColorKey(Color.white, 0),
                new GradientColorKey(Color.white, 1),
            }};
        
        [ClearOnReload]public static MenuGraphicTimedUI instance;
        
        [SerializeField]private List<Image> images;
        [SerializeField]private List<Text> texts;
        
        public void AddImage(Image image) => images.Add(image);
        public void RemoveImage(Image image) => images.Remove(image);
        public void AddText(Text text) => texts.Add(text);
        public void RemoveText(Text text) => texts.Remove(text);

        void Awake() => instance = this;

        private void Update()
        {
            float time = TimeManager.Instance.GetTime();

            Color color = imageGradient.Evaluate(time);

            foreach (var i in images)
            {
                i.color = color;
            }
            color = textGradient.Evaluate(time);

            foreach (var i in texts)
            {
                i.color = color;
            }
        }
    }
}
